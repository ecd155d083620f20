/*
 * Holds an integer text field with optional spinner buttons at its right end. Value parses the
 * text, giving 0 when parsing fails, and its setter clamps to Min..Max. Typed input is limited to
 * digits and a leading minus sign, and OnSubmit clamps the text before raising Submitted. Pressing
 * a spinner steps the value once, and holding it makes OnTick repeat with growing step sizes.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using PelreLia.App.Actions;
using PelreLia.Util;

namespace PelreLia.App.Controls.Fields {
	internal class NumericField : TextField {
		public NumericField(Panel parent, ActionManager actionManager = null) : base(parent, actionManager) {}

		internal int Min { get; set; }
		internal int Max { get; set; } = int.MaxValue;

		internal int Value {
			get { return int.TryParse(Text, out var value) ? value : 0; }
			set { Text = MathExtensions.Clamp(value, Min, Max).ToString(CultureInfo.InvariantCulture); }
		}

		internal bool Spinner { get; set; }

		protected override RectangleF FieldRect {
			get {
				var rect = base.FieldRect;
				// The text area loses two row heights to make room for the spinner buttons.
				if (Spinner) rect.Width -= rect.Height * 2;
				return rect;
			}
		}

		internal override Field Accept(FieldValue param) {
			base.Accept(param);
			Min = param.Min;
			Max = param.Max;
			// MaxLength is one more than the number of digits in Max, leaving room for a minus
			// sign: Max 100 gives 4.
			MaxLength = param.Max.ToString(CultureInfo.InvariantCulture).Length + 1;
			Spinner = param.Spinner;
			Value = param.IntValue;
			return this;
		}

		private RectangleF upRect, downRect;
		private int spinning;

		internal override void OnMouseDown(int x, int y, MouseButtons buttons) {
			base.OnMouseDown(x, y, buttons);
			// If the press misses both buttons, spinning stays 0 and the step below changes
			// nothing.
			if (buttons != MouseButtons.Left || !Spinner) return;

			if (upRect.Contains(x, y))
				spinning = 1;
			else if (downRect.Contains(x, y))
				spinning = -1;

			// The value steps once right away; after that, spinning counts the ticks held, moving
			// away from zero in the button's direction.
			Value += spinning;
			TryFocus();
		}

		protected override void OnMouseUp(int x, int y, MouseButtons buttons) {
			// A spin raises Submitted once, on release, and not on each step.
			if (spinning != 0) OnSubmit();
			spinning = 0;
			base.OnMouseUp(x, y, buttons);
		}

		internal override void OnTick() {
			base.OnTick();
			if (spinning == 0) return;
			// For the first 15 ticks after a press the ticks are only counted. After that a step
			// happens whenever the count is a multiple of 3, by 1 while under 60 ticks, 3 under
			// 120, 6 under 240, and 12 beyond.
			var sign = spinning < 0 ? -1 : 1;
			var ticks = Math.Abs(spinning);
			spinning += sign;
			if (ticks <= 15) return;
			if (spinning % 3 != 0) return;
			var multiplier = ticks < 60 ? 1 :
				ticks < 120 ? 3 :
				ticks < 240 ? 6 :
				12;
			Value += sign * multiplier;
		}

		protected override bool AcceptChar(char keyChar) {
			return keyChar >= '0' && keyChar <= '9' ||
			       keyChar == '-' && CursorPos == 0 && !Text.StartsWith("-");
		}

		protected override string Sanitise(string value) {
			return System.Text.RegularExpressions.Regex.Replace(value, "[^\\-0-9]", "");
		}

		protected override void OnSubmit() {
			// Text that does not parse, or that is below Min, becomes Min, and text above Max
			// becomes Max.
			if (!int.TryParse(Text, out var value) || value < Min)
				Text = Min.ToString(CultureInfo.InvariantCulture);
			if (value > Max)
				Text = Max.ToString(CultureInfo.InvariantCulture);
			base.OnSubmit();
		}

		protected override void Draw(Graphics g, Pen pen, Pen borderPen, Brush brush, Brush bgBrush,
			Brush highlightBrush) {
			base.Draw(g, pen, borderPen, brush, bgBrush, highlightBrush);

			if (!Spinner) return;

			var iconFont = new Font(Fonts.FontAwesome, Rect.Height * 0.5f, FontStyle.Regular, GraphicsUnit.Pixel);
			var highlight = new Pen(HighlightColour, 1);
			// The up button is 0.9 row heights wide at the right edge, and the down button sits
			// one row height to its left. The hit rectangles the mouse handlers test are refreshed
			// here.
			upRect = new RectangleF(Rect.Right - Rect.Height * 0.9f, Rect.Y, Rect.Height * 0.9f, Rect.Height);
			g.FillRectangle(bgBrush, upRect);
			g.DrawRectangle(spinning > 0 ? highlight : borderPen, upRect);
			g.DrawString("\uF054", iconFont, spinning > 0 ? highlightBrush : brush, upRect, StringFormats.CENTER_BOX);

			downRect = upRect;
			downRect.Offset(-Rect.Height, 0);
			g.FillRectangle(bgBrush, downRect);
			g.DrawRectangle(spinning < 0 ? highlight : borderPen, downRect);
			g.DrawString("\uF053", iconFont, spinning < 0 ? highlightBrush : brush, downRect, StringFormats.CENTER_BOX);
		}
	}
}
