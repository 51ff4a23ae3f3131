/*
 * A DataGridView that binds a data source only long enough to create rows, wraps each row in a
 * DataSourceRow and then shows them unbound, so it can sort them itself and insert group header
 * rows. Changes of data, sort keys or grouping go through FillGrid, which rebuilds all rows and
 * restores the selection by row id. Edits are written back to the wrapped rows as cell values
 * change. An edit in the group column refills the grid unless a
 * BeginChangingGroup/EndChangingGroup batch defers it. Selection also tints the other cells of
 * each selected row and column, and Enter while editing commits and moves down one row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SchLibGenerationTool.Controls.Grids;

namespace SchLibGenerationTool.Source_Code.Controls.Grids
{
	public partial class StackDataGridView: DataGridView
	{
		/// <summary>
		/// Plain column and row indices, so a cell position survives changes of CurrentCell and can
		/// be looked up again in Rows.
		/// </summary>
		private class CellCoordinates
		{
			public int ColumnIndex
			{
				get;
				set;
			}
			
			public int RowIndex
			{
				get;
				set;
			}
		}
		
		/// <summary>
		/// Prototype for every group FillGrid creates: its Column chooses the grouping column (null
		/// means no groups), and each clone starts with its Collapsed state.
		/// </summary>
		private readonly IOutlookGridGroup groupTemplate = new OutlookGridDefaultGroup();

		/// <summary>
		/// Set only while ProcessDialogKey handles Enter, so the selection moves it makes raise no
		/// SelectionChanged and no highlight pass.
		/// </summary>
		private bool freezeSelectionChanged;

		/// <summary>
		/// This field and the next hold the rows and columns tinted by the last highlight pass, so
		/// the next pass can reset them; both are null until the first pass.
		/// </summary>
		private HashSet<DataGridViewColumn> selectedColumns;

		private HashSet<DataGridViewRow> selectedRows;

		private Image iconCollapse;

		private Image iconExpand;

		/// <summary>
		/// Rows taken from the last data source, in the current sort order. It is null when no
		/// source was set or the source produced no rows, and then FillGrid does nothing.
		/// </summary>
		private List<DataSourceRow> dataSourceRows;

		/// <summary>
		/// Column indices edited during a BeginChangingGroup batch; the list is cleared when a
		/// batch begins.
		/// </summary>
		private readonly List<Int32> changingColumnsIndex = new List<int>();

		/// <summary>
		/// Sort keys handed to DefaultSortingProvider. Sort(column, order) keeps at most one entry
		/// here, and Sort(IComparer) empties the list.
		/// </summary>
		private readonly List<SortInfo> multiSortOrders = new List<SortInfo>();

		/// <summary>
		/// Count of FillGrid calls in progress; any value above 1 marks a nested call.
		/// </summary>
		private int fillGridReentry;

		private bool isChangingGroup;
		
		public StackDataGridView()
		{
			InitializeComponent();
			DoubleBuffered = true;
		}

		protected override void OnColumnAdded(DataGridViewColumnEventArgs e)
		{
			// HeaderText lives in the header cell, so it is saved before the cell is swapped for a
			// DataGridViewSortHeaderCell and then written back to the new cell.
			String headerText = e.Column.HeaderText;
			e.Column.HeaderCell = new DataGridViewSortHeaderCell();
			e.Column.HeaderText = headerText;
			
			base.OnColumnAdded(e);
		}
		
		protected override void OnColumnHeaderMouseClick(DataGridViewCellMouseEventArgs e)
		{
			base.OnColumnHeaderMouseClick(e);
			// Mono raises only this event for a header click and never calls the header cell's
			// OnMouseClick, so the click is handed to the sort header cell here.
			if (Type.GetType("Mono.Runtime") != null && Columns[e.ColumnIndex].HeaderCell is DataGridViewSortHeaderCell cell)
			{
				cell.MouseClick(e);
			}
		}

		protected override void OnCellContentDoubleClick(DataGridViewCellEventArgs e)
		{
			// A fast second click on a check box arrives as a double click; raising it as a
			// content click again lets CellContentClick see both clicks.
			if (Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn) {
				OnCellContentClick(e);
			}
			else {
				base.OnCellContentDoubleClick(e);
			}
		}

		protected override void OnSelectionChanged(EventArgs e)
		{
			// While Enter is being handled the event is swallowed; ProcessDialogKey runs the
			// highlight pass itself when it is done.
			if (freezeSelectionChanged)
			{
				return;
			}
			
			base.OnSelectionChanged(e);
			UpdateGridSelectionHighlight();
		}

		protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
		{
			base.OnCellPainting(e);

			if (CurrentCell == null)
			{
				return;
			}

			// Only the current cell is custom painted: it is painted in full first, then framed
			// with a dotted orange border.
			if (e.ColumnIndex == CurrentCell.ColumnIndex && e.RowIndex == CurrentCell.RowIndex)
			{
				e.Paint(e.CellBounds, DataGridViewPaintParts.All);

				using (Pen pen = new Pen(Color.Orange, 1))
				{
					pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
					Rectangle bounds = e.CellBounds;
					// DrawRectangle reaches one pixel past the given width and height, so
					// shrinking by 2 keeps the frame inside the cell's grid lines.
					bounds.Width -= 2;
					bounds.Height -= 2;
					e.Graphics.DrawRectangle(pen, bounds);
				}
				// Stops the grid painting the cell again over the border.
				e.Handled = true;
			}
		}

		#region SelectionChanged

		private CellCoordinates GetCellCoordinates(DataGridViewCell cell)
		{
			return new CellCoordinates
				{
					ColumnIndex = cell.ColumnIndex, RowIndex = cell.RowIndex
				};
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			// Enter during an edit is handled here in full and base processing is skipped, so the
			// grid's own Enter move does not also happen.
			if (keyData == Keys.Return && EditingControl != null)
			{
				freezeSelectionChanged = true;

				CommitEdit(DataGridViewDataErrorContexts.Commit);
				// Taken after CommitEdit. A commit on the group column can refill the grid and move
				// the edited row, and the refill makes its cell current again at the new index.
				CellCoordinates currentCellCoordinate = GetCellCoordinates(CurrentCell);

				// With one selected cell the current cell moves one row down in the same column,
				// or stays put on the last row. With several selected cells the selection is kept
				// and only CurrentCell is restored.
				if (SelectedCells.Count <= 1)
				{
					DataGridViewCell cell = CurrentCell;
					int newRowIndex = cell.RowIndex + 1;
					if (Rows.Count > newRowIndex)
					{
						// Select the cell below the CurrentCell
						DataGridViewCell newCell = Rows[newRowIndex].Cells[cell.ColumnIndex];
						cell.Selected = false;
						newCell.Selected = true;
						CurrentCell = newCell;
					}
					else
					{
						// Re-set the CurrentCell the value entered in KeyPress isn't lost
						CurrentCell = Rows[currentCellCoordinate.RowIndex].Cells[currentCellCoordinate.ColumnIndex];
					}
				}
				else 
				{
					// Re-set the CurrentCell the value entered in KeyPress isn't lost
					CurrentCell = Rows[currentCellCoordinate.RowIndex].Cells[currentCellCoordinate.ColumnIndex];
				}
				
				freezeSelectionChanged = false;
				// Selection events were swallowed above, so the highlight is brought up to date
				// once here.
				UpdateGridSelectionHighlight();

				return false;
			}
			return base.ProcessDialogKey(keyData);
		}

		/// <summary>
		/// Tints every unselected cell that shares a row or column with a selected cell in light
		/// grey. For example, selecting the cell at row 2, column 3 tints the rest of row 2 and of
		/// column 3. The first half resets the cells tinted by the previous pass to the default
		/// back colour.
		/// </summary>
		private void UpdateGridSelectionHighlight()
		{
			SuspendLayout();
			try
			{
				Color cellStyleBackColor = DefaultCellStyle.BackColor;
				Color highlightBackColor = ColorTranslator.FromHtml("#E8E8E8");

				if (selectedRows != null)
				{
					foreach (DataGridViewRow row in Rows)
					{
						foreach (DataGridViewColumn column in selectedColumns)
						{
							DataGridViewCell cell = row.Cells[column.Index];
							if (!cell.Selected)
							{
								cell.Style.BackColor = cellStyleBackColor;
							}
						}
					}
					foreach (DataGridViewColumn column in Columns)
					{
						foreach (DataGridViewRow row in selectedRows)
						{
							DataGridViewCell cell = row.Cells[column.Index];
							if (!cell.Selected)
							{
								cell.Style.BackColor = cellStyleBackColor;
							}
						}
					}
				}

				// The sets are rebuilt from SelectedCells, so each row and column appears once
				// however many of its cells are selected.
				selectedRows = new HashSet<DataGridViewRow>();
				selectedColumns = new HashSet<DataGridViewColumn>();

				foreach (DataGridViewCell cell in SelectedCells)
				{
					selectedRows.Add(cell.OwningRow);
					selectedColumns.Add(cell.OwningColumn);
				}

				foreach (DataGridViewRow row in Rows)
				{
					foreach (DataGridViewColumn column in selectedColumns)
					{
						DataGridViewCell cell = row.Cells[column.Index];
						if (!cell.Selected)
						{
							cell.Style.BackColor = highlightBackColor;
						}
					}
				}
				foreach (DataGridViewColumn column in Columns)
				{
					foreach (DataGridViewRow row in selectedRows)
					{
						DataGridViewCell cell = row.Cells[column.Index];
						if (!cell.Selected)
						{
							cell.Style.BackColor = highlightBackColor;
						}
					}
				}

			}
			finally
			{
				ResumeLayout();
			}
		}
		#endregion

		[Category("Appearance")]
		public Image CollapseIcon
		{
			get
			{
				return iconCollapse;
			}

			set
			{
				iconCollapse = value;
			}
		}

		[Category("Appearance")]
		public Image ExpandIcon
		{
			get
			{
				return iconExpand;
			}

			set
			{
				iconExpand = value;
			}
		}

		/// <summary>
		/// Each get returns a new list of the bound items in the current sort order. When there are
		/// no wrapped rows it returns the base value, which is null after a set.
		/// </summary>
		public new object DataSource
		{
			get
			{
				if (dataSourceRows == null)
				{
					return base.DataSource;
				}

				return dataSourceRows.Select(m => m.BoundItem).ToList();
			}

			set
			{
				base.DataSource = value;
				dataSourceRows = CreateSourceList();
				base.DataSource = null;
				FillGrid();
			}
		}

		/// <summary>
		/// Wraps the base grid's rows while they are still bound; returns null, not an empty list,
		/// when there are none.
		/// </summary>
		private List<DataSourceRow> CreateSourceList()
		{
			if (Rows.Count == 0)
			{
				return null;
			}

			return Rows.Cast<DataGridViewRow>().Select(m => new DataSourceRow(m)).ToList();
		}

		public void CollapseAll()
		{
			SetGroupCollapse(true);
		}

		public void ExpandAll()
		{
			SetGroupCollapse(false);
		}

		public void SetGroups(DataGridViewColumn column)
		{
			// A column that is not in this grid is ignored, and null removes grouping; in both
			// accepted cases the grid is refilled.
			if (column != null && !Columns.Contains(column))
			{
				return;
			}

			groupTemplate.Column = column;
			FillGrid();
		}

		public void ClearGroups()
		{
			SetGroups(null);
		}

		protected override void OnCellBeginEdit(DataGridViewCellCancelEventArgs e)
		{
			// Group header rows are never edited.
			if (((OutlookGridRow)Rows[e.RowIndex]).IsGroupRow)
			{
				e.Cancel = true;
				return;
			}

			base.OnCellBeginEdit(e);
		}

		/// <summary>
		/// A double click on a group header toggles its collapsed state and scrolls the header to
		/// the top; any other double click is raised as a plain cell click instead.
		/// </summary>
		protected override void OnCellDoubleClick(DataGridViewCellEventArgs e)
		{
			if (e.RowIndex >= 0)
			{
				OutlookGridRow row = (OutlookGridRow)Rows[e.RowIndex];
				if (row.IsGroupRow)
				{
					row.Group.Collapsed = !row.Group.Collapsed;
					// Toggling Visible off and on forces the grid to refresh the rows after the
					// collapsed state changes; SetGroupCollapse uses the same step.
					row.Visible = false;
					row.Visible = true;
					FirstDisplayedScrollingRowIndex = e.RowIndex;
					return;
				}
			}
			OnCellClick(e);
		}

		protected override void OnCellMouseDown(DataGridViewCellMouseEventArgs e)
		{
			if (e.RowIndex < 0)
			{
				base.OnCellMouseDown(e);
				return;
			}

			// Clicks on rows that are not OutlookGridRow are dropped without base handling.
			OutlookGridRow row = Rows[e.RowIndex] as OutlookGridRow;
			if (row == null)
			{
				return;
			}

			// A click on the expand/collapse icon of a group header toggles the group, just as a
			// double click does.
			if (row.IsGroupRow && row.IsIconHit(e)) {
				row.Group.Collapsed = !row.Group.Collapsed;
				row.Visible = false;
				row.Visible = true;
				FirstDisplayedScrollingRowIndex = e.RowIndex;
				return;
			}

			if (e.Button != MouseButtons.Left) {
				base.OnCellMouseDown(e);
				return;
			}

			// A left click on the current cell while cells in more than one row are selected skips
			// base handling, so the multi-row selection stays, and a writable check box there is
			// flipped directly. For example, with cells selected in rows 3 and 5 and the current
			// check box in row 5, clicking that box flips it and both rows stay selected.
			if (SelectedCells.OfType<DataGridViewCell>().GroupBy(x => x.OwningRow).Count() > 1 && e.ColumnIndex >= 0 && Rows[e.RowIndex].Cells[e.ColumnIndex] == CurrentCell) {
				if (!CurrentCell.ReadOnly && CurrentCell is DataGridViewCheckBoxCell) {
					CurrentCell.Value = !(Boolean) CurrentCell.Value;
				}
			}
			else {
				base.OnCellMouseDown(e);
			}
		}

		/// <summary>
		/// Sets the template first so groups built by later fills start in the same state. An empty
		/// grid returns before that point, leaving the template unchanged.
		/// </summary>
		private void SetGroupCollapse(Boolean collapsed)
		{
			if (Rows.Count == 0)
			{
				return;
			}

			groupTemplate.Collapsed = collapsed;
			foreach (OutlookGridRow row in Rows)
			{
				if (row.IsGroupRow)
				{
					row.Group.Collapsed = collapsed;
				}
			}

			// Flipping the first row's visibility twice leaves it as it was, but makes the grid
			// refresh the rows for the new collapsed states.
			Rows[0].Visible = !Rows[0].Visible;
			Rows[0].Visible = !Rows[0].Visible;
		}

		/// <summary>
		/// Rebuilds all rows from dataSourceRows. It saves the selection by row id, sorts with
		/// DefaultSortingProvider unless useDefaultSorting is false, and puts a group header row
		/// before each run of equal group values. Only neighbouring rows are compared, so a value
		/// split into two runs gets two groups.
		/// </summary>
		private void FillGrid(bool useDefaultSorting = true)
		{
			// A call made while another FillGrid is running returns at once. The finally block
			// always undoes the increment, so the guard lifts when the outer call ends.
			var reentry = Interlocked.Increment(ref fillGridReentry) > 1;
			try
			{
				if (reentry || dataSourceRows == null)
				{
					return;
				}

				if (dataSourceRows.Count <= 0)
				{
					return;
				}

				// The selection is saved by row id before the rows are cleared, so it follows rows
				// to their new positions after sorting and regrouping.
				Dictionary<Guid, List<Int32>> selectedCells = GetSelectedCells();

				Rows.Clear();

				OutlookGridRow rowTemplate = new OutlookGridRow();

				String groupName = string.Empty;
				if (groupTemplate.Column != null)
				{
					groupName = groupTemplate.Column.DataPropertyName;
				}

				// With no provider, or when useDefaultSorting is false, rows keep their current
				// order in dataSourceRows.
				if (useDefaultSorting && DefaultSortingProvider != null)
				{
					DefaultSortingProvider.SetSortConfig(multiSortOrders, groupName);
					dataSourceRows.Sort(DefaultSortingProvider.Comparison);
				}
				
				IOutlookGridGroup group = null;
				Int32 groupCount = 0;
				

				foreach (DataSourceRow dataSourceRow in dataSourceRows)
				{
					OutlookGridRow row = (OutlookGridRow) rowTemplate.Clone();

					if (groupTemplate.Column != null)
					{
						Object currentValue = dataSourceRow[groupTemplate.Column.Index];
						// A value equal to the open group's value joins that group; any other
						// value closes the open group with its count and starts a new one. For
						// example, values A, A, B give header A, two rows, header B, one row, with
						// counts 2 and 1.
						if (group != null && group.CompareTo(currentValue) == 0)
						{
							row.Group = group;
							groupCount++;
						}
						else
						{
							if (group != null)
							{
								group.ItemCount = groupCount;
							}

							group = (IOutlookGridGroup) groupTemplate.Clone();
							group.Value = $"{currentValue}";
							row.Group = group;
							row.IsGroupRow = true;
							row.Height = group.Height;

							// The header row gets its own cells from the group value; a fresh
							// clone is then taken so the data row is a separate row in the same
							// group.
							row.CreateCells(this, group.Value);
							Rows.Add(row);

							row = (OutlookGridRow) rowTemplate.Clone();

							row.Group = group;
							groupCount = 1;
						}
					}

					FillAndAddRow(row, dataSourceRow);
					row.Selected = false;

					// ItemCount is rewritten after every row, so the last group also ends with its
					// final count.
					if (group != null)
					{
						group.ItemCount = groupCount;
					}
				}

				SetSelectedCells(selectedCells);
				PerformLayout();
			}
			finally
			{
				Interlocked.Decrement(ref fillGridReentry);
			}
		}

		/// <summary>
		/// The nth value of the data row goes into a clone of the nth column's cell template, so
		/// values must come in column order and number no more than Columns.Count.
		/// </summary>
		private void FillAndAddRow(OutlookGridRow row, DataSourceRow dataSourceRow)
		{
			row.DataSourceRowId = dataSourceRow.DataSourceRowId;

			Int32 columnIndex = 0;
			foreach (Object data in dataSourceRow)
			{
				DataGridViewCell dataGridCell = (DataGridViewCell) Columns[columnIndex].CellTemplate.Clone();
				dataGridCell.Value = data;

				row.Cells.Add(dataGridCell);

				columnIndex++;
			}

			Rows.Add(row);
		}

		protected override void OnCellValueChanged(DataGridViewCellEventArgs e)
		{
			// The edit is copied back to its DataSourceRow before anything else, so a refill below
			// rebuilds from the new value.
			SyncValue(e);

			base.OnCellValueChanged(e);

			if (e.RowIndex < 0)
			{
				return;
			}

			// During a BeginChangingGroup batch, edits are only noted; EndChangingGroup refills
			// once for all of them.
			if (IsChangingGroup())
			{
				if (!changingColumnsIndex.Contains(e.ColumnIndex))
				{
					changingColumnsIndex.Add(e.ColumnIndex);
				}
				return;
			}

			// Only an edit in the grouping column refills the grid, so the row moves to the group
			// of its new value.
			if (groupTemplate.Column == null || groupTemplate.Column.Index != e.ColumnIndex)
			{
				return;
			}

			FillGrid();
		}

		/// <summary>
		/// Finds the DataSourceRow by row id and stores the cell value under the column's index and
		/// DataPropertyName. Header cells, rows that are not OutlookGridRow and a grid with no data
		/// are skipped.
		/// </summary>
		private void SyncValue(DataGridViewCellEventArgs e)
		{
			if (e.RowIndex < 0)
			{
				return;
			}

			OutlookGridRow row = Rows[e.RowIndex] as OutlookGridRow;
			if (row == null || dataSourceRows == null)
			{
				return;
			}

			DataSourceRow dataRow = GetDataSourceRow(row);
			if (dataRow == null)
			{
				return;
			}

			dataRow.SetValue(e.ColumnIndex, Columns[e.ColumnIndex].DataPropertyName, row.Cells[e.ColumnIndex].Value);
		}

		/// <summary>
		/// Starts a batch of edits that should not refill the grid one by one; pair each call with
		/// EndChangingGroup, which also refills.
		/// </summary>
		public void BeginChangingGroup()
		{
			changingColumnsIndex.Clear();
			isChangingGroup = true;
		}

		public Boolean IsChangingGroup()
		{
			return isChangingGroup;
		}

		public void EndChangingGroup()
		{
			isChangingGroup = false;
			FillGrid();
		}

		public ISortingProvider DefaultSortingProvider
		{
			get;
			set;
		}

		public override void Sort(DataGridViewColumn dataGridViewColumn, ListSortDirection direction)
		{
			if (dataGridViewColumn == null)
			{
				throw new ArgumentNullException(nameof(dataGridViewColumn));
			}
			// Only Ascending and Descending are accepted, and both map to the SortOrder overload.
			switch (direction)
			{
				case ListSortDirection.Ascending:
				case ListSortDirection.Descending:
					break;
				default:
					throw new InvalidEnumArgumentException(nameof(direction), (int)direction, typeof(ListSortDirection));
			}

			Sort(dataGridViewColumn, direction == ListSortDirection.Descending ? SortOrder.Descending : SortOrder.Ascending);
		}

		/// <summary>
		/// For example, with key Name ascending, Sort(Price, Ascending) replaces it with Price
		/// ascending, Sort(Price, Descending) then flips that key, and Sort(Price, None) removes
		/// it. An unchanged order, or None for an unsorted column, returns without a refill.
		/// </summary>
		public void Sort(DataGridViewColumn dataGridViewColumn, SortOrder sortOrder)
		{
			String propertyName = dataGridViewColumn.DataPropertyName;

			SortInfo sortInfo = multiSortOrders.FirstOrDefault(m => m.PropertyName == propertyName);
			if (sortInfo == null)
			{
				if (sortOrder == SortOrder.None)
				{
					return;
				}
				sortInfo = new SortInfo(propertyName) {
					Order = sortOrder
				};

				multiSortOrders.Clear();
				multiSortOrders.Add(sortInfo);
			}
			else if (sortOrder == SortOrder.None)
			{
				multiSortOrders.Remove(sortInfo);
			}
			else
			{
				if (sortInfo.Order == sortOrder)
				{
					return;
				}
				sortInfo.Order = sortOrder;
			}
				
			FillGrid();
		}

		public override void Sort(System.Collections.IComparer comparer)
		{
			// Clearing the keys makes GetSortOrder report None for every column afterwards.
			multiSortOrders.Clear();
			if (dataSourceRows == null)
			{
				return;
			}
				
			dataSourceRows.Sort(new DataSourceRowComparer(comparer));
			// The comparer's order is kept, so the default sorting is skipped this time.
			FillGrid(false);
		}
		
		public SortOrder GetSortOrder(String propertyName)
		{
			SortInfo sortInfo = multiSortOrders.FirstOrDefault(m => m.PropertyName == propertyName);
			if (sortInfo == null)
			{
				return SortOrder.None;
			}
			return sortInfo.Order;
		}

		/// <summary>
		/// Linear search by row id; returns null for a null row, when no data is loaded, or when no
		/// data row has that id.
		/// </summary>
		public DataSourceRow GetDataSourceRow(OutlookGridRow row)
		{
			if (row == null || dataSourceRows == null)
			{
				return null;
			}

			return dataSourceRows.FirstOrDefault(m => m.DataSourceRowId == row.DataSourceRowId);
		}

		/// <summary>
		/// An empty map leaves the current selection untouched. Matching rows are collected until
		/// every id is found, then selected from top to bottom; the first selected cell of the top
		/// row becomes CurrentCell and decides the scroll.
		/// </summary>
		public void SetSelectedCells(Dictionary<Guid, List<Int32>> cells)
		{
			if (cells.Count <= 0)
			{
				return;
			}

			CurrentCell = null;

			List<OutlookGridRow> rows = new List<OutlookGridRow>();

			foreach (Object obj in Rows) {
				if (!(obj is OutlookGridRow row)) {
					continue;
				}

				Guid rowId = row.DataSourceRowId;
				
				if (!cells.ContainsKey(rowId)) {
					continue;
				}
				
				rows.Add(row);
				if (cells.Count == rows.Count) {
					break;
				}
			}

			Int32 firstRowIndex = -1;

			foreach (OutlookGridRow row in rows.OrderBy(m => m.Index)) {
				foreach (Int32 columnIndex in cells[row.DataSourceRowId]) {
					DataGridViewCell cell = row.Cells[columnIndex];
					if (firstRowIndex < 0) {
						CurrentCell = cell;
						firstRowIndex = row.Index;
					}
					cell.Selected = true;
				}
			}

			SetScrollIndex(firstRowIndex, rows.Count);
		}

		/// <summary>
		/// Maps each row's DataSourceRowId to the column indices of its selected cells; a row with
		/// two selected cells gives one key with two indices.
		/// </summary>
		public Dictionary<Guid, List<Int32>> GetSelectedCells()
		{
			Dictionary<Guid, List<Int32>> result = new Dictionary<Guid, List<Int32>>();

			foreach (DataGridViewCell cell in SelectedCells)
			{
				if (!(cell.OwningRow is OutlookGridRow row))
				{
					continue;
				}

				Guid rowId = row.DataSourceRowId;
				if (!result.ContainsKey(rowId))
				{
					result.Add(rowId, new List<Int32>());
				}

				result[rowId].Add(cell.ColumnIndex);
			}

			return result;
		}
		
		/// <summary>
		/// Scrolls only when the first selected row is above the view, below it, or on the last
		/// visible row with more rows selected, or when the selection runs past the bottom. With
		/// rows 10–14 shown, a 3-row selection from 13 gives 14 − 13 = 1 &lt; 3 − 1, so it scrolls to
		/// 13.
		/// </summary>
		private void SetScrollIndex(Int32 firstRowIndex, Int32 rowsCount)
		{
			if (rowsCount > 0)
			{
				// Mono never fills in FirstDisplayedCell, so the first scrolling row stands in there.
				Int32 oldFirstRowIndex = FirstDisplayedCell?.RowIndex ?? FirstDisplayedScrollingRowIndex;
				// When the first row is above the view the grid scrolls to it; a row already at
				// the top needs nothing.
				if (firstRowIndex < oldFirstRowIndex) {
					FirstDisplayedScrollingRowIndex = firstRowIndex;
				}
				else if (firstRowIndex == oldFirstRowIndex)
				{
				}
				else
				{
					// DisplayedRowCount(true) also counts a partly shown bottom row, so
					// lastRowIndex may be that row.
					Int32 displayedRowCount = DisplayedRowCount(true);
					Int32 lastRowIndex = oldFirstRowIndex + displayedRowCount - 1;
					if (firstRowIndex == lastRowIndex)
					{
						if (rowsCount > 1) {
							FirstDisplayedScrollingRowIndex = firstRowIndex;
						}
					}
					else 
					{
						if (firstRowIndex > lastRowIndex)
						{
							FirstDisplayedScrollingRowIndex = firstRowIndex;
						}
						else if (lastRowIndex - firstRowIndex < rowsCount - 1) {
							FirstDisplayedScrollingRowIndex = firstRowIndex;
						}
					}
				}
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			// The tint is reapplied when the grid regains focus.
			base.OnGotFocus(e);
			UpdateGridSelectionHighlight();
		}
	}

	partial class StackDataGridView {
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
		}
		#endregion

	}
}
