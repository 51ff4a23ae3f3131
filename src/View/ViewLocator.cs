using SchLibGenerationTool.Import;

namespace SchLibGenerationTool.View
{
	public static class ViewLocator
	{
		public static LineValuesCollection ShowDialogImportWizard()
		{
			return null;
		}

		public static void ShowSymbolWizard(Source_Code.ViewModel.SymbolWizardViewModel viewModel)
		{
			using (var form = new SymbolWizardForm(viewModel))
			{
				form.ShowDialog();
			}
		}
	}
}
