/*
 * A panel that paints itself with double buffering and carries highlight and focus colours,
 * passing both to UpdateHighlight whenever either one is set.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PelreLia.App.Controls
{
	public class Panel : System.Windows.Forms.Panel, IHighlightControl
	{
		private Color highlightColour = Color.Yellow;
		private Color focusColour = Color.White;

		public Color HighlightColour
		{
			get { return highlightColour; }
			set
			{
				// The hook runs before the field is stored and even when the colour is unchanged,
				// so an override still sees the old field and must use its parameter; only a real
				// change repaints.
				OnUpdateHighlight(value);
				if(highlightColour==(highlightColour = value)) return;
				Invalidate();
			}
		}
		public Color FocusColour
		{
			get { return focusColour; }
			set
			{
				OnUpdateFocusColour(value);
				if(focusColour==(focusColour = value)) return;
				Invalidate();
			}
		}

		public Panel()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		protected virtual void OnUpdateHighlight(Color highlightColour)
		{
			this.UpdateHighlight(highlightColour, this.focusColour);
		}

		protected virtual void OnUpdateFocusColour(Color focusColour)
		{
			this.UpdateHighlight(this.highlightColour, focusColour);
		}
	}
}
