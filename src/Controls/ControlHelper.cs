using System.Drawing;

namespace SchLibGenerationTool.Controls
{
	public static class ControlHelper
	{
		/// <summary>
		/// Draws a drop-down arrow centred in rect, greyed when disabled.
		/// </summary>
		public static void DrawArrow(Graphics graphics, Rectangle rect, bool enabled)
		{
			var x = rect.Left + rect.Width / 2;
			var y = rect.Top + rect.Height / 2;
			var arrow = new[] { new Point(x - 4, y - 2), new Point(x + 5, y - 2), new Point(x, y + 3) };
			using (var brush = new SolidBrush(enabled ? SystemColors.ControlText : SystemColors.GrayText))
			{
				graphics.FillPolygon(brush, arrow);
			}
		}
	}
}
