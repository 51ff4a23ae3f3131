using System;
using System.Collections.Generic;
using System.Linq;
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
			foreach (PinProperty property in Enum.GetValues(typeof(PinProperty)))
			{
				grid.Columns.Add(new DataGridViewTextBoxColumn { Name = property.ToString(), DataPropertyName = property.ToString() });
			}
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

		private List<string> VisibleNames()
		{
			return grid.Rows.Cast<OutlookGridRow>().Where(m => !m.IsGroupRow && m.Visible)
			           .Select(m => (string)m.Cells[(int)PinProperty.DisplayName].Value).ToList();
		}

		[Fact]
		public void SortReordersRowsByTheColumnAndOrder()
		{
			grid.Sort(grid.Columns["Designator"], SortOrder.Descending);

			Assert.Equal(new[] { "IN", "GND", "VCC" }, VisibleNames());
			Assert.Equal(SortOrder.Descending, grid.GetSortOrder("Designator"));

			grid.Sort(grid.Columns["Designator"], SortOrder.None);

			Assert.Equal(new[] { "VCC", "GND", "IN" }, VisibleNames());
		}

		[Fact]
		public void GroupsMakeHeaderRowsAndCollapsingOneHidesItsRows()
		{
			grid.SetGroups(grid.Columns["GroupName"]);

			var groupRows = grid.Rows.Cast<OutlookGridRow>().Where(m => m.IsGroupRow).ToList();
			Assert.Equal(new object[] { "A", "B" }, groupRows.Select(m => m.Group.Value));
			Assert.Equal(new[] { 1, 2 }, groupRows.Select(m => m.Group.ItemCount));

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
			Assert.Same(pins[1], ((List<object>)grid.DataSource)[1]);
		}
	}
}
