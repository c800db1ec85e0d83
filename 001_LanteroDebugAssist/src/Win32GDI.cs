/*
 * Exposes gdi32.dll functions to managed code for drawing outlines on a device context: choosing
 * the raster mix mode, managing pens and stock objects, and drawing rectangles and lines.
 */
using System;
using EnvDTE;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Lantero.DebugAssist
{
	/// <summary>
	/// Summary description for Win32GDI.
	/// </summary>
	public class Win32GDI
	{		
		[DllImport("gdi32.dll", CharSet=CharSet.Ansi)]
		public static extern int SetROP2(IntPtr hdc, int enDrawMode);
		[DllImport("gdi32.dll", CharSet=CharSet.Ansi)]
		public static extern IntPtr CreatePen(int enPenStyle, int nWidth, int crColor);
		[DllImport("gdi32.dll", CharSet=CharSet.Ansi)]
		public static extern bool DeleteObject(IntPtr hObject);
		/// <summary>
		/// Returns the object previously selected into the device context, so it can be selected
		/// back later.
		/// </summary>
		[DllImport("gdi32.dll", CharSet=CharSet.Ansi)]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hObject);
		[DllImport("gdi32.dll", CharSet=CharSet.Ansi)]
		public static extern void Rectangle(IntPtr hdc, int X1, int Y1, int X2, int Y2);
		[DllImport("gdi32.dll", CharSet=CharSet.Ansi)]
		public static extern IntPtr GetStockObject(int brStyle);
		/// <summary>
		/// Sets the current position that LineTo draws from; a zero lpPoint skips reporting the
		/// previous position.
		/// </summary>
		[DllImport("gdi32.dll", CharSet=CharSet.Ansi)]
		public static extern bool MoveToEx(IntPtr hdc, int X, int Y, IntPtr lpPoint);
		[DllImport("gdi32.dll", CharSet=CharSet.Ansi)]
		public static extern bool LineTo(IntPtr hdc, int nXEnd, int nYEnd);
	}
}
