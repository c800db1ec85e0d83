using System;
using System.Collections;

namespace Lantero.DebugAssist
{
	/// <summary>
	/// A module selected for trace: its serial number keys its lines in lineInfoMap, and its
	/// source files (FileDebugInfo by full path) hold the functions read from its debug data.
	/// Serializable because saved trace results reference it.
	/// </summary>
	[Serializable]
	public class ModuleDebugInfo
	{
		public string Name = "";
		public int SerialNum;
		public string fullPath = "";
		public string dbgAltFolder = "";
		public Hashtable SourceFiles = new Hashtable();
	}
}
