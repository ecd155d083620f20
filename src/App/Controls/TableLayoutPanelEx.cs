using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PelreLia.App.Controls
{
	/// <summary>
	/// A TableLayoutPanel that hands its highlight and focus colours on to its children, and tells
	/// the size of its cells.
	/// </summary>
	public class TableLayoutPanelEx : TableLayoutPanel, IHighlightControl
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

		public TableLayoutPanelEx()
		{
			DoubleBuffered = true;
		}

		/// <summary>
		/// The height in pixels of the cell at row, column: of all the rows that the control there
		/// spans.
		/// </summary>
		public int GetRowHeight(int row, int column)
		{
			var control = GetControlFromPosition(column, row);
			return GetRowHeights().Skip(row).Take(control == null ? 1 : GetRowSpan(control)).Sum();
		}

		/// <summary>
		/// The width in pixels of the cell at column, row: of all the columns that the control
		/// there spans.
		/// </summary>
		public int GetColumnWidth(int column, int row)
		{
			var control = GetControlFromPosition(column, row);
			return GetColumnWidths().Skip(column).Take(control == null ? 1 : GetColumnSpan(control)).Sum();
		}
	}
}
