// Stand-in for the Managed Package Framework (Microsoft.VisualStudio.Shell, Visual Studio 2005).
// The served Microsoft.VisualStudio.Shell.15.0 compiles but needs WPF at run time, which Mono
// lacks. Only the members the package calls are here, plus SetSite, through which a host
// (stubs/DevenvHost) sites the package as devenv does.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace Microsoft.VisualStudio
{
	public static class VSConstants
	{
		public const int S_OK = 0;
	}

	public static class ErrorHandler
	{
		public static int ThrowOnFailure(int hr)
		{
			if (hr < 0)
				System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(hr);
			return hr;
		}
	}
}

namespace Microsoft.VisualStudio.Shell
{
	public enum VsDockStyle { Tabbed = 8 }

	/// <summary>What a host offers so that tool windows get a frame (IVsWindowFrame) to be shown in.</summary>
	public interface IToolWindowHost
	{
		object CreateFrame(ToolWindowPane pane);
	}

	public abstract class Package : IServiceProvider, IDisposable
	{
		private static IServiceProvider globalProvider;
		private IServiceProvider site;
		private readonly Dictionary<Type, ToolWindowPane> toolWindows = new Dictionary<Type, ToolWindowPane>();

		/// <summary>Sites the package in its host and runs Initialize, as the shell does on load.</summary>
		public void SetSite(IServiceProvider provider)
		{
			site = provider;
			globalProvider = provider;
			Initialize();
		}

		protected virtual void Initialize()
		{
		}

		protected virtual object GetService(Type serviceType)
		{
			return site == null ? null : site.GetService(serviceType);
		}

		object IServiceProvider.GetService(Type serviceType)
		{
			return GetService(serviceType);
		}

		public static object GetGlobalService(Type serviceType)
		{
			return globalProvider == null ? null : globalProvider.GetService(serviceType);
		}

		/// <summary>
		/// The id is ignored here, so there is one pane per type; the MPF keeps a separate instance
		/// for each id of a multi-instance tool window.
		/// </summary>
		public ToolWindowPane FindToolWindow(Type toolWindowType, int id, bool create)
		{
			ToolWindowPane pane;
			if (toolWindows.TryGetValue(toolWindowType, out pane) || !create)
				return pane;
			pane = (ToolWindowPane)Activator.CreateInstance(toolWindowType);
			pane.package = this;
			// With no IToolWindowHost service the pane keeps a null Frame, whereas the shell
			// creates the frame itself through IVsUIShell.
			IToolWindowHost host = GetService(typeof(IToolWindowHost)) as IToolWindowHost;
			if (host != null)
				pane.Frame = host.CreateFrame(pane);
			toolWindows[toolWindowType] = pane;
			return pane;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			foreach (ToolWindowPane pane in toolWindows.Values)
				pane.Dispose();
			toolWindows.Clear();
		}
	}

	public class ToolWindowPane : IServiceProvider, IDisposable
	{
		internal IServiceProvider package;

		public ToolWindowPane(IServiceProvider provider)
		{
			package = provider;
		}

		public string Caption { get; set; }

		public object Frame { get; set; }

		public virtual IWin32Window Window
		{
			get { return null; }
		}

		public virtual object GetService(Type serviceType)
		{
			return package == null ? null : package.GetService(serviceType);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	public class OleMenuCommandService : MenuCommandService
	{
		public OleMenuCommandService(IServiceProvider serviceProvider) : base(serviceProvider)
		{
		}
	}

	public class OleMenuCommand : MenuCommand
	{
		public event EventHandler BeforeQueryStatus;

		public OleMenuCommand(EventHandler invokeHandler, CommandID id) : base(invokeHandler, id)
		{
		}

		/// <summary>The host reads the status before it shows the command; the handlers set Enabled.</summary>
		public override int OleStatus
		{
			get
			{
				EventHandler handler = BeforeQueryStatus;
				if (handler != null)
					handler(this, EventArgs.Empty);
				return base.OleStatus;
			}
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class PackageRegistrationAttribute : Attribute
	{
		public bool UseManagedResourcesOnly { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class InstalledProductRegistrationAttribute : Attribute
	{
		/// <summary>
		/// These registration attributes drop their arguments; the MPF's keep them and write them
		/// into the registry when the package is registered.
		/// </summary>
		public InstalledProductRegistrationAttribute(bool useInterface, string productName, string productDetails, string productId)
		{
		}
		public int IconResourceID { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ProvideLoadKeyAttribute : Attribute
	{
		public ProvideLoadKeyAttribute(string minimumEdition, string productVersion, string productName, string companyName, short resourceId)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class ProvideToolWindowAttribute : Attribute
	{
		public ProvideToolWindowAttribute(Type toolType)
		{
		}
		public VsDockStyle Style { get; set; }
		public string Window { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class ProvideMenuResourceAttribute : Attribute
	{
		public ProvideMenuResourceAttribute(short resourceID, int version)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DefaultRegistryRootAttribute : Attribute
	{
		public DefaultRegistryRootAttribute(string root)
		{
		}
	}
}
