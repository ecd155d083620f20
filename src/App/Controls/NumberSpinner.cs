/*
 * Shows a caption above a value field drawn in a digital font, and while Editing adds plus and
 * minus buttons beside the field. The Value setter wraps, rounds, clamps and then raises
 * ValueChanged. A press on a button steps once, and OnTick, which this class exposes but never
 * calls, repeats the step while the button is held. InitRectangles recomputes the layout from the
 * current size on every call, so painting and hit testing always agree.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PelreLia.Util;

namespace PelreLia.App.Controls
{
	public class NumberSpinner : Control, IHighlightControl
	{
		/// <summary>
		/// Counts paints; the Value setter reads it to decide whether to repaint an unchanged
		/// value.
		/// </summary>
		private uint painted;
		private Color highlightColour = Color.Yellow;
		private Color focusColour = Color.White;
		private int value;
		private Color? fieldColour;
		private bool editing;
		private bool invert;
		private bool mouseOverPlus;
		private bool mouseOverMinus;
		/// <summary>
		/// 0 means no button is held; a press sets 1 and OnTick counts up from there.
		/// </summary>
		private int mouseDownTicks;

		public event Action<NumberSpinner, int> ValueChanged;

		public int Value
		{
			get { return value; }
			set
			{
				var prevValue = this.value;

				if(Modulo>0)
				{
					// With Modulo set, the value is adjusted by its remainder against Increment
					// and then wrapped. For Increment 5 and Modulo 60, 7 becomes 7 + 60 - 2 = 65,
					// then 125 % 60 = 5, while -3 becomes 60, then 0. With Increment 1 and Modulo
					// 24, -1 wraps to 23 and 24 wraps to 0.
					int remainder = value % Increment;
					if(remainder != 0) value = value + Modulo - remainder;
					this.value = (value+Modulo) % Modulo;
				}
				else this.value = value;

				// Clamping follows wrapping, so MinValue and MaxValue still bound a wrapped value.
				if(this.value<MinValue) this.value = MinValue;
				if(this.value>MaxValue) this.value = MaxValue;

				// An unchanged value repaints only while the control has painted fewer than 10
				// times.
				if(this.value!=prevValue) OnValueChanged(this.value);
				else if(painted<10) Invalidate();
			}
		}

		public int MinValue { get; set; }

		public int MaxValue { get; set; }

		public int Increment { get; set; }

		public int Modulo { get; set; }

		public Color HighlightColour
		{
			get { return highlightColour; }
			set
			{
				if(highlightColour==(highlightColour = value)) return;
				Invalidate();
			}
		}

		public Color FocusColour
		{
			get { return focusColour; }
			set
			{
				if(focusColour==(focusColour = value)) return;
				Invalidate();
			}
		}

		public Color FieldColour
		{
			get { return fieldColour ?? BackColor; }
			set
			{
				var prevValue = fieldColour;
				fieldColour = value;
				if(prevValue==fieldColour) return;
				Invalidate();
			}
		}

		public bool Editing
		{
			get { return editing; }
			set
			{
				if(editing==(editing = value)) return;
				// Editing shows the buttons and narrows the field, so the whole control repaints.
				Invalidate();
			}
		}

		public bool Invert
		{
			get { return invert; }
			set
			{
				if(invert==(invert = value)) return;
				Invalidate();
			}
		}

		public bool DoubleDigits { get; set; }

		public NumberSpinner(): this(1, 24) {}

		public NumberSpinner(int increment, int modulo)
		{
			Increment = increment;
			Modulo = modulo;
			MinValue = 0;
			MaxValue = modulo;

			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			if(!Editing) return;
			InitRectangles(out var labelRect, out var fieldRect, out var plusRect, out var minusRect);
			// Double-clicking the field resets the value to 0, subject to MinValue.
			if(fieldRect.Contains(e.Location))
			{
				Value = 0;
				Invalidate(fieldRect);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if(!Editing) return;
			InitRectangles(out _, out _, out var plusRect, out var minusRect);
			if(mouseOverPlus != (mouseOverPlus = plusRect.Contains(e.Location))) Invalidate(plusRect);
			if(mouseOverMinus != (mouseOverMinus = minusRect.Contains(e.Location))) Invalidate(minusRect);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if(!Editing) return;
			InitRectangles(out _, out var fieldRect, out var plusRect, out var minusRect);
			if(plusRect.Contains(e.Location))
			{
				Value += Increment;
				Invalidate(fieldRect);
				mouseDownTicks = 1;
			}
			else if(minusRect.Contains(e.Location))
			{
				Value -= Increment;
				Invalidate(fieldRect);
				mouseDownTicks = 1;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			mouseDownTicks = 0;
		}

		public void OnTick()
		{
			if(mouseDownTicks<=0) return;

			mouseDownTicks++;
			var incr = 0;
			// The repeat direction follows the hovered button, not the pressed one; with neither
			// hovered the count drops to 0 and repeating ends.
			if(mouseOverPlus) incr = Increment;
			else if(mouseOverMinus) incr = -Increment;
			else mouseDownTicks = 0;

			// The first repeat comes on the 15th tick after the press, when the count reaches 16.
			// The count then resets to 12, so later steps come every 4 ticks.
			if(mouseDownTicks > 15)
			{
				Value += incr;
				InitRectangles(out _, out var fieldRect, out _, out _);
				Invalidate(fieldRect);
				mouseDownTicks = 12;
			}
		}

		private void Invalidate(RectangleF rect)
		{
			base.Invalidate(new Rectangle((int) rect.X, (int) rect.Y, (int) rect.Width, (int) rect.Height));
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			painted++;
			var pen = new Pen(ForeColor, 1);
			var brush = new SolidBrush(ForeColor);
			var fieldBrush = new SolidBrush(FieldColour);
			var focusBrush = new SolidBrush(FocusColour);
			var hiBrush = new SolidBrush(HighlightColour);

			InitRectangles( out var labelRect, out var fieldRect, out var plusRect, out var minusRect);

			var font = new Font(Font.FontFamily, labelRect.Height * 0.7f, FontStyle.Regular, GraphicsUnit.Pixel);
			e.Graphics.DrawString(Text, font, Invert ? fieldBrush : focusBrush, labelRect, Util.StringFormats.CENTER_BOX);

			var digitFont = new Font(Fonts.Digital, fieldRect.Height * 0.7f, FontStyle.Regular, GraphicsUnit.Pixel);
			e.Graphics.FillRectangle(fieldBrush, fieldRect);
			e.Graphics.DrawRectangle(pen, fieldRect);
			e.Graphics.DrawString(Value.ToString(DoubleDigits ? "D2" : "D"), digitFont, hiBrush, fieldRect, Util.StringFormats.CENTER_BOX);

			if(!Editing) return;

			var plusFont = new Font(Font.FontFamily, plusRect.Height * 0.7f, FontStyle.Regular, GraphicsUnit.Pixel);
			e.Graphics.FillRectangle(fieldBrush, plusRect);
			e.Graphics.FillRectangle(fieldBrush, minusRect);
			e.Graphics.DrawRectangle(pen, plusRect);
			e.Graphics.DrawRectangle(pen, minusRect);

			// Normally a hovered button is filled with the highlight and its sign drawn in the
			// field colour; with Invert the fill stays plain and the sign itself turns to the
			// highlight colour.
			if(!Invert)
			{
				if(mouseOverPlus) e.Graphics.FillRectangle(hiBrush, plusRect);
				if(mouseOverMinus) e.Graphics.FillRectangle(hiBrush, minusRect);
				hiBrush = fieldBrush;
			}

			e.Graphics.DrawString("+", plusFont, mouseOverPlus ? hiBrush : brush, plusRect, Util.StringFormats.CENTER_BOX);
			e.Graphics.DrawString("-", plusFont, mouseOverMinus ? hiBrush : brush, minusRect, Util.StringFormats.CENTER_BOX);
		}

		private void InitRectangles(out RectangleF labelRect, out RectangleF fieldRect, out RectangleF plusRect, out RectangleF minusRect)
		{
			var size = System.Math.Min(ClientRectangle.Width, ClientRectangle.Height);
			var height = size;
			var margin = size * 0.1f;
			var y = (ClientRectangle.Height-height) * 0.5f;
			var x = (ClientRectangle.Width-size) * 0.5f;
			// A square of the smaller side is centred, but a control wider than tall uses its full
			// width. For 100 by 50, x is 25 and y is 0, so bounds are (5, 1, 90, 45), with a
			// caption 13.5 high and a field 31.5 high and 54 wide while editing. The buttons start
			// at x 63.5, 31.5 wide, with plus in the top 45% and minus in the bottom 45%.
			if(x > y)
			{
				x = 0;
				size = ClientRectangle.Width;
			}
			var bounds = new RectangleF(x+margin, y+1, size-(margin*2), height-margin);
			labelRect = new RectangleF(bounds.X, bounds.Y, bounds.Width, bounds.Height * 0.3f);
			fieldRect = new RectangleF(bounds.X, labelRect.Bottom, bounds.Width * (Editing ? 0.6f : 1), bounds.Height * 0.7f);
			var buttonRect = new RectangleF(bounds.X + (bounds.Width * 0.65f), fieldRect.Top, bounds.Width * 0.35f, fieldRect.Height);
			plusRect = new RectangleF(buttonRect.X, buttonRect.Y, buttonRect.Width, buttonRect.Height * 0.45f);
			minusRect = new RectangleF(buttonRect.X, buttonRect.Y + buttonRect.Height * 0.55f, buttonRect.Width, buttonRect.Height * 0.45f);
		}

		protected virtual void OnValueChanged(int value)
		{
			InitRectangles(out _, out var fieldRect, out _, out _);
			Invalidate(fieldRect);
			ValueChanged?.Invoke(this, value);
		}
	}
}
