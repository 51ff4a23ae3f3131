/*
 * Wraps the Windows Forms clipboard for reading and writing text; writing null or empty text does
 * nothing.
 */
using System.Windows.Forms;

namespace SchLibGenerationTool.Common
{
	public class ClipboardProvider 
	{
		public bool ContainsText()
		{
			return Clipboard.ContainsText();
		}

		public string GetText()
		{
			return Clipboard.GetText();
		}

		public void SetText(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			Clipboard.SetText(text);
		}
	}
}
