/*
 * A drop-down picker. A check box drawn as a button shows the selected caption and an arrow, and
 * checking it opens a tool-strip drop-down that holds a grid of square radio-button tiles, two per
 * row, each showing a caption and an optional image. A tile click first raises ItemChanging, which
 * subscribers can cancel, then closes the drop-down. Closing raises ItemChanged with the popup's
 * selection, which is relayed through ImageComboButton up to ImageComboBox. A 30 ms timer notices
 * when the drop-down has gone and unchecks and re-enables the button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SchLibGenerationTool.Source_Code.Controls.Combo;

namespace SchLibGenerationTool.Controls.Combo {
    public class ImageComboBox : UserControl {
        /// <summary>
        /// Side length in pixels of each tile, and so the column width and row height of the popup
        /// grid, which is two tiles wide.
        /// </summary>
        private const int TileSize = 170;

        private IContainer components;
        private ImageComboButton button;

        public event EventHandler<ItemChangedArgs> ItemChanged;
        public event EventHandler<ItemChangingArgs> ItemChanging;

        /// <summary>
        /// Passes through to the inner button, which also hands the value to the popup so the tile
        /// holding the same reference is checked.
        /// </summary>
        public ItemData SelectedItem {
            get { return button.SelectedItem; }
            set { button.SelectedItem = value; }
        }


        /// <summary>
        /// Assigning this rebuilds every tile in the popup.
        /// </summary>
        public ItemData[] Data {
            get { return button.Data; }
            set { button.Data = value; }
        }

        public ImageComboBox() {
            InitializeComponent();

            DoubleBuffered = true;
            button.ItemChanged += ButtonItemChanged;
            button.ItemChanging += ButtonItemChanging;
        }

        /// <summary>
        /// Re-raised with this control as sender so subscribers never see the inner button.
        /// </summary>
        private void ButtonItemChanged(object sender, ItemChangedArgs e) {
            var handler = ItemChanged;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// The same args object is passed on, so a Cancel set by a subscriber here is read back by
        /// the popup after the call returns.
        /// </summary>
        private void ButtonItemChanging(object sender, ItemChangingArgs e) {
            var handler = ItemChanging;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Keeps the inner button covering the whole control at its origin.
        /// </summary>
        private void ImageComboBox_SizeChanged(object sender, EventArgs e) {
            button.Location = new Point(0, 0);
            button.Size = Size;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.button = new ImageComboButton();
            this.SuspendLayout();
            // 
            // button
            // 
            this.button.Appearance = Appearance.Button;
            this.button.Data = null;
            this.button.Location = new Point(0, 0);
            this.button.Margin = new Padding(6, 6, 6, 6);
            this.button.Name = "button";
            this.button.SelectedItem = null;
            this.button.Size = new Size(206, 44);
            this.button.TabIndex = 0;
            // 
            // ImageComboBox
            // 
            this.AutoScaleDimensions = new SizeF(12F, 25F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.button);
            this.Margin = new Padding(6, 6, 6, 6);
            this.Name = "ImageComboBox";
            this.Size = new Size(206, 44);
            this.SizeChanged += new EventHandler(this.ImageComboBox_SizeChanged);
            this.ResumeLayout(false);
        }

        #region Nested Types

        /// <summary>
        /// One tile: a flat button-style radio button whose caption and image are drawn by its
        /// Paint handler.
        /// </summary>
        class ItemRadioButton : RadioButton {
            static readonly Color SelectedColor = Color.FromArgb(0, 102, 204);

            readonly ItemData data;

            public ItemData Data { get { return data; } }

            public ItemRadioButton(ItemData data)  {
                this.data = data;

                ClientSize = new Size(TileSize, TileSize);
                Appearance = Appearance.Button;
                Name = "button1";
                Visible = true;
                FlatAppearance.BorderSize = 0;
                FlatStyle = FlatStyle.Flat;

                Paint += OnPaintButton;

                BackColor = Color.White;
                ForeColor = Color.Black;
            }

            protected override void OnCheckedChanged(EventArgs e)  {
                SetColor(Checked);

                base.OnCheckedChanged(e);
            }

            /// <summary>
            /// Leaving drops the hover highlight unless the tile is checked.
            /// </summary>
            protected override void OnMouseLeave(EventArgs eventargs)  {
                SetColor(Checked);

                base.OnMouseLeave(eventargs);
            }

            /// <summary>
            /// Hovering shows the selected colours even on unchecked tiles.
            /// </summary>
            protected override void OnMouseEnter(EventArgs eventargs)  {
                SetColor(true);

                base.OnMouseEnter(eventargs);
            }

            /// <summary>
            /// The caption is drawn in the client area inset by 4 px. The image fills the rest
            /// below one font line plus 4 px. For a 170 px tile with FontHeight 15, the caption box
            /// is 161x161 at (4,4), and the image box starts at y 23 with height 142.
            /// </summary>
            void OnPaintButton(object sender, PaintEventArgs e)  {
                var textRect = new Rectangle(ClientRectangle.Left + 4, ClientRectangle.Top + 4, ClientRectangle.Width - 9, ClientRectangle.Height - 9);

                using (var brush = new SolidBrush(ForeColor))
                    e.Graphics.DrawString(data.Caption, Font, brush, textRect);

                if (data.Image != null) {
                    int top = FontHeight + 4;
                    textRect = new Rectangle(textRect.Left, textRect.Top + top, textRect.Width, textRect.Height - top);

                    e.Graphics.DrawImage(data.Image, textRect);
                }
            }

            void SetColor(bool isSelected)  {
                BackColor = isSelected ? SelectedColor : Color.White;
                ForeColor = isSelected ? Color.White : Color.Black;
            }
        }

        /// <summary>
        /// Hosts the popup in a drop-down whose minimum and maximum size pin it to the content's
        /// size plus 1 px.
        /// </summary>
        sealed class PopupWindow : ToolStripDropDown {
            readonly ImagePopup content;

            public event EventHandler<ItemChangedArgs> ItemChanged;

            ItemData SelectedItem { get { return content.SelectedItem; } }

            public PopupWindow(ImagePopup content) {
                if(content == null)
                    throw new ArgumentNullException("content");

                this.content = content;

                AutoSize = false;
                DoubleBuffered = true;
                ResizeRedraw = true;

                var host = new ToolStripControlHost(content);
                // Zeroes all padding and margins so the content sits flush with the drop-down
                // edges.
                host.Padding = host.Margin = Padding = Margin = Padding.Empty;

                // The content's own MinimumSize is read before the next line overwrites it with
                // its current size.
                MinimumSize = content.MinimumSize;
                content.MinimumSize = content.Size;
                MaximumSize = new Size(content.Size.Width + 1, content.Size.Height + 1);
                content.MaximumSize = new Size(content.Size.Width + 1, content.Size.Height + 1);
                Size = new Size(content.Size.Width + 1, content.Size.Height + 1);

                content.Location = Point.Empty;

                Items.Add(host);
            }

            /// <summary>
            /// Runs on every close, including a dismissal without a tile click, in which case the
            /// unchanged selection is reported.
            /// </summary>
            protected override void OnClosed(ToolStripDropDownClosedEventArgs e)  {
                var handler = ItemChanged;
                if(handler != null)
                    handler(this, new ItemChangedArgs(SelectedItem));
            }
        }

        /// <summary>
        /// The grid of tiles shown inside the drop-down, which tracks the selected item by
        /// reference.
        /// </summary>
        class ImagePopup : UserControl {
            ItemRadioButton[] buttons;
            ItemData          selectedItem;
            ItemData[]        data;
        
            public event EventHandler<ItemChangingArgs> ItemChanging;

            public ItemData[] Data {
                get { return data; }
                set {
                    data = value;
                    SetupButtons();
                }
            }

            private void InitializeComponent() {
                this.SuspendLayout();
                // 
                // ImagePopup
                // 
                this.Name = "ImagePopup";
                this.Text = string.Empty;
                this.ResumeLayout(false);
            }

            /// <summary>
            /// Checks only the tile whose item is the same instance as the value. With no Data,
            /// only the field is stored.
            /// </summary>
            public ItemData SelectedItem {
                get { return selectedItem; }
                set {
                    selectedItem = value;
                    if (Data == null)
                        return ;
                    for(var i = 0; i < Data.Length; i++)
                        buttons[i].Checked = ReferenceEquals(selectedItem, Data[i]);
                }
            }

            public ImagePopup() {
                InitializeComponent();

                SetupButtons();

                Paint += OnPaintBorder;
            }

            /// <summary>
            /// Lays out tiles left to right and starts a new row after every second tile. For 5
            /// items the rows sit at y 0, 170 and 340, height ends at 3, and the popup becomes
            /// 340x510. Empty Data still gives one 340x170 row, and null Data leaves the size as it
            /// was.
            /// </summary>
            void SetupButtons() {
                // Removes the previous tiles before any new ones are built.
                Controls.Clear();

                if (Data == null)
                    return;

                var x = 0;
                var y = 0;

                buttons = new ItemRadioButton[Data.Length];

                var height = 1;
                for(var i = 0; i < Data.Length; i++) {
                    var item = Data[i];
                    if (i > 0 && i % 2 == 0) {
                        y += TileSize;
                        x = 0;
                        height ++;
                    }
                    buttons[i] = new ItemRadioButton(item) { Location = new Point(x, y) };
                    Controls.Add(buttons[i]);
                    buttons[i].Click += BtnClicked;
                    // Restores the checked state for a selection made before Data was assigned.
                    if (ReferenceEquals(selectedItem, item))
                        buttons[i].Checked = true;
                    x += TileSize;
                }
                ClientSize = new Size(2 * TileSize, TileSize * height);
            }


            void OnPaintBorder(object sender, PaintEventArgs e)  {
                using (var pen = new Pen(Color.Black))
                    e.Graphics.DrawRectangle(pen, ClientRectangle);
            }

            /// <summary>
            /// By the time Click fires, the radio button has already checked the clicked tile. If a
            /// subscriber cancels, the old selection is assigned again to re-check its tile.
            /// Closing the parent drop-down then raises ItemChanged through PopupWindow.OnClosed.
            /// </summary>
            void BtnClicked(object sender, EventArgs e)  {
                var newItem = ((ItemRadioButton)sender).Data;

                bool cancel = false;
                var handler = ItemChanging;
                if (handler != null) {
                    var args = new ItemChangingArgs(selectedItem, newItem);
                    handler(this, args);
                    cancel = args.Cancel;
                }

                if (cancel)
                    SelectedItem = selectedItem;
                else
                    selectedItem = newItem;

                ((ToolStripDropDown)Parent).Close();
            }
        }

        /// <summary>
        /// Checked means the drop-down is open.
        /// </summary>
        class ImageComboButton : CheckBox {
            readonly ImagePopup imagePopup = new ImagePopup();
            /// <summary>
            /// A Windows Forms timer, so its ticks run on the UI thread.
            /// </summary>
            readonly Timer      timer      = new Timer();

            /// <summary>
            /// Replaced by a new drop-down on each opening, all sharing the one imagePopup.
            /// </summary>
            PopupWindow popupWnd;
            ItemData    selectedItem;

            public event EventHandler<ItemChangedArgs>  ItemChanged;
            public event EventHandler<ItemChangingArgs> ItemChanging;

            public ItemData SelectedItem  {
                get { return selectedItem; }
                set {
                    selectedItem = value;
                    imagePopup.SelectedItem = value;
                    Invalidate();
                }
            }


            public ItemData[] Data  {
                get { return imagePopup.Data; }
                set { imagePopup.Data = value; }
            }

            public ImageComboButton() : this(null) {}

            public ImageComboButton(ItemData selectedItem) {
                SuspendLayout();

                Appearance = Appearance.Button;
                AutoSize   = false;
                Size       = new Size(103, 23);
                Text       = string.Empty;

                Paint      += ImageCombo_Paint;
                Click      += ImageCombo_Click;

                timer.Tick += OnCheckStatus;
                timer.Interval = 30;
                timer.Start();

                // Keeps the button's field and the popup's selection in step from the start.
                imagePopup.SelectedItem = this.selectedItem = selectedItem;
                imagePopup.ItemChanging += OnItemChanging;

                ResumeLayout(false);
            }

            /// <summary>
            /// The check box has already toggled Checked when Click fires, so only an
            /// unchecked-to-checked click opens the drop-down.
            /// </summary>
            void ImageCombo_Click(object sender, EventArgs e)  {
                if(!Checked)
                    return;
                
                popupWnd = new PopupWindow(imagePopup);

                // The drop-down's top-left is placed at the button's bottom-left in screen
                // coordinates.
                var screenRect = Parent.RectangleToScreen(Bounds);

                var popupLocation = new Point(screenRect.Left, screenRect.Bottom);

                popupWnd.ItemChanged += OnItemChanged;
                popupWnd.Show(popupLocation);
                // Disabled while open so further clicks cannot open a second drop-down until the
                // timer restores it.
                Enabled = false;
            }

            /// <summary>
            /// Takes the popup's selection as the button's own before telling subscribers.
            /// </summary>
            void OnItemChanged(object sender, ItemChangedArgs e) {
                selectedItem = e.Item;
                var handler = ItemChanged;
                if(handler != null)
                    handler(this, e);
            }

            void OnItemChanging(object sender, ItemChangingArgs e) {
                var handler = ItemChanging;
                if(handler != null)
                    handler(this, e);
            }

            /// <summary>
            /// The arrow occupies the rightmost 18 px, and the caption box is inset to leave room
            /// for it. At 206x44 the arrow starts at x 188 and the caption box is 185x33 at (5,5).
            /// </summary>
            void ImageCombo_Paint(object sender, PaintEventArgs e) {
                var comboRect = new Rectangle(ClientRectangle.Right-18, ClientRectangle.Top, 18, ClientRectangle.Height);
                ControlHelper.DrawArrow(e.Graphics, comboRect, Enabled);

                var paintRect = new Rectangle(ClientRectangle.Left+5, ClientRectangle.Top+5, ClientRectangle.Width-21, ClientRectangle.Height-11);
                if (selectedItem == null)
                    return ;

                using (var brush = new SolidBrush(ForeColor))
                    e.Graphics.DrawString(selectedItem.Caption, Font, brush, paintRect);
            }

            protected override void Dispose(bool disposing) {
                // The timer would tick on and keep the button alive after its form is gone.
                if (disposing)
                    timer.Dispose();
                base.Dispose(disposing);
            }


            /// <summary>
            /// Once the drop-down is hidden, the button is unchecked and re-enabled so it can be
            /// opened again.
            /// </summary>
            void OnCheckStatus(object sender, EventArgs e) {
                if(popupWnd != null && !popupWnd.Visible) {
                    Checked   = false;
                    Enabled = true;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// One choice in the picker. The shown code matches items by reference, so two instances with
    /// equal fields count as different items.
    /// </summary>
    public class ItemData {
        public Image  Image   { get; set; }
        public string Caption { get; set; }
        public object Value   { get; set; }
    }
}
