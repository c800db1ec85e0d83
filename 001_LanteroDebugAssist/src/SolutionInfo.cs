using System;
using System.IO;
using EnvDTE;
using Microsoft.VisualStudio.Shell;

namespace Lantero.DebugAssist
{
	/// <summary>
	/// Reads the open solution from DTE into the ProjectEntry hierarchy the trace scope works on.
	/// </summary>
	public class SolutionInfo
	{
		private const string guidCppProject = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
		private const string guidCSharpProject = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
		private const string guidJSharpProject = "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}";

		/// <summary>
		/// Fills daProcess.prjHierarchy: the root named after the .sln file, one child per project,
		/// and below them the projects' folders and files. Null when no solution is open.
		/// </summary>
		public static void GetCurrentSolutionInfo(DAProcess daProcess)
		{
			daProcess.prjHierarchy = null;
			DTE dte = (DTE)Package.GetGlobalService(typeof(DTE));
			if (dte == null || dte.Solution == null || dte.Solution.IsOpen == false)
				return;

			ProjectEntry root = new ProjectEntry();
			root.Name = new FileInfo(dte.Solution.FullName).Name;
			root.FilePath = dte.Solution.FullName;
			foreach (Project prj in dte.Solution.Projects)
			{
				ProjectEntry pe = new ProjectEntry();
				pe.Name = prj.Name;
				pe.FilePath = prj.FileName;
				pe.Type = GetProjectKind(prj.Kind);
				// A C++ project is traced as it is built: its linker output.
				if (pe.Type == DAProjectEntryType.pjCppProject)
					pe.ModuleFile = "$(ProjectOutputFile)";
				AddChild(root, pe);
				AddProjectItems(pe, prj.ProjectItems);
			}
			daProcess.prjHierarchy = root;
		}

		public static DAProjectEntryType GetProjectKind(string kind)
		{
			switch ((kind ?? "").ToUpperInvariant())
			{
				case guidCppProject: return DAProjectEntryType.pjCppProject;
				case guidCSharpProject: return DAProjectEntryType.pjCSharpProject;
				case guidJSharpProject: return DAProjectEntryType.pjJSharpProject;
			}
			if (string.Equals(kind, Constants.vsProjectKindMisc, StringComparison.OrdinalIgnoreCase))
				return DAProjectEntryType.pjMiscProject;
			if (string.Equals(kind, Constants.vsProjectKindUnmodeled, StringComparison.OrdinalIgnoreCase))
				return DAProjectEntryType.pjUnModeledProject;
			return DAProjectEntryType.Unkown;
		}

		private static DAProjectEntryType GetItemKind(string kind)
		{
			if (string.Equals(kind, Constants.vsProjectItemKindPhysicalFile, StringComparison.OrdinalIgnoreCase))
				return DAProjectEntryType.flPhysicalFile;
			if (string.Equals(kind, Constants.vsProjectItemKindPhysicalFolder, StringComparison.OrdinalIgnoreCase))
				return DAProjectEntryType.fdPhysicalFolder;
			if (string.Equals(kind, Constants.vsProjectItemKindVirtualFolder, StringComparison.OrdinalIgnoreCase))
				return DAProjectEntryType.fdVirtualFolder;
			return DAProjectEntryType.piMiscProjectItem;
		}

		private static void AddProjectItems(ProjectEntry parent, ProjectItems items)
		{
			if (items == null)
				return;
			foreach (ProjectItem item in items)
			{
				ProjectEntry pe = new ProjectEntry();
				pe.Name = item.Name;
				pe.Type = GetItemKind(item.Kind);
				if (pe.Type == DAProjectEntryType.flPhysicalFile)
					pe.FilePath = item.get_FileNames(1);
				if (AddChild(parent, pe))
					AddProjectItems(pe, item.ProjectItems);
			}
		}

		/// <summary>Children are keyed by name; a second child of the same name is left out.</summary>
		private static bool AddChild(ProjectEntry parent, ProjectEntry child)
		{
			if (parent.ChildrenHash.ContainsKey(child.Name))
				return false;
			child.Parent = parent;
			parent.Children.Add(child);
			parent.ChildrenHash.Add(child.Name, child);
			return true;
		}
	}
}
