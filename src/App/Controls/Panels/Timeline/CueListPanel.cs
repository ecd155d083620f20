/*
 * Draws the timeline's cues as a scrolling list and turns mouse clicks on it into events. Each row
 * shows a cue number box, a time box, notes and a strip of cue-type buttons, and section start and
 * end markers add header bands and side lines. Start hooks the timeline and mouse events, and
 * OnTick advances the scroller and repaints on every tick so the highlighting follows
 * CurrentFrame. OnPaint empties the buttons list and DrawCues refills it while drawing. DrawCues
 * also stores sectionHeight and timeWidth, which HandleMouseClick reads to work out which part of
 * a row was hit, so clicks always use the layout from the last paint.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using PelreLia.App.Config;
using PelreLia.App.Model;
using PelreLia.LTC;
using PelreLia.Util;

namespace PelreLia.App.Controls.Panels.Timeline {
	internal class CueListPanel : AbstractTimelinePanel {
		/// <summary>
		/// Pixel inset used for the top of the list, the section indent minimum and the frame
		/// insets.
		/// </summary>
		private const int PADDING = 2;

		private ITimeSource timeSource;

		private readonly PanelScroller scroller;

		private readonly List<CueTypeButton> buttons = new List<CueTypeButton>();

		/// <summary>
		/// Set during painting to the header band height of the last section-start row drawn,
		/// measured from the row top; click handling compares a row-relative y against it.
		/// </summary>
		private float sectionHeight;
		/// <summary>
		/// Right edge of the time column, recomputed by every DrawCue call; 64 only holds until the
		/// first paint. Left clicks at or left of it select the cue.
		/// </summary>
		private float timeWidth = 64;

		public int TargetRowCount { get => scroller.TargetRowCount; set => scroller.TargetRowCount = value; }

		public CueListPanel() {
			scroller = new PanelScroller(this, 10, 24, 64);
		}

		public override void Start(Core core) {
			base.Start(core);

			timeSource = core;

			// Clear and load only repaint, while a count change also resizes the scroller so the
			// scroll range follows the list.
			Timeline.Cleared += HandleTimelineCleared;
			Timeline.Loaded += HandleTimelineLoaded;
			Timeline.CountChanged += HandleTimelineChanged;

			MouseClick += HandleClicked;
			MouseDoubleClick += HandleDoubleClicked;
		}

		public override void OnTick() {
			scroller.OnTick();
			Invalidate();
		}

		private void HandleClicked(object sender, MouseEventArgs e) => HandleMouseClick(e.X, e.Y, e.Button, false);
		private void HandleDoubleClicked(object sender, MouseEventArgs e) => HandleMouseClick(e.X, e.Y, e.Button, true);

		private void HandleMouseClick(int x, int y, MouseButtons mouseButton, bool doubleClicked) {
			if(Timeline.Count == 0) {
				return;
			}

			int row;
			float rowY;
			// rowY is compared below with sectionHeight, which is measured from the row top.
			row = scroller.GetRow(PADDING, y, out rowY);

			// don't process clicks below list
			if(row >= Timeline.Count) {
				return;
			}

			// In marking mode a cue-type button hit takes priority. Button rects are in content
			// coordinates because OnPaint translates by AutoScrollPosition, hence the added
			// VerticalScroll.Value. The return inside the loop makes only the first matching
			// button fire.
			if(Marking) {
				var clickedButtons = buttons.Where(button => button != null && button.Contains(x, y + VerticalScroll.Value));
				foreach(var b in clickedButtons) {
					OnEventTypeClicked(b.Cue, b.CueType);
					return;
				}
			}

			// The row indexes the same enumeration order that DrawCues draws in.
			var cue = Timeline.ToArray()[row];

			// A header hit needs a cue that opens a real section (not the Section.None end marker)
			// and a y inside its header band; right button raises EventRightClicked, any other
			// button EventClicked.
			if(cue.HasSection && cue.Section != Section.None && rowY <= sectionHeight) {
				if(mouseButton == MouseButtons.Right) {
					OnEventRightClicked(cue);
				} else {
					OnEventClicked(cue);
				}

				return;
			}

			// Outside a header, a right click opens notes, a left click in the time column selects
			// the cue, a double click further right opens notes, and a single left click there
			// does nothing.
			if(mouseButton == MouseButtons.Right) {
				OnEventNoteClicked(cue);
				return;
			}

			if(x <= timeWidth) {
				OnEventClicked(cue);
				return;
			}

			if(doubleClicked) {
				OnEventNoteClicked(cue);
			}
		}

		private void HandleTimelineCleared(Model.Timeline timeline) {
			Invalidate();
		}

		private void HandleTimelineLoaded(Model.Timeline timeline) {
			Invalidate();
		}

		private void HandleTimelineChanged(Model.Timeline timeline) {
			// Only the row count changes here; the repaint comes with the next tick.
			scroller.Count = Timeline.Count;
		}

		public event Action<TimelineEvent> EventClicked;
		public event Action<TimelineEvent> EventRightClicked;
		public event Action<TimelineEvent> EventNoteClicked;
		public event Action<TimelineEvent, CueType> EventTypeClicked;

		protected override void OnPaint(Graphics g, Brush bgBrush, Pen pen, Brush brush, Pen darkPen, Brush darkBrush) {
			// The passed dark pen and brush are replaced with 64-alpha versions of the main pen
			// colour.
			darkPen = pen.WithAlpha(64);
			darkBrush = new SolidBrush(pen.Color.WithAlpha(64));

			var bgPen = new Pen(BackColor, 1);

			// AutoScrollPosition is negative when scrolled, so this shifts content coordinates
			// into view.
			g.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
			g.Clear(BackColor);

			// Emptied first so hit-testing only sees buttons from this paint.
			buttons.Clear();

			if(Timeline != null) {
				DrawCues(g, bgPen, bgBrush, pen, brush, darkPen, darkBrush);
			}

			if(Timeline == null || Timeline.Count == 0) {
				var f = new Font(Font.FontFamily, scroller.RowHeight * 0.9f * 0.5f, FontStyle.Regular, GraphicsUnit.Pixel);
				g.DrawString("The cuelist is empty", f, brush, 10, 10);
			}
		}

		private void DrawCues(Graphics g, Pen bgPen, Brush bgBrush, Pen pen, Brush brush, Pen darkPen, Brush darkBrush) {
			var timeFont = new Font(Fonts.Digital, scroller.RowHeight * 2 * 0.9f, GraphicsUnit.Pixel);

			// Width of a template string for the current display mode: four fields for
			// ForwardOffset, three for the other forward modes, and a minus-prefixed three-field
			// string for countdown, so every time box gets the same width.
			var timeStringWidth = g.MeasureString((Settings.Display.Highlight.isForward() ? (Settings.Display.Highlight == HighlightType.ForwardOffset ? "00:00:00:00" : "00:00:00") : "-00:00:00"), timeFont).Width;

			var highlightPen = new Pen(HighlightColour);
			var highlightBrush = new SolidBrush(HighlightColour);

			var sections = Timeline.Sections.ToList();
			// lastRowSection is the previous row's section, lastSection the section the current
			// row lies in (null outside any), and currentSection whether CurrentFrame falls in
			// that section's range.
			Section lastRowSection = null;
			Section lastSection = null;
			bool currentSection = false;

			Pen backgroundPen = pen;

			TimelineEvent lastCue = null;

			// Stays -1 when no row qualifies for auto-scroll.
			float scroll = -1;

			float y = PADDING;

			int row = 0;

			foreach(var cue in Timeline) {
				// Row height in units of scroller.RowHeight: 2 for cues with detail, otherwise 1.
				var h = cue.HasDetail ? 2 : 1;

				if(cue.HasSection) {
					currentSection = false;

					lastSection = cue.Section;

					// process the end section marker
					if(lastSection == Section.None) {
						lastSection = null;

						// An end marker row gets 0.1 extra units when the previous row was inside
						// a section, e.g. h = 1 gives 1.1.
						scroller.SetRowHeight(row, lastRowSection != null ? h + 0.1f : h);

					} else {
						var currentRange = sections.FirstOrDefault(s => s.Section == lastSection);
						if(currentRange != null && currentRange.Contains(CurrentFrame)) {
							currentSection = true;
						}

						// A section start row gets one extra unit for its header band, e.g. a
						// detail cue becomes 3 units. currentSection is only re-evaluated here, so
						// later rows in the section keep it.
						scroller.SetRowHeight(row, h + 1);
					}


				} else {
					scroller.SetRowHeight(row, h);
				}

				var rowHeight = scroller.GetRowHeight(row);

				var baseRowHeight = scroller.RowHeight * h;
				// Works out to 2 × scroller.RowHeight whatever h is, e.g. RowHeight 24 and h = 2:
				// 48 / 1 = 48.
				var unitHeight = baseRowHeight / ((float) h / 2);

				var rowRect = new RectangleF(0f, y, ClientRectangle.Width, rowHeight);

				// Rows inside a section are indented by the larger of PADDING and 10% of
				// unitHeight, e.g. unitHeight 48 gives 4.8 px.
				var offset = PADDING + (lastSection != null ? Math.Max(PADDING, unitHeight * 0.1f) : 0);

				// The body is bottom-aligned in the row, so any extra height becomes a header band
				// above it.
				var rect = new RectangleF(offset, rowRect.Bottom - baseRowHeight, ClientRectangle.Width - offset - PADDING, baseRowHeight);

				// A separator line is drawn where a section marker changes the section.
				if(cue.HasSection && lastRowSection != lastSection) {
					g.DrawLine(backgroundPen, 2, rowRect.Y + 1, ClientRectangle.Width - 2, rowRect.Y + 1);
				}

				if(lastSection != null) {
					backgroundPen = currentSection ? highlightPen : pen;

					if(cue.HasSection) {
						// The header band is the space between the row top and the bottom-aligned
						// body.
						sectionHeight = rect.Y - rowRect.Y;
						RectangleF sectionRect = new RectangleF(PADDING, rowRect.Y + PADDING, ClientRectangle.Width - PADDING * 2, sectionHeight - PADDING * 2);
						g.FillRectangle(darkBrush, sectionRect);

						g.DrawRectangle(backgroundPen, sectionRect, Sides.Top | Sides.Bottom);
						g.DrawLine(backgroundPen, sectionRect.Left, sectionRect.Top, sectionRect.Left, rowRect.Bottom + pen.Width);

						// A square banner as tall as the header holds the section colours, and the
						// name is shifted right past it.
						RectangleF banner = new RectangleF(sectionRect.X + 1, sectionRect.Y + 1, sectionRect.Height - 2, sectionRect.Height - 1);

						DrawColours(g, backgroundPen, banner, lastSection.Colours);

						sectionRect.X += sectionRect.Height + PADDING * 2;
						sectionRect.Width -= sectionRect.Height;

						var nameFont = new Font(Font.FontFamily, unitHeight * 0.9f * 0.25f, FontStyle.Regular, GraphicsUnit.Pixel);
						g.DrawString(lastSection.Name, nameFont, highlightBrush, sectionRect, StringFormats.LEFT_BOX);
					} else {
						// Rows inside a section continue the side line down from the header.
						g.DrawLine(backgroundPen, PADDING, rect.Top, PADDING, rowRect.Bottom + pen.Width);
					}
				}

				// DrawCue reports cues less than two frames ahead of the playhead, past cues
				// included; the last such row's y wins.
				if(DrawCue(g, bgPen, bgBrush, pen, brush, darkPen, darkBrush, highlightPen, highlightBrush, h, timeStringWidth, rect, cue, lastCue)) {
					scroll = y;
				}

				// y advances by the row's actual height, headers included.
				y += rowHeight;

				lastCue = cue;
				lastRowSection = lastSection;

				row++;
			}

			if(scroll > -1) {
				scroller.UpdateScroll(scroll);
			}
		}

		/// <summary>
		/// The baseRowHeight argument receives h (1 or 2), not a pixel height.
		/// </summary>
		private bool DrawCue(Graphics g, Pen bgPen, Brush bgBrush, Pen lightPen, Brush lightBrush, Pen darkPen, Brush darkBrush, Pen activePen, Brush activeBrush, float baseRowHeight, float timeStringWidth, RectangleF rect, TimelineEvent cue, TimelineEvent previousCue) {
			var hasDetail = cue.HasDetail;

			// As in DrawCues this gives 2 × scroller.RowHeight, and unitWidth, 90% of the body
			// height, scales all fonts.
			var unitHeight = rect.Height / (baseRowHeight / 2);
			var unitWidth = rect.Height * 0.9f;
			var cueFont = new Font(Font.FontFamily, unitWidth * 0.5f, FontStyle.Bold, GraphicsUnit.Pixel);
			var timeFont = new Font(Fonts.Digital, unitWidth, GraphicsUnit.Pixel);
			var notesFont = new Font(Font.FontFamily, unitWidth * 0.4f, FontStyle.Regular, GraphicsUnit.Pixel);
			var buttonFont = new Font(Font.FontFamily, unitWidth * (hasDetail ? 0.25f : 0.5f), FontStyle.Regular, GraphicsUnit.Pixel);

			// E.g. RowHeight 24 and h = 1: rect height 24, unitHeight 48, leftWidth 2.4, topHeight
			// 1.2, so the cue box is 43.2 × 21.6.
			var leftWidth = unitHeight * 0.05f;
			var topHeight = rect.Height * 0.05f;

			var cueRect = new RectangleF(rect.X + leftWidth, rect.Y + topHeight, leftWidth * 18, topHeight * 18);

			var timeRect = new RectangleF(rect.X + unitHeight + leftWidth, rect.Y + topHeight, timeStringWidth + leftWidth, topHeight * 18);

			// Also stores timeWidth for click handling.
			var cueTextStart = timeWidth = timeRect.Right + leftWidth * 2;
			var cueTextWidth = g.ClipBounds.Width - leftWidth - cueTextStart - leftWidth;

			var notesRect = new RectangleF(cueTextStart, timeRect.Y, cueTextWidth, timeRect.Height * 0.5f);

			var buttonsRect = new RectangleF(cueTextStart, timeRect.Y + timeRect.Height * (hasDetail ? 0.2f : 0.1f), cueTextWidth, timeRect.Height * 0.8f);

			var nextCue = Timeline.FindNextEvent(cue, CueType);

			Brush p = bgBrush;

			// isCurrentAt means the cue is of this panel's type, has a number, is at most one
			// frame ahead, and CurrentFrame is before the frame just ahead of the next same-type
			// cue: cues at 100 and 150 make 99 through 148 current. markNow needs marking and a
			// cue 0 or 1 frames ahead. showHighlight needs a same-type cue at or ahead of the
			// playhead with the playhead already past the previous cue.
			var isCueType = cue.IsType(CueType);
			var cueDiff = cue.Frame - CurrentFrame;
			var isCurrentAt = isCueType && cue.HasCue && cueDiff < 2 && (nextCue == null || CurrentFrame < nextCue.Frame - 1);
			var markNow = Marking && ((cueDiff >= 0) && (cueDiff < 2));
			var showHighlight = isCueType && cueDiff >= 0 && (previousCue == null || (CurrentFrame > previousCue.Frame));

			// When marking now, the whole row is filled and every foreground colour becomes the
			// background; p, the text brush, becomes the active or light brush.
			if(markNow) {
				p = isCurrentAt ? activeBrush : lightBrush;
				lightPen = darkPen = bgPen;
				lightBrush = darkBrush = bgBrush;

				g.FillRectangle(p, rect);

			} else if(isCurrentAt) {
				lightPen = activePen;
				lightBrush = activeBrush;
			}

			// Cues of other types are drawn in the dimmed colours.
			var nextCuePen = isCueType ? lightPen : darkPen;
			var nextCueBrush = isCueType ? lightBrush : darkBrush;

			if(cue.HasCue) {
				g.FillRectangle(nextCueBrush, cueRect);

				var cueString = cue.Cue.ToString(CultureInfo.InvariantCulture);
				g.DrawString(cueString, cueFont, p, cueRect, StringFormats.CENTER_BOX);
			}

			g.DrawRectangle(nextCuePen, cueRect);

			// Forward modes show the cue's own frame, and the other modes a countdown TotalFrames
			// - Frame prefixed with a minus.
			var framesAway = Settings.Display.Highlight.isForward() ? cue.Frame : TotalFrames - cue.Frame;

			if(Settings.Display.Highlight == HighlightType.ForwardOffset) {
				// Hour and minute offsets from the time source are converted to frames and added.
				framesAway += (int) Math.Round(timeSource.HourOffset * LTC.Timecode.FramesPerHour + timeSource.MinuteOffset * LTC.Timecode.FramesPerMinute);
			}

			var displayAway = (Settings.Display.Highlight.isForward() ? "" : "-") + framesAway.ToTimeString(Framerate, Settings.Display.Highlight == HighlightType.ForwardOffset);
			var timeRect2 = new RectangleF(timeRect.X + 1, timeRect.Y + 4, timeRect.Width + 4 - leftWidth, timeRect.Height - 2);

			// The upcoming cue gets a filled time box; the others are outlined.
			if(showHighlight && !isCurrentAt) {
				g.FillRectangle(nextCueBrush, timeRect);
				g.DrawString(displayAway, timeFont, p, timeRect2, StringFormats.RIGHT_BOX);
			} else {
				g.DrawRectangle(nextCuePen, timeRect);
				g.DrawString(displayAway, timeFont, nextCueBrush, timeRect2, StringFormats.RIGHT_BOX);
			}

			if(cue.HasNotes) {
				// Notes switch to the background colour when the row is filled.
				g.DrawString(cue.Notes, notesFont, markNow ? bgBrush : activeBrush, notesRect.X - 2, notesRect.Y);
			}

			// Without detail the buttons get twice the height.
			buttons.AddRange(CueTypeButtons.DrawButtons(g, nextCuePen, nextCueBrush, darkBrush, p, buttonsRect, cue, CueType, buttonsRect.Height * (hasDetail ? 1 : 2), buttonFont));

			cueFont.Dispose();
			timeFont.Dispose();
			notesFont.Dispose();
			buttonFont.Dispose();

			// True for any cue less than two frames ahead, including every past cue.
			return cueDiff < 2;
		}

		protected virtual void OnEventClicked(TimelineEvent e) {
			EventClicked?.Invoke(e);
		}

		protected virtual void OnEventRightClicked(TimelineEvent e) {
			EventRightClicked?.Invoke(e);
		}

		protected virtual void OnEventNoteClicked(TimelineEvent obj) {
			EventNoteClicked?.Invoke(obj);
		}

		protected virtual void OnEventTypeClicked(TimelineEvent arg1, CueType arg2) {
			EventTypeClicked?.Invoke(arg1, arg2);
		}
	}

	/// <summary>
	/// Hit-test record for one drawn button, holding its cue, type and rect in the coordinates it
	/// was drawn in.
	/// </summary>
	internal class CueTypeButton {
		public TimelineEvent Cue { get; }
		public CueType CueType { get; }
		public RectangleF Rect { get; }

		public CueTypeButton(TimelineEvent cue, CueType cueType, RectangleF rect) {
			Cue = cue;
			CueType = cueType;
			Rect = rect;
		}

		public bool Contains(float x, float y) => Rect.Contains(x, y);
	}

	internal class CueTypeButtons {

		/// <summary>
		/// Lays out square buttons from the left along the bottom of rectAll, each half of height
		/// with a gap of 0.2 × height, e.g. height 40 gives 20 px squares every 28 px.
		/// </summary>
		public static CueTypeButton[] DrawButtons(Graphics g, Pen pen, Brush brush, Brush darkBrush, Brush inverseBrush, RectangleF rectAll, TimelineEvent cue, CueType cueType, float height, Font buttonFont) {
			var size = height * 0.5f;
			var gap = height * 0.2f;
			var offsetx = rectAll.X;

			var cueTypes = (CueType[]) Enum.GetValues(typeof(CueType));

			// Sized for every CueType, so the skipped None slot stays null; HandleMouseClick's
			// Where skips nulls.
			CueTypeButton[] buttons = new CueTypeButton[cueTypes.Length];

			for(int i = 0; i < cueTypes.Length; i++) {
				// skip the None cue type when drawing buttons for a cue
				if(cue != null && cueTypes[i] == CueType.None) {
					continue;
				}

				var buttonType = cueTypes[i];

				var buttonString = cueTypes[i].ButtonText();

				// With a cue, fill when the cue is of that type; without one, fill only the button
				// matching cueType.
				var filled = cue?.IsType(buttonType) ?? buttonType == cueType;

				var buttonRect = new RectangleF(offsetx, rectAll.Bottom - size, size, size);

				// highlight if it's needed
				g.DrawOrFillRectangle(pen, brush, buttonRect, filled);
				g.DrawString(buttonString, buttonFont, filled ? inverseBrush : brush, buttonRect, StringFormats.CENTER_BOX);

				// make the clickable rect
				buttons[i] = new CueTypeButton(cue, cueTypes[i], buttonRect);

				offsetx += size + gap;
			}

			// Without a cue, None is drawn too, followed by a label three buttons wide naming the
			// selected type.
			if(cue == null) {
				var buttonRect = new RectangleF(offsetx, rectAll.Bottom - size, size * 3.0f + 1, size + 1);

				g.FillRectangle(new SolidBrush(pen.Color.WithAlpha(64)), buttonRect);

				buttonRect.Y += 1;

				g.DrawString(cueType.DisplayName(), buttonFont, brush, buttonRect, StringFormats.CENTER_BOX);
			}

			return buttons;
		}
	}
}
