/*
 * Draws and drives the editing panel for one output: a header row with its icon, name, a delete
 * glyph and, for channel outputs, an inline universe field, then an optional info row, then one
 * labelled row per ordinary parameter. Fields are built once from output.Params. Parameters whose
 * Id starts with "$" are kept apart by name, and of these only "universe" is drawn, in the header.
 * The panel forwards ticks and mouse events to its fields. When a field is submitted, the panel
 * copies the field's value into the parameter, asks the output to validate, reloads the field and
 * repaints.
 */
using PelreLia.App.Actions;
using PelreLia.App.Controls.Fields;
using PelreLia.App.Outputs;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PelreLia.Util;

namespace PelreLia.App.Controls.Panels.Output {
    internal sealed class OutputPanel : Panel {
        #region Nested Classes
        /// <summary>
        /// Pairs a parameter with the field that edits it. It re-raises the field's Changed and
        /// Submitted events with both objects, so panel handlers know which parameter the field
        /// belongs to; the other members just forward to the field.
        /// </summary>
        internal class ParamField {
            public void OnResize() {
                Field.OnResize();
            }

            internal event Action<FieldValue, Field> Changed;

            internal event Action<FieldValue, Field> Submitted;

            internal FieldValue Param { get; }
            internal Field Field { get; }
            /// <summary>
            /// Checkboxes get no label column, so their field spans the whole row. Buttons keep the
            /// column but show an empty label.
            /// </summary>
            internal bool HasLabel => !(Field is CheckboxField);
            internal string Label => Field is ButtonField ? "" : Param.DisplayName;

            internal ParamField(FieldValue param, Field @field) {
                Param = param;
                Field = @field;
                Field.Changed += sender => Changed?.Invoke(Param, Field);
                Field.Submitted += sender => Submitted?.Invoke(Param, Field);
            }

            internal void Dispose() {
                Field.Dispose();
            }

            internal void OnTick() {
                Field.OnTick();
            }

            internal void OnMouseDown(MouseEventArgs e) {
                Field.OnMouseDown(e);
            }

            internal void OnMouseMove(MouseEventArgs e) {
                Field.OnMouseMove(e);
            }

            internal void OnMouseCaptureChanged(EventArgs e) {
                Field.OnMouseCaptureChanged(e);
            }

            internal void OnMouseUp(MouseEventArgs e) {
                Field.OnMouseUp(e);
            }

            internal void Draw(Graphics g, RectangleF rect) {
                Field.Draw(g, rect);
            }
        }
        #endregion

        #region Variables
        readonly IOutput output;

        /// <summary>
        /// Keyed by the parameter Id without its leading "$"; a later parameter with the same key
        /// replaces the earlier one.
        /// </summary>
        readonly IDictionary<string, ParamField> specialFields = new Dictionary<string, ParamField>();
        readonly List<ParamField> fields = new List<ParamField>();

        /// <summary>
        /// Set during each paint and read on mouse-up, so the delete hit area exists only after the
        /// panel has been drawn.
        /// </summary>
        RectangleF deleteRect;
        #endregion
        #region Properties
        /// <summary>
        /// For example, an 8-point font gives (int)(8 * 2.25) = 18 pixels per row.
        /// </summary>
        public int RowHeight => (int) (Font.Size * 2.25);
        #endregion
        #region Custom Events
        public event Action<object, IOutput> DeleteClicked;
        #endregion

        public OutputPanel(OutputsPanel parent, IOutput output, ActionManager actionManager) {
            Parent = parent;
            this.output = output;
            this.output.Changed += HandleOutputChanged;
            Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            CreateFields(actionManager);
        }

        void CreateFields(ActionManager actionManager) {
            foreach (var param in output.Params) {
                var field = CreateField(actionManager, param);
                // Parameter types that CreateField does not handle return null and get no field or
                // row.
                if (field == null)
                    continue;
                // Loads the parameter's current value into the field before the field is wrapped
                // and its events hooked.
                field.Accept(param);
                var paramField = new ParamField(param, @field);
                paramField.Changed += HandleFieldChanged;
                paramField.Submitted += HandleFieldSubmitted;
                if (param.Id.StartsWith("$")) {
                    specialFields[param.Id.Substring(1)] = paramField;
                } else {
                    fields.Add(paramField);
                }
            }
        }
        private Field CreateField(ActionManager actionManager, OutputParam param) {
            switch (param.Type) {
                case FieldValueType.Boolean:
                    return new CheckboxField(this, actionManager);
                case FieldValueType.Integer:
                    // Integer parameters marked Slider get a slider, otherwise a numeric box;
                    // IPAddress values are edited as plain text.
                    if (param.Slider)
                        return new SliderField(this, actionManager);
                    return new NumericField(this, actionManager);
                case FieldValueType.String:
                    return new TextField(this, actionManager);
                case FieldValueType.IPAddress:
                    return new TextField(this, actionManager);
                case FieldValueType.Choice:
                    return new RadioField(this, actionManager);
                case FieldValueType.Button:
                    return new ButtonField(this, actionManager);
                case FieldValueType.Select:
                    return new SelectField(this, actionManager);
            }
            return null;
        }

        #region Events And Handlers
        protected override void Dispose(bool disposing) {
            foreach (var paramField in fields)
                paramField.Dispose();
            base.Dispose(disposing);
            output.Changed -= HandleOutputChanged;
        }

        protected override void OnMove(EventArgs e) {
            base.OnMove(e);
            foreach (var field in fields)
                field.OnResize();
        }

        protected override void OnResize(EventArgs eventargs) {
            base.OnResize(eventargs);
            foreach (var paramField in fields)
                paramField.OnResize();
        }

        void HandleOutputChanged(IOutput output) {
            // Outputs report their status from their own threads (OSC dispatch); Mono's X11 layer
            // corrupts its heap when a control is invalidated off the UI thread.
            if (InvokeRequired) {
                // BeginInvoke needs a window handle, so a change reported before the handle exists
                // causes no repaint.
                if (IsHandleCreated) BeginInvoke((Action)Invalidate);
                return;
            }
            Invalidate();
        }

        void HandleFieldChanged(FieldValue param, Field field) {
        }

        void HandleFieldSubmitted(FieldValue param, Field field) {
            // Pattern cases are tried in order and the first match wins. For a ButtonField the
            // parameter's Click is called instead of storing a value. Other field types store
            // nothing but still run the steps below.
            switch (field) {
                case CheckboxField checkboxField:
                    param.BoolValue = checkboxField.Checked;
                    break;
                case NumericField numericField:
                    param.IntValue = numericField.Value;
                    break;
                case TextField textField:
                    param.Value = textField.Text;
                    break;
                case RadioField radioField:
                    param.Value = radioField.Value;
                    break;
                case ButtonField _:
                    param.Click();
                    break;
                case SelectField selectField:
                    param.Value = selectField.Value;
                    break;
            }
            // Once validation has run, the field is reloaded from the parameter, so any value the
            // output adjusted shows up in the field.
            output.ValidateParams();
            field.Accept(param);
            Invalidate();
        }

        internal void OnTick() {
            foreach (var paramField in specialFields.Values)
                paramField.OnTick();
            foreach (var field in fields)
                field.OnTick();
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            // Special fields see each event before ordinary fields; their values are copied to a
            // list so that List.ForEach can be used.
            specialFields.Values.ToList().ForEach(field => field.OnMouseDown(e));
            fields.ForEach(field => field.OnMouseDown(e));
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            specialFields.Values.ToList().ForEach(field => field.OnMouseMove(e));
            fields.ForEach(field => field.OnMouseMove(e));
        }

        protected override void OnMouseCaptureChanged(EventArgs e) {
            base.OnMouseCaptureChanged(e);
            specialFields.Values.ToList().ForEach(field => field.OnMouseCaptureChanged(e));
            fields.ForEach(field => field.OnMouseCaptureChanged(e));
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);
            specialFields.Values.ToList().ForEach(field => field.OnMouseUp(e));
            fields.ForEach(field => field.OnMouseUp(e));
            // Checked after the fields have handled the release, using the delete area from the
            // last paint.
            if (deleteRect.Contains(e.Location)) {
                OnDeleteClicked(output);
            }
        }
        #endregion
        #region Draw
        /// <summary>
        /// Gets the height of the panel required to display all the interface elements.
        /// </summary>
        public int RequiredHeight {
            get {
                int rowCount = 1; // At least the name / type row.
                if (!string.IsNullOrEmpty(output.Info))
                    rowCount++;
                rowCount += output.Params.Count(); // Plus 1 for each param, generally.
                // Every param is counted here, "$" ones included. For example, RowHeight 18, an
                // info string and 3 params give (1 + 1 + 3) * 18 + 4 = 94 pixels.
                return rowCount * RowHeight + 4;
            }
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            var pen = new Pen(ForeColor);
            var brush = new SolidBrush(ForeColor);
            var g = e.Graphics;
            // Width and height shrink by one so the outline's right and bottom edges stay inside
            // the client area.
            var rect = new RectangleF(ClientRectangle.X, ClientRectangle.Y, ClientRectangle.Width - 1, ClientRectangle.Height - 1);
            DrawInterface(g, rect, pen, brush);
        }

        void DrawInterface(Graphics g, RectangleF rect, Pen pen, SolidBrush brush) {
            var background = new SolidBrush(BackColor);
            g.DrawRectangle(pen, rect);
            // inner is a row's content area, inset 4 pixels on each side. rect is cut to one row
            // so that only the header is filled with the foreground colour, and the header text is
            // drawn in the background colour.
            var inner = new RectangleF(rect.X + 4, rect.Y, rect.Width - 8, RowHeight);
            rect.Height = RowHeight;
            g.FillRectangle(brush, rect);

            g.DrawStringEx(inner, Font, background, StringFormats.LEFT_BOX, output.Icon, " " + output.DisplayName);

            // The delete box is a square as tall as the row at the right end of the header, shrunk
            // by 10% on each side. With an 18-pixel row it goes from 18 to 14.4 pixels, and its
            // glyph font is 14.4 * 0.6 = 8.64 pixels.
            deleteRect = new RectangleF(inner.Right - inner.Height, inner.Y, inner.Height, inner.Height);
            deleteRect.Inflate(inner.Height * -0.1f, inner.Height * -0.1f);
            var deleteFont = new Font(Fonts.FontAwesome, deleteRect.Height * 0.6f, FontStyle.Regular, GraphicsUnit.Pixel);
            g.FillRectangle(background, deleteRect);
            g.DrawString("\uF014", deleteFont, brush, deleteRect, StringFormats.CENTER_BOX);

            if (output is IChannelOutput && specialFields.ContainsKey("universe")) {
                var field = specialFields["universe"];
                // The universe area starts at 60% of the header width and stops one row height
                // short of the right edge, leaving room for the delete box. The label is drawn
                // first, and the field takes the width the measured label leaves.
                var universeRect = new RectangleF(inner.Left + inner.Width * 0.6f, inner.Y, inner.Width * 0.4f - inner.Height, inner.Height);
                var universeNameWidth = g.MeasureString(field.Label, Font, universeRect.Size, StringFormats.LEFT_BOX).Width;
                g.DrawString(field.Label, Font, background, universeRect, StringFormats.LEFT_BOX);
                universeRect.X += universeNameWidth;
                universeRect.Width -= universeNameWidth;
                universeRect.Inflate(inner.Height * -0.1f, inner.Height * -0.1f);

                // Setting the border to the field's own background colour keeps the field's border
                // from showing in the header.
                field.Field.BorderColour = field.Field.BackColor;
                field.Draw(g, universeRect);
            }

            inner.Offset(0, RowHeight);

            if (!string.IsNullOrEmpty(output.Info)) {
                g.DrawString(output.Info, Font, brush, inner, StringFormats.LEFT_BOX);
                inner.Offset(0, RowHeight);
            }

            // Parameter rows are drawn at 90% of the row height but still advance by a full
            // RowHeight, which leaves a gap between fields.
            inner.Height *= 0.9f;
            // Labels of disabled fields are drawn with alpha 100.
            var faded = brush.WithAlpha(100);

            foreach (var paramField in fields) {
                var paramRect = inner;
                if (paramField.HasLabel) {
                    // The label takes 30% of the width and the field takes the rest. The clip is 2
                    // pixels narrower than the label column, so long labels are cut off before
                    // they reach the field.
                    var labelRect = inner;
                    labelRect.Width = inner.Width * 0.3f;
                    paramRect.X += labelRect.Width;
                    paramRect.Width -= labelRect.Width;
                    labelRect.Width -= 2;
                    g.SetClip(labelRect);
                    g.DrawString(paramField.Label, Font, paramField.Field.Enabled ? brush : faded, inner, StringFormats.LEFT_BOX);
                    g.ResetClip();
                }
                paramField.Draw(g, paramRect);
                inner.Offset(0, RowHeight);
            }
        }
        #endregion
        #region Custom Events
        /// <summary>
        /// Passes the panel itself as sender, alongside the output it shows.
        /// </summary>
        private void OnDeleteClicked(IOutput obj) {
            DeleteClicked?.Invoke(this, obj);
        }
        #endregion
    }
}
