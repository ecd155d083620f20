/*
 * Provides a drop-down selector. Clicking the field toggles a separate DropDown panel that sits on
 * the main form and lists one option per row below the field. Choosing a row sets Value on the
 * owning field, which raises Changed and Submitted while the field is active. Releasing the mouse
 * on the list, or leaving it, hides the list. OnResize keeps the list under the field in form
 * coordinates and sized to the options, and Dispose removes it from the form.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PelreLia.App.Actions;
using PelreLia.Util;

namespace PelreLia.App.Controls.Fields {
	internal class SelectField : Field {
		/// <summary>
		/// The popup list shares its owner's values list and writes the chosen value back to the
		/// owner.
		/// </summary>
		internal class DropDown : Panel {
			internal int RowHeight { get; set; }

			public DropDown(SelectField field, IList<string> values) {
				this.field = field;
				this.values  = values;
			}

			private readonly SelectField field;
			private readonly IList<string> values;

			private Point mouse;

			protected override void OnMouseMove(MouseEventArgs e) {
				base.OnMouseMove(e);
				mouse = e.Location;
				Invalidate();
			}

			protected override void OnMouseUp(MouseEventArgs e) {
				base.OnMouseUp(e);

				var rect = (RectangleF) ClientRectangle;
				rect.Height = RowHeight;

				foreach (var value in values) {
					// The hit test uses the last mouse position from OnMouseMove, not e.Location.
					// With RowHeight 20, a mouse at y 45 selects the third value.
					if (rect.Contains(mouse)) {
						field.Value = value;
						break;
					}

					rect.Offset(0, RowHeight);
				}

				// Any release hides the list, whether or not a row was hit.
				Visible = false;
			}

			protected override void OnMouseLeave(System.EventArgs e) {
				base.OnMouseLeave(e);

				Visible = false;
				// The owner is repainted so its open-state highlight is cleared.
				field.Invalidate();
			}

			protected override void OnPaint(PaintEventArgs e) {
				base.OnPaint(e);
				var g = e.Graphics;

				var pen = new Pen(HighlightColour);
				var bgBrush = new SolidBrush(BackColor);
				var brush = new SolidBrush(ForeColor);
				var highlightBrush = new SolidBrush(HighlightColour);

				// One pixel is taken off the width and the height so the outline stays inside the
				// client area.
				var rect = new RectangleF(ClientRectangle.X, ClientRectangle.Y, ClientRectangle.Width - 1,
					ClientRectangle.Height - 1);

				g.FillRectangle(bgBrush, rect);
				g.DrawRectangle(pen, rect);

				var valueRect = rect;
				valueRect.Height = RowHeight;
				foreach (var value in values) {
					var optionRect = valueRect;
					var bg = brush;
					if (optionRect.Contains(mouse)) {
						// The hovered row gets a highlight fill inset by 2px, and its text is
						// drawn in the background colour so it stands out.
						optionRect.Inflate(-2, -2);
						g.FillRectangle(highlightBrush, optionRect);
						bg = bgBrush;
					}

					optionRect.Inflate(-3, 0);
					g.DrawString(field.ValueName(value), Font, bg, optionRect, StringFormats.LEFT_BOX);

					valueRect.Offset(0, RowHeight);
				}
			}
		}

		private FieldValue param;
		private readonly MainFrm form;
		private readonly DropDown dropDown;

		public SelectField(Panel parent, ActionManager actionManager = null) : base(parent, actionManager) {
			// The list gets the same values list instance, so options that Accept adds later show
			// up in it.
			dropDown = new DropDown(this, values) {
				Width = 120,
				Height = 32,
				Visible = false,
			};

			form = (MainFrm) parent.FindForm();
			form.Controls.Add(dropDown);
			form.ApplyColours();
		}

		public virtual string Value {
			get { return value; }
			set {
				if (value == this.value) return;
				this.value = value;
				// An inactive field stores the value without raising any events.
				if (!Active) return;

				OnChanged();
				OnSubmit();
				Invalidate();
			}
		}

		private readonly IList<string> values = new List<string>();

		private string value = "";

		internal override Field Accept(FieldValue param) {
			base.Accept(param);
			this.param = param;

			value = param.Value;
			if (values.Count == 0)
				foreach (var v in param.Values)
					values.Add(v);
			return this;
		}

		private string ValueName(string value) {
			// The raw value is used when no FieldValue has been accepted yet or when it returns no
			// name.
			return param?.ValueName(value) ?? value;
		}

		internal override void Dispose() {
			base.Dispose();
			form.Controls.Remove(dropDown);
			dropDown.Dispose();
		}

		internal override void OnMouseDown(int x, int y, MouseButtons buttons) {
			base.OnMouseDown(x, y, buttons);
			if (buttons == MouseButtons.Left) {
				dropDown.Visible = !dropDown.Visible;
				Invalidate();
			}
		}

		protected override void OnActiveChanged() {
			base.OnActiveChanged();
			// An open list is hidden whenever the active state changes.
			dropDown.Visible = false;
			Invalidate();
		}

		public override void OnResize() {
			base.OnResize();
			var parentRect = form.GetClientRect(Parent);
			dropDown.BringToFront();
			dropDown.Location = new Point(parentRect.X + (int) Rect.Left, parentRect.Y + (int) Rect.Bottom);
			// The list is 2px larger in each direction, with one field row per option: a 20px
			// field with 3 options gives a 62px-tall list.
			dropDown.Size = new Size((int) Rect.Width + 2, (int) (Rect.Height * values.Count) + 2);
			dropDown.RowHeight = (int) Rect.Height;
			dropDown.Font = Font;
		}

		protected override void Draw(Graphics g, Pen pen, Pen borderPen, Brush brush, Brush bgBrush,
			Brush highlightBrush) {
			// While the list is open, the arrow box border and the text are drawn in the highlight
			// colour.
			var borderBrush = dropDown.Visible ? new Pen(HighlightColour) : pen;
			var fieldHighlight = dropDown.Visible ? highlightBrush : brush;

			var arrowFont = new Font(Fonts.FontAwesome, Rect.Height * 0.5f, FontStyle.Regular, GraphicsUnit.Pixel);

			// The value box leaves a square of the field's height at the right for the arrow.
			var valueRect = Rect.WithWidth(Rect.Width - Rect.Height);
			var dropRect = Rect.WithWidth(Rect.Height).WithRight(Rect.Right);

			g.DrawRectangle(pen, valueRect);
			g.DrawString(ValueName(Value), Font, fieldHighlight, valueRect, StringFormats.LEFT_BOX);

			g.DrawRectangle(borderBrush, dropRect);
			g.DrawString("\uF078", arrowFont, fieldHighlight, dropRect, StringFormats.CENTER_BOX);
		}
	}
}
