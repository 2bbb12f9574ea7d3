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
    /// Shows a pen's value, rounded to Precision and followed by its units, on the colour of the
    /// pen's state. A non-empty text (the pen's error) is shown instead of the value. With DataType
    /// other than 0 (not a number) the text is shown, which the mnemo gives as the channel name.
    /// </summary>
    public class DigitalField : BasePMTcomponent
	{
        private GraphicsVALMETRA Table;
        private FontEx ChanValFont;
        private Rectangle DrawRect;

        public Color BorderColor = Color.Brown;
        private Color tmpColor = Color.Black;
        public int BorderWidth = 2;
        public FontStyle Font_Style = FontStyle.Bold;
        public Color FontColor = Color.Black;
        public byte Precision = 2;
        public int DataType = 0;
        public string Units = "";

        private double pValue = 0;
        private string pText = "";
        private Color pColor = Color.White;

		public DigitalField()
		{
			this.Type = ComponentType.DigitalField;
			this.Paint += new PaintEventHandler(this.DigitalField_Paint);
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

        private void DrawValue()
        {
            // Before the first paint there is no surface: the value is drawn at paint time.
            if (Table == null)
            {
                return;
            }
            string str = pText;
            if (DataType == 0 && pText == "")
            {
                str = pValue.ToString("F" + Precision.ToString()) + " " + Units;
            }
            Table.FillRectangle(pColor, DrawRect);
            Table.DrawString(str, ChanValFont, FontColor, DrawRect);
        }

        private void DigitalField_Paint(object sender, PaintEventArgs e)
        {
            DrawRect = new Rectangle(BorderWidth,
                BorderWidth,
                this.ClientRectangle.Width - (BorderWidth << 1),
                this.ClientRectangle.Height - (BorderWidth << 1));

            // As in DiskretField, the font height is 55% of the control height.
            if (ChanValFont != null)
            {
                ChanValFont.Dispose();
            }
            ChanValFont = new FontEx("GenericSansSerif", (float)(this.ClientRectangle.Height * 0.55), Font_Style);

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

            PenVALMETRA BorderPen = new PenVALMETRA(tmpColor, 1);
            for (int i = 0; i < BorderWidth; i++)
            {
                Table.DrawRectangle(BorderPen, i, i,
                    this.ClientRectangle.Width - (i << 1),
                    this.ClientRectangle.Height - (i << 1));
            }
            BorderPen.Dispose();

            DrawValue();
        }
	}
}
