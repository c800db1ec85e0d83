using System.Windows.Forms;

namespace Lantero.DebugAssist.User_Control
{
	/// <summary>
	/// The scrolling panel the trace result is drawn in; double-buffered, so a repaint does not
	/// flicker.
	/// </summary>
	public class DAContentCtrl : Panel
	{
		public DAContentCtrl()
		{
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			this.AutoScroll = true;
		}
	}
}
