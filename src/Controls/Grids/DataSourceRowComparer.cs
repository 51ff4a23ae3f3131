/*
 * Adapts a non-generic IComparer to DataSourceRow by comparing the rows' bound items, so row order
 * follows whatever order the wrapped comparer gives those objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SchLibGenerationTool.Controls.Grids
{
    internal class DataSourceRowComparer : IComparer<DataSourceRow>
    {
        private readonly IComparer baseComparer;

        public DataSourceRowComparer(IComparer baseComparer)
        {
            if (baseComparer == null)
            {
                throw new ArgumentNullException("baseComparer");
            }
            this.baseComparer = baseComparer;
        }

        #region Implementation of IComparer<in DataSourceRow>

        /// <summary>
        /// Only BoundItem reaches the wrapped comparer, so the cell snapshots play no part in the
        /// order.
        /// </summary>
        public int Compare(DataSourceRow x, DataSourceRow y)
        {
            return baseComparer.Compare(x.BoundItem, y.BoundItem);
        }

        #endregion
    }
}
