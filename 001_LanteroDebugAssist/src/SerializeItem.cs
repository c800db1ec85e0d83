/*
 * Saved project state: both module trees, the startup program and its command-line arguments.
 */
using System;

namespace Lantero.DebugAssist
{
    [Serializable]
    public class SerializeItem
    {
		public ProjectEntry moduleList;
		public ProjectEntry extraModuleList;

        public string startupProgram="";
        public string commandArgument="";
    }

}
