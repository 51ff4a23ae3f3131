/*
 * Loads the embedded PNG resource named after a pin layout style value, or returns null when none
 * exists.
 */
using System.Drawing;
using SchLibGenerationTool.Model;

namespace SchLibGenerationTool.Common
{
	public class ImageManager
	{
		public Bitmap LoadImage(PinLayoutStyles val)
		{
			var stream = GetType().Assembly.GetManifestResourceStream($"SchLibGenerationTool.Resources.{val}.png");
			if (stream == null)
			{
				return null;
			}
			return new Bitmap(stream);
		}
	}
}
