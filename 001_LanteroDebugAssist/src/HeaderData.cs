using System.Drawing;
using System.IO;

namespace Lantero.DebugAssist
{
	/// <summary>
	/// What the result view's header shows for the hovered node.
	/// </summary>
	public class HeaderData
	{
		public string funcName = "";
		public int lineNumber;
		public float Pct;
		public int LoopNum = -1;
		public double time;
		public string Parents = "";
		public string callfunc = "";
		public FileInfo fileInfo;
		public Rectangle funcRect;
		public Rectangle fileRect;
	}
}
