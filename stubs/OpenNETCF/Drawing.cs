// Stand-in for OpenNETCF (Compact Framework extension library): OpenNETCF.Drawing over System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace OpenNETCF.Drawing
{
	/// <summary>
	/// A font with a rotation angle in degrees; Font is the System.Drawing font to draw with.
	/// </summary>
	public class FontEx : IDisposable
	{
		public int Angle;
		public readonly Font Font;

		public FontEx(string family, float size, FontStyle style)
		{
			// "GenericSansSerif" names the CE generic family, not an installed one.
			if (family == "GenericSansSerif")
				Font = new Font(FontFamily.GenericSansSerif, size, style);
			else
				Font = new Font(family, size, style);
		}

		public float Size
		{
			get { return Font.Size; }
		}

		public void Dispose()
		{
			Font.Dispose();
		}
	}

	public static class ColorTranslator
	{
		public static int ToWin32(Color c)
		{
			return System.Drawing.ColorTranslator.ToWin32(c);
		}
	}

	/// <summary>
	/// GDI pens: a handle stands for a System.Drawing.Pen (GCHandle.FromIntPtr(h).Target).
	/// </summary>
	public static class GDIPlus
	{
		public static IntPtr CreatePen(int style, int width, int colorRef)
		{
			Pen pen = new Pen(System.Drawing.ColorTranslator.FromWin32(colorRef), width);
			// GDI pen styles: 0 solid, 1 dash.
			if (style == 1) pen.DashStyle = DashStyle.Dash;
			return GCHandle.ToIntPtr(GCHandle.Alloc(pen));
		}

		public static bool DeleteObject(IntPtr h)
		{
			if (h == IntPtr.Zero) return false;
			GCHandle gh = GCHandle.FromIntPtr(h);
			IDisposable o = gh.Target as IDisposable;
			if (o != null) o.Dispose();
			gh.Free();
			return true;
		}
	}
}
