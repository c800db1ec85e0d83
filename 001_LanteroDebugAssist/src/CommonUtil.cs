/*
 * Finds where the add-in is installed and helps the runtime resolve assemblies.
 * GetDebugAssistInstallDir takes the version from the IDE's DTE service, which GetDTEVersion
 * fetches, and reads two registry keys under that version. It reads the product's package id
 * first, then that package's CodeBase, and returns the folder that holds it. The resolve handler
 * answers only with assemblies already loaded in the current domain.
 */
#region Using Directives

using System;
using System.Windows.Forms;
using EnvDTE;
using System.Reflection;
using Microsoft.Win32;
using System.IO;

#endregion

namespace Lantero.DebugAssist
{
	public class CommonUtil
	{
        // Get VsStudio version
		public static string GetDTEVersion()
		{
			string	ver = "";
			EnvDTE.DTE	_dte = (EnvDTE.DTE)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(EnvDTE.DTE));
			// With no DTE service, the empty string tells GetDebugAssistInstallDir to give up.
			if (_dte == null)
			{
				return ver;
			}
			ver = _dte.Version;
			return	ver;
		}
		public static string GetDebugAssistInstallDir ()
		{
            string	strInstallDir = String.Empty;

            string	strVersion = GetDTEVersion ();
            if (strVersion.Length == 0)
            {
                return	strInstallDir;
            }
            // For example, version "9.0" gives Software\Microsoft\VisualStudio\9.0 under
            // HKEY_LOCAL_MACHINE.
            string	strLocation = @"Software\Microsoft\VisualStudio\" + strVersion;

            string	strPackage = String.Empty;
            try
            {
                RegistryKey	root = Registry.LocalMachine;
                // A missing key gives null here, and the next call then throws, which the catch
                // below turns into an empty result.
                RegistryKey	childKey = root.OpenSubKey (strLocation + @"\InstalledProducts\DebugAssist");
                strPackage = (string) childKey.GetValue ("Package");
                childKey.Close ();
                if (strPackage.Length == 0)
                {
                    return	strInstallDir;
                }

                RegistryKey	childKey2 = root.OpenSubKey (strLocation + @"\Packages\" + strPackage);
                string	codeBase = (string) childKey2.GetValue ("CodeBase");
                childKey2.Close ();
                if (codeBase.Length == 0)
                {
                    return	strInstallDir;
                }

                FileInfo	fi = new FileInfo (codeBase);
                strInstallDir = fi.DirectoryName;

            }
            catch (Exception)
            {
                // Every failure, from a missing key or value to a bad CodeBase path, returns the
                // empty string.
                strInstallDir = String.Empty;
            }

            return	strInstallDir;
		}

		public static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, System.ResolveEventArgs args) 
		{
			try 
			{
				// Only an assembly already loaded can answer: loading the name here would raise
				// this event again.
				string name = new AssemblyName(args.Name).Name;
				foreach (Assembly ret in AppDomain.CurrentDomain.GetAssemblies())
				{
					// Matching is by simple name only, so any loaded version with that name is
					// returned.
					if (ret.GetName().Name == name)
						return	ret;
				}
			}
			catch 
			{
			}

			// No loaded assembly has that name, so the load fails as it would without this handler.
			return	null;
		}
	}
}
