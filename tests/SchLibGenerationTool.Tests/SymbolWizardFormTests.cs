/*
 * Opens SymbolWizardForm on a view model and checks three things: the pin grid follows the model,
 * header labels scale with the form, and disposing the form stops the style picker's polling
 * timer. Find searches the control tree for the first control of a type, and Designators lists the
 * grid's pin rows without group headers.
 */
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DXP;
using EDP;
using SchLibGenerationTool.Controls;
using SchLibGenerationTool.Controls.Combo;
using SchLibGenerationTool.Controls.Grids;
using SchLibGenerationTool.Source_Code.Controls.Grids;
using SchLibGenerationTool.Source_Code.ViewModel;
using SchLibGenerationTool.View;
using Xunit;

namespace SchLibGenerationTool.Tests
{
	public class SymbolWizardFormTests
	{
		[Fact]
		public void GridShowsThePinsAndALaterChangeOfPins()
		{
			// A component with pins A, B and C on part 1 lets the new view model load existing
			// pins instead of the defaults.
			var library = new SchLibrary();
			var component = library.AddComponent("U1");
			foreach (var designator in new[] { "A", "B", "C" })
			{
				component.Pins.Add(new SchPin { Designator = designator, OwnerPartId = 1, Orientation = TRotationBy90.Rotation180 });
			}
			GlobalVars.CurrentLibrary = library;
			try
			{
				var viewModel = new SymbolWizardViewModel();
				using (var form = new SymbolWizardForm(viewModel))
				{
					form.Show();
					var grid = Find<StackDataGridView>(form);
					Assert.Equal(new[] { "A", "B", "C" }, Designators(grid));

					// The pins are rebuilt on a pool thread after 0.5 s and marshalled to the form.
					viewModel.PinNumber = 5;
					var watch = Stopwatch.StartNew();
					// DoEvents pumps messages so the marshalled update is applied. The 5 s cap
					// stops a missed update from hanging the test.
					while (Designators(grid).Length != 5 && watch.ElapsedMilliseconds < 5000)
					{
						Application.DoEvents();
						Thread.Sleep(20);
					}
					// Existing designators are kept, and the added pins are numbered by position
					// as 4 and 5.
					Assert.Equal(new[] { "A", "B", "C", "4", "5" }, Designators(grid));
					form.Close();
				}
			}
			finally
			{
				GlobalVars.CurrentLibrary = null;
			}
		}

		[Fact]
		public void HeadersScaleWithTheFormAndTheStylePickerStopsWithIt()
		{
			// With no library the form starts from the default pins.
			GlobalVars.CurrentLibrary = null;
			var form = new SymbolWizardForm(new SymbolWizardViewModel());
			form.Show();
			var header = Find<HeaderLabel>(form);
			var height = header.Height;
			// A vertical factor of 2 should exactly double the header's height.
			form.Scale(new SizeF(1f, 2f));
			Assert.Equal(2 * height, header.Height);

			// The picker's button polls its drop-down with a timer.
			var button = Find<ImageComboBox>(form).Controls[0];
			// The private field "timer" is read through reflection, since it is not exposed.
			var timer = (System.Windows.Forms.Timer)button.GetType().GetField("timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(button);
			form.Dispose();
			Assert.False(timer.Enabled);
		}

		private static string[] Designators(DataGridView grid)
		{
			return grid.Rows.Cast<OutlookGridRow>().Where(m => !m.IsGroupRow)
				.Select(m => (string)m.Cells["Designator"].Value).ToArray();
		}

		/// <summary>
		/// Direct children are checked first, then each child's subtree in turn. The result is null
		/// if nothing matches.
		/// </summary>
		private static T Find<T>(Control parent) where T : Control
		{
			return parent.Controls.OfType<T>().FirstOrDefault()
				?? parent.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(m => m != null);
		}
	}
}
