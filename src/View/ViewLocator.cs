using SchLibGenerationTool.Import;

namespace SchLibGenerationTool.View
{
	public static class ViewLocator
	{
		public static LineValuesCollection ShowDialogImportWizard()
		{
			return null;
		}
	}
}
