using System;

namespace SchLibGenerationTool.Source_Code.Common
{
	public static class SplitHelper
	{
		/// <summary>
		/// Splits on CR LF, LF or CR and drops empty lines, so a final line break gives no empty
		/// line.
		/// </summary>
		public static string[] SplitToLines(string text)
		{
			return text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
