/*
 * Builds the Symbol Wizard dialog around a SymbolWizardViewModel and keeps the two in step both
 * ways. Control events write options and selections into the view model, and its PropertyChanged
 * notifications come back through ViewModelPropertyChanged and ApplyChange, which update the
 * controls and repaint the preview. Each grid command gets a button and a context menu item that
 * both run through RunCommand, and the shared updateCommands delegate recomputes their enabled
 * state after selection changes, after commands and when the menu opens. Selected grid cells are
 * turned into data-row indexes, with group rows skipped, before they reach the view model. The
 * nested preview control rebuilds a SymbolLayout from the view model on every paint.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SchLibGenerationTool.Common;
using SchLibGenerationTool.Controls;
using SchLibGenerationTool.Controls.Combo;
using SchLibGenerationTool.Controls.Grids;
using SchLibGenerationTool.Model;
using SchLibGenerationTool.Source_Code.Controls.Grids;
using SchLibGenerationTool.Source_Code.Model;
using SchLibGenerationTool.Source_Code.SchLib;
using SchLibGenerationTool.Source_Code.ViewModel;

namespace SchLibGenerationTool.View
{
	/// <summary>
	/// The Symbol Wizard window: layout style, pin count and groups on the left, the pin grid in
	/// the middle and a preview of the symbol on the right. View model changes from a pool thread
	/// are marshalled to the window's thread.
	/// </summary>
	public class SymbolWizardForm : Form
	{
		private readonly SymbolWizardViewModel viewModel;
		private readonly ImageComboBox styleCombo = new ImageComboBox();
		private readonly NumericUpDown pinNumberBox = new NumericUpDown();
		private readonly CheckBox useGroupsBox = new CheckBox();
		private readonly StackDataGridView grid = new StackDataGridView();
		private readonly ZoomPanel zoomPanel = new ZoomPanel();
		private readonly ContextMenuStrip gridMenu = new ContextMenuStrip();
		private readonly FlowLayoutPanel gridButtons = new FlowLayoutPanel();
		/// <summary>
		/// Starts as a no-op so it can be called before any command is added; AddCommand appends
		/// one refresh for each command that has a canExecute check.
		/// </summary>
		private Action updateCommands = () => { };

		public SymbolWizardForm(SymbolWizardViewModel viewModel)
		{
			// A null view model throws ArgumentNullException before any control is built.
			this.viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
			// Reading Pins first loads the current part, which also sets the count and the style.
			var pins = viewModel.Pins;

			Text = "Symbol Wizard";
			Size = new Size(1180, 680);
			MinimumSize = new Size(900, 500);
			StartPosition = FormStartPosition.CenterScreen;

			// WinForms docks the last added control first, so the bottom bar spans the full width,
			// the options and preview sections take the sides, and the grid section added first
			// fills what is left.
			Controls.Add(CreateGridSection());
			Controls.Add(CreatePreviewSection());
			Controls.Add(CreateOptionsSection());
			Controls.Add(CreateBottomBar());

			// The columns already exist from CreateGridSection and AutoGenerateColumns is off, so
			// the pins bind to them through each column's DataPropertyName.
			grid.DataSource = pins;
			// Runs after binding so the grouping applies to the bound rows; it also pushes the
			// first selection to the view model.
			ApplyGroups();
			// Subscribed only after every control exists, because ApplyChange touches the grid,
			// the boxes and the preview.
			viewModel.PropertyChanged += ViewModelPropertyChanged;
		}

		private Control CreateOptionsSection()
		{
			var panel = new FlowLayoutPanel { Dock = DockStyle.Left, Width = 230, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new Padding(8) };
			panel.Controls.Add(CreateHeader("Layout style", 210));
			// Each layout style becomes an item with a localized caption, an image and the enum
			// itself as Value, which FindStyleItem matches on.
			styleCombo.Data = viewModel.PinLayoutStyleList.Select(m => new ItemData
				{
					Caption = m.GetLocalizedEnumName(),
					Image = new ImageManager().LoadImage(m),
					Value = m
				}).ToArray();
			styleCombo.Size = new Size(210, 30);
			// Set before the ItemChanged handler is attached, so the initial selection cannot
			// write back to the view model.
			styleCombo.SelectedItem = FindStyleItem();
			styleCombo.ItemChanged += (s, e) =>
			{
				// A null item is ignored and the view model keeps its current style.
				if (e.Item != null)
					viewModel.SelectedPinLayoutStyle = (PinLayoutStyles)e.Item.Value;
			};
			panel.Controls.Add(styleCombo);

			panel.Controls.Add(CreateHeader("Pins", 210));
			panel.Controls.Add(new Label { Text = "Pin count", AutoSize = true, Margin = new Padding(3, 6, 3, 0) });
			// NumericUpDown throws on a Value above Maximum, which is why ApplyChange clamps the
			// count before showing it.
			pinNumberBox.Maximum = 10000;
			// Set before the ValueChanged handler is attached, so loading the count does not write
			// it straight back.
			pinNumberBox.Value = viewModel.PinNumber;
			pinNumberBox.ValueChanged += (s, e) => viewModel.PinNumber = (int)pinNumberBox.Value;
			panel.Controls.Add(pinNumberBox);
			useGroupsBox.Text = "Use groups";
			useGroupsBox.Checked = viewModel.UseGroups;
			useGroupsBox.CheckedChanged += (s, e) => viewModel.UseGroups = useGroupsBox.Checked;
			panel.Controls.Add(useGroupsBox);
			return panel;
		}

		private Control CreateGridSection()
		{
			var panel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(8) };
			grid.Dock = DockStyle.Fill;
			grid.AutoGenerateColumns = false;
			grid.AllowUserToAddRows = false;
			grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			grid.ContextMenuStrip = gridMenu;
			// One column per PinProperty value in the enum's value order, so a cell's ColumnIndex
			// is the position of its property in that order.
			foreach (PinProperty property in Enum.GetValues(typeof(PinProperty)))
				grid.Columns.Add(CreateColumn(property));
			// The grid sorts with the view model's own provider, so data rows keep the same order
			// as the view model's pin list.
			grid.DefaultSortingProvider = viewModel.SortingProvider;
			grid.SelectionChanged += (s, e) => UpdateSelectedCells();
			// Any edited cell repaints the preview.
			grid.CellValueChanged += (s, e) => zoomPanel.Refresh();
			panel.Controls.Add(grid);

			gridButtons.Dock = DockStyle.Top;
			gridButtons.AutoSize = true;
			// Copy and Paste are enabled only while the view model allows them; the other commands
			// get no check and stay enabled.
			AddCommand("Copy", viewModel.CopyPins, () => viewModel.CanCopyPins);
			AddCommand("Paste", () => viewModel.PastePins(), () => viewModel.CanPastePins);
			AddCommand("Smart Paste", viewModel.SmartPastePins, null);
			// Move Up and Move Down act on the Positions of the pins behind the selected cells.
			AddCommand("Move Up", () => viewModel.MoveUp(GetSelectedPositions()), null);
			AddCommand("Move Down", () => viewModel.MoveDown(GetSelectedPositions()), null);
			AddCommand("Clear", viewModel.ClearPins, null);
			// The menu items' enabled state is refreshed just before the context menu shows.
			gridMenu.Opening += (s, e) => updateCommands();
			panel.Controls.Add(gridButtons);
			// Added last, so it is docked first and sits above the command buttons.
			panel.Controls.Add(CreateHeader("Pin table", 0));
			return panel;
		}

		private DataGridViewColumn CreateColumn(PinProperty property)
		{
			DataGridViewColumn column;
			// Electrical and Side get combo columns whose item Value is the enum, and ValueType is
			// the enum type, so the cell value matches the bound property's type.
			if (property == PinProperty.Electrical)
				column = CreateComboColumn(viewModel.ElectricalTypes.GetLocalizedComboBoxItemByEnumNames(), typeof(EDP.TPinElectrical));
			else if (property == PinProperty.Side)
				column = CreateComboColumn(viewModel.SideList.GetLocalizedComboBoxItemByEnumNames(), typeof(Sides));
			else
				column = new DataGridViewTextBoxColumn { ValueType = property == PinProperty.Position ? typeof(int) : typeof(string) };
			// Name and DataPropertyName are both the enum name; binding uses DataPropertyName, and
			// ApplyGroups finds the GroupName column by Name.
			column.Name = property.ToString();
			column.DataPropertyName = property.ToString();
			column.HeaderText = property.GetLocalizedEnumName();
			// The sort header cell sorts on click; the base grid must not sort as well.
			column.SortMode = DataGridViewColumnSortMode.NotSortable;
			return column;
		}

		/// <summary>
		/// Shows each item's DisplayName and stores its Value in the cell.
		/// </summary>
		private static DataGridViewColumn CreateComboColumn(List<ComboBoxItem> items, Type valueType)
		{
			return new DataGridViewComboBoxColumn
				{
					DataSource = items,
					DisplayMember = "DisplayName",
					ValueMember = "Value",
					ValueType = valueType
				};
		}

		/// <summary>
		/// The button and the menu item run the same action; when canExecute is given, one call to
		/// it sets both controls' Enabled, and a null canExecute leaves both always enabled.
		/// </summary>
		private void AddCommand(string text, Action action, Func<bool> canExecute)
		{
			var button = new Button { Text = text, AutoSize = true };
			var item = new ToolStripMenuItem(text);
			button.Click += (s, e) => RunCommand(action);
			item.Click += (s, e) => RunCommand(action);
			gridButtons.Controls.Add(button);
			gridMenu.Items.Add(item);
			if (canExecute != null)
				updateCommands += () => button.Enabled = item.Enabled = canExecute();
		}

		private void RunCommand(Action action)
		{
			// Commits a cell still being edited, so the action sees the typed value rather than
			// the old one.
			grid.EndEdit();
			action();
			// The action may change what CanCopyPins or CanPastePins return, so the enabled states
			// are recomputed afterwards.
			updateCommands();
		}

		private Control CreatePreviewSection()
		{
			var panel = new Panel { Dock = DockStyle.Right, Width = 400, Padding = new Padding(8) };
			zoomPanel.Dock = DockStyle.Fill;
			zoomPanel.BackColor = Color.White;
			// The preview is given this form so it can read the private view model.
			zoomPanel.GetControl.Controls.Add(new SymbolPreview(this) { Dock = DockStyle.Fill });
			panel.Controls.Add(zoomPanel);

			var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
			var zoomIn = new Button { Text = "Zoom In", AutoSize = true };
			zoomIn.Click += (s, e) => zoomPanel.ZoomIn();
			var zoomOut = new Button { Text = "Zoom Out", AutoSize = true };
			zoomOut.Click += (s, e) => zoomPanel.ZoomOut();
			buttons.Controls.Add(zoomIn);
			buttons.Controls.Add(zoomOut);
			panel.Controls.Add(buttons);
			panel.Controls.Add(CreateHeader("Preview", 0));
			return panel;
		}

		private Control CreateBottomBar()
		{
			// Width is set from ClientSize so the right-anchored button positions computed below
			// start from the current client width.
			var bar = new PanelTopBorder { Dock = DockStyle.Bottom, Height = 48, Width = ClientSize.Width };
			var close = new Button { Text = "Close", Size = new Size(100, 28) };
			close.Click += (s, e) => Close();
			var placePart = new Button { Text = "Place Part", Size = new Size(100, 28) };
			placePart.Click += (s, e) => RunCommand(viewModel.PlacePart);
			var place = new Button { Text = "Place Symbol", Size = new Size(110, 28) };
			place.Click += (s, e) => RunCommand(viewModel.Place);
			// With a client width of 1164, x starts at 1156; Close goes to 1048, Place Part to 940
			// and Place Symbol to 822, right to left with 8 between buttons and 16 from the right
			// edge.
			var x = ClientSize.Width - 8;
			foreach (var button in new[] { close, placePart, place })
			{
				x -= button.Width + 8;
				button.Location = new Point(x, 12);
				button.Anchor = AnchorStyles.Top | AnchorStyles.Right;
				bar.Controls.Add(button);
			}
			return bar;
		}

		/// <summary>
		/// A positive width gives a fixed-width header for the flow panel; zero docks it to the top
		/// of a docked panel instead.
		/// </summary>
		private static HeaderLabel CreateHeader(string text, int width)
		{
			var label = new HeaderLabel { Text = text, Height = 26, TextAlign = ContentAlignment.TopLeft, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
			if (width > 0)
				label.Width = width;
			else
				label.Dock = DockStyle.Top;
			return label;
		}

		/// <summary>
		/// Gives null when no item holds the view model's current style.
		/// </summary>
		private ItemData FindStyleItem()
		{
			return styleCombo.Data.FirstOrDefault(m => (PinLayoutStyles)m.Value == viewModel.SelectedPinLayoutStyle);
		}

		/// <summary>
		/// Grouping adds or removes group rows, which shifts row indexes, so the selection sent to
		/// the view model is rebuilt afterwards.
		/// </summary>
		private void ApplyGroups()
		{
			if (viewModel.UseGroups)
				grid.SetGroups(grid.Columns[PinProperty.GroupName.ToString()]);
			else
				grid.ClearGroups();
			UpdateSelectedCells();
		}

		/// <summary>
		/// Row indexes count data rows only, so they match the view model's pin list sorted the same
		/// way as the grid.
		/// </summary>
		private void UpdateSelectedCells()
		{
			// Maps each grid row to its data-row index or -1; rows group, pin, pin, group, pin
			// give -1, 0, 1, -1, 2.
			var dataIndexes = new int[grid.Rows.Count];
			var index = 0;
			foreach (DataGridViewRow row in grid.Rows)
				dataIndexes[row.Index] = IsGroupRow(row) ? -1 : index++;
			// Cells of group rows, and any cell with a negative RowIndex, are dropped; the rest
			// carry the data-row index, column index and current value.
			viewModel.SelectedCells = grid.SelectedCells.Cast<DataGridViewCell>()
				.Where(m => m.RowIndex >= 0 && dataIndexes[m.RowIndex] >= 0)
				.Select(m => new Cell { RowIndex = dataIndexes[m.RowIndex], ColumnIndex = m.ColumnIndex, Value = m.Value })
				.ToList();
			updateCommands();
		}

		private static bool IsGroupRow(DataGridViewRow row)
		{
			// Only an OutlookGridRow can be a group row; any other row counts as data.
			var outlookRow = row as OutlookGridRow;
			return outlookRow != null && outlookRow.IsGroupRow;
		}

		/// <summary>
		/// Each selected cell is traced to its bound Pin, skipping cells with no data row or no
		/// Pin, and Distinct makes several cells of one pin give one Position.
		/// </summary>
		private List<int> GetSelectedPositions()
		{
			return grid.SelectedCells.Cast<DataGridViewCell>()
				.Select(m => grid.GetDataSourceRow(m.OwningRow as OutlookGridRow))
				.Select(m => m == null ? null : m.BoundItem as Pin)
				.Where(m => m != null)
				.Select(m => m.Position)
				.Distinct()
				.ToList();
		}

		private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// BeginInvoke needs a window handle and does not wait, so a change raised on another
			// thread is queued only while the handle exists and the form is not disposed, and
			// otherwise dropped.
			if (InvokeRequired)
			{
				if (IsHandleCreated && !IsDisposed)
					BeginInvoke(new Action(() => ApplyChange(e.PropertyName)));
				return;
			}
			ApplyChange(e.PropertyName);
		}

		private void ApplyChange(string propertyName)
		{
			// A queued change can run after the form has closed, so disposal is checked again
			// here.
			if (IsDisposed)
				return;
			// Property names are matched as strings; any other name is ignored.
			switch (propertyName)
			{
				case "Pins":
					// The grid keeps its grouping column across a new data source, but binding drops
					// the selection, so it is put back by pin.
					var selection = grid.GetSelectedCells();
					grid.DataSource = viewModel.Pins;
					grid.SetSelectedCells(selection);
					UpdateSelectedCells();
					zoomPanel.Refresh();
					break;
				case "PinNumber":
					// A count of 12000 shows as 10000; when the box already holds the value, no
					// ValueChanged is raised, so an update that came from the box does not loop.
					pinNumberBox.Value = Math.Min(pinNumberBox.Maximum, viewModel.PinNumber);
					break;
				case "UseGroups":
					useGroupsBox.Checked = viewModel.UseGroups;
					ApplyGroups();
					zoomPanel.Refresh();
					break;
				case "SelectedPinLayoutStyle":
					styleCombo.SelectedItem = FindStyleItem();
					zoomPanel.Refresh();
					break;
				case "IsBusy":
					// Shows the wait cursor while the view model reports it is busy.
					Cursor = viewModel.IsBusy ? Cursors.WaitCursor : Cursors.Default;
					break;
			}
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// Repaints the preview once the form is visible at its final size.
			zoomPanel.Refresh();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Unsubscribed before closing the view model, so later notifications no longer reach
			// the closed form.
			viewModel.PropertyChanged -= ViewModelPropertyChanged;
			viewModel.Close();
			base.OnFormClosed(e);
		}

		/// <summary>
		/// Paints the symbol for the current pins, style and groups, scaled to fit.
		/// </summary>
		private class SymbolPreview : Control
		{
			private readonly SymbolWizardForm form;

			public SymbolPreview(SymbolWizardForm form)
			{
				this.form = form;
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				var g = e.Graphics;
				g.Clear(Color.White);
				// The layout is rebuilt on every paint from a copy of the current pins, style and
				// grouping.
				var layout = new SymbolLayout(new PinsInfo
					{
						Pins = form.viewModel.Pins.ToList(),
						PinLayoutStyle = form.viewModel.SelectedPinLayoutStyle,
						UseGroups = form.viewModel.UseGroups
					});
				var bounds = layout.Bounds;
				// Fits the bounds inside a 20-unit margin on every side; a 360 by 500 control and
				// 200 by 100 bounds give min(320/200, 460/100) = 1.6.
				var scale = Math.Min((Width - 40f) / bounds.Width, (Height - 40f) / bounds.Height);
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				// Later transforms apply to points first: a layout point is shifted so the bounds'
				// centre is the origin, then scaled, then moved to the control's centre.
				g.TranslateTransform(Width / 2f, Height / 2f);
				g.ScaleTransform(scale, scale);
				g.TranslateTransform(-bounds.X - bounds.Width / 2f, -bounds.Y - bounds.Height / 2f);

				using (var bodyBrush = new SolidBrush(Color.FromArgb(255, 255, 190)))
				using (var bodyPen = new Pen(Color.DarkRed, 6))
				using (var pinPen = new Pen(Color.Black, 6))
				using (var font = new Font(FontFamily.GenericSansSerif, SymbolLayout.Pitch * 0.45f, GraphicsUnit.Pixel))
				using (var format = new StringFormat { LineAlignment = StringAlignment.Center })
				{
					// The fill goes first so the outline is drawn over it.
					g.FillRectangle(bodyBrush, layout.Body);
					g.DrawRectangle(bodyPen, layout.Body);
					foreach (var place in layout.Pins)
					{
						// Each pin's translate and rotate are undone after drawing, so they do not
						// pile up from pin to pin.
						var state = g.Save();
						g.TranslateTransform(place.BodyPoint.X, place.BodyPoint.Y);
						// A pin sharing its X with the body point is on the top or bottom;
						// rotating by -90 makes the local x axis point up on screen.
						var vertical = place.BodyPoint.X == place.Location.X;
						if (vertical)
							g.RotateTransform(-90);
						// Along the pin in local units: +1 when it points right or up.
						var outward = place.Location.X > place.BodyPoint.X || place.Location.Y < place.BodyPoint.Y ? 1 : -1;
						g.DrawLine(pinPen, 0, 0, outward * SymbolLayout.PinLength, 0);

						format.Alignment = StringAlignment.Center;
						format.LineAlignment = StringAlignment.Far;
						// The designator is centred along the pin with its bottom 4 units above
						// the line.
						g.DrawString(place.Pin.Designator, font, Brushes.Black, outward * SymbolLayout.PinLength / 2f, -4, format);

						// The display name sits inside the body, 15 units from the edge:
						// right-aligned to end there when the pin points right or up, left-aligned
						// to start there otherwise.
						format.Alignment = outward > 0 ? StringAlignment.Far : StringAlignment.Near;
						format.LineAlignment = StringAlignment.Center;
						g.DrawString(place.Pin.DisplayName, font, Brushes.Black, -outward * 15, 0, format);
						g.Restore(state);
					}
				}
			}
		}
	}
}
