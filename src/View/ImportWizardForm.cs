/*
 * Builds the Smart Paste dialog around an ImportWizardViewModel that splits the pasted text and
 * holds the column mapping. Text and delimiter controls write to the view model as they change;
 * its PropertyChanged events rebind the preview, relabel headers and set the wait cursor. A header
 * click opens a menu that maps or removes that column. Finish asks the view model to check every
 * value and either marks the refused cells or closes with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SchLibGenerationTool.Common;
using SchLibGenerationTool.Controls;
using SchLibGenerationTool.Import;
using SchLibGenerationTool.Import.ViewModel;

namespace SchLibGenerationTool.View
{
	/// <summary>
	/// Smart Paste dialog: the pasted text, its delimiters and a preview whose column headers
	/// choose the property each column feeds. Finish closes with OK unless a value is refused.
	/// </summary>
	public class ImportWizardForm : Form
	{
		private readonly ImportWizardViewModel viewModel;
		private readonly ClipboardProvider clipboardProvider = new ClipboardProvider();
		private readonly TextBox inputTextBox;
		private readonly DataGridView previewGrid;
		private readonly ContextMenuStrip columnMenu = new ContextMenuStrip();
		/// <summary>
		/// Kept so ViewModelPropertyChanged can re-read the binding for a changed property.
		/// </summary>
		private readonly List<Binding> bindings = new List<Binding>();
		/// <summary>
		/// Cells marked by the last Finish; dropped when the preview is rebuilt.
		/// </summary>
		private ErrorsPositions shownErrors;

		public ImportWizardForm(ImportWizardViewModel viewModel)
		{
			this.viewModel = viewModel;
			Text = "Smart Paste";
			Size = new Size(680, 560);
			MinimumSize = new Size(480, 400);
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			ShowInTaskbar = false;
			Padding = new Padding(8, 0, 8, 0);

			inputTextBox = new TextBox
				{
					Multiline = true,
					AcceptsReturn = true,
					AcceptsTab = true,
					WordWrap = false,
					ScrollBars = ScrollBars.Both,
					Height = 110
				};
			// Every keystroke updates InputData, which rebuilds the preview.
			inputTextBox.TextChanged += (s, e) => viewModel.InputData = inputTextBox.Text;

			var delimiters = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
			delimiters.Controls.AddRange(new Control[]
				{
					BoundCheckBox("Tab", "UseTabDelimiter"),
					BoundCheckBox("Space", "UseSpaceDelimiter"),
					BoundCheckBox("Comma", "UseCommaDelimiter"),
					BoundCheckBox("Semicolon", "UseSemicolonDelimiter"),
					BoundCheckBox("Other:", "UseOtherDelimiter")
				});
			var otherSignTextBox = new TextBox { Width = 40 };
			Bind(otherSignTextBox, "Text", "OtherSign");
			delimiters.Controls.Add(otherSignTextBox);

			previewGrid = new DataGridView
				{
					Dock = DockStyle.Fill,
					ReadOnly = true,
					AllowUserToAddRows = false,
					AllowUserToDeleteRows = false,
					AllowUserToResizeRows = false,
					RowHeadersVisible = false,
					BackgroundColor = SystemColors.Window
				};
			// The grid makes new columns on each rebind, so headers are relabelled after every
			// bind.
			previewGrid.DataBindingComplete += (s, e) => UpdateColumnHeaders();
			previewGrid.ColumnHeaderMouseClick += PreviewGridColumnHeaderMouseClick;
			previewGrid.CellPainting += PreviewGridCellPainting;
			previewGrid.CellFormatting += PreviewGridCellFormatting;

			var finishButton = new Button { Text = "Finish", Anchor = AnchorStyles.Top | AnchorStyles.Right };
			finishButton.Click += FinishButtonClick;
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Top | AnchorStyles.Right };
			var buttonBar = new PanelTopBorder { Dock = DockStyle.Bottom, Height = 44 };
			// Positions come from the bar's width at construction; the right anchors keep the
			// buttons at the right edge afterwards.
			cancelButton.Location = new Point(buttonBar.Width - cancelButton.Width - 8, 12);
			finishButton.Location = new Point(cancelButton.Left - finishButton.Width - 8, 12);
			buttonBar.Controls.AddRange(new Control[] { finishButton, cancelButton });
			// Esc and Cancel close with Cancel; Finish sets no DialogResult so the dialog stays
			// open until the values pass.
			CancelButton = cancelButton;

			// Each control docks below the ones added before it; the grid takes what is left.
			AddDocked(Header("Input data"), DockStyle.Top);
			AddDocked(inputTextBox, DockStyle.Top);
			AddDocked(Header("Delimiters"), DockStyle.Top);
			AddDocked(delimiters, DockStyle.Top);
			AddDocked(Header("Preview (click a column header to choose its property)"), DockStyle.Top);
			AddDocked(buttonBar, DockStyle.Bottom);
			AddDocked(previewGrid, DockStyle.Fill);

			// Removed in OnFormClosed so the view model stops calling into the closed form.
			viewModel.PropertyChanged += ViewModelPropertyChanged;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Setting InputData even when the clipboard is empty gives the preview an empty table.
			viewModel.InputData = clipboardProvider.ContainsText() ? clipboardProvider.GetText() : string.Empty;
			inputTextBox.Text = viewModel.InputData;
			// The grid binds here, after InputData is set, so the first preview shows the
			// clipboard text.
			previewGrid.DataSource = viewModel.Data;
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			viewModel.PropertyChanged -= ViewModelPropertyChanged;
			base.OnFormClosed(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The menu is never added to Controls, so the form's own disposal does not reach
				// it.
				columnMenu.Dispose();
			}
			base.Dispose(disposing);
		}

		private void AddDocked(Control control, DockStyle dock)
		{
			control.Dock = dock;
			Controls.Add(control);
			// Docking is laid out from the back of the z-order, so bringing each new control to
			// the front makes it dock inside the space the earlier ones left.
			control.BringToFront();
		}

		private static HeaderLabel Header(string text)
		{
			return new HeaderLabel { Text = text, Height = 28, TextAlign = ContentAlignment.MiddleLeft };
		}

		private CheckBox BoundCheckBox(string text, string propertyName)
		{
			var checkBox = new CheckBox { Text = text, AutoSize = true };
			Bind(checkBox, "Checked", propertyName);
			return checkBox;
		}

		private void Bind(Control control, string controlProperty, string propertyName)
		{
			// OnPropertyChanged writes each change to the view model at once rather than when the
			// control loses focus.
			bindings.Add(control.DataBindings.Add(controlProperty, viewModel, propertyName, false, DataSourceUpdateMode.OnPropertyChanged));
		}

		private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Mono's bindings do not follow PropertyChanged, e.g. UseOtherDelimiter switched by
			// typing an OtherSign, so they are read again here.
			foreach (var binding in bindings.Where(b => b.BindingMemberInfo.BindingField == e.PropertyName))
			{
				binding.ReadValue();
			}
			switch (e.PropertyName)
			{
				case "Data":
					// Old marks point at rows and columns of the previous table, so they are
					// dropped.
					shownErrors = null;
					previewGrid.DataSource = viewModel.Data;
					break;
				case "PositionColumns":
					UpdateColumnHeaders();
					break;
				case "IsBusy":
					// Busy work happens while the dialog stays open, so only the cursor shows it.
					UseWaitCursor = viewModel.IsBusy;
					break;
			}
		}

		private int DataColumnIndex(int gridColumnIndex)
		{
			var name = previewGrid.Columns[gridColumnIndex].DataPropertyName;
			// Matches by DataPropertyName because grid column indexes need not equal table
			// ordinals; a column missing from the table gives NoSetColumn.
			return viewModel.Data.Columns.Contains(name) ? viewModel.Data.Columns[name].Ordinal : ImportWizardViewModel.NoSetColumn;
		}

		private string MappedName(int columnIndex)
		{
			// The first property mapped to the column names it, DefaultHeader aside; e.g. with
			// "Designator" mapped to 2, column 2 shows "Designator" and an unmapped column shows
			// DefaultHeader.
			return viewModel.PositionColumns
				.Where(m => m.Value == columnIndex && m.Key != ImportWizardViewModel.DefaultHeader)
				.Select(m => m.Key)
				.FirstOrDefault() ?? ImportWizardViewModel.DefaultHeader;
		}

		private void UpdateColumnHeaders()
		{
			foreach (DataGridViewColumn column in previewGrid.Columns)
			{
				// Sorting would reorder the rows away from the indexes Finish reports errors by.
				column.SortMode = DataGridViewColumnSortMode.NotSortable;
				column.HeaderText = MappedName(DataColumnIndex(column.Index));
			}
			// Mono does not repaint a header whose text changed.
			previewGrid.Invalidate();
		}

		private void PreviewGridColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			// Taken now so the menu handlers act on this column even after later rebinds.
			var columnIndex = DataColumnIndex(e.ColumnIndex);
			var dataPropertyName = previewGrid.Columns[e.ColumnIndex].DataPropertyName;
			var mappedName = MappedName(columnIndex);
			columnMenu.Items.Clear();
			foreach (var name in viewModel.PositionColumns.Keys)
			{
				var item = new ToolStripMenuItem(name) { Checked = name == mappedName };
				// Each item captures its own name, so choosing it maps that property to this
				// column.
				item.Click += (s, a) => viewModel.Map(name, columnIndex);
				columnMenu.Items.Add(item);
			}
			columnMenu.Items.Add(new ToolStripSeparator());
			columnMenu.Items.Add("Remove column", null, (s, a) =>
				{
					viewModel.RemoveColumn(dataPropertyName);
					// Removing a column raises no PropertyChanged, so the grid is rebound here.
					previewGrid.DataSource = null;
					previewGrid.DataSource = viewModel.Data;
				});
			// Mono gives menus a larger default font than the dialog.
			columnMenu.Font = Font;
			// Opens at the mouse's screen position, under the clicked header.
			columnMenu.Show(Cursor.Position);
		}

		private void PreviewGridCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
		{
			// Only column header cells are drawn here; the top-left corner cell has column index
			// -1.
			if (e.RowIndex != -1 || e.ColumnIndex < 0)
			{
				return;
			}
			// A drop-down arrow shows that the header opens the property menu.
			e.Paint(e.CellBounds, DataGridViewPaintParts.All);
			var bounds = e.CellBounds;
			ControlHelper.DrawArrow(e.Graphics, new Rectangle(bounds.Right - 18, bounds.Top, 16, bounds.Height), true);
			// Marking it handled keeps the default painting from drawing over the arrow.
			e.Handled = true;
		}

		private void PreviewGridCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			// Errors are keyed by grid row and table column ordinal, matching what Finish reports.
			if (shownErrors != null && e.RowIndex >= 0 && shownErrors.Contains(e.RowIndex, DataColumnIndex(e.ColumnIndex)))
			{
				e.CellStyle.BackColor = Color.LightCoral;
			}
		}

		private void FinishButtonClick(object sender, EventArgs e)
		{
			// Finish refills ErrorsLocation with every refused cell.
			viewModel.Finish();
			if (viewModel.ErrorsLocation.Count > 0)
			{
				shownErrors = viewModel.ErrorsLocation;
				// Repainting runs CellFormatting again, which colours the refused cells.
				previewGrid.Invalidate();
				return;
			}
			// Setting DialogResult closes the modal dialog with OK.
			DialogResult = DialogResult.OK;
		}
	}
}
