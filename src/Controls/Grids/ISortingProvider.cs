/*
 * Compares two DataSourceRow items by the multi-column sort and group column last set.
 */
using System.Collections.Generic;

namespace SchLibGenerationTool.Controls.Grids
{
    public interface ISortingProvider
    {
        void SetSortConfig(List<SortInfo> multiSortOrders, string groupColumnName);

        int Comparison(DataSourceRow x, DataSourceRow y);
    }
}
