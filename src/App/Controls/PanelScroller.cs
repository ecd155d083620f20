using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PelreLia.App.Controls
{
	/// <summary>
	/// Lays out the rows of a scrolling list panel and scrolls the panel. RowHeight is the panel's
	/// height shared by TargetRowCount rows, within the given limits; each row is a number of
	/// RowHeight units tall (1 unless set). The panel's paint reports where its current row lies;
	/// when that place changes the panel scrolls, a step each tick, just far enough to keep the
	/// row and one row beyond it in view. Between changes the user's own scrolling stands.
	/// </summary>
	public class PanelScroller
	{
		private readonly ScrollableControl owner;
		private readonly float minRowHeight;
		private readonly float maxRowHeight;
		private readonly List<float> rowUnits = new List<float>();
		private int targetRowCount;
		private float lastY = -1;
		private int? targetScroll;

		public PanelScroller(ScrollableControl owner, int targetRowCount, float minRowHeight, float maxRowHeight)
		{
			this.owner = owner;
			this.targetRowCount = targetRowCount;
			this.minRowHeight = minRowHeight;
			this.maxRowHeight = maxRowHeight;
			owner.AutoScroll = true;
			owner.Resize += (sender, e) => Update();
			Update();
		}

		public float RowHeight { get; private set; }

		/// <summary>
		/// Scrolling follows UpdateScroll only while enabled.
		/// </summary>
		public bool Enabled { get; set; } = true;

		/// <summary>
		/// How many rows fit in the panel's height (as far as the row height limits allow).
		/// </summary>
		public int TargetRowCount
		{
			get { return targetRowCount; }
			set { targetRowCount = Math.Max(1, value); Update(); }
		}

		/// <summary>
		/// The number of rows. Rows added get a height of one unit.
		/// </summary>
		public int Count
		{
			get { return rowUnits.Count; }
			set
			{
				if (value < rowUnits.Count) {
					rowUnits.RemoveRange(value, rowUnits.Count - value);
				}
				while (rowUnits.Count < value) {
					rowUnits.Add(1);
				}
				Update();
			}
		}

		/// <summary>
		/// Sets a row's height in RowHeight units.
		/// </summary>
		public void SetRowHeight(int row, float units)
		{
			if (row < 0 || row >= rowUnits.Count || rowUnits[row] == units) {
				return;
			}
			rowUnits[row] = units;
			Update();
		}

		/// <summary>
		/// A row's height in pixels.
		/// </summary>
		public float GetRowHeight(int row)
		{
			return (row >= 0 && row < rowUnits.Count ? rowUnits[row] : 1) * RowHeight;
		}

		public int GetRow(int padding, int y)
		{
			return GetRow(padding, y, out _);
		}

		/// <summary>
		/// The row at y in the panel's client area (the scroll offset is added here), with the rows
		/// starting padding pixels down. Gives Count below the last row. rowY is y within the row.
		/// </summary>
		public int GetRow(int padding, int y, out float rowY)
		{
			float top = padding;
			float contentY = y - owner.AutoScrollPosition.Y;
			for (int row = 0; row < rowUnits.Count; row++) {
				float height = GetRowHeight(row);
				if (contentY < top + height) {
					rowY = contentY - top;
					return row;
				}
				top += height;
			}
			rowY = contentY - top;
			return rowUnits.Count;
		}

		/// <summary>
		/// Reports the current row's top, in content coordinates; a new place scrolls it into view.
		/// </summary>
		public void UpdateScroll(float y)
		{
			if (!Enabled || y == lastY) {
				return;
			}
			lastY = y;

			int scroll = -owner.AutoScrollPosition.Y;
			int height = owner.ClientSize.Height;
			if (y - RowHeight < scroll) {
				targetScroll = (int) (y - RowHeight);
			} else if (y + RowHeight * 2 > scroll + height) {
				targetScroll = (int) (y + RowHeight * 2 - height);
			}
		}

		/// <summary>
		/// Takes y as the current row's place without scrolling to it.
		/// </summary>
		public void RememberCurrentScroll(float y)
		{
			lastY = y;
		}

		/// <summary>
		/// Moves the scroll position a third of the way to where UpdateScroll asked for.
		/// </summary>
		public void OnTick()
		{
			if (!Enabled || targetScroll == null) {
				return;
			}

			int max = Math.Max(0, owner.DisplayRectangle.Height - owner.ClientSize.Height);
			int target = Math.Max(0, Math.Min(max, targetScroll.Value));
			int scroll = -owner.AutoScrollPosition.Y;
			int step = (target - scroll) / 3;
			if (step == 0) {
				step = target - scroll;
				targetScroll = null;
			}
			owner.AutoScrollPosition = new Point(-owner.AutoScrollPosition.X, scroll + step);
			owner.Invalidate();
		}

		private void Update()
		{
			RowHeight = Math.Max(minRowHeight, Math.Min(maxRowHeight, owner.ClientSize.Height / (float) targetRowCount));
			var height = (int) Math.Ceiling(rowUnits.Sum() * RowHeight + RowHeight);
			if (owner.AutoScrollMinSize.Height != height) {
				owner.AutoScrollMinSize = new Size(0, height);
			}
		}
	}
}
