using System;
using System.Windows.Forms;

namespace SchLibGenerationTool.Controls.Grids
{
    /// <summary>
    /// A run of rows with one value in Column. CompareTo takes a cell value.
    /// </summary>
    public interface IOutlookGridGroup : ICloneable, IComparable
    {
        DataGridViewColumn Column { get; set; }

        object Value { get; set; }

        bool Collapsed { get; set; }

        int ItemCount { get; set; }

        int Height { get; }
    }

    public class OutlookGridDefaultGroup : IOutlookGridGroup
    {
        public DataGridViewColumn Column { get; set; }

        public object Value { get; set; }

        public bool Collapsed { get; set; }

        public int ItemCount { get; set; }

        public int Height { get; set; } = 26;

        /// <summary>
        /// Values compare by their text, so a group made from "A" matches a cell holding "A".
        /// </summary>
        public int CompareTo(object obj)
        {
            return string.Compare($"{Value}", $"{obj}", StringComparison.Ordinal);
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return $"{Value} ({ItemCount})";
        }
    }
}
