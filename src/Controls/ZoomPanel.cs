/*
 * Shows a bitmap snapshot of a 1024x1024 panel, scaled by a zoom factor and scrollable, with
 * Ctrl+wheel zoom, arrow-key scrolling and left-drag panning. Callers place content on the panel
 * returned by GetControl, then call Refresh, which renders it into a canvas that OnPaint stretches
 * over the scroll area. The zoom factor sets AutoScrollMinSize, which both sizes the drawn image
 * and drives the scroll bars, so scrolling and drawing share one size. Nothing is drawn until
 * Refresh runs after GetControl, because image stays null until then.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SchLibGenerationTool.Controls
{
    public class ZoomPanel : ScrollableControl
    {
        /// <summary>
        /// Side length in pixels of both the content panel and its canvas bitmap, and the drawn
        /// image size at zoom 1.
        /// </summary>
        private const int ViewportSize = 1024;
        private float zoomFactor = 1f;
        private Panel panel;
        private Image image;
        private bool isPanning;
        /// <summary>
        /// Set only by a left-button press; panning begins on the first mouse move after it.
        /// </summary>
        private bool isMouseDown;
        /// <summary>
        /// The cursor point where the drag started. OnMouseMove derives each new scroll position
        /// from this and startScrollPosition.
        /// </summary>
        private Point mousePanStart;
        private Point startScrollPosition;
        /// <summary>
        /// The canvas the panel is rendered into; image refers to it once RefreshImage has run.
        /// </summary>
        private Bitmap panelCanvas;

        public ZoomPanel()
        {
            DoubleBuffered = true;
        }

        private float ZoomFactor
        {
            get
            {
                return zoomFactor;
            }
            set
            {
                // Rejects values whose size is not positive, or that reach 100. From 0.3, ZoomOut
                // gives 0.2, then 0.1, then roughly 0, whose size truncates to 0 and is rejected,
                // so zooming out stops at 0.1 (102 pixels).
                var size = (int)(ViewportSize * value);
                if (size > 0 && value < 100)
                {
                    zoomFactor = value;
                    // Changing AutoScrollMinSize both resizes the scroll range and sets the size
                    // OnPaint draws the image at; for example, 0.5 gives 512x512.
                    MinHeight = size;
                    MinWidth = size;
                    Invalidate();
                }
            }
        }


        /// <summary>
        /// Runs once, lazily from GetControl. It also resets the zoom to 0.3 (307 pixels square)
        /// and allocates a canvas the same size as the panel.
        /// </summary>
        private Panel CreatePanel(int size)
        {
            ZoomFactor = 0.3f;
            panelCanvas = new Bitmap(size, size);
            return new Panel { Location = Point.Empty, Size = new Size(size, size) };
        }

        private int MinWidth
        {
            get { return AutoScrollMinSize.Width; }
            set { AutoScrollMinSize = new Size(value, AutoScrollMinSize.Height); }
        }

        private int MinHeight
        {
            get { return AutoScrollMinSize.Height; }
            set { AutoScrollMinSize = new Size(AutoScrollMinSize.Width, value); }
        }

        public Control GetControl
        {
            // Created on first access. Until then, wheel zoom and RefreshImage do nothing because
            // panel is null.
            get { return panel ?? (panel = CreatePanel(ViewportSize)); }
        }

        public void ZoomOut()
        {
            ZoomFactor -= .1f;
        }

        public void ZoomIn()
        {
            ZoomFactor += .1f;
        }


        private bool IsPanning
        {
            get { return isPanning; }
            // The scroll position is recorded only on the switch into panning, so drag offsets are
            // measured from where the drag began. The cursor is swapped on every change.
            set
            {
                if (isPanning != value)
                {
                    isPanning = value;
                    if (value)
                    {
                        startScrollPosition = AutoScrollPosition;
                    }
                    Cursor = value ? Cursors.SizeAll : Cursors.Default;
                }
            }
        }

        #region Overrides of Control

        protected override bool IsInputKey(Keys keyData)
        {
            // Arrow keys, with or without modifiers, are claimed as input keys so they reach
            // OnKeyDown instead of moving focus away.
            if ((( keyData & Keys.KeyCode ) == Keys.Right)
                || ((keyData & Keys.KeyCode) == Keys.Left)
                || ((keyData & Keys.KeyCode ) == Keys.Up)
                || ((keyData & Keys.KeyCode) == Keys.Down))
            {
                return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            switch (e.KeyCode)
            {
                case Keys.Left:
                    // No modifier scrolls by SmallChange and any modifier by LargeChange; left and
                    // up pass negative amounts.
                    AdjustScroll(-(e.Modifiers == 0 ? HorizontalScroll.SmallChange : HorizontalScroll.LargeChange), 0);
                    break;
                case Keys.Right:
                    AdjustScroll(e.Modifiers == 0 ? HorizontalScroll.SmallChange : HorizontalScroll.LargeChange, 0);
                    break;
                case Keys.Up:
                    AdjustScroll(0, -(e.Modifiers == 0 ? VerticalScroll.SmallChange : VerticalScroll.LargeChange));
                    break;
                case Keys.Down:
                    AdjustScroll(0, e.Modifiers == 0 ? VerticalScroll.SmallChange : VerticalScroll.LargeChange);
                    break;
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Zooms only while Control alone is held, one 0.1 step per wheel event whatever the
            // Delta size. A zero Delta zooms out.
            if (panel != null && Control.ModifierKeys == Keys.Control)
            {
                if (e.Delta > 0)
                {
                    ZoomIn();
                }
                else
                {
                    ZoomOut();
                }
            }            
        }


        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Dragging does nothing until an image exists.
            if (isMouseDown && image != null)
            {
                if (IsPanning)
                {
                    // AutoScrollPosition reads back negative, so subtracting it yields a positive
                    // offset. Starting at (-100,0) and dragging x from 200 to 150 gives
                    // 200-150+100 = 150, which scrolls 50 pixels further right.
                    var x = mousePanStart.X - e.Location.X - startScrollPosition.X;
                    var y = mousePanStart.Y - e.Location.Y - startScrollPosition.Y;
                    AutoScrollPosition = new Point(x, y);
                }
                else
                {
                    // The first move after a press only records the start point; the view moves
                    // from the next move on.
                    mousePanStart = e.Location;
                    IsPanning = true;
                }
            }
           
        }
  
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            this.isMouseDown = e.Button == MouseButtons.Left;
            if (this.isMouseDown)
            {
                // Focus is taken so that arrow keys reach this control afterwards.
                Focus();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            isMouseDown = false;
            IsPanning = false;
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            // Shifts all drawing by the scroll offset (zero or negative), so the image moves as
            // the view scrolls.
            e.Graphics.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
            if (image != null)
            {
                
                e.Graphics.Clear(BackColor);
                // An image narrower than the control is centered; a width of 800 with a 307-pixel
                // image gives an offset of (800-307)/2 = 246.
                int offsetX = MinWidth < Size.Width ? (Size.Width - MinWidth) / 2 : 0;
                int offsetY = MinHeight < Size.Height ? (Size.Height - MinHeight) / 2 : 0;
                var rect = new Rectangle(offsetX, offsetY, MinWidth, MinHeight);
                e.Graphics.DrawImage(image, rect);
            }
        }

        private void AdjustScroll(int x, int y)
        {
            // AutoScrollPosition is read as negative but set as positive, so the subtraction adds
            // x to the current offset: at -40 with x = 10, the new position is 50.
            AutoScrollPosition = new Point(x - AutoScrollPosition.X, y - AutoScrollPosition.Y);
        }
        #endregion


        public override void Refresh()
        {
            // Re-renders the panel into the canvas before the base repaint, so panel content
            // changes appear only after Refresh is called.
            RefreshImage();
            base.Refresh();
        }

        private void RefreshImage()
        {
            if (panel != null)
            {
                panel.DrawToBitmap(panelCanvas, new Rectangle(0, 0, panelCanvas.Width, panelCanvas.Height));
                // Mono's DrawToBitmap paints the control alone, without its children, and does not
                // move the drawing to the target's location, so children at (0, 0) are drawn here.
                if (Type.GetType("Mono.Runtime") != null)
                {
                    foreach (Control child in panel.Controls)
                    {
                        child.DrawToBitmap(panelCanvas, child.Bounds);
                    }
                }
                // image refers to the canvas itself, so each later Refresh redraws into the same
                // bitmap that OnPaint shows.
                image = panelCanvas;                

                Invalidate();
            }
        }

        #region Overrides of Control

        /// <summary>
        /// Repaints on every resize because the centering offsets in OnPaint depend on the control
        /// size.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            Invalidate();
            base.OnResize(e);
        }

        #endregion
    }
}
