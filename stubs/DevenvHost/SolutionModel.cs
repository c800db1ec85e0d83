// Part of the devenv stand-in: reads a Visual Studio 2005 .sln and its .vcproj C++ projects (other
// projects: without items) and serves them as the EnvDTE and VCProjectEngine objects the package
// reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using EnvDTE;
using Microsoft.VisualStudio.VCProjectEngine;
using Members = System.Collections.Generic.Dictionary<string, System.Func<object[], object>>;

namespace DevenvHost
{
	public class SolutionModel
	{
		public const string CppProjectKind = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";

		public string FullName;
		public List<Project> Projects = new List<Project>();

		public SolutionModel(string slnPath)
		{
			FullName = Path.GetFullPath(slnPath);
			string slnDir = Path.GetDirectoryName(FullName);
			Regex projectLine = new Regex("^Project\\(\"(?<kind>[^\"]+)\"\\)\\s*=\\s*\"(?<name>[^\"]+)\",\\s*\"(?<path>[^\"]+)\"");
			foreach (string line in File.ReadAllLines(FullName))
			{
				Match m = projectLine.Match(line);
				if (!m.Success)
					continue;
				string path = Path.Combine(slnDir, Normalize(m.Groups["path"].Value));
				if (!File.Exists(path))
					continue;
				Projects.Add(CreateProject(m.Groups["kind"].Value, m.Groups["name"].Value, path, slnDir));
			}
		}

		/// <summary>Windows separators become this system's.</summary>
		public static string Normalize(string path)
		{
			return path.Replace('\\', Path.DirectorySeparatorChar);
		}

		private static string WithSeparator(string dir)
		{
			return dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir : dir + Path.DirectorySeparatorChar;
		}

		public static T Collection<T>(IList items, Func<object, object> item)
		{
			return ComProxy.Create<T>(new Members {
				{ "GetEnumerator", a => items.GetEnumerator() },
				{ "get_Count", a => items.Count },
				{ "Item", a => item(a[0]) },
			});
		}

		private static Project CreateProject(string kind, string name, string path, string slnDir)
		{
			string prjDir = Path.GetDirectoryName(path);
			List<ProjectItem> items = new List<ProjectItem>();
			string configName = "Debug";
			object vcProject = null;
			if (string.Equals(kind, CppProjectKind, StringComparison.OrdinalIgnoreCase))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(path);
				XmlNode files = doc.SelectSingleNode("/VisualStudioProject/Files");
				if (files != null)
					AddItems(items, files, prjDir);
				List<object> configs = new List<object>();
				foreach (XmlElement cfg in doc.SelectNodes("/VisualStudioProject/Configurations/Configuration"))
					configs.Add(CreateConfiguration(cfg, name, prjDir, slnDir));
				// The active configuration is the first one listed, or Debug when there is none;
				// Visual Studio reports the solution's chosen one instead.
				XmlElement first = (XmlElement)doc.SelectSingleNode("/VisualStudioProject/Configurations/Configuration");
				if (first != null)
					configName = first.GetAttribute("Name").Split('|')[0];
				vcProject = ComProxy.Create<VCProject>(new Members {
					{ "get_Name", a => name },
					{ "get_ProjectDirectory", a => WithSeparator(prjDir) },
					{ "get_Configurations", a => Collection<IVCCollection>(configs, key => configs.Find(c => ((VCConfiguration)c).Name.StartsWith(key + "|") || ((VCConfiguration)c).Name == (string)key)) },
				});
			}
			Configuration active = ComProxy.Create<Configuration>(new Members { { "get_ConfigurationName", a => configName } });
			ConfigurationManager manager = ComProxy.Create<ConfigurationManager>(new Members { { "get_ActiveConfiguration", a => active } });
			// Lookup here is by name only; EnvDTE's Item also accepts a numeric index.
			ProjectItems projectItems = Collection<ProjectItems>(items, key => items.Find(i => i.Name == (string)key));
			return ComProxy.Create<Project>(new Members {
				{ "get_Name", a => name },
				{ "get_Kind", a => kind },
				{ "get_FileName", a => path },
				{ "get_FullName", a => path },
				{ "get_ProjectItems", a => projectItems },
				{ "get_ConfigurationManager", a => manager },
				{ "get_Object", a => vcProject },
			});
		}

		/// <summary>Filters become virtual folders; files are physical files with their full path.</summary>
		private static void AddItems(List<ProjectItem> items, XmlNode parent, string prjDir)
		{
			foreach (XmlNode node in parent.ChildNodes)
			{
				XmlElement e = node as XmlElement;
				if (e == null)
					continue;
				if (e.Name == "Filter")
				{
					List<ProjectItem> children = new List<ProjectItem>();
					AddItems(children, e, prjDir);
					items.Add(CreateItem(e.GetAttribute("Name"), Constants.vsProjectItemKindVirtualFolder, null, children));
				}
				else if (e.Name == "File")
				{
					string file = Path.GetFullPath(Path.Combine(prjDir, Normalize(e.GetAttribute("RelativePath"))));
					items.Add(CreateItem(Path.GetFileName(file), Constants.vsProjectItemKindPhysicalFile, file, new List<ProjectItem>()));
				}
			}
		}

		private static ProjectItem CreateItem(string name, string kind, string file, List<ProjectItem> children)
		{
			ProjectItems childItems = Collection<ProjectItems>(children, key => children.Find(i => i.Name == (string)key));
			// FileNames ignores its index and gives the single path, or null for a folder.
			return ComProxy.Create<ProjectItem>(new Members {
				{ "get_Name", a => name },
				{ "get_Kind", a => kind },
				{ "get_FileCount", a => (short)(file == null ? 0 : 1) },
				{ "get_FileNames", a => file },
				{ "get_ProjectItems", a => childItems },
			});
		}

		/// <summary>
		/// A VCConfiguration whose Evaluate expands the project macros, and whose Tools hold the
		/// linker with its OutputFile.
		/// </summary>
		private static object CreateConfiguration(XmlElement cfg, string prjName, string prjDir, string slnDir)
		{
			string cfgFullName = cfg.GetAttribute("Name");
			string cfgName = cfgFullName.Split('|')[0];
			Dictionary<string, string> macros = new Dictionary<string, string> {
				{ "OutDir", cfg.GetAttribute("OutputDirectory") },
				{ "IntDir", cfg.GetAttribute("IntermediateDirectory") },
				{ "ConfigurationName", cfgName },
				{ "ProjectName", prjName },
				{ "ProjectDir", WithSeparator(prjDir) },
				{ "SolutionDir", WithSeparator(slnDir) },
			};
			Func<string, string> evaluate = null;
			evaluate = text =>
			{
				// Only these six macros expand, with results expanded again; any other $(...)
				// stays as written, while Visual Studio knows many more, such as $(TargetPath).
				string result = Regex.Replace(text ?? "", "\\$\\((\\w+)\\)", m => macros.ContainsKey(m.Groups[1].Value) ? evaluate(macros[m.Groups[1].Value]) : m.Value);
				return Normalize(result);
			};
			List<object> tools = new List<object>();
			foreach (XmlElement tool in cfg.SelectNodes("Tool[@Name='VCLinkerTool']"))
			{
				string outputFile = tool.GetAttribute("OutputFile");
				tools.Add(ComProxy.Create<VCLinkerTool>(new Members { { "get_OutputFile", a => outputFile } }));
			}
			// Tools answers only the name VCLinkerTool, with the first linker, where Visual Studio
			// serves every tool.
			return ComProxy.Create<VCConfiguration>(new Members {
				{ "get_Name", a => cfgFullName },
				{ "get_ConfigurationName", a => cfgName },
				{ "Evaluate", a => evaluate((string)a[0]) },
				{ "get_Tools", a => Collection<IVCCollection>(tools, key => (string)key == "VCLinkerTool" && tools.Count > 0 ? tools[0] : null) },
			});
		}
	}
}
