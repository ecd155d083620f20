/*
 * Adds a slider to the numeric field: a track, a draggable handle, and the value text drawn in the
 * rightmost two row heights. A left press starts a handle drag and maps the pointer's x position
 * straight to a value. These handlers replace the base press, move and release handling. Draw
 * records the handle rectangle whose width the mapping uses.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PelreLia.App.Actions;
using PelreLia.Util;

namespace PelreLia.App.Controls.Fields {
	internal class SliderField : NumericField {
		public SliderField(Panel parent, ActionManager actionManager = null) : base(parent, actionManager) {}

		private int Range => Max - Min;

		private float Pct => 1f * (Value - Min) / Range;

		private RectangleF handle;
		private bool draggingHandle;

		internal override void OnMouseDown(int x, int y, MouseButtons buttons) {
			if (buttons != MouseButtons.Left) return;
			draggingHandle = true;
			// The value jumps to the pressed position immediately.
			OnMouseMove(x, y, buttons);
		}

		protected override void OnMouseMove(int x, int y, MouseButtons buttons) {
			if (!draggingHandle) return;
			var cx = Rect.Left + handle.Width * 0.5f;
			// The mapping is linear from cx to the handle centre at the track's right end. With
			// Min 0 and Max 100, x at cx gives 0, and halfway along gives 50. The Value setter
			// clamps any overshoot.
			Value = (int) Math.Round(Min + (x - cx) / (Rect.Right - Rect.Height * 2 - handle.Width * 0.5f - cx) * Range);
			Invalidate();
		}

		protected override void OnMouseDrag(int x, int y, MouseButtons buttons) {}

		protected override void OnMouseUp(int x, int y, MouseButtons buttons) {
			draggingHandle = false;
			Invalidate();
		}

		protected override void Draw(Graphics g, Pen pen, Pen borderPen, Brush brush, Brush bgBrush,
			Brush highlightBrush) {
			var sliderRect = Rect;
			sliderRect.Y += sliderRect.Height * 0.45f;
			sliderRect.Width -= sliderRect.Height * 2;
			// The track is a thin bar centred vertically, at least 1px tall, ending two row
			// heights before the right edge.
			sliderRect.Height = Math.Max(sliderRect.Height * 0.1f, 1);

			g.FillRectangle(brush, sliderRect);

			var handleWidth = Math.Max(sliderRect.Width * 0.025f, 4);
			// The handle's left edge travels from the track's start to the track width minus the
			// handle width, in proportion to Pct.
			var handleX = sliderRect.Width - handleWidth;

			var pct = Pct;
			handle = new RectangleF(Rect.X + pct * handleX, Rect.Y, handleWidth, Rect.Height);
			g.FillRectangle(draggingHandle ? highlightBrush : bgBrush, handle);
			g.DrawRectangle(draggingHandle ? new Pen(HighlightColour) : pen, handle);

			var textRect = Rect;
			textRect.Width = textRect.Height * 2;
			textRect.X = Rect.Right - textRect.Width;
			g.DrawString(Text, Font, draggingHandle ? highlightBrush : brush, textRect, StringFormats.CENTER_BOX);
		}
	}
}
