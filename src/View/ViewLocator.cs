using System.Collections.Generic;
using System.Windows.Forms;
using SchLibGenerationTool.Import;
using SchLibGenerationTool.Import.ViewModel;

namespace SchLibGenerationTool.View
{
	public static class ViewLocator
	{
		/// <summary>
		/// The column mapping of the last import that finished, offered to the next one.
		/// </summary>
		private static Dictionary<string, int> lastPositionColumns;

		/// <summary>
		/// Returns the mapped lines, or null when the dialog is cancelled or no column was mapped.
		/// </summary>
		public static LineValuesCollection ShowDialogImportWizard()
		{
			var viewModel = new PinImportWizardViewModel();
			// Must come before PositionColumns is first read, which the dialog does.
			viewModel.SetLastPositionColumns(lastPositionColumns);
			using (var form = new ImportWizardForm(viewModel))
			{
				if (form.ShowDialog() != DialogResult.OK)
				{
					return null;
				}
			}
			lastPositionColumns = new Dictionary<string, int>(viewModel.PositionColumns);
			return viewModel.Lines;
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
