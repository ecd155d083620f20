/*
 * Shows a toggle that draws one of two icon glyphs beside a label and flips its boolean when a
 * left click is released over the field. Setting Checked raises Changed, and a click also raises
 * Submitted after the toggle. Accept writes the initial state straight into the backing field, so
 * loading a value fires no Changed event.
 */
using System.Drawing;
using System.Windows.Forms;
using PelreLia.App.Actions;
using PelreLia.Util;

namespace PelreLia.App.Controls.Fields {
	internal class CheckboxField : Field {
		public CheckboxField(Panel parent, ActionManager actionManager = null) : base(parent, actionManager) {}

		public bool Checked {
			get { return value; }
			set {
				this.value = value;
				OnChanged();
				Invalidate();
			}
		}

		public string Text {
			get { return text; }
			set {
				// The new text is assigned first and then compared with the old text, so a repaint
				// happens only when the text differs.
				if (text != (text = value)) Invalidate();
			}
		}

		private bool value;
		private string text = "";
		private bool mouseDown;

		internal override Field Accept(FieldValue param) {
			base.Accept(param);
			value = param.BoolValue;
			Text = param.DisplayName;
			return this;
		}

		/// <summary>
		/// A left press on the field is remembered; the toggle happens only on a release over it.
		/// </summary>
		internal override void OnMouseDown(int x, int y, MouseButtons buttons) {
			mouseDown = buttons == MouseButtons.Left;
		}

		protected override void OnMouseMove(int x, int y, MouseButtons buttons) { }
		protected override void OnMouseDrag(int x, int y, MouseButtons buttons) { }

		protected override void OnMouseUp(int x, int y, MouseButtons buttons) {
			// A toggle needs both a left press and a left release inside Rect, so a drag that
			// starts elsewhere and ends here does not toggle.
			if (buttons == MouseButtons.Left && mouseDown && Rect.Contains(x, y)) {
				Checked = !Checked;
				OnSubmit();
			}
			mouseDown = false;
		}

		protected override void Draw(Graphics g, Pen pen, Pen borderPen, Brush brush, Brush bgBrush,
			Brush highlightBrush) {
			var boxRect = Rect;
			// The icon box is 1.5 row heights wide, and the label fills the rest of Rect to its
			// right.
			boxRect.Width = boxRect.Height * 1.5f;
			var iconFont = new Font(Fonts.FontAwesome, Rect.Height * 0.75f, FontStyle.Regular, GraphicsUnit.Pixel);
			var checkStr = Checked ? "\uF205" : "\uF304";
			g.DrawString(checkStr, iconFont, Checked ? highlightBrush : brush, boxRect, StringFormats.CENTER_BOX);
			// The icon font is created on every draw, so it is disposed as soon as the glyph is
			// drawn.
			iconFont.Dispose();

			var textRect = Rect;
			textRect.X += boxRect.Width;
			textRect.Width -= boxRect.Width;
			g.DrawString(Text, Font, brush, textRect, StringFormats.LEFT_BOX);
		}
	}
}
