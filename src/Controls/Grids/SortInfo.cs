/*
 * One sort key: a property name fixed at construction, plus a direction that starts Ascending and
 * may be changed later.
 */
using System.Windows.Forms;

namespace SchLibGenerationTool.Controls.Grids
{
    public class SortInfo 
    {
        public SortInfo(string propertyName)
        {
            PropertyName = propertyName;
            Order = SortOrder.Ascending;
        }

        public string PropertyName { get; private set; }
        public SortOrder Order { get; set; }
    }
}
