namespace Registrator_RMT59_V2.Visual_components
{
	#region
	using System;
	using System.Drawing;
	using System.Windows.Forms;
    using OpenNETCF.Drawing;
    using DrawingVALMETRA;
	#endregion

    /// <summary>
    /// Bar graph of a pen's value between MinDiap and MaxDiap, in the colour of the pen's state,
    /// framed in FontColor.
    /// The bar grows from the side that Orientation names towards the other. ShowValue writes the
    /// value with its units above the bar (or a non-empty text, the pen's error, instead of it);
    /// ShowRuler draws a scale of ten divisions beside the bar.
    /// </summary>
    public class GistbarField : BasePMTcomponent
	{
        private const int RulerWidth = 6;
        private const int Divisions = 10;

        private GraphicsVALMETRA Table;
        private FontEx ChanValFont;
        private Rectangle TextRect;
        private Rectangle BarRect;

        public Color BorderColor = Color.Brown;
        private Color tmpColor = Color.Black;
        public int BorderWidth = 2;
        public FontStyle Font_Style = FontStyle.Bold;
        public Color FontColor = Color.Black;
        public byte FontSize = 8;
        public byte Precision = 1;
        public bool ShowValue = true;
        public bool ShowRuler = true;
        public OrientationEnum Orientation = OrientationEnum.VerticalUp;
        public double MinDiap = 0;
        public double MaxDiap = 100;
        public string Units = "";

        private double pValue = 0;
        private string pText = "";
        private Color pColor = Color.White;

		public GistbarField()
		{
			this.Type = ComponentType.GistogrammField;
			this.Paint += new PaintEventHandler(this.GistbarField_Paint);
		}

        public void SetValue(double value, string text, Color color)
        {
            // Redraws only on a change.
            if ((pValue != value) || (pText != text) || (pColor != color))
            {
                pValue = value;
                pText = text;
                pColor = color;
                DrawValue();
            }
        }

        private bool Vertical
        {
            get { return Orientation == OrientationEnum.VerticalDown || Orientation == OrientationEnum.VerticalUp; }
        }

        private void DrawValue()
        {
            // Before the first paint there is no surface: the value is drawn at paint time.
            if (Table == null)
            {
                return;
            }
            // The part of the range that the value fills, 0 to 1; an error leaves the bar empty.
            double part = 0;
            if (pText == "" && MaxDiap != MinDiap)
            {
                part = Math.Max(0, Math.Min(1, (pValue - MinDiap) / (MaxDiap - MinDiap)));
            }
            int len = (int)Math.Round(part * (Vertical ? BarRect.Height : BarRect.Width));
            Rectangle fill;
            switch (Orientation)
            {
                case OrientationEnum.VerticalDown:
                    fill = new Rectangle(BarRect.X, BarRect.Y, BarRect.Width, len);
                    break;
                case OrientationEnum.VerticalUp:
                    fill = new Rectangle(BarRect.X, BarRect.Bottom - len, BarRect.Width, len);
                    break;
                case OrientationEnum.HorizontalLeft:
                    fill = new Rectangle(BarRect.Right - len, BarRect.Y, len, BarRect.Height);
                    break;
                default:
                    fill = new Rectangle(BarRect.X, BarRect.Y, len, BarRect.Height);
                    break;
            }
            Table.FillRectangle(this.BackColor, BarRect);
            Table.FillRectangle(pColor, fill);
            if (len > 0)
            {
                // Framed, so a bar in the background colour (the white base colour) still shows.
                using (PenVALMETRA frame = new PenVALMETRA(FontColor, 1))
                {
                    Table.DrawRectangle(frame, fill);
                }
            }

            string str = pText;
            if (pText == "")
            {
                str = pValue.ToString("F" + Precision.ToString()) + " " + Units;
            }
            if (ShowValue)
            {
                Table.FillRectangle(this.BackColor, TextRect);
                Table.DrawString(str, ChanValFont, FontColor, TextRect);
            }
            else if (pText != "")
            {
                Table.DrawString(str, ChanValFont, FontColor, BarRect);
            }
        }

        private void GistbarField_Paint(object sender, PaintEventArgs e)
        {
            Rectangle inner = new Rectangle(BorderWidth + 1,
                BorderWidth + 1,
                this.ClientRectangle.Width - (BorderWidth << 1) - 2,
                this.ClientRectangle.Height - (BorderWidth << 1) - 2);

            // The text line is about 1.6 font sizes high, in pixels.
            int textHeight = ShowValue ? FontSize * 8 / 5 + 2 : 0;
            TextRect = new Rectangle(inner.X, inner.Y, inner.Width, textHeight);
            BarRect = new Rectangle(inner.X, inner.Y + textHeight, inner.Width, inner.Height - textHeight);
            Rectangle RulerRect = Rectangle.Empty;
            if (ShowRuler)
            {
                if (Vertical)
                {
                    RulerRect = new Rectangle(BarRect.X, BarRect.Y, RulerWidth, BarRect.Height);
                    BarRect = new Rectangle(BarRect.X + RulerWidth + 1, BarRect.Y, BarRect.Width - RulerWidth - 1, BarRect.Height);
                }
                else
                {
                    RulerRect = new Rectangle(BarRect.X, BarRect.Bottom - RulerWidth, BarRect.Width, RulerWidth);
                    BarRect = new Rectangle(BarRect.X, BarRect.Y, BarRect.Width, BarRect.Height - RulerWidth - 1);
                }
            }

            if (ChanValFont != null)
            {
                ChanValFont.Dispose();
            }
            ChanValFont = new FontEx("GenericSansSerif", FontSize, Font_Style);

            if (Table == null)
            {
                Table = GraphicsVALMETRA.FromControl(this);
            }

            // While selected, each paint swaps the border between BorderColor and BackColor.
            if (Selected && tmpColor == BorderColor)
            {
                tmpColor = this.BackColor;
            }
            else
            {
                tmpColor = BorderColor;
            }

            PenVALMETRA pen = new PenVALMETRA(tmpColor, 1);
            for (int i = 0; i < BorderWidth; i++)
            {
                Table.DrawRectangle(pen, i, i,
                    this.ClientRectangle.Width - (i << 1),
                    this.ClientRectangle.Height - (i << 1));
            }
            pen.Color = FontColor;
            if (ShowRuler)
            {
                Table.FillRectangle(this.BackColor, RulerRect);
                // Ticks at every division, the ends and the middle twice as long.
                for (int i = 0; i <= Divisions; i++)
                {
                    int tick = (i % (Divisions / 2) == 0) ? RulerWidth : RulerWidth / 2;
                    if (Vertical)
                    {
                        int y = RulerRect.Bottom - 1 - i * (RulerRect.Height - 1) / Divisions;
                        Table.DrawLine(pen, RulerRect.Right - tick, y, RulerRect.Right - 1, y);
                    }
                    else
                    {
                        int x = RulerRect.X + i * (RulerRect.Width - 1) / Divisions;
                        Table.DrawLine(pen, x, RulerRect.Y, x, RulerRect.Y + tick - 1);
                    }
                }
            }
            pen.Dispose();

            DrawValue();
        }
	}
}
