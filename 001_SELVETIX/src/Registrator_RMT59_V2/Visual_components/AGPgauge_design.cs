/*
 * Designer part of the gauge: sets DPI autoscaling and wires AGPgauge_Paint to Paint, so all
 * drawing happens there. Dispose releases components.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SELVETIX.Variables;


namespace Registrator_RMT59_V2.Visual_components
{
    public partial class AGPgauge
    {
        private IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Name = "AGPgauge";
            this.Paint += new PaintEventHandler(this.AGPgauge_Paint);
            this.ResumeLayout(false);
        }
    }
}
