// The drawing surface of the screens: a line and a text drawn through GraphicsVALMETRA land in the
// control's picture (read back through the control's paint), and CopyGraphics moves the picture as
// the chart moves its paper.
using System.Drawing;
using System.Windows.Forms;
using DrawingVALMETRA;
using OpenNETCF.Drawing;
using Xunit;

public class GraphicsTests
{
    [Fact]
    public void LineAndTextLandInThePictureAndMove()
    {
        using (Control c = new Control())
        using (PenVALMETRA pen = new PenVALMETRA(Color.Red, 1))
        using (FontEx font = new FontEx("GenericSansSerif", 10, FontStyle.Bold))
        {
            c.Size = new Size(120, 40);
            GraphicsVALMETRA g = GraphicsVALMETRA.FromControl(c);
            g.FillRectangle(Color.White, new Rectangle(0, 0, 120, 40));
            g.DrawLine(pen, 10, 5, 100, 5);
            g.DrawString("Экран 12", font, Color.Blue, new Rectangle(10, 15, 100, 20));
            g.CopyGraphics(g, 0, 1, 120, 39, 0, 0);

            Bitmap bmp = new Bitmap(120, 40);
            c.DrawToBitmap(bmp, new Rectangle(0, 0, 120, 40));
            Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(50, 5).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(50, 6).ToArgb());
            int inText = 0, outside = 0;
            for (int x = 0; x < 120; x++)
                for (int y = 0; y < 40; y++)
                {
                    Color p = bmp.GetPixel(x, y);
                    if (p.B > 200 && p.R < 80 && p.G < 80)
                    {
                        if (x >= 10 && x < 110 && y >= 16 && y < 36) inText++;
                        else outside++;
                    }
                }
            Assert.True(inText > 30, "text pixels: " + inText);
            Assert.Equal(0, outside);
            g.Dispose();
        }
    }
}
