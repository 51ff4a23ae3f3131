/*
 * Tests SymbolWizardViewModel with no library open, so every test starts from the four default
 * pins. Changes to PinNumber, style, order, paste and clear rebuild Pins on a background thread,
 * so tests call WaitIdle, which polls IsBusy for at most 5 s. Column joins one pin property in
 * Position order, so a whole column can be compared as a single string. The tests cover growing
 * and shrinking the pin list, side assignment per layout style, moving pins within groups,
 * clipboard copy and paste, clearing, and cancelling a pending recalculation on Close.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SchLibGenerationTool.Model;
using SchLibGenerationTool.Source_Code.Model;
using SchLibGenerationTool.Source_Code.ViewModel;
using Xunit;

namespace SchLibGenerationTool.Tests
{
	public class SymbolWizardViewModelTests
	{
		private readonly SymbolWizardViewModel viewModel;

		public SymbolWizardViewModelTests()
		{
			// Clears any library left by another test, so the view model falls back to its
			// defaults.
			DXP.GlobalVars.CurrentLibrary = null;
			viewModel = new SymbolWizardViewModel();
		}

		/// <summary>
		/// Waits for the background recalculation to assign Pins.
		/// </summary>
		internal static void WaitIdle(SymbolWizardViewModel viewModel)
		{
			var watch = Stopwatch.StartNew();
			while (viewModel.IsBusy && watch.ElapsedMilliseconds < 5000)
				Thread.Sleep(20);
			Assert.False(viewModel.IsBusy);
		}

		private string Column(Func<Pin, object> value)
		{
			// Ordering by Position keeps the results independent of the list's internal order.
			return string.Join(",", viewModel.Pins.OrderBy(m => m.Position).Select(value));
		}

		[Fact]
		public void PinNumberGrowsAndShrinksThePins()
		{
			Assert.Equal("1,2,3,4", Column(m => m.Designator));
			Assert.Equal("Left,Left,Right,Right", Column(m => m.Side));

			viewModel.PinNumber = 6;
			WaitIdle(viewModel);
			Assert.Equal("1,2,3,4,5,6", Column(m => m.Designator));
			// Six pins split into three per side, the first half on the left.
			Assert.Equal("Left,Left,Left,Right,Right,Right", Column(m => m.Side));

			viewModel.PinNumber = 3;
			WaitIdle(viewModel);
			Assert.Equal("1,2,3", Column(m => m.Designator));
			Assert.Equal(3, viewModel.PinNumber);
		}

		[Fact]
		public void LayoutStyleRedoesSidesButManualKeepsThem()
		{
			viewModel.SelectedPinLayoutStyle = PinLayoutStyles.ConnectorZigzag;
			WaitIdle(viewModel);
			// Zigzag alternates the sides, starting on the left.
			Assert.Equal("Left,Right,Left,Right", Column(m => m.Side));

			viewModel.Pins[0].Side = Sides.Top;
			viewModel.SelectedPinLayoutStyle = PinLayoutStyles.Manual;
			// Manual starts no recalculation, so IsBusy is already false and the hand-set Top side
			// is kept.
			Assert.False(viewModel.IsBusy);
			Assert.Equal("Top,Right,Left,Right", Column(m => m.Side));
		}

		[Fact]
		public void MoveUpAndDownSwapWithTheNeighbourInsideTheGroup()
		{
			viewModel.MoveUp(new List<int> { 3 });
			WaitIdle(viewModel);
			// The pin at position 3 swaps with position 2: 1,2,3,4 becomes 1,3,2,4.
			Assert.Equal("1,3,2,4", Column(m => m.Designator));

			viewModel.MoveDown(new List<int> { 1 });
			WaitIdle(viewModel);
			Assert.Equal("3,1,2,4", Column(m => m.Designator));

			viewModel.UseGroups = true;
			foreach (var pin in viewModel.Pins)
				pin.GroupName = pin.Position <= 2 ? "A" : "B";
			// Position 3 is the first of group B: it stays.
			viewModel.MoveUp(new List<int> { 3 });
			WaitIdle(viewModel);
			Assert.Equal("3,1,2,4", Column(m => m.Designator));

			viewModel.MoveDown(new List<int> { 3 });
			WaitIdle(viewModel);
			// Position 3 swaps with position 4, still inside group B, giving 3,1,4,2.
			Assert.Equal("3,1,4,2", Column(m => m.Designator));
		}

		[Fact]
		public void CopyAndPastePinsThroughTheClipboard()
		{
			viewModel.SelectedCells = new List<Cell>
			{
				new Cell { RowIndex = 0, ColumnIndex = 2, Value = "VCC" },
				new Cell { RowIndex = 1, ColumnIndex = 3, Value = "2" }
			};
			viewModel.CopyPins();
			// The two cells span two rows and two columns. Missing cells come out empty, and rows
			// are separated by a newline.
			Assert.Equal("VCC\t" + Environment.NewLine + "\t2", Clipboard.GetText());

			// One selected cell pastes downwards and may add pins.
			viewModel.SelectedCells = new List<Cell> { new Cell { RowIndex = 3, ColumnIndex = 2 } };
			// Pasting at row 3, column 2 fills rows 3 and 4 across three columns. Row 4 does not
			// exist, so a fifth pin is added.
			Clipboard.SetText("D\tA4\tio\r\nE\tA5\tPower\r\n");
			Assert.True(viewModel.CanPastePins);
			Assert.True(viewModel.PastePins());
			WaitIdle(viewModel);
			Assert.Equal(",,,D,E", Column(m => m.DisplayName));
			Assert.Equal("1,2,3,A4,A5", Column(m => m.Designator));
			Assert.Equal("Input,Input,Input,IO,Power", Column(m => m.Electrical));

			// A value a pin can't take pastes nothing.
			viewModel.SelectedCells = new List<Cell> { new Cell { RowIndex = 0, ColumnIndex = 2 } };
			Clipboard.SetText("F\tA1\tnone");
			// "none" is not an electrical type, so the whole paste is refused, including "F".
			Assert.False(viewModel.PastePins());
			Assert.Equal(",,,D,E", Column(m => m.DisplayName));
		}

		[Fact]
		public void ClearPinsEmptiesTheList()
		{
			// With no library open placing does nothing.
			viewModel.Place();
			viewModel.PlacePart();
			Assert.Equal(4, viewModel.Pins.Count);
			viewModel.ClearPins();
			WaitIdle(viewModel);
			Assert.Empty(viewModel.Pins);
			// PinNumber follows the cleared list down to 0.
			Assert.Equal(0, viewModel.PinNumber);
		}

		[Fact]
		public void CloseDropsThePendingRecalculation()
		{
			Assert.Equal(4, viewModel.Pins.Count);
			viewModel.PinNumber = 8;
			viewModel.Close();
			// Waits longer than the 0.5 s delay, so a recalculation that was not dropped would
			// have changed Pins to eight.
			Thread.Sleep(800);
			Assert.Equal(4, viewModel.Pins.Count);
		}
	}
}
