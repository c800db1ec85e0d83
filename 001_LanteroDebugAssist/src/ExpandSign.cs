/*
 * Draws an arrow image at Rect's top-left corner, up when signState is positive and down
 * otherwise. The images come from ResUtil in the constructor, and callers set the public fields.
 */
using System.Drawing;

namespace Lantero.DebugAssist
{
	internal class ExpandSign
	{
		private ResUtil resUtil;
		private Image imgArrowDown;
		private Image imgArrowUp;

		public int signState = 0;
		public ProcessedResultNode BuddyNode = null;
		public int BuddyNodeIndex = -1;
		public Rectangle Rect;

		public ExpandSign(){
			resUtil = new ResUtil();
			resUtil.InitResources();
			imgArrowUp   = resUtil.GetImage( "ArrowUp" );
			imgArrowDown = resUtil.GetImage( "ArrowDown" );
			Rect.Location = new Point( 0, 0 );
			Rect.Size     = new Size ( 0, 0 );
		}

		public void Draw( Graphics graph ){
			Image img = imgArrowDown;
			if ( signState > 0 )
			{
				img = imgArrowUp;
			}
			// Only Rect's location is used; the image is drawn at its own size.
			graph.DrawImage( img, Rect.X, Rect.Y );
		}
	}
}
