/*
 * Draws the timeline bar and the widget row under it. The bar shows a selection band, an optional
 * waveform image, one tick per second with minute:second labels, event markers with numbered cue
 * boxes, and section name tabs; the widget row shows a countdown box for the upcoming cue. Draw
 * resets the cue counters and runs DrawTimelineEvents, which draws each event when the bar is
 * shown and always passes it to InspectTimelineEvent. InspectTimelineEvent fills lastEvent,
 * nextEvent, nextCue, maxCueNumber, ActiveCueNumber and NextCueNumber, and DrawWidgets reads those
 * fields, so it must run after the event pass within the same Draw. DrawWidgets also sets
 * markerWidth and markerBrush for the centre marker drawn last. Mouse handlers turn bar positions
 * into frames through the TimelineTransform, snapping to a nearby cue in the lower half when
 * asked.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using PelreLia.App.Config;
using PelreLia.App.Model;
using PelreLia.Util;
using Section = PelreLia.App.Model.Section;

namespace PelreLia.App.Controls.Panels.Timeline
{
    internal class TimelinePanelTimelineBar : TimelinePanelPanel
    {
        /// <summary>
        /// Maps frames to pixels. Draw applies it, and DrawWidgets releases it on every path, so
        /// all drawing between those points is in transformed coordinates.
        /// </summary>
        private readonly TimelineTransform transform;
        /// <summary>
        /// Rebuilt on every Draw: sized from the bar height when the bar is drawn, otherwise the
        /// control's own Font.
        /// </summary>
        private Font timelineFont, sectionFont;

        /// <summary>
        /// Set by DrawWidgets to nextEvent when that event lies 0 or 1 frames ahead of
        /// CurrentFrame. It stays set after drawing only while Marking; otherwise it is cleared
        /// again once the buttons are drawn.
        /// </summary>
        internal TimelineEvent CurrentEvent { get; set; }

        /// <summary>
        /// Latest event, in Timeline iteration order, that has a cue number and lies before
        /// CurrentFrame; its number is shown to the left of the widget.
        /// </summary>
        private TimelineEvent lastEvent;
        /// <summary>
        /// First event in the look-ahead window [CurrentFrame, CurrentFrame + DisplayFrames / 2),
        /// of any type.
        /// </summary>
        private TimelineEvent nextEvent;
        /// <summary>
        /// First event of CueType in the same window; DrawWidgets falls back to nextEvent when
        /// there is none.
        /// </summary>
        private TimelineEvent nextCue;

        /// <summary>
        /// Cue number of the last CueType cue reached by the current frame. When no such cue has
        /// been passed but CueType cues exist, it is 1; with no CueType cues it stays 0.
        /// </summary>
        internal int ActiveCueNumber { get; private set; }

        /// <summary>
        /// One more than the highest cue number, of any type, before CurrentFrame, never below 2.
        /// Example: passed cues 1 to 4 give 5.
        /// </summary>
        internal int NextCueNumber { get; private set; }

        /// <summary>
        /// Highest cue number among CueType events; only used to decide the fallback of
        /// ActiveCueNumber to 1.
        /// </summary>
        private int maxCueNumber;
        /// <summary>
        /// Half-width of the centre marker. It is 1 normally and is widened by DrawWidgets during
        /// the last second before the next cue.
        /// </summary>
        private float markerWidth;

        /// <summary>
        /// Area right of the widget where the cue type buttons go; it is only updated on draws
        /// where CurrentEvent is set.
        /// </summary>
        internal RectangleF ButtonsRect { get; private set; }

        /// <summary>
        /// Stretched over the whole bar outline, reading a fixed source region of the image.
        /// </summary>
        internal Image WaveForm { get; set; }

        internal TimelinePanelTimelineBar(TimelinePanel panel, TimelinePanelLayout layout, TimelinePanelDragManager drag)
            : base(panel, layout, drag)
        {
            this.transform = new TimelineTransform(panel, layout);
        }

        internal override void Draw(Graphics g, Brush bgBrush, Pen pen, Brush brush, Pen darkPen, Brush darkBrush)
        {
            RectangleF rect = layout.TimelineBar;

            // Counters restart every frame; NextCueNumber starts at 2 so it never reports less
            // than that.
            ActiveCueNumber = 0;
            NextCueNumber = 2;

            Brush highlightBrush = new SolidBrush(HighlightColour);
            Pen highlightPen = new Pen(HighlightColour);

            // Default marker colour; DrawWidgets may replace it through its ref parameter with the
            // cue colour.
            Brush markerBrush = brush;

            // Fonts scale with the bar. Example: a 40 px bar gives a 12 px timeline font and a 10
            // px section font.
            timelineFont = layout.DrawTimelineBar
                    ? new Font(Font.FontFamily, rect.Height * 0.3f, GraphicsUnit.Pixel)
                    : Font;

            sectionFont = layout.DrawTimelineBar
                    ? new Font(Font.FontFamily, rect.Height * 0.25f, GraphicsUnit.Pixel)
                    : Font;


            if (layout.DrawTimelineBar)
            {
                // Translucent backdrop (alpha 40 of the pen colour), drawn before the transform so
                // it covers the bar rectangle in panel coordinates.
                g.FillRectangle(
                    new SolidBrush(pen.Color.WithAlpha(40)),
                    rect);

                transform.Apply(g, rect, true);

                DrawTimelineBar(g, pen, brush, darkPen, darkBrush);
            }

            // Re-applied against the whole timeline area, so events and widgets are positioned
            // from that area rather than from the bar alone.
            transform.Apply(g, layout.TimelineAll, true);
            // Reset before DrawWidgets, which widens it only when the next cue is under one second
            // away.
            markerWidth = 1;

            DrawTimelineEvents(
                g,
                bgBrush,
                pen,
                brush,
                darkPen,
                darkBrush,
                highlightPen,
                highlightBrush);

            DrawWidgets(
                g,
                bgBrush,
                brush,
                darkPen,
                darkBrush,
                highlightPen,
                highlightBrush,
                ref markerBrush);

            if (layout.DrawTimelineBar)
            {
                // Drawn after DrawWidgets has released the transform, so this uses panel
                // coordinates. It is centred on the bar midpoint, is 2 * markerWidth + 1 px wide
                // and reaches 4 px beyond the bar at top and bottom.
                g.FillRectangle(markerBrush,
                    rect.MidX() - markerWidth,
                    rect.Y - 4.0f,
                    markerWidth * 2.0f + 1,
                    rect.Height + 8.0f);
            }
        }

        private void DrawTimelineBar(
            Graphics g,
            Pen pen,
            Brush brush,
            Pen darkPen,
            Brush darkBrush)
        {
            RectangleF rect = layout.TimelineBar;

            Brush selectionBrush = new SolidBrush(SelectionColour);

            // While a drag on either bar is in progress, the live drag range is shown instead of
            // the committed selection. Frames become x positions through PixelsPerFrame, and the
            // band is inset 3 px top and bottom.
            if ((drag.Target == TimelinePanelTarget.ProgressBar || drag.Target == TimelinePanelTarget.TimelineBar)
                && drag.IsDragging)
            {
                float start = drag.Start * layout.PixelsPerFrame;
                float end = drag.End * layout.PixelsPerFrame;
                g.FillRectangle(
                    selectionBrush,
                    start,
                    3.0f,
                    end - start,
                    rect.Height - 6.0f);
            }
            else if (selection.IsValid)
            {
                float start = selection.Start * layout.PixelsPerFrame;
                float end = selection.End * layout.PixelsPerFrame;
                g.FillRectangle(
                    selectionBrush,
                    start,
                    3.0f,
                    end - start,
                    rect.Height - 6.0f);
            }

            // The outline spans the full timeline length (TotalWidth), not only the visible part.
            RectangleF all = new RectangleF(0.0f, 0.0f, layout.TotalWidth, rect.Height);
            g.DrawRectangle(pen, all);

            if (WaveForm != null)
            {
                InterpolationMode m = g.InterpolationMode;
                // Nearest-neighbour sampling keeps waveform columns sharp when stretched; the
                // caller's mode is restored afterwards.
                g.InterpolationMode = InterpolationMode.NearestNeighbor;
                g.DrawImage(WaveForm, Rectangle.Round(all)
                    , 0, 0, 0x5000, 0x40, GraphicsUnit.Pixel, ForeColorMatrix);
                g.InterpolationMode = m;
            }

            DrawTimelineTicks(g, pen, brush, darkPen, darkBrush);
        }

        private void DrawTimelineTicks(
            Graphics g,
            Pen pen,
            Brush brush,
            Pen darkPen,
            Brush darkBrush)
        {
            RectangleF rect = layout.TimelineBar;
            int seconds = TotalSeconds;

            // Reverse highlight walks from the right end leftwards, so each label gives the time
            // counted back from the end.
            if (Highlight == HighlightType.Reverse)
            {
                float x = layout.TotalWidth;
                for (int i = 0; i <= seconds; i++)
                {
                    // One tick per whole second, a big one every 5th, and a label every 30th
                    // (skipping 0). Example: 25 fps at 2 px per frame gives ticks 50 px apart and
                    // "00:30" at 1500 px.
                    float height = i % 5 == 0
                        ? layout.BigTickHeight
                        : layout.SmallTickHeight;

                    g.DrawLine(pen, x, height, x, rect.Height - height * 2.0f);

                    if (i > 0 && i % 30 == 0)
                    {
                        g.DrawString(
                            FramesToLabel(i * Framerate),
                            timelineFont,
                            brush,
                            x + 2.0f,
                            layout.BigTickHeight);
                    }

                    x -= layout.PixelsPerFrame * Framerate;
                }
            }
            else
            {
                for (int i = 0; i <= seconds; i++)
                {
                    float x = layout.PixelsPerFrame * i * Framerate;

                    float height = i % 5 == 0
                        ? layout.BigTickHeight
                        : layout.SmallTickHeight;

                    g.DrawLine(pen, x, height, x, rect.Height - height * 2.0f);

                    if (i > 0 && i % 30 == 0)
                    {
                        g.DrawString(
                            FramesToLabel(i * Framerate),
                            timelineFont,
                            brush,
                            x + 2.0f,
                            layout.BigTickHeight);
                    }
                }
            }
        }

        private void DrawTimelineEvents(
            Graphics g,
            Brush bgBrush,
            Pen pen,
            Brush brush,
            Pen darkPen,
            Brush darkBrush,
            Pen cuePen,
            Brush cueBrush)
        {
            // Cleared each pass so inspection results describe only the current frame.
            this.lastEvent = null;
            this.nextEvent = null;
            this.nextCue = null;
            this.maxCueNumber = 0;

            if (Timeline != null)
            {
                foreach (TimelineEvent cue in Timeline)
                {
                    if (layout.DrawTimelineBar)
                    {
                        DrawTimelineEvent(
                            g,
                            bgBrush,
                            pen,
                            brush,
                            darkPen,
                            darkBrush,
                            cueBrush,
                            cue);
                    }

                    InspectTimelineEvent(cue);
                }

                // Section tabs are drawn after all event markers so they sit on top. The loop runs
                // from the last section to the first, and each section receives the one after it
                // in the Sections sequence.
                if (layout.DrawTimelineBar)
                {
                    // Half-transparent black; it reaches DrawTimelineSection as its bgBrush
                    // parameter for the name tab backdrop.
                    Brush sectionBrush = new SolidBrush(Color.Black.WithAlpha(128));
                    Section.Range next = null;

                    foreach (Section.Range section in Timeline.Sections.Reverse())
                    {
                        DrawTimelineSection(
                            g,
                            pen,
                            brush,
                            darkPen,
                            darkBrush,
                            cuePen,
                            cueBrush,
                            sectionBrush,
                            section,
                            next);

                        next = section;
                    }
                }
            }

            // Before the first CueType cue is reached, cue 1 counts as active as long as any
            // CueType cue exists.
            if (ActiveCueNumber == 0 && maxCueNumber > 0)
            {
                ActiveCueNumber = 1;
            }
        }

        private void DrawTimelineSection(
            Graphics g,
            Pen pen,
            Brush brush,
            Pen darkPen,
            Brush darkBrush,
            Pen cuePen,
            Brush cueBrush,
            Brush bgBrush,
            Section.Range section,
            Section.Range next)
        {
            float x1 = layout.PixelsPerFrame * section.Start;
            float x2 = layout.PixelsPerFrame * section.End;
            // Section box inset 4 px each side, 3 px from the top, half the bar high. Example:
            // frames 100 to 300 at 2 px per frame give x1 = 200, x2 = 600, a box at 204 that is
            // 392 wide.
            RectangleF sectionRect = new RectangleF(x1 + 4, 3, x2 - x1 - 8, layout.TimelineBar.HalfHeight() - 1);
            RectangleF nameRect = sectionRect;
            RectangleF textRect = nameRect;

            float textWidth = g.MeasureString(
                 ' ' + section.Name + ' ',
                 sectionFont,
                 new SizeF(layout.TimelineBar.Width, sectionRect.Height),
                 StringFormats.LEFT_BOX)
                .Width;

            // The colour swatch is a square as tall as the section box.
            float colourWidth = section.HasColours ? sectionRect.Height : 0.0f;
            float totalWidth = textWidth + colourWidth;

            // If swatch and text both fit, the text moves right past the swatch and the tab covers
            // both. If only the text fits, the tab is text-wide and the swatch sits under the text
            // start. If neither fits, the tab spans the whole section.
            if (totalWidth < sectionRect.Width)
            {
                textRect.Width = textWidth;
                textRect.Offset(colourWidth, 0);

                nameRect.Width = totalWidth;
            }
            else if (textWidth < sectionRect.Width)
            {
                nameRect.Width = textWidth;
            }

            // The section containing the current frame is drawn in the cue colours.
            var textBrush = section.Contains(CurrentFrame) ? cueBrush : brush;
            var textPen = section.Contains(CurrentFrame) ? cuePen : pen;

            g.FillRectangle(bgBrush, nameRect);

            if (section.HasColours)
            {
                var colourRect = new RectangleF(
                    sectionRect.X + 1,
                    sectionRect.Y,
                    sectionRect.Height - 2,
                    sectionRect.Height);

                AbstractTimelinePanel.DrawColours(g, textPen, colourRect, section.Colours);
            }

            g.DrawString(' ' + section.Name, sectionFont, textBrush, textRect, StringFormats.LEFT_BOX);
            g.DrawRectangle(textPen, nameRect, Sides.Right | Sides.Bottom | Sides.Left);

            // A tab narrower than 20% of its section (for example under 78.4 px in a 392 px
            // section) gets a second copy of the name flush with the section's right end, joined
            // to it by a top line. Wider tabs are followed only by a top-and-right outline.
            if (nameRect.Width < sectionRect.Width * 0.2f)
            {
                textRect.X = sectionRect.Right - textRect.Width;

                g.FillRectangle(bgBrush, textRect);
                g.DrawString(' ' + section.Name, sectionFont, textBrush, textRect, StringFormats.LEFT_BOX);
                g.DrawRectangle(textPen, textRect, Sides.Right | Sides.Bottom | Sides.Left);

                g.DrawLine(textPen,
                    sectionRect.X, sectionRect.Y,
                    sectionRect.Right, sectionRect.Y);
            }
            else
            {
                g.DrawRectangle(textPen, sectionRect, Sides.Top | Sides.Right);
            }
        }

        private void DrawTimelineEvent(
            Graphics g,
            Brush bgBrush,
            Pen pen,
            Brush brush,
            Pen darkPen,
            Brush darkBrush,
            Brush cueBrush,
            TimelineEvent cue)
        {
            // Events matching CueType use the cue brush, all others the dark brush.
            bool isType = cue.IsType(CueType);

            Brush foreBrush = isType ? cueBrush : darkBrush;
            float x = layout.PixelsPerFrame * cue.Frame;

            if (cue.HasCue)
            {
                // Once passed (frame before CurrentFrame), a matching cue falls back to the plain
                // brush; non-matching ones stay dark.
                foreBrush = (cue.Frame >= CurrentFrame)
                    ? foreBrush
                    : isType ? brush : darkBrush;

                float height = layout.TimelineBar.HalfHeight();

                // A square box, half the bar high, placed in the lower half 4 px below the
                // midline, with its left edge on the event's frame.
                RectangleF cueBox = new RectangleF(
                    x,
                    height + 4.0f,
                    height,
                    height);

                g.FillRectangle(foreBrush, cueBox);
                g.DrawString(
                    cue.Cue.ToString(CultureInfo.InvariantCulture),
                    timelineFont,
                    bgBrush,
                    cueBox,
                    StringFormats.CENTER_BOX);
            }

            // Every event gets a 3 px vertical line centred on its frame, in the same colour as
            // its box.
            g.FillRectangle(foreBrush, x - 1, 0, 3, layout.TimelineBar.Height);
        }

        private void InspectTimelineEvent(TimelineEvent cue)
        {
            bool isType = cue.IsType(CueType);

            // Only numbered events before the current frame count. Each one overwrites lastEvent
            // and may raise NextCueNumber to its number + 1.
            if (cue.Frame < CurrentFrame)
            {
                if (cue.HasCue)
                {
                    lastEvent = cue;
                    NextCueNumber = Math.Max(NextCueNumber, cue.Cue + 1);
                }
            }

            // Look-ahead window of half the displayed frames. Example: DisplayFrames 500 at frame
            // 1000 covers 1000 to 1249. The first event inside becomes nextEvent, and the first
            // CueType event becomes nextCue.
            if (cue.Frame >= CurrentFrame
                && cue.Frame < CurrentFrame + DisplayFrames / 2)
            {
                if (nextEvent == null)
                {
                    nextEvent = cue;
                }

                if (nextCue == null && isType)
                {
                    nextCue = cue;
                }
            }

            if (isType && cue.HasCue && cue.Cue > maxCueNumber)
            {
                maxCueNumber = cue.Cue;
            }

            if (cue.HasCue && isType)
            {
                // Marking moves the cut-off 2 frames ahead, so a cue at CurrentFrame or
                // CurrentFrame + 1 already counts as active. Later matches overwrite earlier ones.
                if (cue.Frame < (CurrentFrame + (Marking ? 2 : 0)))
                {
                    ActiveCueNumber = cue.Cue;
                }
            }
        }

        private void DrawWidgets(
            Graphics g,
            Brush bgBrush,
            Brush brush,
            Pen darkPen,
            Brush darkBrush,
            Pen cuePen,
            Brush cueBrush,
            ref Brush markerBrush)
        {
            RectangleF rect = layout.TimelineWidgets;

            // The widget is anchored at the transform's scroll offset, and its row offset is taken
            // relative to the bar's top.
            float x = this.transform.Scroll - 1;
            float y = rect.Top - layout.TimelineBar.Top;
            // 20% of the widget height, used as padding around the cue box and the clock.
            float iconWidth = rect.Height * 0.20f;
            float width = 0f;

            CurrentEvent = null;

            Font clockFont;
            var fillPen = cuePen;
            var fillBrush = cueBrush;

            // With no CueType event in the window, the countdown targets the nearest event of any
            // type.
            if (nextCue == null)
            {
                nextCue = nextEvent;
            }

            if (nextCue != null)
            {
                // nextEvent is never null here, because nextCue is only ever set from an event
                // that also set nextEvent. An event 0 or 1 frames ahead becomes CurrentEvent.
                int cueDelta = nextEvent.Frame - CurrentFrame;

                CurrentEvent = (cueDelta >= 0 && cueDelta < 2) ? nextEvent : null;

                bool isThisType = nextCue.IsType(CueType);

                if (!isThisType)
                {
                    fillBrush = darkBrush;
                    fillPen = darkPen;
                }

                // Forward highlighting shows the cue's absolute time; otherwise the time left to
                // the end of the timeline, prefixed with "-".
                var isForward = HighlightTypeEx.isForward(Settings.Display.Highlight);

                string clockString = (isForward ? "" : "-")
                    + AppExtensions.ToTimeString(
                        isForward ? nextCue.Frame : TotalFrames - nextCue.Frame,
                        Framerate,
                        false);

                // Length of the connector from the widget anchor to the next cue's x position,
                // plus 4 px.
                float progressToNext = (layout.PixelsPerFrame)
                    * nextCue.Frame - transform.Scroll + 3 + 1;

                int delta = nextCue.Frame - CurrentFrame;
                // delta is never negative because the window starts at CurrentFrame. flashAmount
                // is the fraction of a second left, capped at 1. Example: at 25 fps, delta 10
                // gives 0.4, so markerWidth is 2.2; delta 60 gives 1 and the width stays 1.
                float flashAmount = Math.Min(Framerate, delta) / (float)Framerate;

                if (delta < Framerate)
                {
                    markerWidth = 1 + flashAmount * 3;
                }

                if (!layout.DrawTimelineWidgets)
                {
                    // With widgets hidden, only the marker width is updated, and the transform is
                    // released here because the end of the method is not reached.
                    transform.Release(g);
                    return;
                }

                Font digiFont = new Font(Fonts.Digital, rect.Height * 0.8f, GraphicsUnit.Pixel);
                clockFont = new Font(
                    Font.FontFamily,
                    rect.Height * 0.5f,
                    FontStyle.Bold,
                    GraphicsUnit.Pixel);

                // Measured with the widest template so the box width stays fixed while the time
                // changes.
                SizeF digiSize = g.MeasureString("-000:00:00", digiFont);
                float cueBoxWidth = 0.0f;

                float cueHeight = rect.Height - iconWidth * 2.0f;
                string cueString = nextCue.Cue.ToString(CultureInfo.InvariantCulture);

                if (nextCue.HasCue)
                {
                    // Wide enough for the number and at least square, plus padding on both sides.
                    cueBoxWidth = Math.Max(g.MeasureString(cueString, clockFont).Width, cueHeight) + iconWidth * 2.0f;
                }

                markerBrush = isThisType ? fillBrush : brush;

                // A 4 px horizontal line towards the cue along the bar and a 4 px vertical line
                // down to the widget.
                if (layout.DrawTimelineBar)
                {
                    g.FillRectangle(fillBrush,
                        x,
                        rect.Height,
                        progressToNext,
                        4);

                    g.FillRectangle(fillBrush,
                        x,
                        rect.Height,
                        4,
                        y - rect.Height);
                }

                width = cueBoxWidth
                    + digiSize.Width + iconWidth * 2.0f;

                // Filled from the cue box rightwards over flashAmount of the clock area, so it
                // stays full until the last second and then shrinks to nothing. Example: a 200 px
                // area with 0.4 left gives 80 px.
                RectangleF progressBox =
                    new RectangleF(x + cueBoxWidth, y, flashAmount * (width - cueBoxWidth), rect.Height);

                g.DrawRectangle(fillPen, x + 1, y, width - 1, rect.Height);
                g.FillRectangle(fillBrush, progressBox);

                g.DrawString(
                    clockString,
                    digiFont,
                    fillBrush,
                    x + iconWidth + cueBoxWidth,
                    y + rect.Height * 0.1f);

                // A whole-second countdown digit, shown from 2 frames to under 5 seconds away,
                // except when the event is already current. Example: 25 fps, delta 30 gives 2;
                // delta 24 gives 1.
                if (delta > 1 && delta < 5 * Framerate && CurrentEvent == null)
                {
                    int s = delta / Framerate + 1;
                    g.DrawString(
                        s.ToString(CultureInfo.InvariantCulture),
                        digiFont,
                        fillBrush,
                        x + width + iconWidth,
                        y + rect.Height * 0.1f);
                }

                Region clip = g.Clip;
                // The clock is drawn again in the background colour, clipped to the filled
                // progress box, so the text reads inverted over the fill; the previous clip is
                // restored.
                g.Clip = new Region(progressBox);
                g.DrawString(
                    clockString,
                    digiFont,
                    bgBrush,
                    x + iconWidth + cueBoxWidth,
                    y + rect.Height * 0.1f);

                g.Clip = clip;

                if (nextCue.HasCue)
                {
                    RectangleF cueBox = new RectangleF(
                        x + iconWidth,
                        y + iconWidth,
                        cueBoxWidth - iconWidth * 2.0f,
                        cueHeight);

                    g.FillRectangle(fillBrush, x, y, cueBoxWidth, rect.Height);
                    g.FillRectangle(bgBrush, cueBox);

                    // The number is nudged 2.5% of the height right and 5% down inside the inner
                    // box.
                    cueBox.X += rect.Height * 0.025f;
                    cueBox.Y += rect.Height * 0.05f;

                    g.DrawString(cueString, clockFont, fillBrush, cueBox, StringFormats.CENTER_BOX);
                }
            }
            else
            {
                if (!layout.DrawTimelineWidgets)
                {
                    transform.Release(g);
                    return;
                }

                clockFont = new Font(
                    Font.FontFamily,
                    rect.Height * 0.5f,
                    FontStyle.Bold,
                    GraphicsUnit.Pixel);
            }

            if (lastEvent != null)
            {
                // The last passed cue's number goes in a square just left of the widget. Its text
                // rectangle is enlarged by iconWidth on each side so the centred number is not
                // clipped.
                RectangleF numberSquare =
                            new RectangleF(x - (rect.Height) - iconWidth, y, rect.Height, rect.Height);

                RectangleF numberRect = numberSquare;


                numberRect.Inflate(iconWidth, iconWidth);

                numberRect.X += rect.Height * 0.025f;
                numberRect.Y += rect.Height * 0.05f;

                g.FillRectangle(brush, numberSquare);

                g.DrawString(
                    lastEvent.Cue.ToString(CultureInfo.InvariantCulture),
                    clockFont,
                    bgBrush,
                    numberRect,
                    StringFormats.CENTER_BOX);
            }

            // Released before the buttons so they are laid out in panel coordinates around the bar
            // midpoint.
            transform.Release(g);

            if (CurrentEvent != null)
            {
                ButtonsRect = new RectangleF(layout.TimelineBar.MidX() + width + iconWidth, rect.Y, rect.Width, rect.Height);

                DrawButtons(
                    g,
                    bgBrush,
                    Marking ? cuePen : fillPen,
                    Marking ? cueBrush : fillBrush,
                    cueBrush,
                    ButtonsRect,
                    rect.Height,
                    CurrentEvent);

                if (!Marking)
                {
                    // When not marking, the event only exists for this draw; callers see a
                    // non-null CurrentEvent only while Marking.
                    CurrentEvent = null;
                }
            }
        }

        private string FramesToLabel(int frames)
        {
            // Negative input shows as 00:00. Minutes are not wrapped into hours. Example: 25 fps
            // and 4500 frames give "03:00".
            if (frames < 0)
            {
                frames = 0;
            }

            int minutes = frames / (60 * Framerate);
            frames -= minutes * 60 * Framerate;
            int seconds = frames / Framerate;

            return minutes.ToString("00") + ":" + seconds.ToString("00");
        }

        private void DrawButtons(
            Graphics g,
            Brush bgBrush,
            Pen pen,
            Brush brush,
            Brush darkBrush,
            RectangleF layoutRect,
            float height,
            TimelineEvent cue)
        {
            Font font = new Font(
                    Font.FontFamily,
                    height * 0.25f,
                    GraphicsUnit.Pixel);

            CueTypeButtons.DrawButtons(
                 g,
                 pen,
                 brush,
                 darkBrush,
                 bgBrush,
                 layoutRect,
                 cue,
                 CueType,
                 height,
                 font);
        }

        internal override bool HandleMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            if (layout.TimelineBar.Contains(e.Location))
            {
                // The private overload with selectCues false is used, so a press starts the drag
                // on the raw frame without cue snapping.
                drag.Begin(e, TimelinePanelTarget.TimelineBar, GetClickedFrame(e.Location));
                return true;
            }

            return base.HandleMouseDown(e);
        }

        internal override bool HandleMouseClicked(System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Left clicks use cue snapping, then seek to the resolved frame.
                TimelinePanelClick click = GetClickedFrame(e.Location, true, TimelinePanelTarget.None);

                if (click.Target == TimelinePanelTarget.TimelineBar)
                {
                    OnSeek(click.Frame);
                    return true;
                }
            }

            return base.HandleMouseClicked(e);
        }

        internal override TimelinePanelClick GetClickedFrame(
            PointF clickedPos,
            bool selectCues,
            TimelinePanelTarget dragTarget)
        {
            // During a bar drag, matching only the x-range keeps the target while the pointer
            // moves above or below the bar.
            if (layout.TimelineBar.Contains(clickedPos)
                || (dragTarget == TimelinePanelTarget.TimelineBar
                && layout.TimelineBar.ContainsX(clickedPos.X)))
            {
                return new TimelinePanelClick(
                    GetClickedFrame(
                        clickedPos,
                        selectCues),
                    TimelinePanelTarget.TimelineBar);
            }

            return base.GetClickedFrame(clickedPos, selectCues, dragTarget);
        }

        private int GetClickedFrame(PointF clickedPos, bool selectCues = false)
        {
            int frame = transform.GetClickedFrame(clickedPos);

            // Clicks in the top half, or without snapping, give the raw frame.
            if (!selectCues || clickedPos.Y <= layout.TimelineBar.Y + layout.TimelineBar.Height * 0.5)
            {
                return frame;
            }

            TimelineEvents search = Timeline.FindNearestEvents(
                SearchDirection.Back,
                frame,
                DisplayFrames / 2,
                null);

            if (search.HasLast && search.Last.HasCue)
            {
                // Snaps back to the nearest earlier cue if it is within half the bar height
                // converted to frames, plus 1. Example: 1000 displayed frames over 500 px with a
                // 40 px bar allow 41 frames.
                if (frame - search.Last.Frame < DisplayFrames / layout.TimelineBar.Width * layout.TimelineBar.Height * 0.5 + 1)
                {
                    return search.Last.Frame;
                }
            }

            return frame;
        }
    }
}
