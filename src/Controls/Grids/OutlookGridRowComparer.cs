/*
 * Orders OutlookGridRow objects by the text of one column's cells, reversing the result for a
 * descending sort.
 */
using System.Collections;
using System.ComponentModel;

namespace SchLibGenerationTool.Controls.Grids
{
    internal class OutlookGridRowComparer : IComparer
    {

        private ListSortDirection direction;
        private int columnIndex;

        public OutlookGridRowComparer(int columnIndex, ListSortDirection direction)
        {
            this.columnIndex = columnIndex;
            this.direction = direction;
        }

        public int Compare(object x, object y)
        {
            OutlookGridRow row1 = (OutlookGridRow)x;
            OutlookGridRow row2 = (OutlookGridRow)y;

            // Null cell values become null strings, which string.Compare places before any text.
            // For example, "A" against "B" is negative when ascending and positive when
            // descending.
            return string.Compare(row1.Cells[columnIndex].Value?.ToString(), row2.Cells[columnIndex].Value?.ToString()) * ((direction == ListSortDirection.Ascending) ? 1 : -1);
        }
    }
}
