/*
 * A Panel with a faint shadow band and a dim gray line along its top edge, double-buffered to
 * limit flicker.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SchLibGenerationTool.Controls
{
    internal class PanelTopBorder : Panel
    {
        public PanelTopBorder()
        {
            DoubleBuffered = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Black at alpha 20 of 255 over the top 4 pixels gives light shading. The line is
            // drawn afterwards so it sits on top of the band.
            using (var brush = new SolidBrush(Color.FromArgb(20, Color.Black)))
            {
                e.Graphics.FillRectangles(brush, new[] { new RectangleF(0f, 0, Width, 4) });
            }
            using (Pen borderPen = new Pen(Color.DimGray))
            {
                e.Graphics.DrawLines(borderPen, new[] { new Point(0, 0), new Point(this.Width, 0) });
            }
        }
    }
}
