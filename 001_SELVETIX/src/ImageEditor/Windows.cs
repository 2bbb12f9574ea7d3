// The GDI calls of the screenshot writer (BitmapFile), done with System.Drawing instead of the CE
// system library: a DC or bitmap handle stands for a managed object, and a window DC reads the
// screen where the window lies, as GDI does, so what covers the window is in the picture too.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ImageEditor
{
	public static class Constants
	{
		/// <summary>
		/// BitBlt raster operation: copy the source as it is.
		/// </summary>
		public const int SRCCOPY = 0x00CC0020;
	}

	public unsafe static class Windows
	{
		/// <summary>
		/// A device context: of a window (Window), of the whole screen, or in memory with a DIB
		/// selected into it.
		/// </summary>
		private class DC
		{
			public Control Window;
			public bool Memory;
			public DIB Selected;
		}

		/// <summary>
		/// A DIB section: its pixels in unmanaged memory, rows aligned to 4 bytes, bottom-up when the
		/// header's height is positive; 16, 24 or 32 bits per pixel with channel masks.
		/// </summary>
		private class DIB
		{
			public IntPtr Handle;
			public IntPtr Bits;
			public int Width, Height, Bpp, Stride;
			public bool BottomUp;
			public uint[] Masks;
		}

		private static IntPtr NewHandle(object o)
		{
			return GCHandle.ToIntPtr(GCHandle.Alloc(o));
		}

		private static object Target(IntPtr h)
		{
			return h == IntPtr.Zero ? null : GCHandle.FromIntPtr(h).Target;
		}

		private static bool Free(IntPtr h)
		{
			if (h == IntPtr.Zero) return false;
			GCHandle.FromIntPtr(h).Free();
			return true;
		}

		/// <summary>
		/// The DC of a window; IntPtr.Zero (or a handle that is no control) gives the screen's.
		/// </summary>
		public static IntPtr GetDC(IntPtr hwnd)
		{
			DC dc = new DC();
			if (hwnd != IntPtr.Zero) dc.Window = Control.FromHandle(hwnd);
			return NewHandle(dc);
		}

		public static int ReleaseDC(IntPtr hwnd, IntPtr hdc)
		{
			return Free(hdc) ? 1 : 0;
		}

		/// <summary>
		/// The window that has the mouse captured, searched among the open forms and their controls.
		/// </summary>
		public static IntPtr GetCapture()
		{
			foreach (Form f in Application.OpenForms)
			{
				Control c = Captured(f);
				if (c != null) return c.Handle;
			}
			return IntPtr.Zero;
		}

		private static Control Captured(Control c)
		{
			if (c.Capture) return c;
			foreach (Control child in c.Controls)
			{
				Control found = Captured(child);
				if (found != null) return found;
			}
			return null;
		}

		public static IntPtr CreateCompatibleDC(IntPtr hdc)
		{
			DC dc = new DC();
			dc.Memory = true;
			return NewHandle(dc);
		}

		public static bool DeleteDC(IntPtr hdc)
		{
			return Free(hdc);
		}

		/// <summary>
		/// Reads the BITMAPINFO at bmi (header, then three masks for BI_BITFIELDS), allocates the
		/// pixels, zeroed, and returns them in bits.
		/// </summary>
		public static IntPtr CreateDIBSection(IntPtr hdc, byte* bmi, int usage, byte** bits, IntPtr hSection, int offset)
		{
			int* hdr = (int*)bmi;
			DIB d = new DIB();
			d.Width = hdr[1];
			d.BottomUp = hdr[2] > 0;
			d.Height = Math.Abs(hdr[2]);
			d.Bpp = *(short*)(bmi + 14);
			if (hdr[4] == 3)
				d.Masks = new uint[] { (uint)hdr[10], (uint)hdr[11], (uint)hdr[12] };
			else if (d.Bpp == 16)
				d.Masks = new uint[] { 0x7c00, 0x3e0, 0x1f };
			else
				d.Masks = new uint[] { 0xff0000, 0xff00, 0xff };
			d.Stride = (d.Width * d.Bpp + 31) / 32 * 4;
			int size = d.Stride * d.Height;
			d.Bits = Marshal.AllocHGlobal(size);
			for (int i = 0; i < size; i++) ((byte*)d.Bits)[i] = 0;
			*bits = (byte*)d.Bits;
			d.Handle = NewHandle(d);
			return d.Handle;
		}

		/// <summary>
		/// Selects a DIB into a memory DC and returns the one selected before (IntPtr.Zero at first).
		/// </summary>
		public static IntPtr SelectObject(IntPtr hdc, IntPtr obj)
		{
			DC dc = (DC)Target(hdc);
			DIB old = dc.Selected;
			dc.Selected = Target(obj) as DIB;
			return old == null ? IntPtr.Zero : old.Handle;
		}

		public static bool DeleteObject(IntPtr obj)
		{
			DIB d = Target(obj) as DIB;
			if (d != null) Marshal.FreeHGlobal(d.Bits);
			return Free(obj);
		}

		/// <summary>
		/// SRCCOPY from a window or screen DC into the DIB of a memory DC: the screen pixels at the
		/// source place are written in the DIB's format.
		/// </summary>
		public static bool BitBlt(IntPtr hdcDest, int x, int y, int w, int h, IntPtr hdcSrc, int sx, int sy, int rop)
		{
			DC dst = (DC)Target(hdcDest);
			DC src = (DC)Target(hdcSrc);
			if (rop != Constants.SRCCOPY || dst.Selected == null || src.Memory || w <= 0 || h <= 0) return false;
			Point origin = src.Window != null ? src.Window.PointToScreen(new Point(sx, sy)) : new Point(sx, sy);
			using (Bitmap shot = new Bitmap(w, h, PixelFormat.Format32bppArgb))
			{
				using (Graphics g = Graphics.FromImage(shot))
				{
					g.CopyFromScreen(origin, Point.Empty, new Size(w, h));
				}
				Put(dst.Selected, shot, x, y);
			}
			return true;
		}

		private static void Put(DIB d, Bitmap shot, int x, int y)
		{
			BitmapData data = shot.LockBits(new Rectangle(Point.Empty, shot.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			int bytes = d.Bpp / 8;
			try
			{
				for (int row = 0; row < shot.Height; row++)
				{
					int dy = y + row;
					if (dy < 0 || dy >= d.Height) continue;
					byte* line = (byte*)d.Bits + (d.BottomUp ? d.Height - 1 - dy : dy) * d.Stride;
					uint* px = (uint*)((byte*)data.Scan0 + row * data.Stride);
					for (int col = 0; col < shot.Width; col++)
					{
						int dx = x + col;
						if (dx < 0 || dx >= d.Width) continue;
						uint v = Channel(px[col] >> 16, d.Masks[0]) | Channel(px[col] >> 8, d.Masks[1]) | Channel(px[col], d.Masks[2]);
						for (int b = 0; b < bytes; b++) line[dx * bytes + b] = (byte)(v >> (8 * b));
					}
				}
			}
			finally
			{
				shot.UnlockBits(data);
			}
		}

		/// <summary>
		/// An 8-bit channel (low byte of c) cut to the bits of mask and moved to its place.
		/// </summary>
		private static uint Channel(uint c, uint mask)
		{
			if (mask == 0) return 0;
			int shift = 0, width = 0;
			while (((mask >> shift) & 1) == 0) shift++;
			while (((mask >> (shift + width)) & 1) == 1 && width < 8) width++;
			return ((c & 0xff) >> (8 - width)) << shift;
		}

		public static void CopyMemory(byte* dst, byte* src, int len)
		{
			Buffer.MemoryCopy(src, dst, len, len);
		}
	}
}
