/*
 * Snapshots a DataGridView row as a list of its cell values, keeping the bound object and a Guid
 * id so rows can be compared and edited apart from the grid.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace SchLibGenerationTool.Controls.Grids
{
    public class DataSourceRow : CollectionBase
    {
        private readonly object boundItem;
        /// <summary>
        /// The id comes from a DataSourceItem bound item, otherwise from a fresh Guid, so rows
        /// without one still get distinct ids. Cell values are collected in cell order.
        /// </summary>
        public DataSourceRow(DataGridViewRow row)
        {
            if (row == null) throw new ArgumentNullException("row");
            var dataSourceItem = row.DataBoundItem as DataSourceItem;
            DataSourceRowId = dataSourceItem != null ? dataSourceItem.Id : Guid.NewGuid();
            boundItem = row.DataBoundItem;
            foreach (DataGridViewCell cell in row.Cells)
            {
                InnerList.Add(cell.Value);
            }
        }
        
        public Guid DataSourceRowId { get; set; }

        public object this[int index]
        {
            get { return List[index]; }
        }

        public object BoundItem
        {
            get { return boundItem; }
        }

        /// <summary>
        /// Writes into the snapshot first, then by reflection into the bound object's public
        /// property of that name. With no bound item or no such property, only the snapshot
        /// changes.
        /// </summary>
        public void SetValue(int index, string dataPropertyName, object value)
        {
            if (dataPropertyName == null)
                throw new ArgumentNullException("dataPropertyName");

            InnerList[index] = value;
            if (boundItem == null)
                return;
            var property = boundItem.GetType().GetProperty(dataPropertyName);
            if (property == null)
                return;

            property.SetValue(boundItem, value, null);
        }

    }
}
