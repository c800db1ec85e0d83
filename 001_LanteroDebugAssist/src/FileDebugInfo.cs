/*
 * Serializable per-file record linking a source file name to its project entry, module debug
 * information and functions.
 */
using System;
using System.Collections;
using EnvDTE;

namespace Lantero.DebugAssist
{
	/// <summary>
	/// FileDebugInfo class
	/// </summary>
	[Serializable]
	public class FileDebugInfo
	{
		public string                 Name;
		public ProjectEntry           projectEntry;
		public ModuleDebugInfo        moduleInfo;
		public Hashtable              Functions = new Hashtable();
	}
}
