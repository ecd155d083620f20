/*
 * Shows the available output types as a list, one row per type, and reports the row on which the
 * user releases the mouse. The type list is copied once, when the control is built. Painting and
 * hit-testing both walk that list from the top of the client area in steps of RowHeight, so they
 * must keep the same order and spacing. A mouse move only records the pointer and repaints. A
 * mouse-up raises OptionClicked for the row under the pointer and hides the control, and the
 * control also hides when the pointer leaves it.
 */
using PelreLia.App.Outputs;
using PelreLia.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PelreLia.App.Controls.Panels.Output {
    /// <summary>
    /// Created when the new button is clicked to allow the user to
    /// select the type of output to create.
    /// </summary>
    internal sealed class NewOutputDropdown : Control, IHighlightControl {
        #region Colours
        private Color highlightColour = Color.Yellow;
        private Color focusColour = Color.White;
        #endregion
        #region Mouse
        /// <summary>
        /// Last pointer position in client coordinates, used both for the hover highlight and for
        /// choosing a row. It starts at (0,0), which lies inside the first row until the mouse
        /// first moves.
        /// </summary>
        Point mouse;
        #endregion
        internal IList<Outputs.Output.OutputType> OutputTypes { get; }
        /// <summary>
        /// Row height scales with the font: a 10-point font gives (int)(10 * 2.5) = 25 pixels per
        /// row.
        /// </summary>
        public int RowHeight => (int) (Font.Size * 2.5);
        #region Custom Nested Functions
        public event Action<Outputs.Output.OutputType> OptionClicked;
        #endregion

        /// <summary>
        /// Creates a new NewOutputDropdown control.
        /// </summary>
        public NewOutputDropdown() {
            OutputTypes = Outputs.Output.AvailableTypes.ToList();

            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        #region Colours
        /// <inheritdoc/>
        public Color HighlightColour {
            get => highlightColour;
            set {
                OnUpdateHighlight(value);
                // Compares the old value with the new one while assigning it, so the control
                // repaints only when the colour actually changes.
                if (highlightColour != (highlightColour = value))
                    Invalidate();
            }
        }

        /// <inheritdoc/>
        public Color FocusColour {
            get => focusColour;
            set {
                OnUpdateFocusColour(value);
                if (focusColour != (focusColour = value))
                    Invalidate();
            }
        }

        /// <summary>
        /// The parameter name shadows the field, so UpdateHighlight receives the incoming highlight
        /// colour with the stored focus colour; OnUpdateFocusColour pairs them the other way round.
        /// </summary>
        private void OnUpdateHighlight(Color highlightColour) {
            this.UpdateHighlight(highlightColour, focusColour);
        }
        private void OnUpdateFocusColour(Color focusColour) {
            this.UpdateHighlight(highlightColour, focusColour);
        }
        #endregion

        #region Events
        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            mouse = e.Location;
            Invalidate();
        }
        /// <summary>
        /// Tests the position stored by the last mouse move, not e.Location, against each row in
        /// turn. With 25-pixel rows, y = 60 misses rows 0 and 1 and picks the third type. Only the
        /// first hit raises OptionClicked, and the dropdown hides even when no row was hit.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);
            var rect = (RectangleF) ClientRectangle;
            rect.Height = RowHeight;
            foreach (var outputType in OutputTypes) {
                if (rect.Contains(mouse)) {
                    OptionClicked?.Invoke(outputType);
                    break;
                }
                rect.Offset(0, RowHeight);
            }
            Visible = false;
        }
        protected override void OnMouseLeave(EventArgs e) {
            base.OnMouseLeave(e);
            Visible = false;
        }
        #endregion
        #region Draw
        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            var g = e.Graphics;
            var pen = new Pen(HighlightColour);
            var backgroundBrush = new SolidBrush(BackColor);
            var textBrush = new SolidBrush(ForeColor);
            var focusBrush = new SolidBrush(HighlightColour);
            // Reducing width and height by one keeps the right and bottom border lines inside the
            // client area.
            var rect = new RectangleF(ClientRectangle.X, ClientRectangle.Y, ClientRectangle.Width - 1, ClientRectangle.Height - 1);
            g.FillRectangle(backgroundBrush, rect);
            g.DrawRectangle(pen, rect);
            var textRect = rect;
            textRect.Height = RowHeight;
            foreach (var outputType in OutputTypes) {
                rect = textRect;
                Brush brush = textBrush;
                // The hovered row is inset 2 pixels and filled with the highlight colour, and its
                // text is drawn in the background colour.
                if (rect.Contains(mouse)) {
                    rect.Inflate(-2, -2);
                    g.FillRectangle(focusBrush, rect);
                    brush = backgroundBrush;
                }
                // A further 3-pixel horizontal inset pads the icon and name away from the row
                // edges.
                rect.Inflate(-3, 0);
                g.DrawStringEx(rect, Font, brush, StringFormats.LEFT_BOX, outputType.Icon, " " + outputType.Name);
                textRect.Offset(0, RowHeight);
            }
        }
        #endregion
    }
}
