using SchLibGenerationTool.Source_Code.ViewModel;
using SchLibGenerationTool.View;

namespace SchLibGenerationTool
{
	/// <summary>
	/// The commands the host's library editor calls.
	/// </summary>
	public static class Commands
	{
		public static void RunSymbolWizard()
		{
			ViewLocator.ShowSymbolWizard(new SymbolWizardViewModel());
		}
	}
}
