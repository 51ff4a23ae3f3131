/*
 * Orders pins by a named property: Position by default, Designator by leading-number rules, and
 * any other property through reflection. Whenever TryCompare settles a pair, its result is
 * returned first.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SchLibGenerationTool.Common;
using SchLibGenerationTool.Source_Code.Model;

namespace SchLibGenerationTool.Model
{
    internal class PinComparer : IComparer<Pin>
    {
        public static int Compare(Pin x, Pin y, string propertyName)
        {
            int comparisonResult;
            if (x.TryCompare(y, out comparisonResult))
            {
                return comparisonResult;
            }
            
            if (string.IsNullOrEmpty(propertyName) || propertyName == "Position")
            {
                return x.Position.CompareTo(y.Position);
            }

            if (propertyName == "Designator")
            {
                return CompareDesignator(x, y);
            }

            // Other names are read by reflection, and values TryCompare cannot settle are compared
            // as text with numbers first. An unknown name falls back to Position order.
            PropertyInfo property = typeof(Pin).GetProperty(propertyName);
            if(property != null)
            {
                var valueX = property.GetValue(x, null);
                var valueY = property.GetValue(y, null);
                if (valueX.TryCompare(valueY, out comparisonResult))
                {
                    return comparisonResult;
                }
                return CompareFirstAsNumber(valueX.ToString(), valueY.ToString());
            }
            return x.Position.CompareTo(y.Position);
        }

        private static int CompareDesignator(Pin x, Pin y)
        {
            return CompareFirstAsNumber(x.Designator, y.Designator);
        }

        /// <summary>
        /// Strings that parse as whole numbers sort numerically before all others. A failed parse
        /// counts as 0, so non-numbers and "0" form a text group compared case-insensitively. Thus
        /// "2" &lt; "10" &lt; "A1" &lt; "b", and "01" equals "1".
        /// </summary>
        private static int CompareFirstAsNumber(string x, string y)
        {
            int nX = 0;
            int nY = 0;
            if (!string.IsNullOrEmpty(x))
            {
                int.TryParse(x, out nX);
            }
            if (!string.IsNullOrEmpty(y))
            {
                int.TryParse(y, out nY);
            }
            if (nX == nY)
            {
                if (nX == 0)
                {
                    return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
                }
                return 0;
            }
            if (nX == 0)
            {
                return 1;
            }
            if (nY == 0)
            {
                return -1;
            }
            return nX.CompareTo(nY);
        }

        /// <summary>
        /// As an IComparer&lt;Pin&gt;, orders by Position.
        /// </summary>
        public int Compare(Pin x, Pin y)
        {
            return Compare(x, y, null);
        }
    }
}
