/*
 * A Label that draws a horizontal rule across its full width a few pixels above its bottom edge,
 * with that gap scaled along with the form.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SchLibGenerationTool.Controls
{
    internal class HeaderLabel : Label
    {
        private SizeF scaleFactor = new SizeF(1f, 1f);

        /// <summary>
        /// Stores the factor so OnPaint can scale the 3-pixel offset. At a vertical factor of 1.5,
        /// the line sits (int)4.5 = 4 pixels up from the bottom.
        /// </summary>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            scaleFactor = factor;
            base.ScaleControl(factor, specified);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Pen pen = new Pen(ForeColor))
            {
                e.Graphics.DrawLines(pen, new[] {
                    new Point(0, this.Height - (int)(3f * scaleFactor.Height)),
                    new Point(this.Width,
                              this.Height - (int)(3f * scaleFactor.Height))
                });
            }
        }
    }
}
