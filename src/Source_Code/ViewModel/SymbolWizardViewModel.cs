/*
 * Backs a symbol-wizard screen that edits a list of pins, assigns them to sides and hands them to
 * a library manager for placement. Every change to the pin list (count, layout style, clearing,
 * pasting, moving) is built as a delegate and funnelled through FillPins. FillPins delays it on a
 * background task and cancels any request still waiting, so only the newest edit reaches the Pins
 * property. Pins is loaded lazily, either from an existing component or as PinNumber fresh pins,
 * and isLoading keeps the PinNumber and style setters from recalculating during that load. Copy
 * and paste convert between tab-separated clipboard text and grid cells, and the selected cells
 * decide which rows and columns are written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EDP;
using SchLibGenerationTool.Common;
using SchLibGenerationTool.Import;
using SchLibGenerationTool.Model;
using SchLibGenerationTool.Raters;
using SchLibGenerationTool.Source_Code.Common;
using SchLibGenerationTool.Source_Code.Common.Log;
using SchLibGenerationTool.Source_Code.Model;
using SchLibGenerationTool.Source_Code.SchLib;
using SchLibGenerationTool.View;
using SchLibGenerationTool.ViewModel;

namespace SchLibGenerationTool.Source_Code.ViewModel
{
    /// <summary>
    /// Provides a ViewModel for Symbol Wizard view of schematic symbol generation tool
    /// </summary>
    public class SymbolWizardViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Shared comparer used to order pins before trimming and side assignment.
        /// </summary>
        private static readonly PinComparer Comparer = new PinComparer();
        private readonly List<PinLayoutStyles> pinLayoutStyleList;
        /// <summary>
        /// Count of PinProperty values. A pasted line with more columns than this is rejected, and
        /// a single-cell paste may write up to this column index.
        /// </summary>
        private readonly int maxColumns;
        private readonly ClipboardProvider clipboardProvider;
        private readonly SchLibManager schLibManager;
        private int pinNumber;
        private bool useGroups;
        private bool isBusy;
        private List<Sides> sides;
        private PinLayoutStyles selectedPinLayoutStyle;
        private List<TPinElectrical> electricalTypes;
        private List<Cell> selectedCells;
        private List<Pin> pins;
        /// <summary>
        /// Set while LoadPins copies values from an existing component, so the PinNumber and
        /// SelectedPinLayoutStyle setters skip recalculation.
        /// </summary>
        private bool isLoading = false;
        /// <summary>
        /// Token source for the single pending FillPins request. Each new request cancels and
        /// replaces it, and it is only touched under the locked object.
        /// </summary>
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// Set by Close. It is volatile so FillPins calls on any thread see it without taking the
        /// lock.
        /// </summary>
        private volatile bool isBreak;
        private readonly object locked = new object();

        #endregion

        public SymbolWizardViewModel()
        {
            pinLayoutStyleList = Enum.GetValues(typeof (PinLayoutStyles)).Cast<PinLayoutStyles>().ToList();
            clipboardProvider = new ClipboardProvider();
            schLibManager = new SchLibManager();
            SortingProvider = new PinSortingProvider();
            maxColumns = Enum.GetValues(typeof (PinProperty)).Length;
            // Set through the field rather than the property, so no recalculation starts before a
            // pin list exists. LoadPins uses this count when it finds no existing component.
            pinNumber = 4;
        }

        /// <summary>
        /// Gets the pins sorting provider class
        /// </summary>
        /// <value>The sorting provider.</value>
        public PinSortingProvider SortingProvider { get; private set; }

        /// <summary>
        /// Gets or sets the pin count
        /// </summary>
        /// <value>The pin number.</value>
        public int PinNumber
        {
            get { return pinNumber; }
            set
            {
                if (pinNumber != value)
                {
                    pinNumber = value;
                    // Negative counts are clamped, e.g. -3 becomes 0, which RecalcByPinNumber
                    // turns into an empty pin list.
                    if (pinNumber < 0)
                        pinNumber = 0;
                    OnPropertyChanged("PinNumber");

                    // While loading, the count only mirrors the loaded pins. Recalculating here
                    // would read Pins while its field is still null and re-enter LoadPins.
                    if (isLoading)
                        return;
                    RecalcByPinNumber();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether should use groups
        /// </summary>
        /// <value>To use groups.</value>
        public bool UseGroups
        {
            get { return useGroups; }
            set
            {
                if (useGroups != value)
                {
                    useGroups = value;
                    OnPropertyChanged("UseGroups");
                }
            }
        }

        /// <summary>
        /// Gets or sets a busy indicator value
        /// </summary>
        /// <value>Is busy.</value>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        /// <summary>
        /// Gets or sets the pin layout style of schematic symbol
        /// </summary>
        /// <value>The pin layout style.</value>
        public PinLayoutStyles SelectedPinLayoutStyle
        {
            get { return selectedPinLayoutStyle; }
            set
            {
                if (selectedPinLayoutStyle != value)
                {
                    selectedPinLayoutStyle = value;
                    OnPropertyChanged("SelectedPinLayoutStyle");

                    if (isLoading)
                        return;
                    // Reassigns the sides of the current pins unless the new style is Manual.
                    RecalcBySide();
                }
            }
        }

        /// <summary>
        /// Gets the list of existing pin layout styles
        /// </summary>
        public List<PinLayoutStyles> PinLayoutStyleList
        {
            get { return pinLayoutStyleList; }
        }

        /// <summary>
        /// Gets or sets the list of selected cells in the grid
        /// </summary>
        /// <value>The selected cells.</value>
        public List<Cell> SelectedCells
        {
            get { return selectedCells ?? (selectedCells = new List<Cell>()); }
            set { selectedCells = value; }
        }

        /// <summary>
        /// Gets the list of pins which should place on the schematic symbol
        /// </summary>
        /// <value>The pins.</value>
        public List<Pin> Pins
        {
            // The first read loads pins from the current component or creates PinNumber defaults.
            // The result is stored without raising a change notification.
            get { return pins ?? (pins = LoadPins()); }
            private set
            {
                // The field is assigned before PinNumber, so the RecalcByPinNumber started by that
                // setter finds Pins.Count equal to PinNumber and returns at once. This setter runs
                // on the FillPins background task.
                pins = value;
                OnPropertyChanged("Pins");
                PinNumber = pins == null ? 0 : pins.Count;
            }
        }

        /// <summary>
        /// Gets the list of existing pin electrical types
        /// </summary>
        public List<TPinElectrical> ElectricalTypes
        {
            get { return electricalTypes ?? (electricalTypes = Enum.GetValues(typeof(TPinElectrical)).Cast<TPinElectrical>().ToList()); }
        }

        /// <summary>
        /// Gets the list of existing sides of schematic symbol
        /// </summary>
        public List<Sides> SideList
        {
            get { return sides ?? (sides = Enum.GetValues(typeof(Sides)).Cast<Sides>().ToList()); }
        }

        /// <summary>
        /// Places of created schematic symbol to a new one component in the opened library
        /// </summary>
        public void Place()
        {
            // Statistics are reported before placing, using the same values the placement
            // receives.
            ReportPlaceStatistic("Component");

            // Passes the current list, style and grouping flag as one object. PlacePart differs
            // only in calling PlaceInEmptyPart.
            schLibManager.PlaceInCurrentOrNewPart(new PinsInfo
                                    {
                                        Pins = Pins,
                                        PinLayoutStyle = SelectedPinLayoutStyle,
                                        UseGroups = UseGroups
                                    });
        }

        /// <summary>
        /// Places of created schematic symbol to a new one part in the opened library
        /// </summary>
        public void PlacePart()
        {
            ReportPlaceStatistic("Part");
            
            schLibManager.PlaceInEmptyPart(new PinsInfo
                                    {
                                        Pins = Pins,
                                        PinLayoutStyle = SelectedPinLayoutStyle,
                                        UseGroups = UseGroups
                                    });
        }

        /// <summary>
        /// Clears the pins
        /// </summary>
        public void ClearPins()
        {
            // Goes through FillPins like other edits, so clearing waits out the default delay and
            // a later edit can supersede it. PinNumber then follows to 0 through the Pins setter.
            FillPins(() => RecalcPins.Empty);
        }

        /// <summary>
        /// Determines whether you can copy pins
        /// </summary>
        /// <value><c>true</c> if [can copy pins]; otherwise, <c>false</c>.</value>
        public bool CanCopyPins
        {
            get { return SelectedCells.Count > 0; }
        }

        /// <summary>
        /// Copies the pin descriptions to clipboard
        /// </summary>
        public void CopyPins()
        {
            if (!CanCopyPins)
                return;

            // Selected cells are turned into tab-separated rows by CellsToString.
            clipboardProvider.SetText(CellsToString(SelectedCells));
        }

        /// <summary>
        /// Determines whether you can paste pins
        /// </summary>
        /// <value><c>true</c> if [can paste pins]; otherwise, <c>false</c>.</value>
        public bool CanPastePins
        {
            get { return clipboardProvider.ContainsText(); }
        }

        /// <summary>
        /// Pastes the pins
        /// </summary>
        /// <returns></returns>
        public bool PastePins()
        {
            // Returns false without changing anything when the clipboard holds no text, or only
            // whitespace.
            if (!clipboardProvider.ContainsText())
                return false;
            var input = clipboardProvider.GetText();
            if (string.IsNullOrWhiteSpace(input))
                return false;

            // Works on clones or on a new list, so a paste that fails part way leaves the
            // displayed pins untouched.
            var pasteInfo = DefinePasteInfo();
            
            var pinList = pasteInfo.Pins;
            // Sorting with the grid's sorting provider lines list indexes up with the grid row
            // indexes used as paste bounds.
            pinList.Sort(SortingProvider.Compare);
            // splits to lines by end of lines marker
            var lines = SplitHelper.SplitToLines(input);

            var values = new LineValuesCollection();
            foreach (var line in lines)
            {
                var lineValues = new LineValues();

                // splits to columns by tabulator
                var columns = line.Split(new[] { '\t' });
                for (var j = 0; j < columns.Length; j++)
                {
                    var column = columns[j];
                    if (!String.IsNullOrEmpty(column))
                        column = column.Trim(); // remove white spaces from the begin and end of cell's value

                    // Columns are offset by the leftmost selected column. For example, with the
                    // leftmost selection at column 2, the text "A\tB" writes A to property index 2
                    // and B to property index 3 of that row's pin.
                    lineValues.SetValue(pasteInfo.FirstColumnIndex + j, column); // sets value to the cell
                }
                values.Add(lineValues);
            }
            // Only a fully successful fill is applied. The delegate just hands over the already
            // filled list.
            if (TryFillPins(values, pasteInfo, pinList))
            {
                FillPins(() => new RecalcPins(pinList));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Follows the same fill path as PastePins, but the line values come from the import wizard
        /// dialog. A null result means nothing is applied.
        /// </summary>
        private void ShowDialogImportWizard(PasteInfo pasteInfo)
        {
            LineValuesCollection values = ViewLocator.ShowDialogImportWizard();
            if (values == null)
                return;
            var pinList = pasteInfo.Pins;
            pinList.Sort(SortingProvider.Compare);
            if (TryFillPins(values, pasteInfo, pinList))
            {
                FillPins(() => new RecalcPins(pinList));
            }
        }

        /// <summary>
        /// Pastes the data to pins from clipboard in smart manner
        /// </summary>
        public void SmartPastePins()
        {
            var pasteInfo = DefinePasteInfo();
            ShowDialogImportWizard(pasteInfo);
        }

        /// <summary>
        /// Writes line values into pins row by row, starting at FirstRowIndex and stopping after
        /// LastRowIndex or when the lines run out. Rows beyond the list get new pins only when
        /// AllowNew is set; otherwise filling stops there and still counts as success. A line wider
        /// than maxColumns, or any value SetPinValue rejects, ends the loop and returns false, and
        /// pins written before that stay changed in the given list.
        /// </summary>
        private bool TryFillPins(LineValuesCollection lines, PasteInfo pasteInfo, List<Pin> pins)
        {
            bool hasError = false;
            var pinListIndex = pasteInfo.FirstRowIndex;
            foreach (var line in lines) // reads lines
            {
                // checks closing the border
                if (pinListIndex > pasteInfo.LastRowIndex)
                    break;

                // adds new pin to pin list, if it is necessary and it is possible
                if (pins.Count <= pinListIndex)
                {
                    if (!pasteInfo.AllowNew)
                        break;

                    // The new pin takes position index+1, e.g. row 4 becomes a pin with position
                    // and designator 5.
                    pins.Add(CreateNewPin(pinListIndex + 1));
                }

                var pin = pins[pinListIndex];

                // checks closing the border
                if (line.Count > maxColumns)
                {
                    hasError = true;
                    break;
                }

                // Only the column indexes present in the line are written. Other properties of the
                // pin keep their values.
                foreach (int propIndex in line.PropertyIndexes())
                {
                    var value = line[propIndex];
                    if (!PinFillHelper.SetPinValue(pin, (PinProperty)propIndex, value))
                    {
                        hasError = true;
                        break;
                    }
                }
                if (hasError)
                    break;

                pinListIndex += 1; // next list index
            }
            return !hasError;
        }

        /// <summary>
        /// Decides where pasted data may go. With no selection, writing starts at row 0 of a clone
        /// of all pins, and new pins are allowed only if there were none. With a selection, the
        /// bounding box of the selected cells is used: cells at (row 2, column 1) and (row 4,
        /// column 3) give rows 2 to 4 and columns 1 to 3, with no new pins.
        /// </summary>
        private PasteInfo DefinePasteInfo()
        {
            var result = new PasteInfo
            {
                LastColumnIndex = Int32.MaxValue,
                LastRowIndex = Int32.MaxValue
            };

            // empty option
            if (SelectedCells.Count == 0)
            {
                if (Pins.Count == 0)
                {
                    result.AllowNew = true;
                    result.Pins = new List<Pin>();
                    return result;
                }

                result.Pins = Pins.Select(m => m.Clone()).ToList();
                return result;
            }

            // associated pins option

            result.FirstColumnIndex = Int32.MaxValue;
            // Starts from inverted extremes so that the first cell sets every bound.
            result.FirstRowIndex = Int32.MaxValue;
            result.LastColumnIndex = Int32.MinValue;
            result.LastRowIndex = Int32.MinValue;

            result.Pins = Pins.Select(m => m.Clone()).ToList();
            foreach (var cell in SelectedCells)
            {
                if (result.FirstRowIndex > cell.RowIndex)
                    result.FirstRowIndex = cell.RowIndex;
                if (result.FirstColumnIndex > cell.ColumnIndex)
                    result.FirstColumnIndex = cell.ColumnIndex;
                if (result.LastRowIndex < cell.RowIndex)
                    result.LastRowIndex = cell.RowIndex;
                if (result.LastColumnIndex < cell.ColumnIndex)
                    result.LastColumnIndex = cell.ColumnIndex;
            }
            // Any bound still at its starting value is set to zero, and the last indexes are
            // raised to at least the first ones.
            if (result.FirstColumnIndex == Int32.MaxValue)
                result.FirstColumnIndex = 0;
            if (result.FirstRowIndex == Int32.MaxValue)
                result.FirstRowIndex = 0;

            if (result.LastColumnIndex < result.FirstColumnIndex)
                result.LastColumnIndex = result.FirstColumnIndex;

            if (result.LastRowIndex < result.FirstRowIndex)
                result.LastRowIndex = result.FirstRowIndex;

            // A single selected cell acts as an anchor. Rows are open downward, columns run up to
            // maxColumns and new pins may be appended, so a multi-line paste can grow the list.
            if (SelectedCells.Count == 1)
            {
                result.LastRowIndex = Int32.MaxValue;
                result.LastColumnIndex = maxColumns;
                result.AllowNew = true;
            }

            return result;
        }
        
        private List<Pin> LoadPins()
        {
            List<Pin> pinList;
            // Tries the component already open in the library first. isLoading wraps the property
            // updates so they trigger no recalculation.
            var pinsInfo = schLibManager.GetPinsOfExistsComponent();
            if (pinsInfo != null && pinsInfo.Pins != null && pinsInfo.Pins.Count > 0)
            {
                isLoading = true;
                PinNumber = pinsInfo.Pins.Count;
                SelectedPinLayoutStyle = pinsInfo.PinLayoutStyle;
                isLoading = false;

                pinList = pinsInfo.Pins;
            }
            else
            {
                // With nothing to load, PinNumber new pins are created and given sides by the
                // current style. With the default count of 4, these are pins 1 to 4.
                pinList = CreateNewPins(PinNumber);
                RecalcBySide(pinList);
            }
            // Clears the busy flag, since loading runs synchronously inside the Pins getter.
            IsBusy = false;

            return pinList;
        }

        /// <summary>
        /// Runs when PinNumber changes outside loading. The current count and the target are
        /// captured now, so the delayed delegate works with the values from request time.
        /// </summary>
        private void RecalcByPinNumber()
        {
            var pinsCount = Pins.Count;
            if (pinsCount == PinNumber)
                return;

            var pinList = Pins.ToList();
            var number = PinNumber;
            FillPins(() =>
            {
                if (number == 0)
                    return RecalcPins.Empty;

                // Shrinking sorts by Comparer, keeps the first number pins and drops the rest.
                // Sides are then recomputed because the rater depends on the pin count.
                if (pinsCount > number)
                {
                    pinList.Sort(Comparer);
                    pinList.RemoveRange(number, pinList.Count - number);
                    RecalcBySide(pinList);
                }
                else
                {
                    // Growing appends pins after the highest position, e.g. positions 1 to 4 with
                    // PinNumber 6 adds pins 5 and 6. An empty list starts at 1.
                    var startIndex = pinList.Count == 0 ? 1 : pinList.Max(m => m.Position) + 1;
                    var addingPinCount = number - pinsCount;
                    pinList.AddRange(CreateNewPins(addingPinCount, startIndex));
                    RecalcBySide(pinList);
                }
                return new RecalcPins(pinList);
            });
        }

        private static Pin CreateNewPin(int position)
        {
            return new Pin
                       {
                           Designator = position.ToString(CultureInfo.InvariantCulture),
                           Position = position
                       };
        }

        private static List<Pin> CreateNewPins(int addingPinCount, int startposition = 1)
        {
            var list = new List<Pin>();
            for (var pinIndex = 0; pinIndex < addingPinCount; pinIndex++)
            {
                list.Add(CreateNewPin(pinIndex + startposition));
            }
            return list;
        }

        /// <summary>
        /// Builds a rectangular text block from possibly scattered cells. Rows come out in
        /// ascending order, each spanning the smallest to the largest selected column, with empty
        /// text for gaps; a repeated row and column pair keeps the first cell. For example, cells A
        /// at (0,1) and B at (1,2) give "A\t" and "\tB" on two lines.
        /// </summary>
        private string CellsToString(List<Cell> cells, string delimiter = "\t")
        {
            int maxColumn = Int32.MinValue;
            int minColumn = Int32.MaxValue;
            var data = new SortedList<int, SortedList<int, Cell>>();
            foreach (var cell in cells)
            {
                var rowIndex = cell.RowIndex;
                var columnIndex = cell.ColumnIndex;
                if (!data.ContainsKey(rowIndex))
                    data.Add(rowIndex, new SortedList<int, Cell>());

                var row = data[rowIndex];
                if (!row.ContainsKey(columnIndex))
                {
                    row.Add(columnIndex, cell);
                    if (minColumn > columnIndex)
                        minColumn = columnIndex;
                    if (maxColumn < columnIndex)
                        maxColumn = columnIndex;
                }
            }

            var result = new StringBuilder();
            foreach (var pair in data)
            {
                if (result.Length > 0)
                    result.AppendLine();

                var row = pair.Value;
                for (int columnIndex = minColumn; columnIndex <= maxColumn; columnIndex++)
                {
                    if (row.ContainsKey(columnIndex))
                        result.Append(row[columnIndex].Value);
                    if (columnIndex < maxColumn)
                        result.Append(delimiter);
                }
            }
            return result.ToString();
        }

        #region Recalculation


        private void RecalcBySide()
        {
            if (SelectedPinLayoutStyle == PinLayoutStyles.Manual)
                return;

            // The copied list holds the same Pin objects, so sorting stays off the bound list
            // while sides are set on the shared pins. When no side changes, Ignore leaves Pins and
            // its notification untouched.
            var pinList = Pins.ToList();
            FillPins(() => RecalcBySide(pinList) ? new RecalcPins(pinList) : RecalcPins.Ignore);
        }

        /// <summary>
        /// Builds a rater for the style and pin count, sorts pins by Comparer and asks the rater
        /// for the side of each position. Returns true only if at least one side changed; Manual
        /// returns false without touching the pins.
        /// </summary>
        private bool RecalcBySide(List<Pin> pins)
        {
            if (SelectedPinLayoutStyle == PinLayoutStyles.Manual)
                return false;

            bool isChanged = false;
            var rater = PinRaterFactory.Create(SelectedPinLayoutStyle, pins.Count);
            pins.Sort(Comparer);
            foreach (var pin in pins)
            {
                var side = rater.GetPinSide(pin.Position);
                if (pin.Side == side)
                    continue;

                pin.Side = side;
                isChanged = true;
            }
            return isChanged;
        }

        #endregion

        /// <summary>
        /// Sends placement statistics only when the global analytics monitor exists and is enabled.
        /// The target argument tells which placement was used.
        /// </summary>
        private void ReportPlaceStatistic(string target)
        {
            var monitor = DXP.GlobalVars.AnalyticsMonitor;
            if (monitor == null || !monitor.GetEnabled())
                return;
            monitor.TrackFeature("SymbolGeneratorPlace", target);
            monitor.TrackFeature("SymbolGeneratorStyle", SelectedPinLayoutStyle.ToString());
            monitor.TrackFeatureBoolean("SymbolGeneratorGroups", "", UseGroups);
            monitor.TrackFeatureValue("SymbolGenerator", "Count.Pin", PinNumber);
        }

        #region Moving pins up/down

        /// <summary>
        /// The list holds the positions of the selected pins. The move uses a shorter delay than
        /// other edits.
        /// </summary>
        public void MoveUp(List<int> list)
        {
            if (list == null || list.Count == 0 || Pins == null)
                return;
            var pinList = Pins.ToList();
            FillPins(() => MoveUp(list, pinList), 100);
        }

        public void MoveDown(List<int> list)
        {
            if (list == null || list.Count == 0 || Pins == null)
                return;
            var pinList = Pins.ToList();
            FillPins(() => MoveDown(list, pinList), 100);
        }

        /// <summary>
        /// Sorts the selection ascending, in the caller's own list, and moves each selected pin one
        /// slot toward lower positions. With groups on, each group that contains a selected pin is
        /// handled on its own, so pins swap only with the nearest position in the same group.
        /// </summary>
        private RecalcPins MoveUp(List<int> list, List<Pin> pins)
        {
            list.Sort();
            bool proceed = false;
            if (UseGroups)
            {
                foreach (var group in pins.Where(m => list.Contains(m.Position)).Select(m => m.GroupName).Distinct())
                {
                    var positions = pins.Where(m => m.GroupName == group).Select(m => m.Position).OrderBy(m => m).ToDictionary(m => m, m => m);
                    var groupList = list.Where(positions.ContainsKey).ToList();
                    proceed |= Move(groupList, positions, pins);
                }
            }
            else
            {
                var positions = pins.Select(m => m.Position).OrderBy(m => m).ToDictionary(m => m, m => m);
                proceed = Move(list, positions, pins);
            }
            if (!proceed)
                return RecalcPins.Ignore;

            return new RecalcPins(pins);
        }

        /// <summary>
        /// Works like MoveUp, but with the selection and positions in descending order, so Move
        /// shifts pins toward higher positions.
        /// </summary>
        private RecalcPins MoveDown(List<int> list, List<Pin> pins)
        {
            list.Sort();
            list.Reverse();
            bool proceed = false;
            if (UseGroups)
            {
                foreach (var group in pins.Where(m => list.Contains(m.Position)).Select(m => m.GroupName).Distinct())
                {
                    var positions = pins.Where(m => m.GroupName == group).Select(m => m.Position).OrderByDescending(m => m).ToDictionary(m => m, m => m);
                    var groupList = list.Where(positions.ContainsKey).ToList();
                    proceed |= Move(groupList, positions, pins);
                }
            }
            else
            {
                var positions = pins.Select(m => m.Position).OrderByDescending(m => m).ToDictionary(m => m, m => m);
                proceed = Move(list, positions, pins);
            }
            if (!proceed)
                return RecalcPins.Ignore;

            return new RecalcPins(pins);
        }

        /// <summary>
        /// positions starts by mapping each slot to itself, in walk order. Each selected slot swaps
        /// with the previous slot unless that slot now holds a selected pin, which keeps blocks
        /// together and leaves a block at the edge in place. Trace for slots 1 to 4 with 2 and 3
        /// selected: the map ends as 1:2, 2:3, 3:1, so pins 2 and 3 move to 1 and 2 and pin 1 goes
        /// to 3.
        /// </summary>
        private bool Move(List<int> list, Dictionary<int, int> positions, List<Pin> pins)
        {
            int i = 0;
            int lastKey = -1;
            foreach (var key in positions.Keys.ToList())
            {
                // list[i] is the next selected position still to be reached.
                if (list[i] == key)
                {
                    // positions[lastKey] is the pin now sitting in the previous slot after earlier
                    // swaps, so a selected pin that has just moved counts as blocking.
                    if (lastKey > -1 && !list.Contains(positions[lastKey]))
                    {
                        positions[key] = positions[lastKey];
                        positions[lastKey] = key;
                    }
                    i++;
                    if (i >= list.Count)
                        break;
                }
                lastKey = key;
            }
            // Keeps only the changed slots and inverts them into old position to new position. If
            // nothing changed, the method returns false.
            positions = positions.Where(m => m.Key != m.Value).ToDictionary(m => m.Value, m => m.Key);
            if (positions.Count == 0)
                return false;

            foreach (var pin in pins)
            {
                if (positions.ContainsKey(pin.Position))
                {
                    var newPosition = positions[pin.Position];
                    if (newPosition != pin.Position)
                        pin.Position = newPosition;
                }
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Marks the view model closed, so FillPins ignores later requests, then cancels the
        /// waiting request under the same lock FillPins uses.
        /// </summary>
        public void Close()
        {
            isBreak = true;
            lock (locked)
            {
                if (tokenSource != null)
                    tokenSource.Cancel();
            }
        }

        /// <summary>
        /// Cancels any pending request, then on a background task waits timeout milliseconds and
        /// runs func. If no newer request cancelled it meanwhile, it assigns the returned pins and
        /// clears IsBusy. Setting PinNumber to 1 and then to 12 within 500 ms therefore
        /// recalculates only for 12.
        /// </summary>
        private void FillPins(Func<RecalcPins> func, int timeout = 500)
        {
            if (func == null)
                throw new ArgumentNullException("func");

            if (isBreak)
                return;
            
            IsBusy = true;
            CancellationToken token;
            lock (locked)
            {
                if (tokenSource != null)
                    tokenSource.Cancel();

                tokenSource = new CancellationTokenSource();
                token = tokenSource.Token;
            }
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (timeout > 0)
                    {
                        try
                        {
                            // Cancellation during the wait surfaces as an AggregateException. It
                            // is swallowed, other errors are logged, and either way the request
                            // ends.
                            TaskHelper.Delay(timeout, token).Wait();
                        }
                        catch (AggregateException ae)
                        {
                            ae.Handle(ex =>
                            {
                                if (ex is OperationCanceledException)
                                    return true;
                                LogWriter.Error(ex);
                                return true;
                            });
                            return;
                        }
                    }
                    // Checked before and after running func, so a request superseded mid-way does
                    // not overwrite Pins.
                    if (token.IsCancellationRequested)
                        return;
                    
                    var recalcPins = func.Invoke();

                    if (token.IsCancellationRequested)
                        return;
                    // Ignore leaves Pins untouched. Empty and all other results replace Pins and,
                    // through its setter, update PinNumber.
                    if (recalcPins.IsNeedUpdate)
                        Pins = recalcPins.Pins;
                    IsBusy = false;
                }
                catch (Exception ex)
                {
                    LogWriter.Error(ex);
                }
            }, token);
        }

        #region Nested class

        /// <summary>
        /// Holds the grid rows and columns a paste may fill, whether pins may be appended, and the
        /// working copy of pins to fill.
        /// </summary>
        private class PasteInfo
        {
            public int FirstRowIndex { get; set; }

            public int FirstColumnIndex { get; set; }

            public int LastRowIndex { get; set; }

            public int LastColumnIndex { get; set; }

            public bool AllowNew { get; set; }

            public List<Pin> Pins { get; set; }
        }

        /// <summary>
        /// Result of a recalculation delegate. Ignore carries no pins and IsNeedUpdate false, Empty
        /// is one shared empty list with IsNeedUpdate true, and any other instance replaces Pins
        /// with its list.
        /// </summary>
        class RecalcPins
        {
            static readonly RecalcPins IgnoreInstance = new RecalcPins();
            static readonly RecalcPins EmptyInstance = new RecalcPins(new List<Pin>());

            public static RecalcPins Ignore { get { return IgnoreInstance; } }

            public static RecalcPins Empty { get { return EmptyInstance; } }

            private RecalcPins() { }

            public RecalcPins(List<Pin> pins)
            {
                IsNeedUpdate = true;
                Pins = pins;
            }

            public List<Pin> Pins { get; private set; }

            public bool IsNeedUpdate { get; private set; }
        }
        #endregion
    }
}
