/*
 * Draws a button itself as a FontAwesome glyph, or as its text when no glyph is set or the font is
 * unavailable, with an optional one-pixel border. The colour shows state: FocusColour while the
 * left button is held, HighlightColour when Checked, otherwise ForeColor, at alpha 100 when
 * disabled.
 */
using System.Drawing;
using System.Windows.Forms;
using PelreLia.Util;

namespace PelreLia.App.Controls
{
	public class GlyphButton : Button, IHighlightControl
	{
		private Color highlightColour = Color.Yellow;
		private Color focusColour = Color.White;
		private string glyph;
		private string checkedGlyph;
		private bool _checked;
		protected bool mouseDown;

		public bool DrawBorder { get; set; } = true;

		public Color HighlightColour
		{
			get { return highlightColour; }
			set
			{
				// The left operand is read before the assignment, so this compares the old value
				// with the new one and repaints only on a change; the other setters use the same
				// pattern.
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

		public string Glyph
		{
			get { return glyph; }
			set
			{
				if(glyph==(glyph = value)) return;
				Invalidate();
			}
		}

		public string CheckedGlyph
		{
			// With no checked glyph set, the checked state shows the normal glyph.
			get { return checkedGlyph ?? glyph; }
			set
			{
				if(checkedGlyph==(checkedGlyph = value)) return;
				Invalidate();
			}
		}

		public bool Checked
		{
			get { return _checked; }
			set
			{
				if(_checked==(_checked = value)) return;
				Invalidate();
			}
		}

		public int MinFontSize { get; set; }

		public int MaxFontSize { get; set; }

		protected override void OnMouseDown(MouseEventArgs mevent)
		{
			base.OnMouseDown(mevent);
			mouseDown = mevent.Button == MouseButtons.Left;
		}

		protected override void OnMouseUp(MouseEventArgs mevent)
		{
			// Cleared before the base handler runs, so anything it triggers sees the button as
			// released.
			mouseDown = false;
			base.OnMouseUp(mevent);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.FillRectangle(new SolidBrush(BackColor), ClientRectangle);

			var bounds = ClientRectangle;
			var colour = (mouseDown ? FocusColour : Checked ? HighlightColour : ForeColor).WithAlpha(Enabled ? 255 : 100);
			var pen = new Pen(colour, 1);
			var brush = new SolidBrush(colour);
			if(DrawBorder) e.Graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width-1, bounds.Height-1);

			var str = Checked ? CheckedGlyph : Glyph;
			if(!string.IsNullOrEmpty(str) && Fonts.FontAwesome!=null)
			{
				var scale = DrawBorder ? 0.6f : 0.95f;
				var font = new Font(Fonts.FontAwesome, ClampFontSize(e.ClipRectangle.Height * scale), FontStyle.Regular, GraphicsUnit.Pixel);
				e.Graphics.DrawString(str, font, brush, bounds, StringFormats.CENTER_BOX);
			}
			else
			{
				var font = new Font(this.Font.FontFamily, ClampFontSize(e.ClipRectangle.Height * 0.35f), FontStyle.Regular, GraphicsUnit.Pixel);
				e.Graphics.DrawString(this.Text, font, brush, bounds, StringFormats.CENTER_BOX);
			}
		}

		private float ClampFontSize(float fontSize)
		{
			// A bound of 0 disables it, and the maximum is ignored when it is below the minimum.
			// With min 10 and max 20, a 40 px clip height gives 14 px, while 80 px gives 28,
			// capped at 20.
			if(MinFontSize>0 && fontSize<MinFontSize) return MinFontSize;
			if(MaxFontSize>0 && MaxFontSize>=MinFontSize && fontSize>MaxFontSize) return MaxFontSize;
			return fontSize;
		}
	}
}
