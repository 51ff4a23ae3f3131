/*
 * Makes one row type serve both as a group header and as a data row of a grid grouped by a column
 * value. Collapse state lives on the shared IOutlookGridGroup, so flipping Collapsed hides every
 * data row of that group at once. Group rows paint themselves across the whole width with an icon
 * and the group's text, taking the expand and collapse images from a StackDataGridView when it
 * supplies them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SchLibGenerationTool.Source_Code.Controls.Grids;

namespace SchLibGenerationTool.Controls.Grids
{
    /// <summary>
    /// A grid row that is either a group header or a data row of a group. A group row paints its
    /// group's text and item count with a collapse or expand icon; a data row of a collapsed group
    /// is hidden.
    /// </summary>
    public class OutlookGridRow : DataGridViewRow
    {
        /// <summary>
        /// Icon edge length and its left inset in pixels, shared by painting and hit testing.
        /// </summary>
        private const int IconSize = 11;
        private const int IconLeft = 4;

        public bool IsGroupRow { get; set; }

        public IOutlookGridGroup Group { get; set; }

        public Guid DataSourceRowId { get; set; }

        /// <summary>
        /// A data row of a collapsed group reports itself hidden even while its own Visible flag
        /// stays true, so expanding restores it without touching the flag.
        /// </summary>
        public override bool Visible
        {
            get { return !IsHiddenByGroup() && base.Visible; }
            set { base.Visible = value; }
        }

        public override DataGridViewElementStates GetState(int rowIndex)
        {
            var state = base.GetState(rowIndex);
            // Only the Visible bit is cleared, so selection and other states survive a collapse.
            return IsHiddenByGroup() ? state & ~DataGridViewElementStates.Visible : state;
        }

        private bool IsHiddenByGroup()
        {
            // Group rows are never hidden this way, so a collapsed group can still be clicked
            // open.
            return !IsGroupRow && Group != null && Group.Collapsed;
        }

        public override object Clone()
        {
            var row = (OutlookGridRow)base.Clone();
            row.IsGroupRow = IsGroupRow;
            // The clone shares the same group object, so collapsing either row's group affects
            // both.
            row.Group = Group;
            row.DataSourceRowId = DataSourceRowId;
            return row;
        }

        /// <summary>
        /// True when the mouse is over the icon in the first cell of a group row.
        /// </summary>
        public bool IsIconHit(DataGridViewCellMouseEventArgs e)
        {
            // X is measured from the cell's left edge, so the hit range is 4 through 15 px
            // inclusive.
            return IsGroupRow && e.ColumnIndex == 0 && e.X >= IconLeft && e.X <= IconLeft + IconSize;
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle rowBounds, int rowIndex,
                                      DataGridViewElementStates rowState, bool isFirstDisplayedRow, bool isLastVisibleRow)
        {
            // Data rows, and rows not yet in a grid or without a group, paint normally.
            if (!IsGroupRow || Group == null || DataGridView == null)
            {
                base.Paint(graphics, clipBounds, rowBounds, rowIndex, rowState, isFirstDisplayedRow, isLastVisibleRow);
                return;
            }

            var grid = DataGridView;
            // Starts after the row headers and moves with horizontal scrolling, so the text stays
            // lined up with the first cell.
            var left = rowBounds.Left + (grid.RowHeadersVisible ? grid.RowHeadersWidth : 0) - grid.HorizontalScrollingOffset;
            var bounds = new Rectangle(left, rowBounds.Top, rowBounds.Right - left, rowBounds.Height);
            using (var back = new SolidBrush(grid.BackgroundColor))
            using (var line = new Pen(SystemColors.Highlight))
            using (var text = new SolidBrush(grid.DefaultCellStyle.ForeColor))
            using (var font = new Font(grid.Font, FontStyle.Bold))
            {
                // The background fills the full row, row header area included, to clear the
                // standard cell painting.
                graphics.FillRectangle(back, rowBounds);
                // The underline sits 2 px above the bottom so it stays inside the row.
                graphics.DrawLine(line, bounds.Left, bounds.Bottom - 2, bounds.Right, bounds.Bottom - 2);

                // Vertically centred; e.g. a 26 px row gives a top offset of (26 - 11) / 2 = 7.
                var iconRect = new Rectangle(bounds.Left + IconLeft, bounds.Top + (bounds.Height - IconSize) / 2, IconSize, IconSize);
                DrawIcon(graphics, iconRect, Group.Collapsed);

                // Text starts 6 px past the icon; the default group shows "Value (ItemCount)".
                graphics.DrawString(Group.ToString(), font, text, bounds.Left + IconLeft + IconSize + 6,
                                    bounds.Top + (bounds.Height - font.Height) / 2);
            }
        }

        private void DrawIcon(Graphics graphics, Rectangle rect, bool collapsed)
        {
            var grid = DataGridView as StackDataGridView;
            // Collapsed groups get the expand image, open ones the collapse image.
            var image = grid == null ? null : collapsed ? grid.ExpandIcon : grid.CollapseIcon;
            if (image != null)
            {
                graphics.DrawImage(image, rect);
                return;
            }

            // A drawn plus to expand, minus to collapse.
            graphics.FillRectangle(Brushes.White, rect);
            graphics.DrawRectangle(Pens.Gray, rect);
            var middleY = rect.Top + rect.Height / 2;
            var middleX = rect.Left + rect.Width / 2;
            graphics.DrawLine(Pens.Black, rect.Left + 2, middleY, rect.Right - 2, middleY);
            // The vertical bar turns the minus into a plus.
            if (collapsed)
            {
                graphics.DrawLine(Pens.Black, middleX, rect.Top + 2, middleX, rect.Bottom - 2);
            }
        }
    }
}
