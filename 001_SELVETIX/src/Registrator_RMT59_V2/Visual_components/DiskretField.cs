/*
 * A bordered control shows one boolean state, either as a colored ellipse or, in TextMode, as a
 * filled rectangle with a label, and can show an error text in place of the state. Drawing goes
 * through a GraphicsVALMETRA surface that is created at the first Paint; until then the Value and
 * ErrorStr setters only store the field. Each Paint recomputes the inner rectangle and font from
 * the client size, draws the border, and redraws either the error text or the value. SetValue
 * redraws only when something changed, and a non-empty error takes precedence over the state.
 */
namespace Registrator_RMT59_V2.Visual_components
{
	#region
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
    using OpenNETCF.Drawing;
    using DrawingVALMETRA;
	#endregion

    public class DiskretField : BasePMTcomponent
	{
		private System.ComponentModel.IContainer components;

        private DrawingVALMETRA.GraphicsVALMETRA Table;
        private OpenNETCF.Drawing.FontEx ChanValFont;
        /// <summary>
        /// The inner drawing area, recomputed on each Paint. For a 100x30 client with BorderWidth
        /// 2, it is x=5, y=2, width 100-6-4=90 and height 30-4=26.
        /// </summary>
        private System.Drawing.Rectangle DrawRect;

        public Color BorderColor = Color.Brown;
        /// <summary>
        /// The border color used by the last Paint. While Selected, it alternates between
        /// BorderColor and BackColor on each paint, so repeated repaints make the border blink.
        /// </summary>
        private Color tmpColor = Color.Black;
        public int BorderWidth = 2;
        public FontStyle Font_Style = FontStyle.Bold;
        public Color FontColor = Color.Black;

        /// <summary>
        /// Chooses between a filled rectangle with text (true) and a plain ellipse (false). Str0
        /// and Col0 represent false; Str1 and Col1 represent true.
        /// </summary>
        public bool TextMode = false;
        public String Str0 = "выкл.";
        public String Str1 = "вкл.";
        public Color Col0 = Color.LimeGreen;
        public Color Col1 = Color.Red;

        private bool pValue = false;
        private string pErrorStr = "";
        /// <summary>
        /// Setting this draws the text on a BackColor fill without changing pValue, and draws
        /// nothing before the first Paint.
        /// </summary>
        public String ErrorStr
        {
            get
            {
                return pErrorStr;
            }
            set
            {
                pErrorStr = value;
                if (Table != null)
                {
                    Table.FillRectangle(this.BackColor, DrawRect);
                    Table.DrawString(pErrorStr, ChanValFont, FontColor, DrawRect);
                };
            }
        }

        public bool Value
        {
            get
            {
                return pValue;
            }
            set
            {
                pValue = value;

                if (Table == null)
                {
                    return;
                }

                Color DrawColor;

                if (pValue)
                {
                    DrawColor = Col1;
                }
                else
                {
                    DrawColor = Col0;
                }

                if (TextMode)
                {
                    string str;
                    if (pValue)
                    {
                        str = Str1;
                    }
                    else
                    {
                        str = Str0;
                    }

                    Table.FillRectangle(DrawColor, DrawRect);
                    Table.DrawString( str, ChanValFont, FontColor, DrawRect);
                }
                else
                {
                    Table.FillEllipse(DrawColor, DrawRect);
                }
            }
        }

        /// <summary>
        /// Comparing the incoming value and error to the stored ones avoids redrawing unchanged
        /// data. Both fields are stored first, so a later Paint redraws the same content.
        /// </summary>
        public void SetValue(bool value, string Err)
        {
            if ((pErrorStr != Err) || (pValue != value))
            {
                pValue = value;
                pErrorStr = Err;

                // An empty string means there is no error; only then is the boolean state drawn.
                if (Err != "")
                {
                    ErrorStr = Err;
                }
                else
                {
                    Value = value;
                }
            }
        }

		public DiskretField()
		{			
			this.Type = ComponentType.DiskrField;

			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// DiskretField
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Name = "DiskretField";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.DiskretField_Paint);
			this.ResumeLayout(false);
		}

		#endregion

        private void DiskretField_Paint(object sender, PaintEventArgs e)
        {
            DrawRect = new Rectangle(5,
                BorderWidth,
                this.ClientRectangle.Width - 6 - (BorderWidth << 1),
                this.ClientRectangle.Height - (BorderWidth << 1));

            // The font size is 55% of the client height; for example, 30 pixels gives 16.5.
            ChanValFont = new OpenNETCF.Drawing.FontEx(
                "GenericSansSerif",
                (float)(this.ClientRectangle.Height * 0.55),
                Font_Style);

            if (Table == null)
            {
                Table = DrawingVALMETRA.GraphicsVALMETRA.FromControl(this);
            };

            if (Selected)
            {
                if (tmpColor == BorderColor)
                {
                    tmpColor = this.BackColor;
                }
                else
                {
                    tmpColor = BorderColor;
                }
            }
            else
            {
                tmpColor = BorderColor;
            }

            PenVALMETRA BorderPen = new PenVALMETRA(tmpColor, 1);

            {
                int i;
                // Concentric one-pixel rectangles, each inset one pixel from the previous, build a
                // border BorderWidth pixels thick.
                for (i = 0; i < BorderWidth; i++)
                {
                    // подрамник
                    Table.DrawRectangle(BorderPen, i, i,
                        this.ClientRectangle.Width - (i << 1),
                        this.ClientRectangle.Height - (i << 1));
                };
            }

            BorderPen.Dispose();
            BorderPen = null;

            // The content is redrawn after the border so that it follows the same error-over-value
            // rule as SetValue.
            if (pErrorStr != "")
            {
                ErrorStr = pErrorStr;
            }
            else
            {
                Value = pValue;
            }
        }
	}
}
