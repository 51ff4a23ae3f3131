/*
 * Pairs a display string with any value for one combo box entry.
 */
namespace SchLibGenerationTool.Common
{
	public class ComboBoxItem {
		public string DisplayName { get; set; }

		public object Value { get; set; }
	}
}
