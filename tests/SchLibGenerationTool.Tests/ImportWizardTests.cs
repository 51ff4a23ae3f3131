/*
 * Tests the pin import wizard's view model on tab-separated text: how the delimiters split
 * columns, how columns map to pin properties, how Finish fills Lines and records the cells it
 * refuses, and how a mapping set before the first read is reused.
 */
using System.Collections.Generic;
using System.Linq;
using SchLibGenerationTool.Import.ViewModel;
using SchLibGenerationTool.Source_Code.Model;
using Xunit;

namespace SchLibGenerationTool.Tests
{
	public class ImportWizardTests
	{
		private static PinImportWizardViewModel Wizard(string text)
		{
			return new PinImportWizardViewModel { InputData = text };
		}

		private static string FirstRow(ImportWizardViewModel wizard)
		{
			return string.Join("|", wizard.Data.Rows[0].ItemArray);
		}

		[Fact]
		public void ActiveDelimitersAndTheOtherSignSplitTheColumns()
		{
			// Only the tab splits at first; comma, semicolon and space then split "a\tb,c;d e#f"
			// into five columns.
			var wizard = Wizard("a\tb,c;d e#f");
			Assert.Equal(2, wizard.Data.Columns.Count);
			wizard.UseCommaDelimiter = true;
			wizard.UseSemicolonDelimiter = true;
			wizard.UseSpaceDelimiter = true;
			Assert.Equal("a|b|c|d|e#f", FirstRow(wizard));

			// A non-empty OtherSign switches the other delimiter on and an empty one switches it
			// off again.
			wizard.OtherSign = "#";
			Assert.True(wizard.UseOtherDelimiter);
			Assert.Equal("a|b|c|d|e|f", FirstRow(wizard));
			wizard.OtherSign = "";
			Assert.False(wizard.UseOtherDelimiter);
			Assert.Equal(5, wizard.Data.Columns.Count);
		}

		[Fact]
		public void MapKeepsOnePropertyPerColumnAndDefaultHeaderFreesIt()
		{
			var wizard = Wizard("1\tA");
			// Mapping a second property to column 0 unmaps the first, so each column holds at most
			// one property.
			wizard.Map("Position", 0);
			wizard.Map("Display Name", 0);
			Assert.Equal(ImportWizardViewModel.NoSetColumn, wizard.PositionColumns["Position"]);
			Assert.Equal(0, wizard.PositionColumns["Display Name"]);

			// Mapping DefaultHeader frees the column.
			wizard.Map(ImportWizardViewModel.DefaultHeader, 0);
			Assert.Equal(ImportWizardViewModel.NoSetColumn, wizard.PositionColumns["Display Name"]);
		}

		[Fact]
		public void FinishFillsLinesByPropertyAndRecordsRefusedCells()
		{
			var wizard = Wizard("1\tVCC\nx\tGND");
			wizard.Map("Display Name", 1);
			wizard.Map("Position", 0);
			// The "x" in row 1, column 0 is not a valid Position, so it is the one refused cell.
			wizard.Finish();

			Assert.Equal("1", wizard.Lines[0][(int)PinProperty.Position]);
			Assert.Equal("GND", wizard.Lines[1][(int)PinProperty.DisplayName]);
			Assert.True(wizard.ErrorsLocation.Contains(1, 0));
			Assert.Equal(1, wizard.ErrorsLocation.Count);
		}

		[Fact]
		public void RemoveColumnDropsItFromThePreview()
		{
			var wizard = Wizard("a\tb\tc");
			wizard.RemoveColumn(wizard.Data.Columns[1].ColumnName);
			Assert.Equal("a|c", FirstRow(wizard));
		}

		[Fact]
		public void SavedMappingIsUsedWhenSetBeforeTheFirstRead()
		{
			var wizard = Wizard("A\t1");
			wizard.SetLastPositionColumns(new Dictionary<string, int> { { "Position", 1 } });
			wizard.Finish();

			Assert.Equal("1", wizard.Lines.Single()[(int)PinProperty.Position]);
			// A property missing from the saved mapping stays unmapped.
			Assert.Equal(ImportWizardViewModel.NoSetColumn, wizard.PositionColumns["Side"]);

			// With no text given there are no lines to fill.
			wizard = new PinImportWizardViewModel();
			wizard.SetLastPositionColumns(new Dictionary<string, int> { { "Position", 1 } });
			wizard.Finish();
			Assert.Null(wizard.Lines);
		}
	}
}
