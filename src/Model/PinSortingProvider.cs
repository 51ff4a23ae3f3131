/*
 * Sorts pin rows by an ordered list of sort keys, placing the grouping column first when one is
 * set and breaking full ties by Position. SetSortConfig stores the keys and group name that every
 * later comparison reads. The list is copied for each comparison, so the stored list is never
 * reordered. Cell and PinsInfo are plain data holders.
 */
using System.Collections.Generic;
using System.Linq;
using SchLibGenerationTool.Common;
using SchLibGenerationTool.Controls.Grids;
using SchLibGenerationTool.Source_Code.Model;

namespace SchLibGenerationTool.Model
{
    public class PinSortingProvider : ISortingProvider
    {
        private string groupColumnName;
        private List<SortInfo> multiSortOrders;

        public void SetSortConfig(List<SortInfo> multiSortOrders, string groupColumnName)
        {
            this.multiSortOrders = multiSortOrders;
            this.groupColumnName = groupColumnName;
        }

        public int Comparison(DataSourceRow x, DataSourceRow y)
        {
            int comparisonResult;
            if (x.TryCompare(y, out comparisonResult))
            {
                return comparisonResult;
            }
            // Bound items that are not a Pin become null before the Pin comparison.
            return Compare(x.BoundItem as Pin, y.BoundItem as Pin);
        }

        public int Compare(Pin x, Pin y)
        {
            int comparisonResult;
            if (x.TryCompare(y, out comparisonResult))
            {
                return comparisonResult;
            }

            List<SortInfo> sortInfos;
            if (multiSortOrders == null)
            {
                sortInfos = new List<SortInfo>();
            }
            else
            {
                sortInfos = multiSortOrders.ToList();
            }

            // The group column moves to the front, keeping its own direction if it was already a
            // key or taking Ascending if added. Keys [Name desc, Type] with group Type become
            // [Type, Name desc].
            if (!string.IsNullOrEmpty(groupColumnName))
            {
                SortInfo groupSortInfo = sortInfos.FirstOrDefault(m => m.PropertyName == groupColumnName);
                if (groupSortInfo == null)
                {
                    sortInfos.Insert(0, new SortInfo(groupColumnName));
                }
                else
                {
                    sortInfos.Remove(groupSortInfo);
                    sortInfos.Insert(0, groupSortInfo);
                }
            }
            foreach (SortInfo sortInfo in sortInfos)
            {
                // The first key that tells the pins apart decides the result, negated for any
                // order other than Ascending, including None.
                comparisonResult = PinComparer.Compare(x, y, sortInfo.PropertyName);
                if (comparisonResult != 0)
                {
                    return sortInfo.Order == System.Windows.Forms.SortOrder.Ascending ? comparisonResult : -comparisonResult;
                }
            }
            // Pins equal on every key fall back to Position order.
            return PinComparer.Compare(x, y, null);
        }
    }


    public class Cell
    {
        public int RowIndex { get;  set; }
        public int ColumnIndex { get; set; }
        public object Value { get; set; }
    }

    public class PinsInfo
    {
        public List<Pin> Pins { get; set; }
        public PinLayoutStyles PinLayoutStyle { get; set; }
        public bool UseGroups { get; set; }
        
    }
}
