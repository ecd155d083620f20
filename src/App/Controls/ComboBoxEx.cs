using System.Drawing;
using System.Windows.Forms;

namespace PelreLia.App.Controls
{
    internal class ComboBoxEx : ComboBox
    {

		public Color HighlightColor { get; set; }

		public override Color BackColor
		{
			// Unset falls back to the parent's colour, then to the base colour.
			get => backColor ?? Parent?.BackColor ?? base.BackColor;
			set => backColor = value;
		}

		private Color? backColor;

		/// <summary>
		/// Mono's ComboBox hands the colour on to its inner TextBox, which refuses a transparent
		/// parent's colour; the combo box itself has taken it by then.
		/// </summary>
		protected override void OnBackColorChanged(System.EventArgs e)
		{
			try { base.OnBackColorChanged(e); } catch (System.ArgumentException) { }
		}

		public ComboBoxEx()
		{
            DrawMode = DrawMode.OwnerDrawFixed;
			HighlightColor = Color.Gray;
		}

        protected override void OnDrawItem(DrawItemEventArgs e)
		{
			base.OnDrawItem(e);
			
			// Index is -1 when there is no item to draw.
			if (e.Index < 0)
			{
				return;
			}
			
			var selected = (e.State & DrawItemState.Selected) != 0;
			var brush = new SolidBrush(BackColor);
			
			e.Graphics.FillRectangle(selected ? new SolidBrush(HighlightColor) : brush, e.Bounds);
			// Selected text is drawn in the back colour to stand out against the highlight.
			e.Graphics.DrawString(Items[e.Index].ToString(), e.Font, selected ? brush : new SolidBrush(ForeColor), new Point(e.Bounds.X, e.Bounds.Y));

			e.DrawFocusRectangle();
		}
	}
}
