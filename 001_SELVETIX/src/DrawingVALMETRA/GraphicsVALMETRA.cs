using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;
using OpenNETCF.Drawing;

namespace DrawingVALMETRA
{
    #region Graphics  The drawing surface of a control: screens, menu and visual components

    /// <summary>
    /// Drawing surface of a control, over System.Drawing. The picture lives in a bitmap the size of
    /// the control, so the screen threads can draw at any time and CopyGraphics can move it. What is
    /// drawn reaches the window at once on the control's own thread, and through BeginInvoke from
    /// other threads. A repaint of the control shows the picture again, unless the control's own
    /// Paint has just drawn it. Colours are drawn without alpha, as GDI does.
    /// </summary>
    public class GraphicsVALMETRA : IDisposable
    {
        // Pointer triangles: height and half width of the base, in pixels.
        private const int TRHeight = 8;
        private const int TRHalf = 4;

        private Control control;
        private Bitmap image;
        private Graphics g;
        private StringFormat format;
        // Drawn into the bitmap but not yet shown on the window.
        private Rectangle dirty = Rectangle.Empty;
        private bool showPending;
        // Set when the control's thread has put a drawing on the window, as its Paint does;
        // cleared at the end of a Paint and when the thread's message queue goes idle.
        private bool drawnOnOwnThread;

        public static GraphicsVALMETRA FromControl(Control c)
        {
            return new GraphicsVALMETRA(c);
        }

        private GraphicsVALMETRA(Control c)
        {
            control = c;
            format = new StringFormat(StringFormat.GenericTypographic);
            format.FormatFlags = StringFormatFlags.NoWrap;
            format.Trimming = StringTrimming.None;
            SetImage(new Bitmap(Math.Max(1, c.ClientSize.Width), Math.Max(1, c.ClientSize.Height), PixelFormat.Format32bppArgb));
            c.Paint += new PaintEventHandler(OnPaint);
            c.Resize += new EventHandler(OnResize);
            c.Disposed += new EventHandler(OnControlDisposed);
            Application.Idle += new EventHandler(OnIdle);
        }

        private void OnControlDisposed(object sender, EventArgs e)
        {
            Dispose();
        }

        private void SetImage(Bitmap bmp)
        {
            image = bmp;
            g = Graphics.FromImage(bmp);
            // As a window's DC, the picture starts in the control's background colour.
            g.Clear(Opaque(control.BackColor));
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            g.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
        }

        private static Color Opaque(Color c)
        {
            return Color.FromArgb(255, c);
        }

        private static Pen NewPen(PenVALMETRA pen)
        {
            Pen p = new Pen(Opaque(pen.Color), pen.Width);
            if (pen.Dash == Dash.Dash)
            {
                p.DashStyle = DashStyle.Dash;
            }
            return p;
        }

        /// <summary>
        /// Shows the changed area now on the control's thread, or asks that thread to show it.
        /// </summary>
        private void Changed(Rectangle r)
        {
            dirty = dirty.IsEmpty ? r : Rectangle.Union(dirty, r);
            if (!control.IsHandleCreated || control.IsDisposed)
            {
                // Not on the screen yet: the first Paint shows it.
                return;
            }
            if (!control.InvokeRequired)
            {
                if (Present())
                {
                    drawnOnOwnThread = true;
                }
            }
            else if (!showPending)
            {
                showPending = true;
                control.BeginInvoke(new MethodInvoker(delegate { Present(); }));
            }
        }

        /// <summary>
        /// Puts the changed area on the window; false when the window does not show it now, and
        /// the next Paint shows it then.
        /// </summary>
        private bool Present()
        {
            lock (this)
            {
                showPending = false;
                if (g == null || dirty.IsEmpty)
                {
                    return false;
                }
                Rectangle r = dirty;
                dirty = Rectangle.Empty;
                if (!control.IsHandleCreated || !control.Visible)
                {
                    return false;
                }
                using (Graphics wg = control.CreateGraphics())
                {
                    wg.InterpolationMode = InterpolationMode.NearestNeighbor;
                    wg.DrawImage(image, r, r, GraphicsUnit.Pixel);
                }
                return true;
            }
        }

        private void OnPaint(object sender, PaintEventArgs e)
        {
            lock (this)
            {
                if (g != null && !drawnOnOwnThread)
                {
                    e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                    e.Graphics.DrawImage(image, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
                }
                drawnOnOwnThread = false;
            }
        }

        private void OnIdle(object sender, EventArgs e)
        {
            drawnOnOwnThread = false;
        }

        /// <summary>
        /// A control that grows keeps its picture and gets room for the new part.
        /// </summary>
        private void OnResize(object sender, EventArgs e)
        {
            lock (this)
            {
                Size s = control.ClientSize;
                if (g == null || (s.Width <= image.Width && s.Height <= image.Height))
                {
                    return;
                }
                Bitmap old = image;
                g.Dispose();
                SetImage(new Bitmap(Math.Max(s.Width, old.Width), Math.Max(s.Height, old.Height), PixelFormat.Format32bppArgb));
                g.DrawImage(old, new Rectangle(Point.Empty, old.Size), new Rectangle(Point.Empty, old.Size), GraphicsUnit.Pixel);
                old.Dispose();
            }
        }

        private static Rectangle Bounds(Point[] p, int grow)
        {
            int x1 = p[0].X, y1 = p[0].Y, x2 = x1, y2 = y1;
            foreach (Point pt in p)
            {
                x1 = Math.Min(x1, pt.X); y1 = Math.Min(y1, pt.Y);
                x2 = Math.Max(x2, pt.X); y2 = Math.Max(y2, pt.Y);
            }
            return Rectangle.FromLTRB(x1 - grow, y1 - grow, x2 + grow + 1, y2 + grow + 1);
        }

        public void DrawLine(PenVALMETRA pen, int x1, int y1, int x2, int y2)
        {
            lock (this)
            {
                if (g == null) return;
                using (Pen p = NewPen(pen))
                {
                    g.DrawLine(p, x1, y1, x2, y2);
                }
                Changed(Bounds(new Point[] { new Point(x1, y1), new Point(x2, y2) }, pen.Width));
            }
        }

        /// <summary>
        /// Align 0 draws as given; any other value swaps x and y, which turns a vertical chart's
        /// coordinates into the horizontal chart's.
        /// </summary>
        public void DrawLine(PenVALMETRA pen, int x1, int y1, int x2, int y2, int align)
        {
            if (align == 0)
            {
                DrawLine(pen, x1, y1, x2, y2);
            }
            else
            {
                DrawLine(pen, y1, x1, y2, x2);
            }
        }

        /// <summary>
        /// The text starts at the top left corner of rect, on one line, and is cut at its edges. A
        /// font Angle turns it counterclockwise about that corner, in degrees.
        /// </summary>
        public void DrawString(string s, FontEx font, Color color, Rectangle rect)
        {
            lock (this)
            {
                if (g == null) return;
                Point[] corners = { rect.Location, new Point(rect.Right, rect.Top), new Point(rect.Left, rect.Bottom), new Point(rect.Right, rect.Bottom) };
                using (SolidBrush b = new SolidBrush(Opaque(color)))
                {
                    if (font.Angle % 360 == 0)
                    {
                        g.DrawString(s, font.Font, b, rect, format);
                    }
                    else
                    {
                        g.TranslateTransform(rect.X, rect.Y);
                        g.RotateTransform(-font.Angle);
                        g.DrawString(s, font.Font, b, new Rectangle(0, 0, rect.Width, rect.Height), format);
                        g.ResetTransform();
                        using (Matrix m = new Matrix())
                        {
                            m.Translate(rect.X, rect.Y);
                            m.Rotate(-font.Angle);
                            corners = new Point[] { Point.Empty, new Point(rect.Width, 0), new Point(0, rect.Height), new Point(rect.Width, rect.Height) };
                            m.TransformPoints(corners);
                        }
                    }
                }
                Changed(Bounds(corners, 1));
            }
        }

        public void FillRectangle(Color color, Rectangle rect)
        {
            lock (this)
            {
                if (g == null) return;
                using (SolidBrush b = new SolidBrush(Opaque(color)))
                {
                    g.FillRectangle(b, rect);
                }
                Changed(rect);
            }
        }

        public void FillEllipse(Color color, Rectangle rect)
        {
            lock (this)
            {
                if (g == null) return;
                using (SolidBrush b = new SolidBrush(Opaque(color)))
                {
                    g.FillEllipse(b, rect);
                }
                Changed(rect);
            }
        }

        public void DrawRectangle(PenVALMETRA pen, Rectangle rect)
        {
            DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// As GDI's Rectangle: the frame covers w by h pixels from (x, y), the inside is left as it is.
        /// </summary>
        public void DrawRectangle(PenVALMETRA pen, int x, int y, int w, int h)
        {
            lock (this)
            {
                if (g == null) return;
                using (Pen p = NewPen(pen))
                {
                    g.DrawRectangle(p, x, y, w - 1, h - 1);
                }
                Rectangle r = new Rectangle(x, y, w, h);
                r.Inflate(pen.Width, pen.Width);
                Changed(r);
            }
        }

        /// <summary>
        /// The pen head of a chart: a wedge w wide whose tip is at (x, y) and whose back lies h away
        /// from the paper, up for align 0 (vertical chart) and, with x and y swapped, right for the
        /// horizontal chart. Drawn in the pen's colour; ErasePen draws it in the paper colour.
        /// </summary>
        public void DrawPen(PenVALMETRA pen, int x, int y, int w, int h, byte align)
        {
            int back = align == 0 ? y - h : y + h;
            Point[] p = { new Point(x, y), new Point(x - w / 2, back), new Point(x + w / 2, back) };
            if (align != 0)
            {
                for (int i = 0; i < p.Length; i++)
                {
                    p[i] = new Point(p[i].Y, p[i].X);
                }
            }
            Polygon(p, pen.Color, 1);
        }

        /// <summary>
        /// A pointer triangle with its tip at (x, y). dir: 1 points right, 2 up, 3 down.
        /// mode: 1 fills it, 2 draws its outline (drawn after a fill, as a border).
        /// </summary>
        public void TRPointer(int x, int y, Color color, int dir, int mode)
        {
            Point[] p;
            switch (dir)
            {
                case 2:
                    p = new Point[] { new Point(x, y), new Point(x - TRHalf, y + TRHeight), new Point(x + TRHalf, y + TRHeight) };
                    break;
                case 3:
                    p = new Point[] { new Point(x, y), new Point(x - TRHalf, y - TRHeight), new Point(x + TRHalf, y - TRHeight) };
                    break;
                default:
                    p = new Point[] { new Point(x, y), new Point(x - TRHeight, y - TRHalf), new Point(x - TRHeight, y + TRHalf) };
                    break;
            }
            Polygon(p, color, mode);
        }

        /// <summary>
        /// The mark of a menu item, in the item's picture place that starts at x, centred on y:
        /// the pointer of TRPointer with its back on x.
        /// </summary>
        public void TRMenuPointer(int x, int y, Color color, int dir, int mode)
        {
            TRPointer(x + TRHeight, y, color, dir, mode);
        }

        private void Polygon(Point[] p, Color color, int mode)
        {
            lock (this)
            {
                if (g == null) return;
                if (mode == 1)
                {
                    using (SolidBrush b = new SolidBrush(Opaque(color)))
                    {
                        g.FillPolygon(b, p);
                    }
                }
                // A fill gets its edge too, so it covers the same pixels as the outline.
                using (Pen pen = new Pen(Opaque(color)))
                {
                    g.DrawPolygon(pen, p);
                }
                Changed(Bounds(p, 1));
            }
        }

        /// <summary>
        /// As BitBlt, target first: copies w by h pixels at (x, y) of src to (destX, destY) here; the areas may
        /// overlap, which is how the charts move their paper by one row.
        /// </summary>
        public void CopyGraphics(GraphicsVALMETRA src, int destX, int destY, int w, int h, int x, int y)
        {
            lock (this)
            {
                lock (src)
                {
                    if (g == null || src.g == null) return;
                    Rectangle from = Rectangle.Intersect(new Rectangle(x, y, w, h), new Rectangle(Point.Empty, src.image.Size));
                    if (from.Width <= 0 || from.Height <= 0) return;
                    Rectangle to = new Rectangle(destX + from.X - x, destY + from.Y - y, from.Width, from.Height);
                    using (Bitmap part = src.image.Clone(from, PixelFormat.Format32bppArgb))
                    {
                        g.CompositingMode = CompositingMode.SourceCopy;
                        g.DrawImage(part, to, new Rectangle(Point.Empty, from.Size), GraphicsUnit.Pixel);
                        g.CompositingMode = CompositingMode.SourceOver;
                    }
                    Changed(to);
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            lock (this)
            {
                if (g == null) return;
                control.Paint -= new PaintEventHandler(OnPaint);
                control.Resize -= new EventHandler(OnResize);
                control.Disposed -= new EventHandler(OnControlDisposed);
                Application.Idle -= new EventHandler(OnIdle);
                g.Dispose();
                g = null;
                image.Dispose();
                format.Dispose();
            }
        }

        #endregion
    }

    #endregion
}
