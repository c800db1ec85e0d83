using System.Windows.Forms;

namespace Lantero.DebugAssist.User_Control
{
	/// <summary>
	/// The double-buffered header above the result, showing the hovered node.
	/// </summary>
	public class DAHeaderCtrl : Panel
	{
		public DAHeaderCtrl()
		{
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		}
	}
}
