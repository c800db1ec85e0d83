/*
 * Resolves the linker output file of a Visual C++ project's active configuration to a usable path.
 * The linker OutputFile is macro-expanded and returned at once if that file exists. Otherwise, a
 * path with no drive letter is rebuilt against the project directory and expanded again.
 */
#region Using Directives

using System;
using System.IO;

using Microsoft.Win32;

using EnvDTE;
using Microsoft.VisualStudio;


#endregion

namespace Lantero.DebugAssist.VSSpecific80 {
	#region SysTool class
	public class SysTool
	{

		#region  EvaluateVCOutputFile
		public static string EvaluateVCOutputFile( EnvDTE.Project prj )
		{


			string owner = "";

			try {

				// grab current VC properties from ConfigurationManager
				Microsoft.VisualStudio.VCProjectEngine.VCProject vcprj = prj.Object as Microsoft.VisualStudio.VCProjectEngine.VCProject;

				EnvDTE.Configuration cfg = prj.ConfigurationManager.ActiveConfiguration;
				string currconfig = cfg.ConfigurationName;

				Microsoft.VisualStudio.VCProjectEngine.IVCCollection configs = vcprj.Configurations as Microsoft.VisualStudio.VCProjectEngine.IVCCollection;
				// The VC configuration is looked up by the active configuration's name, so the
				// linker settings match what is currently built.
				Microsoft.VisualStudio.VCProjectEngine.VCConfiguration vccfg = configs.Item( currconfig ) as Microsoft.VisualStudio.VCProjectEngine.VCConfiguration;

				Microsoft.VisualStudio.VCProjectEngine.IVCCollection tools = vccfg.Tools as Microsoft.VisualStudio.VCProjectEngine.IVCCollection;
				Microsoft.VisualStudio.VCProjectEngine.VCLinkerTool ltool = tools.Item( "VCLinkerTool" ) as Microsoft.VisualStudio.VCProjectEngine.VCLinkerTool;

				owner = vccfg.Evaluate( ltool.OutputFile );


				// f stays false if FileInfo rejects the path, which sends it on to the rebuild
				// below.
				bool f = false;
				try {

					FileInfo fi = new System.IO.FileInfo( owner );
					f = ( fi.Exists == true ) ? true : false; 

				} catch ( Exception ) { }

				if ( f ) {
					return owner;
				}

				// Paths with no drive letter are rebuilt from the raw OutputFile, not the expanded
				// one.
				if ( ( owner[1] == ':' ) == false ) {

					string root = vcprj.ProjectDirectory;
					string buff = ltool.OutputFile;
						   buff = buff.Trim();

					if ( ( String.Compare( buff.Substring( 0, 1 ), "\\" ) == 0 ) 
					||   ( String.Compare( buff.Substring( 0, 1 ), "/" ) == 0 ) ) {

						buff = root + buff.Substring( 1 );
					}
					else 
					if ( ( String.Compare( buff.Substring( 0, 2 ), ".\\" ) == 0 ) 
					||   ( String.Compare( buff.Substring( 0, 2 ), "./" ) == 0 ) ) {

						// For example ".\bin\a.exe" becomes the project directory followed by
						// "bin\a.exe".
						buff = root + buff.Substring( 2 );
					}
					else
					if ( ( String.Compare( buff.Substring( 0, 3 ), "..\\" ) == 0 ) 
					||   ( String.Compare( buff.Substring( 0, 3 ), "../" ) == 0 ) ) {

						// Parent-relative paths keep their ".." prefix and are appended to the
						// project directory.
						buff = root + buff;
					}

					owner = vccfg.Evaluate( buff );
				}

			} catch ( Exception ) {
			}

			// After any exception above, owner is returned as last set, which may be empty.
			return owner;
		}
		#endregion  EvaluateVCOutputFile

		
	} // class SysTool
	#endregion

}	
