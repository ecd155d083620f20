/*
 * Draws a bordered panel with an optional title bar, caption and close glyph, painting it all
 * itself. OnResize derives the bar height from the parent's height and builds the fonts,
 * ContentRectangle and Padding that OnPaint and child layout rely on. The mouse handlers track
 * whether the pointer is over the close glyph, and a left release there calls OnCloseClicked,
 * which hides the panel unless a subclass overrides it.
 */
using PelreLia.Util;
using System.Drawing;
using System.Windows.Forms;

namespace PelreLia.App.Controls
{
	public class DialogPanel : Panel
	{
		private Color? borderColour;

		private bool mouseOverClose = false;

		public virtual Color BorderColour
		{
			// An unset (null) or Color.Empty border falls back to ForeColor, so the border follows
			// the text colour until one is set.
			get { return borderColour == Color.Empty ? ForeColor : borderColour ?? ForeColor; }
			set
			{
				borderColour = value;
				Invalidate();
			}
		}

		public bool ShowCloseButton { get; set; }

		public bool ShowTitleBar { get; set; }

		public RectangleF ContentRectangle { get; private set; }

		public float TitleBarSize { get; private set; } = 32;

		public Font TitleFont { get; private set; }

		public Font Marlett { get; private set; }

		private string closeGlyph = "r";

		public DialogPanel()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		protected override void OnResize(System.EventArgs eventargs)
		{
			base.OnResize(eventargs);
			// Takes the parent's height divided by 32, or 32 when there is no parent, and limits
			// it with ClampRounded to 8..48.
			var tbSize = (Parent?.ClientSize.Height*0.03125f).GetValueOrDefault(32).ClampRounded(8, 48);
			// A limited value of 24 gives max(8, 25) + 4 = 29 px for the bar and a 13.05 px bold
			// title font.
			TitleBarSize = (System.Math.Max(8, tbSize+1)+4);
			TitleFont = new Font(Font.FontFamily, TitleBarSize * 0.45f, FontStyle.Bold, GraphicsUnit.Pixel);
			// The glyph size follows the bar: 29 px gives 15.2 px.
			// Mono: Marlett is a Windows font; where it is missing FontAwesome's cross stands in
			// for its "r".
			var marlett = new FontFamily("Marlett");
			closeGlyph = marlett.Name == "Marlett" ? "r" : "\uF00D";
			Marlett = new Font(closeGlyph == "r" ? marlett : Fonts.FontAwesome, (TitleBarSize * 0.8f)-8, FontStyle.Regular, GraphicsUnit.Pixel);
			// Room is kept for the bar whenever there is a caption, even without ShowTitleBar, and
			// the Padding top then pushes docked children below it. These values and both fonts
			// are set only here, so OnPaint depends on a resize having happened first.
			ContentRectangle = ShowTitleBar || this.Text != "" ? new RectangleF(0, TitleBarSize, ClientSize.Width, ClientSize.Height-TitleBarSize) : ClientRectangle;
			Padding = new Padding(2, (int) ContentRectangle.Y, 2, 2);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			e.Graphics.DrawRectangle(new Pen(BorderColour, 1), 0, 0, ClientRectangle.Width-1, ClientRectangle.Height-1);

			var fontColour = ForeColor;
			var highlightColour = HighlightColour;
			if(ShowTitleBar)
			{
				// The bar is filled with ForeColor, so the caption and glyph switch to BackColor
				// to stay readable.
				fontColour = BackColor;
				var rect = new RectangleF(2, 2, ClientRectangle.Width-4, TitleBarSize-4);
				e.Graphics.FillRectangle(new SolidBrush(ForeColor), rect);
			}
			if(this.Text != "")
			{
				// The caption box stops short of the close glyph's square when that glyph is
				// shown.
				var rect = new RectangleF(4, 4, ClientRectangle.Width - (ShowCloseButton ? TitleBarSize+4 : 8), TitleBarSize-8);
				e.Graphics.DrawString(this.Text, TitleFont, new SolidBrush(fontColour), rect, Util.StringFormats.LEFT_BOX);
			}
			if(ShowCloseButton)
			{
				var rect = new RectangleF(ClientRectangle.Width - TitleBarSize, 0, TitleBarSize, TitleBarSize);
				e.Graphics.DrawString(closeGlyph, Marlett, new SolidBrush(mouseOverClose ? highlightColour : fontColour), rect, Util.StringFormats.CENTER_BOX);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if(e.Button == MouseButtons.Left && mouseOverClose) OnCloseClicked();
		}

		protected virtual void OnCloseClicked()
		{
			Visible = false;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			UpdateCloseButton(e.X, e.Y);
		}

		protected override void OnMouseLeave(System.EventArgs e)
		{
			base.OnMouseLeave(e);
			UpdateCloseButton(0, 0);
		}

		private void UpdateCloseButton(int mouseX, int mouseY)
		{
			if(ShowCloseButton)
			{
				// The left operand is read before the assignment stores the new flag, so a repaint
				// happens only when the hover state changes. The hit area is x greater than Width
				// - TitleBarSize and y less than TitleBarSize; OnMouseLeave passes (0, 0), which
				// falls outside it and clears the hover.
				if(mouseOverClose != (mouseOverClose = mouseX>ClientRectangle.Width-TitleBarSize && mouseY<TitleBarSize))
				{
					Invalidate(new Rectangle(ClientRectangle.Width-32, 0, 32, 32));
				}
			}
		}
	}
}
