/*
 * Serializable record of a function's name, its file info and lines.
 */
using System;
using System.Collections;

namespace Lantero.DebugAssist
{
	[Serializable()]
	public class FuncDebugInfo
	{
		public string Name;
		public FileDebugInfo fileInfo;
		public ArrayList Lines = new ArrayList();
	}
}
