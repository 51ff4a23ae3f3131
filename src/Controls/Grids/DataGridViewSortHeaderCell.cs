/*
 * Paints a sort glyph in a StackDataGridView column header and steps that column's sort on a left
 * click. The grid owns the sort state: each paint and click reads it through the column's
 * DataPropertyName, and a click hands the next order to the grid's Sort. Outside a
 * StackDataGridView, or without an owning column, the cell shows no glyph and ignores clicks.
 */
using System.Drawing;
using System.Windows.Forms;
using SchLibGenerationTool.Source_Code.Controls.Grids;

namespace SchLibGenerationTool.Controls.Grids
{
    /// <summary>
    /// A column header that shows the StackDataGridView's sort order of its column and steps it
    /// Ascending, Descending, None on a left click.
    /// </summary>
    public class DataGridViewSortHeaderCell : DataGridViewColumnHeaderCell
    {
        private SortOrder GetSortOrder()
        {
            // Any other host grid, or a detached header, counts as unsorted, so the cell then
            // paints like a plain header.
            var grid = DataGridView as StackDataGridView;
            if (grid == null || OwningColumn == null)
            {
                return SortOrder.None;
            }
            return grid.GetSortOrder(OwningColumn.DataPropertyName);
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
                                      DataGridViewElementStates dataGridViewElementState, object value, object formattedValue,
                                      string errorText, DataGridViewCellStyle cellStyle,
                                      DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // The standard header goes down first so the glyph is drawn over it.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue,
                       errorText, cellStyle, advancedBorderStyle, paintParts);

            var order = GetSortOrder();
            if (order == SortOrder.None)
            {
                return;
            }

            // The glyph centre sits 12 px in from the right edge, at mid height.
            var x = cellBounds.Right - 12;
            var y = cellBounds.Top + cellBounds.Height / 2;
            // Ascending gives an upward triangle, apex 3 px above centre; descending mirrors it
            // downwards.
            var glyph = order == SortOrder.Ascending
                ? new[] { new Point(x - 4, y + 2), new Point(x + 4, y + 2), new Point(x, y - 3) }
                : new[] { new Point(x - 4, y - 2), new Point(x + 4, y - 2), new Point(x, y + 3) };
            graphics.FillPolygon(Brushes.DimGray, glyph);
        }

        /// <summary>
        /// Lets the grid pass on a header click that Mono does not deliver to the cell.
        /// </summary>
        internal void MouseClick(DataGridViewCellMouseEventArgs e)
        {
            OnMouseClick(e);
        }

        protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnMouseClick(e);
            var grid = DataGridView as StackDataGridView;
            // Right and middle clicks leave the sort alone.
            if (grid == null || OwningColumn == null || e.Button != MouseButtons.Left)
            {
                return;
            }

            switch (GetSortOrder())
            {
                case SortOrder.None:
                    grid.Sort(OwningColumn, SortOrder.Ascending);
                    break;
                case SortOrder.Ascending:
                    grid.Sort(OwningColumn, SortOrder.Descending);
                    break;
                // Descending, the only other order, wraps back to None, so three clicks return to
                // the starting order.
                default:
                    grid.Sort(OwningColumn, SortOrder.None);
                    break;
            }
            // The whole grid repaints, not only this cell, because every row order changes.
            grid.Invalidate();
        }
    }
}
