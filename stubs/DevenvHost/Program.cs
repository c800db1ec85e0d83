// Entry point of the devenv stand-in: DevenvHost.exe SOLUTION.sln
using System;
using System.Windows.Forms;

namespace DevenvHost
{
	public static class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: DevenvHost.exe SOLUTION.sln");
				return 2;
			}
			Application.EnableVisualStyles();
			Host.RegisterPackage();
			Host host = new Host(args[0]);
			host.LoadPackage();
			Application.Run(host.MainWindow);
			host.Package.Dispose();
			return 0;
		}
	}
}
