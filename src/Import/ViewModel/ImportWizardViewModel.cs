/*
 * Text set in InputData is split into lines, then each line is split by the enabled delimiters
 * into a DataTable that widens to fit the widest line. Finish then turns the mapped columns into
 * LineValues. Every delimiter or text change rebuilds the preview straight away. The column
 * mapping lives in PositionColumns, built lazily from the subclass's GetProperties and from
 * positions passed to SetLastPositionColumns, so that method affects the mapping only if it is
 * called before PositionColumns is first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using SchLibGenerationTool.Source_Code.Common;
using SchLibGenerationTool.ViewModel;

namespace SchLibGenerationTool.Import.ViewModel
{
    /// <summary>
    /// Base for paste-import wizards. It splits raw text into a preview DataTable using the active
    /// delimiters, lets the user map table columns to named properties, then builds LineValues and
    /// records every cell that IsValid rejects.
    /// </summary>
    public abstract class ImportWizardViewModel : ViewModelBase
    {
        /// <summary>
        /// Marks a property with no column. DefaultHeader is the placeholder entry that starts
        /// mapped to it.
        /// </summary>
        public const int NoSetColumn = -1;
        public const string DefaultHeader = "---";

        private string otherSign;
        /// <summary>
        /// Key '*' stands for the user-typed OtherSign; the other keys are literal delimiters. Only
        /// tab starts enabled.
        /// </summary>
        protected readonly Dictionary<char, bool> Delimiters;
        /// <summary>
        /// Input split into lines, or null when InputData is empty. Kept so delimiter changes can
        /// re-split without re-reading the text.
        /// </summary>
        private string[] lines;
        private bool isBusy;
        private DataTable data;
        private Dictionary<string, int> positionColumns;
        private string inputData;
        private Dictionary<int, string> properties;
        private ErrorsPositions errorsLocation;
        /// <summary>
        /// Positions from a previous mapping, consulted only when PositionColumns is built.
        /// </summary>
        private Dictionary<string, int> lastPositionColumns;

        protected ImportWizardViewModel()
        {
            Delimiters = new Dictionary<char, bool>
                {
                    {'*', false},
                    {'\t', true},
                    {' ', false},
                    {',', false},
                    {';', false}
                };
        }

        public string InputData
        {
            get { return inputData ?? (inputData = string.Empty); }
            set
            {
                // Unchanged text skips the reparse; any change re-splits the lines and rebuilds
                // Data.
                if (inputData == value)
                {
                    return;
                }
                inputData = value;
                Reload();
            }
        }

        public string OtherSign
        {
            get { return otherSign ?? (otherSign = string.Empty); }
            set
            {
                if (otherSign == value)
                {
                    return;
                }
                otherSign = value;
                OnPropertyChanged("OtherSign");
                // Typing a sign enables the custom delimiter and clearing it disables it. When
                // that flag actually changes, its setter refreshes too, so the preview is rebuilt
                // twice.
                UseOtherDelimiter = !string.IsNullOrEmpty(otherSign);
                RefreshPreviewData();
            }
        }

        public bool UseOtherDelimiter
        {
            get { return Delimiters['*']; }
            set
            {
                if (Delimiters['*'] == value)
                {
                    return;
                }
                Delimiters['*'] = value;
                OnPropertyChanged("UseOtherDelimiter");
                RefreshPreviewData();
            }
        }

        public bool UseTabDelimiter
        {
            get { return Delimiters['\t']; }
            set
            {
                if (Delimiters['\t'] == value)
                {
                    return;
                }
                Delimiters['\t'] = value;
                OnPropertyChanged("UseTabDelimiter");
                RefreshPreviewData();
            }
        }

        public bool UseSemicolonDelimiter
        {
            get { return Delimiters[';']; }
            set
            {
                if (Delimiters[';'] == value)
                {
                    return;
                }
                Delimiters[';'] = value;
                OnPropertyChanged("UseSemicolonDelimiter");
                RefreshPreviewData();
            }
        }

        public bool UseCommaDelimiter
        {
            get { return Delimiters[',']; }
            set
            {
                if (Delimiters[','] == value)
                {
                    return;
                }
                Delimiters[','] = value;
                OnPropertyChanged("UseCommaDelimiter");
                RefreshPreviewData();
            }
        }

        public bool UseSpaceDelimiter
        {
            get { return Delimiters[' ']; }
            set
            {
                if (Delimiters[' '] == value)
                {
                    return;
                }
                Delimiters[' '] = value;
                OnPropertyChanged("UseSpaceDelimiter");
                RefreshPreviewData();
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy == value)
                {
                    return;
                }
                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Replaced wholesale on every refresh, so columns removed through RemoveColumn stay
        /// removed only until the next text or delimiter change.
        /// </summary>
        public DataTable Data
        {
            get { return data; }
            private set
            {
                data = value;
                OnPropertyChanged("Data");
            }
        }

        /// <summary>
        /// Null until Finish finds at least one mapped column and a table; each Finish resets it.
        /// </summary>
        public LineValuesCollection Lines { get; private set; }
        public ErrorsPositions ErrorsLocation
        {
            // Created on demand. Finish clears the field, so errors from an earlier run are
            // dropped.
            get { return errorsLocation ?? (errorsLocation = new ErrorsPositions()); }
        }

        public Dictionary<string, int> PositionColumns
        {
            get { return positionColumns ?? (positionColumns = GetPositionColumns()); }
        }

        private Dictionary<string, int> GetPositionColumns()
        {
            // Starts with DefaultHeader at NoSetColumn, then adds each property name with its
            // remembered column or NoSetColumn. A property name repeated, or equal to
            // DefaultHeader, makes Add throw.
            var baseColumns = new Dictionary<string, int>
                {
                    {DefaultHeader, NoSetColumn}
                };
            foreach (var property in Properties)
            {
                baseColumns.Add(property.Value, GetLastPositionColumn(property.Value));
            }
            return baseColumns;
        }

        public Dictionary<int, string> Properties
        {
            get { return properties ?? (properties = GetProperties()); }
        }

        /// <summary>
        /// Unknown names are ignored. Any name already on that column is unset first, so a column
        /// feeds at most one name: mapping "B" to column 2 while "A" holds it leaves A at
        /// NoSetColumn.
        /// </summary>
        public void Map(string name, int columnIndex)
        {
            if (PositionColumns.ContainsKey(name))
            {
                var existsWithColumn = PositionColumns.Where(m => m.Value == columnIndex).Select(m => m.Key).ToList();
                foreach (var existingName in existsWithColumn)
                {
                    PositionColumns[existingName] = NoSetColumn;
                }

                PositionColumns[name] = columnIndex;
                OnPropertyChanged("PositionColumns");
            }
        }

        public void Finish()
        {
            errorsLocation = null;
            Lines = null;
            // If no real property is mapped, or no text was ever given, Lines stays null.
            var columns = PositionColumns.Where(m => m.Value != NoSetColumn && m.Key != DefaultHeader).Select(m => m.Value).ToList();
            if (columns.Count > 0 && Data != null)
            {
                FillLines(columns);
            }
            // Reading ErrorsLocation here recreates the collection cleared above; the change is
            // raised only when some cell failed IsValid.
            if (ErrorsLocation.Count >0)
            {
                OnPropertyChanged("ErrorsLocation");
            }
        }

        public void SetLastPositionColumns(Dictionary<string, int> lastPositionColumns)
        {
            // The dictionary is stored by reference and read later, when PositionColumns is built.
            this.lastPositionColumns = lastPositionColumns;
        }


        /// <summary>
        /// Walks every preview row. For each mapped column within the table width, it stores the
        /// cell text under the property index that column maps to and records cells that IsValid
        /// rejects.
        /// </summary>
        private void FillLines(List<int> columns)
        {
            Lines = new LineValuesCollection();
            var propertyPos = GetPositionPropertyIndex();
            var totalColumns = Data.Columns.Count;

            foreach (var row in Data.Rows)
            {
                var line = new LineValues();
                foreach (var column in columns)
                {
                    // A remembered column beyond the current table width is skipped, leaving that
                    // property unset on every line.
                    if (totalColumns > column)
                    {
                        int propertyPosition = propertyPos[column];
                        // Formatting renders the DBNull of a short row's missing cell as an empty
                        // string.
                        string str = String.Format("{0}", ((DataRow)row)[column]);
                        line.SetValue(propertyPosition, str);
                        if (!IsValid(propertyPosition, str))
                        {
                            // Lines.Count equals this row's index because the line is added only
                            // after its cells are checked.
                            ErrorsLocation.AddErrorLocation(Lines.Count, column);
                        }

                    }
                    
                }

                Lines.Add(line);
                
            }
        }

        /// <summary>
        /// Inverts the mapping to column index -&gt; property index, skipping unmapped properties.
        /// Two properties on the same column would make Add throw.
        /// </summary>
        private Dictionary<int, int> GetPositionPropertyIndex()
        {
            var dictionary = new Dictionary<int, int>();
            foreach (var index in Properties.Keys)
            {
                var key = Properties[index];
                int value = PositionColumns[key];
                if (value != NoSetColumn)
                {
                    dictionary.Add(value, index);
                }
                
            }
            return dictionary;
        }

        private void Reload()
        {
            
            if (string.IsNullOrEmpty(InputData))
            {
                lines = null;
            }
            else
            {
                lines = SplitHelper.SplitToLines(InputData);
            }
            RefreshPreviewData();
        }

        private void RefreshPreviewData()
        {
            var result = new DataTable();
            // No text gives an empty table with no columns rather than null.
            if (lines == null)
            {
                Data = result;
                return;
            }

            // Keeps only the enabled delimiters, with '*' replaced by the first character of
            // OtherSign; for example, OtherSign "|;" contributes only '|'.
            var delimiters = Delimiters
                .Where(m => m.Value)
                .Select(m => m.Key == '*' ? OtherSign.FirstOrDefault() : m.Key).ToList();
            IsBusy = true;
            foreach (var line in lines)
            {
                string[] values;
                // With no delimiter enabled, each line becomes a single-column row.
                if (delimiters.Any())
                {
                    values = line.Split(delimiters.ToArray());
                }
                else
                {
                    values = new [] { line };
                }
                // Columns are only ever added, so the table is as wide as its widest line and
                // shorter rows leave trailing cells DBNull. Lines of 2, 4 and 3 fields give 4
                // columns.
                int surplus = values.Length - result.Columns.Count;

                if (surplus>0)
                {

                    for (int i=0;i<surplus;i++)
                    {
                        result.Columns.Add(new DataColumn());
                    }
                }

                FillRow(result, values);
            }
            Data = result;
            IsBusy = false;
        }

        private void FillRow(DataTable data, string[] values)
        {
            // Relies on the caller having widened the table to at least values.Length columns;
            // values are placed by position.
            DataRow row = data.NewRow();
            for (int index = 0; index < values.Length; index++)
            {
                row[index] = values[index];
            }
            data.Rows.Add(row);
        }

        /// <summary>
        /// The subclass supplies property index -&gt; name; the result is read once and cached by
        /// Properties.
        /// </summary>
        protected abstract Dictionary<int, string> GetProperties();

        private int GetLastPositionColumn(string columnName)
        {
            if (lastPositionColumns != null && lastPositionColumns.ContainsKey(columnName))
            {
                return lastPositionColumns[columnName];
            }
            return NoSetColumn;
        }

        /// <summary>
        /// Columns added without a name get default names from DataTable. Remaining columns shift
        /// left, so a mapped index past the removed one then refers to the next column along. An
        /// unknown name or missing table is ignored.
        /// </summary>
        public void RemoveColumn(string dataPropertyName)
        {
            if (Data != null && Data.Columns.Contains(dataPropertyName))
            {
                var column = Data.Columns[dataPropertyName];
                Data.Columns.Remove(column);
            }
        }

        /// <summary>
        /// Checks one cell's text against the property at that index; a false result records the
        /// cell in ErrorsLocation during Finish.
        /// </summary>
        protected abstract bool IsValid(int propertyIndex, string value);
    }
}
