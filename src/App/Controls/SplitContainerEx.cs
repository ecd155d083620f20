using System.Drawing;
using System.Windows.Forms;

namespace PelreLia.App.Controls
{
	/// <summary>
	/// A SplitContainer that hands its highlight and focus colours on to the controls in its two
	/// panels.
	/// </summary>
	public class SplitContainerEx : SplitContainer, IHighlightControl
	{
		private Color highlightColour = Color.Yellow;
		private Color focusColour = Color.White;

		public Color HighlightColour
		{
			get { return highlightColour; }
			set { this.UpdateHighlight(highlightColour = value, focusColour); }
		}

		public Color FocusColour
		{
			get { return focusColour; }
			set { this.UpdateHighlight(highlightColour, focusColour = value); }
		}
	}
}
