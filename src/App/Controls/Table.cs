using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PelreLia.Util;

namespace PelreLia.App.Controls
{
	/// <summary>
	/// An owner-drawn table: a header row of column titles, then one row per AddRow, all RowHeight
	/// tall. Column widths are pixels when positive, a percentage of what the pixel columns leave
	/// when negative, and an equal part of the rest when 0. Text that starts with a glyph at or
	/// above U+F000 is drawn centred in FontAwesome.
	/// </summary>
	public class Table : Control, IHighlightControl
	{
		private readonly List<Column> columns = new List<Column>();
		private readonly List<Row> rows = new List<Row>();
		private readonly ToolTip toolTip = new ToolTip();
		private Column toolTipColumn;
		private Point mouse = new Point(-1, -1);
		private Color highlightColour = Color.Yellow;
		private Color focusColour = Color.White;
		private float rowHeight = 24;
		private int tableWidth;

		/// <summary>
		/// Raised when a selectable row is clicked outside a clickable cell; the row is then the
		/// only selected one.
		/// </summary>
		public event Action<Row> RowSelected;

		public Color HighlightColour
		{
			get { return highlightColour; }
			set { highlightColour = value; Invalidate(); }
		}

		/// <summary>
		/// The colour of a clickable cell under the mouse.
		/// </summary>
		public Color FocusColour
		{
			get { return focusColour; }
			set { focusColour = value; Invalidate(); }
		}

		/// <summary>
		/// Width shared by the columns, centred in the control; 0 or more than the control's width
		/// means the control's width.
		/// </summary>
		public int TableWidth
		{
			get { return tableWidth; }
			set { tableWidth = value; Invalidate(); }
		}

		public float RowHeight
		{
			get { return rowHeight; }
			set { rowHeight = Math.Max(1, value); Invalidate(); }
		}

		/// <summary>
		/// Shown in the first row while there are no rows.
		/// </summary>
		public string NoItemText { get; set; } = "";

		public Table()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		/// <summary>
		/// Removes the columns and the rows.
		/// </summary>
		public void Clear()
		{
			columns.Clear();
			ClearRows();
		}

		public void ClearRows()
		{
			rows.Clear();
			Invalidate();
		}

		public Column AddColumn(string id, string title, int width)
		{
			var column = new Column(id, title, width);
			columns.Add(column);
			Invalidate();
			return column;
		}

		/// <summary>
		/// Cells go to the columns in order; a row may have fewer cells than there are columns.
		/// </summary>
		public Row AddRow(params Cell[] cells)
		{
			var row = new Row(cells);
			rows.Add(row);
			Invalidate();
			return row;
		}

		private RectangleF TableBounds
		{
			get
			{
				float width = tableWidth > 0 ? Math.Min(tableWidth, ClientSize.Width) : ClientSize.Width;
				return new RectangleF((ClientSize.Width - width) / 2, 0, width, ClientSize.Height);
			}
		}

		private float[] GetColumnWidths(float width)
		{
			float rest = Math.Max(0, width - columns.Where(c => c.Width > 0).Sum(c => c.Width));
			float shared = columns.Where(c => c.Width < 0).Sum(c => rest * -c.Width / 100f);
			int fills = columns.Count(c => c.Width == 0);
			return columns.Select(c => c.Width > 0 ? c.Width : c.Width < 0 ? rest * -c.Width / 100f : Math.Max(0, rest - shared) / fills).ToArray();
		}

		/// <summary>
		/// Finds the column and the row (null in the header or below the last row) at a point.
		/// </summary>
		private void HitTest(Point point, out Column column, out Row row)
		{
			column = null;
			row = null;
			var bounds = TableBounds;
			var widths = GetColumnWidths(bounds.Width);
			float x = bounds.X;
			for (int i = 0; i < columns.Count; i++) {
				if (point.X >= x && point.X < x + widths[i]) {
					column = columns[i];
				}
				x += widths[i];
			}
			int index = (int) Math.Floor(point.Y / rowHeight) - 1;
			if (column != null && index >= 0 && index < rows.Count) {
				row = rows[index];
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			var g = e.Graphics;
			g.Clear(BackColor);

			var bounds = TableBounds;
			var widths = GetColumnWidths(bounds.Width);
			HitTest(mouse, out var hoverColumn, out var hoverRow);

			using (var iconFont = Fonts.FontAwesome == null ? null : new Font(Fonts.FontAwesome, rowHeight * 0.55f, FontStyle.Regular, GraphicsUnit.Pixel))
			using (var pen = new Pen(ForeColor)) {
				float x = bounds.X;
				for (int i = 0; i < columns.Count; i++) {
					var colour = columns[i] == hoverColumn && columns[i].ToolTipText != null ? HighlightColour : ForeColor;
					DrawText(g, columns[i].Title, iconFont, colour, new RectangleF(x, 0, widths[i], rowHeight));
					x += widths[i];
				}
				g.DrawLine(pen, bounds.Left, rowHeight - 1, bounds.Right, rowHeight - 1);

				if (rows.Count == 0) {
					DrawText(g, NoItemText, iconFont, ForeColor, new RectangleF(bounds.X, rowHeight, bounds.Width, rowHeight));
					return;
				}

				float y = rowHeight;
				foreach (var row in rows) {
					var rowRect = new RectangleF(bounds.X, y, bounds.Width, rowHeight);
					if (row.Selected) {
						using (var brush = new SolidBrush(ForeColor.WithAlpha(row.Alpha / 4))) {
							g.FillRectangle(brush, rowRect);
						}
					}
					if (row == hoverRow && row.Selectable) {
						using (var hoverPen = new Pen(HighlightColour.WithAlpha(row.Alpha))) {
							g.DrawRectangle(hoverPen, rowRect.X, rowRect.Y, rowRect.Width - 1, rowRect.Height - 1);
						}
					}

					x = bounds.X;
					for (int i = 0; i < columns.Count && i < row.Cells.Length; i++) {
						var cell = row.Cells[i];
						if (cell != null) {
							bool hot = row == hoverRow && columns[i] == hoverColumn && (cell.Clickable || columns[i].Clickable);
							var colour = hot ? FocusColour : cell.Highlight || row.Selected ? HighlightColour : ForeColor;
							DrawText(g, cell.Text, iconFont, colour.WithAlpha(row.Alpha), new RectangleF(x, y, widths[i], rowHeight));
						}
						x += widths[i];
					}
					y += rowHeight;
				}
			}
		}

		private void DrawText(Graphics g, string text, Font iconFont, Color colour, RectangleF rect)
		{
			if (string.IsNullOrEmpty(text)) {
				return;
			}
			using (var brush = new SolidBrush(colour)) {
				if (text[0] >= '\uF000' && iconFont != null) {
					g.DrawString(text, iconFont, brush, rect, StringFormats.CENTER_BOX);
				} else {
					g.DrawString(text, Font, brush, rect, StringFormats.LEFT_BOX);
				}
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			mouse = e.Location;

			HitTest(mouse, out var column, out _);
			if (column != toolTipColumn) {
				toolTipColumn = column;
				toolTip.ToolTipTitle = column?.ToolTipTitle ?? "";
				toolTip.SetToolTip(this, column?.ToolTipText);
			}
			Invalidate();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			mouse = new Point(-1, -1);
			toolTipColumn = null;
			toolTip.SetToolTip(this, null);
			Invalidate();
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			if (e.Button != MouseButtons.Left) {
				return;
			}

			HitTest(e.Location, out var column, out var row);
			if (row == null) {
				return;
			}

			int index = columns.IndexOf(column);
			var cell = index < row.Cells.Length ? row.Cells[index] : null;
			if (cell != null && (cell.Clickable || column.Clickable) && cell.HasClickHandler) {
				cell.OnClicked();
			} else if (row.Selectable) {
				foreach (var r in rows) {
					r.Selected = r == row;
				}
				RowSelected?.Invoke(row);
			}
			Invalidate();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				toolTip.Dispose();
			}
			base.Dispose(disposing);
		}

		public class Column
		{
			public string Id { get; }
			public string Title { get; }
			/// <summary>
			/// Pixels when positive, a percentage share when negative, the rest when 0.
			/// </summary>
			public int Width { get; }
			/// <summary>
			/// Makes every cell of the column clickable.
			/// </summary>
			public bool Clickable { get; set; }
			public object Tag { get; set; }
			public string ToolTipTitle { get; set; }
			public string ToolTipText { get; set; }

			public Column(string id, string title, int width)
			{
				Id = id;
				Title = title;
				Width = width;
			}
		}

		public class Row
		{
			public Cell[] Cells { get; }
			public bool Selected { get; set; }
			public bool Selectable { get; set; }
			public object Tag { get; set; }
			/// <summary>
			/// Opacity of the row's drawing, 255 opaque.
			/// </summary>
			public byte Alpha { get; set; } = 255;

			public Row(Cell[] cells)
			{
				Cells = cells ?? new Cell[0];
			}
		}

		public class Cell
		{
			public string Text { get; }
			/// <summary>
			/// Drawn in the highlight colour.
			/// </summary>
			public bool Highlight { get; }
			public bool Clickable { get; set; }

			public event Action<Cell> Clicked;

			internal bool HasClickHandler => Clicked != null;

			public Cell(string text, bool highlight)
			{
				Text = text;
				Highlight = highlight;
			}

			internal void OnClicked() => Clicked?.Invoke(this);
		}
	}
}
