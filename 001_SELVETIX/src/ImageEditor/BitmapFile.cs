/*
 * Writes uncompressed BMP files, either from the pixels a window shows on screen or from an Image
 * read pixel by pixel. Both SaveToFile overloads build the info header, derive the file header and
 * image size from it, allocate one byte array of bfSize, write the headers into it through a
 * BinaryWriter and then fill the pixel data that follows at bfOffBits. The control overload gets
 * the pixels through GDI in CopyImageSource, the image overload encodes them itself; each ends by
 * writing the whole array to a newly created file.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace ImageEditor
{
	/// <summary>
	/// Summary description for BitmapFile.
	/// </summary>
	public class BitmapFile
	{
		/// <summary>
		/// Fields follow the BMP info header in order; Store writes them as 40 little-endian bytes.
		/// </summary>
		protected class BITMAPINFOHEADER 
		{
			const uint kBitmapInfoHeaderSize = 40;
			public uint biSize;
			public int biWidth;
			public int biHeight;
			public short biPlanes;
			public short biBitCount; 
			public uint biCompression;
			public uint biSizeImage;
			public int biXPelsPerMeter;
			public int biYPelsPerMeter;
			public uint biClrUsed;
			public uint biClrImportant;

			public BITMAPINFOHEADER(short bpp, int w, int h)
			{
				biSize = kBitmapInfoHeaderSize;
				biWidth = w;
				biHeight = h;
				biPlanes = 1;
				biBitCount = bpp;
				biCompression = 0;
				biSizeImage = 0;
				biXPelsPerMeter = 0;
				biYPelsPerMeter = 0;
				biClrUsed = 0;
				biClrImportant = 0;
			}

			/// <summary>
			/// With bFromDIB at 16 bpp the compression is written as 3 (bit fields) followed by the
			/// 5-5-5 red, green and blue masks, 52 bytes in all, the size of the buffer in
			/// CopyImageSource; the file form passes false and keeps compression 0.
			/// </summary>
			public void Store(BinaryWriter bw, bool bFromDIB)
			{
				bw.Write(biSize);
				bw.Write(biWidth);
				bw.Write(biHeight);
				bw.Write(biPlanes);
				bw.Write(biBitCount);
				if ((bFromDIB) && (biBitCount == 16))
					bw.Write((int)3); 
				else
					bw.Write(biCompression);
				bw.Write(biSizeImage);
				bw.Write(biXPelsPerMeter);
				bw.Write(biYPelsPerMeter);
				bw.Write(biClrUsed);
				bw.Write(biClrImportant);
				if ((bFromDIB) && (biBitCount == 16))
				{
					bw.Write((int)0x7c00);
					bw.Write((int)0x3e0);
					bw.Write((int)0x1f);
				}
			}
		}

		/// <summary>
		/// Store writes 14 bytes; bfOffBits of 54 places the pixels right after the two headers,
		/// since the file form of the info header has no masks.
		/// </summary>
		protected class BITMAPFILEHEADER
		{
			protected const ushort fBitmapFileDesignator  = 0x4d42; // "BM" as little endian word
			protected const uint fBitmapFileOffsetToData = 14 + 40;
	
			public uint sizeOfImageData;

			public ushort bfType;
			public uint bfSize;
			public short bfReserved1;
			public short bfReserved2;
			public uint bfOffBits;

			public BITMAPFILEHEADER(BITMAPINFOHEADER infoHdr)
			{
				bfType = fBitmapFileDesignator;
				bfOffBits = fBitmapFileOffsetToData;
				bfReserved1 = 0;
				bfReserved2 = 0;

				// A row takes whole 4-byte words, as in the DIB the pixels are copied from. Worked
				// example for 24 bpp and width 570: 1710 bytes give a row of 1712. At height 304,
				// sizeOfImageData is 520448.
				uint bypp = (uint)(infoHdr.biBitCount >> 3);
				uint alignedWidth = ((uint)infoHdr.biWidth * bypp + 3) & ~3u;

				sizeOfImageData = (uint)((int)alignedWidth * infoHdr.biHeight);

				bfSize = bfOffBits + sizeOfImageData;
			}

			public void Store(BinaryWriter bw)
			{
				bw.Write(bfType);
				bw.Write(bfSize);
				bw.Write(bfReserved1);
				bw.Write(bfReserved2);
				bw.Write(bfOffBits);
			}
		}


		/// <summary>
		/// Copies the top-left width x height of the window into bytes at bfOffBits: a DIB section
		/// is built from the masked header, the window is blitted into it and sizeOfImageData bytes
		/// are copied out. A positive height makes the DIB bottom-up with 4-byte rows, the layout
		/// the file needs. Always returns true.
		/// </summary>
		protected unsafe static bool CopyImageSource(IntPtr hwnd, byte[] bytes, BITMAPFILEHEADER fileHdr, BITMAPINFOHEADER infoHdr)
		{
			IntPtr hWndScreenDC = Windows.GetDC(hwnd);
			IntPtr hInScreenDC = Windows.CreateCompatibleDC(hWndScreenDC);


			byte[] mi = new byte[52];

			MemoryStream dim = new MemoryStream(mi);
			BinaryWriter dib = new BinaryWriter(dim);
			infoHdr.Store(dib, true);

			try
			{
				// Both arrays are pinned so their addresses can be handed to GDI and to
				// CopyMemory.
				fixed(byte* pMi = &mi[0], pBits = &bytes[fileHdr.bfOffBits])
				{
					byte* bits_tmp;
					IntPtr hResBitmap = Windows.CreateDIBSection(hWndScreenDC, pMi, 0, &bits_tmp, IntPtr.Zero, 0);
					IntPtr hOldPen = Windows.SelectObject (hInScreenDC, hResBitmap);

					Windows.BitBlt(hInScreenDC, 0, 0, infoHdr.biWidth, infoHdr.biHeight, hWndScreenDC, 0, 0, Constants.SRCCOPY);			

					// CopyMemory takes the target first, so the DIB bits go into the file buffer.
					Windows.CopyMemory(pBits, bits_tmp, (int)fileHdr.sizeOfImageData);

					Windows.SelectObject (hInScreenDC, hOldPen);
					Windows.DeleteObject(hResBitmap);			
				}
			}
			finally
			{
				dib.Close();
				dim.Close();
			}

			Windows.DeleteDC(hInScreenDC);
			Windows.ReleaseDC(hwnd, hWndScreenDC);

			return true;
		}

		public static bool SaveToFile(Control cont, string fileName, short bpp, int width, int height, bool WithDialogs)
		{
			BinaryWriter	bw = null;
			MemoryStream	ms = null;
			FileStream		fs = null;

			try
			{
				BITMAPINFOHEADER infoHdr = new BITMAPINFOHEADER(bpp, width, height);
				BITMAPFILEHEADER fileHdr = new BITMAPFILEHEADER(infoHdr);

				byte[] bytes = new byte[fileHdr.bfSize];

				ms = new MemoryStream(bytes);
				bw = new BinaryWriter(ms);

				fileHdr.Store(bw);
				infoHdr.Store(bw, false);

				// Capture is set briefly so GetCapture yields this control's window handle, then
				// restored.
				bool oldp = cont.Capture;
				cont.Capture = true;
				IntPtr hwnd = Windows.GetCapture();
				cont.Capture = oldp;

				if (!CopyImageSource(hwnd, bytes, fileHdr, infoHdr))
					return false;

				// The info box is shown only while the file itself is written.
				if (WithDialogs)
				{
					SELVETIX.MainForm.MForm.InfoBox.Show(SELVETIX.Variables.Constants_Enums.WaitBitmapSaveCaption,SELVETIX.Variables.Constants_Enums.WaitBitmapSaveText);
					SELVETIX.MainForm.MForm.InfoBox.Refresh();
				}

				// File.Create replaces an existing file of that name.
				fs = System.IO.File.Create(fileName);
				fs.Write(bytes, 0, (int)fileHdr.bfSize);

				if (WithDialogs)
				{
					SELVETIX.MainForm.MForm.InfoBox.Hide();
					SELVETIX.MainForm.MForm.InfoBox.Refresh();
				}
			}
			finally
			{
				if (fs != null) fs.Close();
				if (bw != null) bw.Close();
				if (ms != null) ms.Close();
			}
			return true;
		}

		/// <summary>
		/// The image has to be a Bitmap, since the cast below fails otherwise; only bpp 16 takes
		/// the 5-5-5 path, every other value writes blue, green and red bytes.
		/// </summary>
		public static bool SaveToFile(Image image, string fileName, short bpp)
		{
			BinaryWriter	bw = null;
			MemoryStream	ms = null;
			FileStream		fs = null;

			try
			{
				BITMAPINFOHEADER infoHdr = new BITMAPINFOHEADER(bpp, image.Width, image.Height);
				BITMAPFILEHEADER fileHdr = new BITMAPFILEHEADER(infoHdr);

				byte[] bytes = new byte[fileHdr.bfSize];

				ms = new MemoryStream(bytes);
				bw = new BinaryWriter(ms);

				fileHdr.Store(bw);
				infoHdr.Store(bw, false);

				Bitmap bmp = (Bitmap)image;
				// Rows are written bottom to top because a positive biHeight means bottom-up.
				// Each row is padded with zeros to whole 4-byte words, as the file header counts it.
				for (int y = image.Height - 1; y >= 0; y--)
				{
					for (int x = 0; x < image.Width; x++)
					{
						int val = bmp.GetPixel(x, y).ToArgb();
						uint R = (uint) (byte) ((val & 0xFF0000) >> 0x10);
						uint G = (uint) (byte) ((val & 0x00FF00) >> 0x08);
						uint B = (uint) (byte) ((val & 0x0000FF) >> 0x00);
						// Each channel keeps its top 5 bits: pure red 255 becomes 31 and the pixel
						// 0x7C00.
						if (bpp == 16) 
						{
							R >>= 3; G >>= 3; B >>= 3;
							ushort pixel = (ushort) ((R << 10) | (G << 5) | B);
							bw.Write(pixel);
						}
						else
						{
							bw.Write((byte)B);
							bw.Write((byte)G);
							bw.Write((byte)R);
						}
					}
					// Example: width 570 at 24 bpp gives 1710 bytes, so 2 zero bytes follow; at 16
					// bpp its 1140 bytes need none.
					bw.Write(new byte[(4 - image.Width * (bpp >> 3) % 4) % 4]);
				}

				fs = System.IO.File.Create(fileName);
				fs.Write(bytes, 0, (int)fileHdr.bfSize);
			}
			finally
			{
				if (fs != null) fs.Close();
				if (bw != null) bw.Close();
				if (ms != null) ms.Close();
			}
			return true;
		}
	}
}
