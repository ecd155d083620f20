/*
 * Paints a GlyphButton variant with a badge at its left, either the name of its function key in a
 * filled square or a FontAwesome icon, followed by the glyph or text in the remaining space.
 * Unlike the base, it draws Glyph whatever the Checked state, so Checked only changes the colour.
 * Of the added properties, only Icon repaints when set.
 */
using PelreLia.Util;
using System.Drawing;
using System.Windows.Forms;

namespace PelreLia.App.Controls
{
	internal class FunctionButton : GlyphButton
	{
		private string icon;
		public string Icon
		{
			get { return icon; }
			set
			{
				icon = value;
				Invalidate();
			}
		}

		public Keys FunctionKey { get; set; }

		public string ActionId { get; set; }

		public string RightClickActionId { get; set; }

		protected override void OnPaint(PaintEventArgs e)
		{
			OnPaintBackground(e);

			var bounds = (RectangleF) ClientRectangle;
			var colour = (mouseDown ? FocusColour : Checked ? HighlightColour : ForeColor).WithAlpha(Enabled ? 255 : 100);
			var pen = new Pen(colour, 1);
			var brush = new SolidBrush(colour);
			var fillBrush = new SolidBrush(BackColor);
			if(DrawBorder) e.Graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width-1, bounds.Height-1);

			var iconWidth = 0f;
			// A FunctionKey of Keys.None (0) means no key badge, and a key takes precedence over
			// Icon.
			var usingFn = FunctionKey != 0;
			if(usingFn || (!string.IsNullOrEmpty(Icon) && Fonts.FontAwesome!=null))
			{
				var str = usingFn ? FunctionKey.ToString() : Icon;
				var sizeScale = usingFn ? 0.35f : 0.6f;
				var padTop = usingFn ? 0.1f : 0;
				var fontFamily = usingFn ? this.Font.FontFamily : Fonts.FontAwesome;
				var textBrush = usingFn ? fillBrush : brush;
				// The badge is a square as wide as the control is tall, inset top and left by 10%
				// of the height for a key. For a 40 px tall button with F5, the box is at (4, 4),
				// 40 by 32, with 14 px bold text in BackColor.
				var iconBounds = new RectangleF(bounds.X + (bounds.Height * padTop), bounds.Y + (bounds.Height * padTop), bounds.Height, bounds.Height * (1 - padTop * 2));
				var fnFont = new Font(fontFamily, bounds.Height * sizeScale, FontStyle.Bold, GraphicsUnit.Pixel);
				if(usingFn) e.Graphics.FillRectangle(brush, iconBounds);
				iconBounds.Offset(0, 2);
				e.Graphics.DrawString(str, fnFont, textBrush, iconBounds, StringFormats.CENTER_BOX);
				// A key reserves the full height, so the label starts at x = 40 on a 40 px button;
				// an icon reserves three quarters, 30 px.
				iconWidth = (usingFn ? bounds.Height : bounds.Height*0.75f);
			}
			var labelBounds = new RectangleF(iconWidth, 0, bounds.Width - iconWidth, bounds.Height);

			if(!string.IsNullOrEmpty(Glyph) && Fonts.FontAwesome!=null)
			{
				labelBounds.Offset(0, 2);
				var font = new Font(Fonts.FontAwesome, bounds.Height * 0.6f, FontStyle.Regular, GraphicsUnit.Pixel);
				e.Graphics.DrawString(Glyph, font, brush, labelBounds, StringFormats.CENTER_BOX);
			}
			else
			{
				var font = new Font(this.Font.FontFamily, bounds.Height * 0.35f, FontStyle.Regular, GraphicsUnit.Pixel);
				e.Graphics.DrawString(this.Text, font, brush, labelBounds, StringFormats.CENTER_BOX);
			}
		}
	}
}
