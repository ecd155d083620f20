/*
 * Draws the overview progress bar of the timeline panel and turns mouse input on it into seeks,
 * section clicks and drag starts. UpdateRegions caches hit-test strips whenever the shared layout
 * changes. Draw paints, in order, the darkened played span, the visible window, the waveform, the
 * selection and the current-frame marker. It then draws a tick and nub per timeline event, an
 * optional label per cue, and finally the section row. GetClickedFrame maps a point to a frame and
 * sub-target. HandleMouseDown hands that result to the drag manager, and HandleMouseClicked uses
 * it to seek to the point, the nearest event or a section start.
 */
using PelreLia.App.Model;
using PelreLia.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace PelreLia.App.Controls.Panels.Timeline {
    internal class TimelinePanelProgressBar : TimelinePanelPanel {
        private const int MARKER_WIDTH = 8;
        private RectangleF clickableArea;
        private RectangleF aboveBar;
        private RectangleF belowBar;
        private RectangleF minRegion;
        private RectangleF maxRegion;

        internal Image WaveForm { get; set; }

        internal TimelinePanelProgressBar(TimelinePanel panel, TimelinePanelLayout layout, TimelinePanelDragManager drag) : base(panel, layout, drag) {
            // Regions are recomputed only when the layout raises Updated, so hit tests use the
            // last cached values.
            layout.Updated += UpdateRegions;
        }

        private void UpdateRegions() {
            clickableArea = layout.ProgressBarArea;
            clickableArea.Inflate(layout.MinPadding, 0);
            aboveBar = layout.ProgressBarArea;
            // aboveBar is the strip between the section row and the bar, where cue labels sit;
            // belowBar is the strip under the bar, where nubs sit.
            aboveBar.Y = layout.ProgressBarSections.Bottom;
            aboveBar.Height = layout.ProgressBarBar.Y - aboveBar.Y;
            belowBar = layout.ProgressBarArea;
            belowBar.Y = layout.ProgressBarBar.Bottom;
            belowBar.Height = layout.ProgressBarArea.Bottom - layout.ProgressBarBar.Bottom;
            minRegion = layout.ProgressBarBar;
            // Inflate moves X left by MinPadding, then the width is cut to MinPadding + 1. So
            // minRegion runs from MinPadding left of the bar to one pixel into it, and maxRegion
            // is a strip of the same size starting at the bar's right edge.
            minRegion.Inflate(layout.MinPadding, 0);
            maxRegion = minRegion;
            maxRegion.Width = minRegion.Width = layout.MinPadding + 1;
            maxRegion.X = layout.ProgressBarBar.Right;
        }

        internal override void Draw(Graphics g, Brush bgBrush, Pen pen, Brush brush, Pen darkPen, Brush darkBrush) {
            if (!layout.DrawProgressBar) return;
            var progressArea = layout.ProgressBarBar;
            // With no frames only the outline is drawn, which also avoids dividing by a zero frame
            // count below.
            if (TotalFrames <= 0) {
                g.DrawRectangle(pen, progressArea);
                return;
            }
            float progressTime = CurrentFrame / (float)TotalFrames;
            float frames = DisplayFrames * 0.5f;
            // Event positions are spread over the width less the 8-pixel marker, so the marker at
            // the last frame stays inside the bar. Selections use barPixelsPerFrame over the full
            // width instead.
            float width = progressArea.Width - MARKER_WIDTH;
            float pixelsPerFrame = width / TotalFrames;
            float barPixelsPerFrame = progressArea.Width / TotalFrames;
            float markerPosition = progressArea.X + width * progressTime;
            // The visible window extends half the displayed frames either side of the marker
            // centre (markerPosition + 4), clamped to the bar. Example: a bar at x 0 and 808 wide,
            // 800 frames, current 400 and 100 display frames give pixelsPerFrame 1, the marker at
            // 400 and a window from 354 to 454.
            float displayStart = Math.Max(markerPosition + 4 - frames * pixelsPerFrame, progressArea.X);
            float displayEnd = Math.Min(markerPosition + 4 + frames * pixelsPerFrame, progressArea.Right);

            var cueStroke = new Pen(HighlightColour);
            // The alpha-100 variants colour events that lie before the marker.
            var cueStrokeBackground = new Pen(Color.FromArgb(100, HighlightColour));
            var cueBrush = new SolidBrush(HighlightColour);
            var cueBrushBackground = new SolidBrush(Color.FromArgb(100, HighlightColour));
            var titleBackBrush = new SolidBrush(darkPen.Color.BlendAlpha(127));
            var barArea = new RectangleF(displayStart, progressArea.Y + 1, displayEnd - displayStart, progressArea.Height - 2);

            if (layout.DrawTimelineBar) {
                g.FillRectangle(titleBackBrush, progressArea.X, progressArea.Y, displayStart - progressArea.X, progressArea.Height);
                // brush must be a SolidBrush here or the cast throws; its colour at alpha 72 tints
                // the visible window.
                g.FillRectangle(new SolidBrush(Color.FromArgb(72, ((SolidBrush)brush).Color)), barArea);
            } else {
                // Without a timeline bar, the darkened span runs to the marker instead of to the
                // window start.
                g.FillRectangle(titleBackBrush, progressArea.X, progressArea.Y, markerPosition - progressArea.X, progressArea.Height);
            }
            if (WaveForm != null) {
                // Only a 2048 by 64 pixel source region of the image is stretched over the bar,
                // recoloured through ForeColorMatrix.
                g.DrawImage(WaveForm, Rectangle.Round(progressArea), 0, 0, 2048, 64, GraphicsUnit.Pixel, ForeColorMatrix);
            }

            var highlightBrush = new SolidBrush(SelectionColour);

            // While a bar drag is live, the drag manager's in-progress range is shown instead of
            // the committed selection; both are inset 3 pixels vertically.
            if ((drag.Target == TimelinePanelTarget.ProgressBar || drag.Target == TimelinePanelTarget.TimelineBar) && drag.IsDragging) {
                float start = progressArea.X + (drag.Start * barPixelsPerFrame);
                float end = progressArea.X + (drag.End * barPixelsPerFrame);
                g.FillRectangle(highlightBrush, start, progressArea.Y + 3, end - start, progressArea.Height - 6);
            } else if (selection.IsValid) {
                float start = progressArea.X + (selection.Start * barPixelsPerFrame);
                float end = progressArea.X + (selection.End * barPixelsPerFrame);
                g.FillRectangle(highlightBrush, start, progressArea.Y + 3, end - start, progressArea.Height - 6);
            }

            if (layout.DrawTimelineBar) {
                g.DrawRectangle(pen, barArea);
            }
            g.FillRectangle(brush, markerPosition, progressArea.Y, MARKER_WIDTH, progressArea.Height);

            var toDraw = new LinkedList<ProgressLabel>();
            var cueFont = new Font(Font.FontFamily, layout.RowHeight * 0.8f, GraphicsUnit.Pixel);
            if (Timeline != null) {
                bool connectTimelineBar = false;
                foreach (var timelineEvent in Timeline) {
                    bool isMatchingCue = timelineEvent.IsType(CueType);
                    // The +4 places each event under the marker's centre when the marker sits at
                    // that frame.
                    float position = progressArea.X + 4 + (timelineEvent.Frame * pixelsPerFrame);
                    // Events before the marker are faded, and events of the panel's cue type use
                    // the highlight colour.
                    Pen usedCuePen = position < markerPosition
                                            ? (isMatchingCue ? cueStrokeBackground : Pens.Black)
                                            : isMatchingCue ? cueStroke : pen;

                    Brush usedCueBrush = position < markerPosition
                                            ? isMatchingCue ? cueBrushBackground : bgBrush
                                            : isMatchingCue ? cueBrush : brush;

                    // Without a timeline bar, the first event at or after the marker and inside
                    // the visible window is joined to the marker by a 3-pixel line under the bar.
                    // The flag limits this to one event, and the thicker pen is also used for that
                    // event's tick below.
                    if (!layout.DrawTimelineBar && layout.DrawTimelineWidgets && position >= markerPosition && position <= barArea.Right && !connectTimelineBar) {
                        connectTimelineBar = true;
                        usedCuePen = new Pen(usedCuePen.Color, 3);
                        g.DrawLine(usedCuePen, markerPosition, progressArea.Bottom + 1, position, progressArea.Bottom + 1);
                    }

                    g.DrawLine(usedCuePen, position, progressArea.Y, position, progressArea.Bottom);

                    // The nub is a square 6% of the bar height on each side, hanging below the bar
                    // and starting 2.5% of the bar height left of the tick.
                    RectangleF nubRect = new RectangleF(position - progressArea.Height * 0.025f, progressArea.Bottom, progressArea.Height * 0.06f, progressArea.Height * 0.06f);
                    g.FillRectangle(usedCueBrush, nubRect);

                    if (timelineEvent.HasCue) {
                        var cueText = timelineEvent.Cue.ToString(CultureInfo.InvariantCulture);
                        var cueSize = g.MeasureString(cueText, cueFont);
                        var lbl = new ProgressLabel(cueText, isMatchingCue ? cueBrush : brush, position - cueSize.Width * 0.5f, cueSize.Width);
                        // Labels are centred on their event. Any earlier labels whose right edge
                        // passes this event's position are dropped, so where labels collide the
                        // later event wins. Example: a previous label ending at x 105 is removed
                        // for an event at x 100.
                        while (toDraw.Last != null && toDraw.Last.Value.xEnd > position) {
                            toDraw.RemoveLast();
                        }
                        toDraw.AddLast(lbl);
                    }
                }
            }
            foreach (var lbl in toDraw) {
                // Labels are drawn after the loop, one row height above the bar, so only the
                // surviving labels appear.
                g.DrawString(lbl.text, cueFont, lbl.brush, lbl.xPos, progressArea.Y - layout.RowHeight);
            }

            g.DrawRectangle(pen, progressArea);
            // The section row uses titleBackBrush as its background.
            DrawSections(g, pen, brush, cueStroke, cueBrush, darkPen, darkBrush, titleBackBrush, pixelsPerFrame);
        }

        private void DrawSections(Graphics g, Pen pen, Brush brush, Pen cuePen, Brush cueBrush, Pen darkPen, Brush darkBrush, Brush veryDarkBrush, float pixelsPerFrame) {
            var sectionFont = new Font(Font.FontFamily, layout.RowHeight * 0.5f, GraphicsUnit.Pixel);

            var rect = layout.ProgressBarSections;
            g.FillRectangle(veryDarkBrush, rect);
            if (Timeline == null) return;
            Section.Range current = null;
            // The section containing the current frame is held back and drawn last, so its
            // highlighted outline is painted over its neighbours.
            foreach (Section.Range section in Timeline.Sections) {
                if (section.Contains(CurrentFrame)) {
                    current = section;
                } else {
                    DrawSection(g, pen, brush, cuePen, cueBrush, sectionFont, pixelsPerFrame, rect, section, false);
                }
            }
            if (current != null) {
                DrawSection(g, pen, brush, cuePen, cueBrush, sectionFont, pixelsPerFrame, rect, current, true);
            }
        }

        private void DrawSection(Graphics g, Pen pen, Brush brush, Pen cuePen, Brush cueBrush, Font sectionFont,
                                 float pixelsPerFrame, RectangleF rect, Section.Range section,
                                 bool current) {

            // rect is a copy of the strip, so changing it does not affect the caller; the +4
            // matches the event tick offset in Draw.
            rect.X = rect.X + 4 + section.Start * pixelsPerFrame;
            rect.Width = section.Length * pixelsPerFrame;
            Pen usedPen = current ? cuePen : pen;
            // The colour swatch needs the section to be wider than twice the strip height, e.g.
            // over 20 pixels for a 10-pixel strip.
            if (section.HasColours && rect.Width > rect.Height * 2) {
                var swatchRect = new RectangleF(rect.X + 1, rect.Y, rect.Height - 2, rect.Height);
                AbstractTimelinePanel.DrawColours(g, usedPen, swatchRect, section.Colours);
            }

            g.DrawRectangle(usedPen, rect);
            g.DrawString(section.Name, sectionFont, current ? cueBrush : brush, rect, StringFormats.CENTER_BOX);
        }

        internal override bool HandleMouseDown(MouseEventArgs e) {
            // Only presses on the bar itself start a drag, and the mapped frame must be zero or
            // more.
            if (layout.ProgressBarBar.Contains(e.Location)) {
                var frame = GetClickedFrame(e.Location);
                if (frame > -1) {
                    drag.Begin(e, TimelinePanelTarget.ProgressBar, frame);
                    return true;
                }
            }
            // Returning false means the press was not consumed here.
            return base.HandleMouseDown(e);
        }

        internal override bool HandleMouseClicked(MouseEventArgs e) {
            var clicked = GetClickedFrame(e.Location, true, TimelinePanelTarget.None);
            // Each recognised target returns true even when the button does nothing, so the click
            // counts as consumed.
            switch (clicked.Target) {
                case TimelinePanelTarget.ProgressBar:
                    if (e.Button == MouseButtons.Left) OnSeek(clicked.Frame);
                    return true;
                case TimelinePanelTarget.ProgressBarCues:
                case TimelinePanelTarget.ProgressBarNubs:
                    if (e.Button == MouseButtons.Left) {
                        Func<TimelineEvent, bool> predicate = null;
                        if (clicked.Target == TimelinePanelTarget.ProgressBarCues) predicate = tl => tl.HasCue;
                        // Searches both directions within Core.Framerate * 2 frames of the click.
                        // In the cue strip only events with a cue qualify; in the nub strip any
                        // event does.
                        var nearestEvents = Timeline.FindNearestEvents(SearchDirection.Both, clicked.Frame, Core.Framerate * 2, predicate);
                        if (nearestEvents.HasNearest) {
                            OnSeek(nearestEvents.Nearest.Frame);
                        }
                    }
                    return true;
                case TimelinePanelTarget.ProgressBarSections:
                    var section = Timeline.Sections.FirstOrDefault(range => range.Contains(clicked.Frame));
                    if (section != null) {
                        if (e.Button == MouseButtons.Left) {
                            // Left seeks to the section start; other buttons report the start
                            // through SectionClicked.
                            OnSeek(section.Start);
                        } else {
                            OnSectionClicked(section.Start);
                        }
                    }
                    return true;
            }
            return base.HandleMouseClicked(e);
        }

        internal override TimelinePanelClick GetClickedFrame(PointF clickedPos, bool selectCues, TimelinePanelTarget dragTarget) {
            // During a bar drag, only the x coordinate must stay within the bar, so the pointer
            // may drift vertically off the strip.
            if (layout.ProgressBarArea.Contains(clickedPos) || dragTarget == TimelinePanelTarget.ProgressBar && layout.ProgressBarBar.ContainsX(clickedPos.X)) {
                var framesPerPixel = TotalFrames / layout.ProgressBarBar.Width;
                // Frames map linearly over the full bar width. Example: 800 frames over 400 pixels
                // gives 2 frames per pixel, so x 100 pixels past the bar start is frame 200.
                int frame = (int)((clickedPos.X - layout.ProgressBarBar.X) * framesPerPixel);
                // Sub-targets are tested in this order: the strip above the bar, the strip below
                // it, the section row, and otherwise the bar itself.
                var target = aboveBar.Contains(clickedPos) ? TimelinePanelTarget.ProgressBarCues :
                             belowBar.Contains(clickedPos) ? TimelinePanelTarget.ProgressBarNubs :
                             layout.ProgressBarSections.Contains(clickedPos) ? TimelinePanelTarget.ProgressBarSections : TimelinePanelTarget.ProgressBar;
                return new TimelinePanelClick(frame, target);
            }
            // Points in the padding strips beside the bar clamp to the first or last frame, with
            // no target.
            if (minRegion.Contains(clickedPos)) {
                return new TimelinePanelClick(0, TimelinePanelTarget.None);
            }
            if (maxRegion.Contains(clickedPos)) {
                return new TimelinePanelClick(TotalFrames, TimelinePanelTarget.None);
            }
            return base.GetClickedFrame(clickedPos, selectCues, dragTarget);
        }

        /// <summary>
        /// xEnd is stored so the overlap test in Draw is a single comparison.
        /// </summary>
        internal struct ProgressLabel
        {
            internal readonly string text;
            internal readonly Brush brush;
            internal readonly float xPos;
            internal readonly float xEnd;
            public ProgressLabel(string text, Brush brush, float xPos, float width)
            {
                this.text = text;
                this.brush = brush;
                this.xPos = xPos;
                xEnd = xPos + width;
            }
        }
    }
}
