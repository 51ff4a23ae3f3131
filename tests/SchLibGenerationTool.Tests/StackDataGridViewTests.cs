/*
 * Drives a StackDataGridView shown on a real form and bound to three pins. It checks sorting,
 * grouping with collapsible header rows, committing a group edit with Enter, and writing cell
 * edits back to the pins. One text column is added per PinProperty value, and the tests then index
 * cells by casting a PinProperty, which relies on that column order. The form is shown and
 * messages are pumped before binding, so the grid exists as a window when its rows are created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SchLibGenerationTool.Controls.Grids;
using SchLibGenerationTool.Model;
using SchLibGenerationTool.Source_Code.Controls.Grids;
using SchLibGenerationTool.Source_Code.Model;
using Xunit;

namespace SchLibGenerationTool.Tests
{
	public class StackDataGridViewTests : IDisposable
	{
		private readonly Form form = new Form();
		private readonly StackDataGridView grid = new StackDataGridView { AutoGenerateColumns = false, AllowUserToAddRows = false, Dock = DockStyle.Fill };
		private readonly List<Pin> pins = new List<Pin>
		{
			new Pin { Position = 1, Designator = "1", GroupName = "B", DisplayName = "VCC" },
			new Pin { Position = 2, Designator = "2", GroupName = "A", DisplayName = "GND" },
			new Pin { Position = 3, Designator = "10", GroupName = "B", DisplayName = "IN" }
		};

		public StackDataGridViewTests()
		{
			// Columns follow Enum.GetValues order, which is ascending by value.
			foreach (PinProperty property in Enum.GetValues(typeof(PinProperty)))
			{
				grid.Columns.Add(new DataGridViewTextBoxColumn { Name = property.ToString(), DataPropertyName = property.ToString() });
			}
			// Sorting with SortOrder.None falls back to this provider.
			grid.DefaultSortingProvider = new PinSortingProvider();
			form.Controls.Add(grid);
			form.Show();
			Application.DoEvents();
			grid.DataSource = pins;
		}

		public void Dispose()
		{
			form.Dispose();
		}

		/// <summary>
		/// Group header rows and rows hidden by a collapsed group are skipped, so only shown pins
		/// are listed.
		/// </summary>
		private List<string> VisibleNames()
		{
			return grid.Rows.Cast<OutlookGridRow>().Where(m => !m.IsGroupRow && m.Visible)
			           .Select(m => (string)m.Cells[(int)PinProperty.DisplayName].Value).ToList();
		}

		[Fact]
		public void SortReordersRowsByTheColumnAndOrder()
		{
			grid.Sort(grid.Columns["Designator"], SortOrder.Descending);

			// A plain text sort would give "2" > "10" > "1", that is GND, IN, VCC. The expected
			// IN, GND, VCC shows designators compared as numbers: 10 > 2 > 1.
			Assert.Equal(new[] { "IN", "GND", "VCC" }, VisibleNames());
			Assert.Equal(SortOrder.Descending, grid.GetSortOrder("Designator"));

			grid.Sort(grid.Columns["Designator"], SortOrder.None);

			// SortOrder.None brings back the Position order 1, 2, 3.
			Assert.Equal(new[] { "VCC", "GND", "IN" }, VisibleNames());

			// A comparer's order is not undone by the default sorting.
			grid.Sort(Comparer<object>.Create((x, y) => string.CompareOrdinal(((Pin)y).DisplayName, ((Pin)x).DisplayName)));

			// Ordinal descending by DisplayName gives VCC > IN > GND.
			Assert.Equal(new[] { "VCC", "IN", "GND" }, VisibleNames());

			// An empty cell compares as no text.
			var rows = grid.Rows.Cast<OutlookGridRow>().ToList();
			rows[1].Cells[(int)PinProperty.Description].Value = "x";
			// Row 0's Description is empty and row 1's is "x", so an ascending compare puts row 0
			// first.
			Assert.Equal(-1, new OutlookGridRowComparer((int)PinProperty.Description, ListSortDirection.Ascending).Compare(rows[0], rows[1]));
		}

		[Fact]
		public void EnterAfterAGroupEditStaysOnTheMovedRow()
		{
			// Grouping sorts groups by name, so the first pin row, index 1, is GND.
			grid.SetGroups(grid.Columns["GroupName"]);
			// Rows: group A, GND, group B, VCC, IN. GND moves into a new last group C.
			grid.CurrentCell = grid.Rows[1].Cells[(int)PinProperty.GroupName];
			grid.BeginEdit(true);
			grid.EditingControl.Text = "C";
			// ProcessDialogKey is not public, so reflection is used to send the Return key as a
			// user would.
			typeof(StackDataGridView).GetMethod("ProcessDialogKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { Keys.Return });

			Assert.Equal("C", pins[1].GroupName);
			Assert.Equal("GND", grid.CurrentCell.OwningRow.Cells[(int)PinProperty.DisplayName].Value);
		}

		[Fact]
		public void GroupsMakeHeaderRowsAndCollapsingOneHidesItsRows()
		{
			grid.SetGroups(grid.Columns["GroupName"]);

			var groupRows = grid.Rows.Cast<OutlookGridRow>().Where(m => m.IsGroupRow).ToList();
			Assert.Equal(new object[] { "A", "B" }, groupRows.Select(m => m.Group.Value));
			Assert.Equal(new[] { 1, 2 }, groupRows.Select(m => m.Group.ItemCount));

			// Collapsing group B hides VCC and IN.
			groupRows[1].Group.Collapsed = true;

			Assert.Equal(new[] { "GND" }, VisibleNames());

			grid.ClearGroups();

			Assert.DoesNotContain(grid.Rows.Cast<OutlookGridRow>(), m => m.IsGroupRow);
		}

		[Fact]
		public void CellEditReachesThePin()
		{
			grid.Rows[1].Cells[(int)PinProperty.DisplayName].Value = "AGND";

			Assert.Equal("AGND", pins[1].DisplayName);
			// The DataSource reads back as a List<object> that holds the same Pin instance, not a
			// copy.
			Assert.Same(pins[1], ((List<object>)grid.DataSource)[1]);
		}
	}
}
