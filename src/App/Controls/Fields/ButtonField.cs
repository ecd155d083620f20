/*
 * Draws a clickable button that is sized to its label, and raises Submitted when a left press is
 * released on it. Accept takes the label from the field value. Draw recomputes the hit rectangle
 * that the mouse handlers test, so the handlers work against the button as it was last drawn.
 */
using System.Drawing;
using System.Windows.Forms;
using PelreLia.App.Actions;
using PelreLia.Util;

namespace PelreLia.App.Controls.Fields {
	internal class ButtonField : Field {
		public ButtonField(Panel parent, ActionManager actionManager = null) : base(parent, actionManager) {}

		internal string Text { get; set; }

		internal override Field Accept(FieldValue param) {
			base.Accept(param);
			Text = param.DisplayName;
			Invalidate();
			return this;
		}

		private RectangleF buttonRect;
		private bool mouseDown;

		internal override void OnMouseDown(int x, int y, MouseButtons buttons) {
			// A press only arms the button if it lands on the drawn button area, which can be
			// narrower than Rect.
			mouseDown = buttons == MouseButtons.Left && buttonRect.Contains(x, y);
			Invalidate();
		}

		protected override void OnMouseMove(int x, int y, MouseButtons buttons) {
			// Moving off the button disarms it for the rest of this press, and moving back onto it
			// does not re-arm it.
			mouseDown &= buttonRect.Contains(x, y);
			Invalidate();
		}

		protected override void OnMouseUp(int x, int y, MouseButtons buttons) {
			if (mouseDown && buttonRect.Contains(x, y)) {
				OnSubmit();
				Invalidate();
			}
			mouseDown = false;
		}

		protected override void Draw(Graphics g, Pen pen, Pen borderPen, Brush brush, Brush bgBrush,
			Brush highlightBrush) {
			var width = g.MeasureString(Text, Font, Rect.Size, StringFormats.CENTER_BOX).Width;
			buttonRect = Rect;
			// The width is the measured text plus one row height of padding: a 60px label in a
			// 20px-high field gives an 80px button.
			buttonRect.Width = width + Rect.Height;
			g.FillRectangle(bgBrush, buttonRect);
			if (mouseDown) {
				pen = new Pen(HighlightColour, pen.Width);
				brush = highlightBrush;
			}

			g.DrawRectangle(pen, buttonRect);
			g.DrawString(Text, Font, brush, buttonRect, StringFormats.CENTER_BOX);
		}
	}
}
