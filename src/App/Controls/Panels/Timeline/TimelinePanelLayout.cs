/*
 * Computes the pixel rectangles of the timeline panel's stacked bands (progress bar, track bar,
 * timeline bar and widgets) from row counts and padding percentages. Each setter and every panel
 * resize calls Update, which recomputes all rectangles and scales and then raises Updated. The
 * panel height is split evenly into RowCount rows, gaps included, and bands are placed top-down
 * using a running height.
 */
using System;
using System.Drawing;

namespace PelreLia.App.Controls.Panels.Timeline {
	internal class TimelinePanelLayout {
		/// <summary>
		/// A percentage of client width: 0.5 on an 800 px panel gives 4 px.
		/// </summary>
		private const float MIN_PADDING_PCT = 0.5f;

		private float leftPaddingPct;
		private float rightPaddingPct;

		internal event Action Updated;

		internal TimelinePanel Panel { get; }

		internal float LeftPaddingPct {
			get => leftPaddingPct;
			set {
				leftPaddingPct = value;
				Update();
			}
		}

		internal float RightPaddingPct {
			get => rightPaddingPct;
			set {
				rightPaddingPct = value;
				Update();
			}
		}

		internal float ClientWidth => Panel.ClientRectangle.Width;
		internal float MinPadding => ClientWidth * MIN_PADDING_PCT * 0.01f;

		private int trackBarRows;

		public int TrackBarRows {
			get => trackBarRows;
			set {
				trackBarRows = value;
				Update();
			}
		}

		public bool DrawTrackBar => trackBarRows > 0;

		private int progressBarRows = 3;

		public int ProgressBarRows {
			get => progressBarRows;
			set {
				progressBarRows = value;
				Update();
			}
		}

		public bool DrawProgressBar => progressBarRows > 0;

		private int timelineBarRows = 3;

		public int TimelineBarRows {
			get => timelineBarRows;
			set {
				timelineBarRows = value;
				Update();
			}
		}

		public bool DrawTimelineBar => timelineBarRows > 0;

		private int timelineWidgetRows = 3;

		public int TimelineWidgetRows {
			get => timelineWidgetRows;
			set {
				timelineWidgetRows = value;
				Update();
			}
		}

		public bool DrawTimelineWidgets => timelineWidgetRows > 0;

		internal bool IsCollapsed => TrackBarRows + ProgressBarRows + TimelineBarRows + TimelineWidgetRows == 0;
		internal int RowCount {
			get {
				var trackUpperGapRows = TrackBarRows > 0 ? 1 : 0;
				var timelineProgressGapRows = ProgressBarRows > 0 ? 2 : 0;
				var timelineProgressLowerGapRows = ProgressBarRows > 0 ? 1 : 0;
				var progressTrackGapRows = TimelineBarRows > 0 ? 1 : 0;
				var trackWidgetGapRows = TimelineWidgetRows > 0 ? 1 : 0;

				// One top row plus each band and the gap rows for shown bands. The defaults give 1
				// + 2 + 3 + 1 + 0 + 0 + 3 + 1 + 3 + 1 = 15.
				return 1 + timelineProgressGapRows + progressBarRows + timelineProgressLowerGapRows + trackBarRows + trackUpperGapRows + timelineBarRows + progressTrackGapRows + timelineWidgetRows + trackWidgetGapRows;
			}
		}

		internal float RowHeight { get; private set; }
		internal RectangleF TrackBarPages { get; private set; }
		internal RectangleF TrackBarLabels { get; private set; }
		internal RectangleF TrackBarBars { get; private set; }
		internal RectangleF ProgressBarArea { get; private set; }
		internal RectangleF ProgressBarSections { get; private set; }
		internal RectangleF ProgressBarBar { get; private set; }
		internal RectangleF TimelineBar { get; private set; }
		internal RectangleF TimelineWidgets { get; private set; }
		internal RectangleF TimelineAll { get; private set; }

		internal float TotalWidth { get; private set; }
		internal float PixelsPerFrame { get; private set; }
		internal float BigTickHeight { get; private set; }
		internal float SmallTickHeight { get; private set; }

		internal TimelinePanelLayout(TimelinePanel panel) {
			Panel = panel;

			Panel.SizeChanged += (sender, e) => Update();
		}

		internal void Update() {
			// row height is the panel height shared among all rows
			RowHeight = (float) Panel.ClientRectangle.Height / RowCount;

			// work out gaps around timeline widgets based on what is visible
			var upper = TrackBarRows > 0 ? 1 : 0;
			var upper2 = ProgressBarRows > 0 ? 2 : 0;
			var upper3 = ProgressBarRows > 0 ? 1 : 0;
			var lower = TimelineBarRows > 0 ? 1 : 0;

			// padding around the edge
			var startPadding = MinPadding;
			// The right padding percentage only widens the end gap.
			var endPadding = MinPadding + ClientWidth * RightPaddingPct * 0.01f;

			var width = ClientWidth - (startPadding + endPadding);
			var height = RowHeight;

			// things that do not move back and forth

			ProgressBarArea = new RectangleF(startPadding, height, width, RowHeight * (ProgressBarRows + upper2 + upper3 * 0.5f));
			ProgressBarSections = new RectangleF(startPadding, height, width, RowHeight);
			height += upper2 * RowHeight;
			ProgressBarBar = new RectangleF(startPadding, height, width, RowHeight * ProgressBarRows);
			height += (ProgressBarRows + upper3) * RowHeight;

			// add in extra padding to help needle
			startPadding = MinPadding + ClientWidth * LeftPaddingPct * 0.01f;

			// controls
			TrackBarPages = new RectangleF(MinPadding, height, RowHeight * 1, RowHeight * TrackBarRows);
			// Labels fill the space between the page column and the bars, less three minimum
			// paddings.
			TrackBarLabels = new RectangleF(MinPadding + TrackBarPages.Width + MinPadding, height, (startPadding - (MinPadding * 3) - TrackBarPages.Width), RowHeight * TrackBarRows);
			TrackBarBars = new RectangleF(startPadding, height, width, RowHeight * TrackBarRows);
			height += (TrackBarRows + upper) * RowHeight;

			// things that are moved back and forth

			TimelineBar = new RectangleF(startPadding, height, width, RowHeight * TimelineBarRows);
			height += (TimelineBarRows + lower) * RowHeight;

			// Widgets are inset by endPadding on both sides.
			TimelineWidgets = new RectangleF(endPadding, height, ClientWidth - endPadding * 2, RowHeight * TimelineWidgetRows);

			// With widgets shown this spans the bar, one gap row and the widgets.
			TimelineAll = DrawTimelineWidgets ? new RectangleF(TimelineBar.Location, new SizeF(width, TimelineBar.Height + RowHeight + TimelineWidgets.Height)) : TimelineBar;

			// E.g. a 600 px bar showing 300 frames gives 2 px per frame, and TotalWidth is the
			// whole timeline in pixels.
			PixelsPerFrame = TimelineBar.Width / Panel.DisplayFrames;
			TotalWidth = PixelsPerFrame * Panel.TotalFrames;

			BigTickHeight = TimelineBar.Height * 0.2f;
			SmallTickHeight = TimelineBar.Height * 0.35f;

			Updated?.Invoke();
		}
	}
}
