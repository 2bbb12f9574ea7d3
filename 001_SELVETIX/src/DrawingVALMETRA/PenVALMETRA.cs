/*
 * Wraps a native GDI pen handle built from a colour, a dash style and a width, so drawing code can
 * pass hPen to native calls. Each change to Color, Dash or Width deletes the current handle and
 * creates a new one from the stored values. Dispose, or the finalizer, deletes the handle and sets
 * it to zero. All handle work happens under a lock on the pen object.
 */
using System;
using System.Drawing;
using OpenNETCF.Drawing;

namespace DrawingVALMETRA
{
    #region Pen  Presents a Pen for draw lines and borders for shapes

    public class PenVALMETRA : IDisposable
    {
        private Color color;
        /// <summary>
        /// Native pen handle; IntPtr.Zero marks a disposed pen.
        /// </summary>
        private IntPtr phPen = IntPtr.Zero;
        private Dash penStyle;
        private int width;

        /// <summary>
        /// Create a new PenVALMETRA object for line drawing
        /// </summary>
        public PenVALMETRA(Color color)
            : this(color, Dash.Solid)
        {
        }

        /// <summary>
        /// This overload always uses a solid style, while the Dash overload always uses width 1.
        /// </summary>
        public PenVALMETRA(Color color, int width)
        {
            this.color = color;
            this.penStyle = Dash.Solid;
            this.width = width;

            this.phPen = GDIPlus.CreatePen((int)penStyle, width, OpenNETCF.Drawing.ColorTranslator.ToWin32(color));
        }

        public PenVALMETRA(Color color, Dash style)
        {
            this.color = color;
            this.penStyle = style;
            this.width = 1;

            this.phPen = GDIPlus.CreatePen((int)style, width, OpenNETCF.Drawing.ColorTranslator.ToWin32(color));
        }

        /// <summary>
        /// Rebuilds the handle after a setter has stored a new value. The zero check means that
        /// after Dispose a setter only stores the value and creates no new handle. The nested lock
        /// taken by hPen is on the same object and thread, so it does not block.
        /// </summary>
        void ReFresh()
        {
            lock (this)
            {
                if (hPen != IntPtr.Zero)
                {
                    GDIPlus.DeleteObject(phPen);
                    phPen = GDIPlus.CreatePen((int)penStyle, width, OpenNETCF.Drawing.ColorTranslator.ToWin32(color));
                }
            }
        }

        /// <summary>
        /// Reads the handle under the same lock as ReFresh and Dispose, so the read never overlaps
        /// a replacement. The returned value can still be deleted later by a setter or by Dispose.
        /// </summary>
        public IntPtr hPen
        {
            get
            {
                IntPtr tmpRes;
                lock (this)
                {
                    tmpRes = phPen;
                }
                return tmpRes;
            }
        }


        public Color Color
        {
            set
            {
                this.color = value;
                ReFresh();
            }
            get
            {
                return this.color;
            }
        }
        public Dash Dash
        {
            set
            {
                this.penStyle = value;
                ReFresh();
            }
            get
            {
                return this.penStyle;
            }
        }
        public int Width
        {
            set
            {
                this.width = value;
                ReFresh();
            }
            get
            {
                return this.width;
            }
        }


        /// <summary>
        /// Runs only if Dispose was not called first, because Dispose suppresses finalization.
        /// </summary>
        ~PenVALMETRA()
        {
            Dispose();
        }
        


        #region IDisposable Members

        public void Dispose()
        {
            lock (this)
            {
                if (phPen != IntPtr.Zero)
                {
                    GDIPlus.DeleteObject(phPen);
                }
                // Zeroing the handle makes a second Dispose skip DeleteObject and stops later
                // setters from recreating the pen.
                phPen = IntPtr.Zero;
                GC.SuppressFinalize(this);
            }
        }

        #endregion
    }

    #endregion
}
