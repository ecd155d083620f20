/*
 * Shows one page of track rows. Rows creates or removes TimelinePanelTrackBar instances, each
 * forwarding its invalidation to this panel, and UpdatePage binds row i to track Page * Rows + i.
 * The Page, Rows and Tracks setters all rebind through UpdatePage. Draw paints a page button strip
 * and then the rows, where the current track's row takes about twice the height.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PelreLia.App.Model.Track;

namespace PelreLia.App.Controls.Panels.Timeline
{
    internal class TimelinePanelTrackBars : TimelinePanelPanel
    {
        private Tracks tracks;
        private readonly TimelineTransform transform;

        private RectangleF btnPreviousPage;
        private RectangleF btnNextPage;

        private int page;

        internal int Page
        {
            get
            {
                return page;
            }
            set
            {
                // Values below zero are ignored; no upper limit is applied here.
                if (value < 0)
                {
                    return;
                }

                page = value;

                UpdatePage();
            }
        }

        internal Tracks Tracks 
        {
            get
            {
                return tracks;
            }
            set
            {
                // Assigning the same collection does nothing. Otherwise the rows rebind at once to
                // the new collection or to null.
                if (value == tracks)
                {
                    return;
                }
                if (tracks != null)
                {
                    tracks.Changed -= HandleTracksChanged;
                }

                tracks = value;
                HandleTracksChanged(value);

                if (tracks != null)
                {
                    tracks.Changed += HandleTracksChanged;
                }
            }
        }

        /// <summary>
        /// Absolute track index, compared with Page * Rows + row when drawing.
        /// </summary>
        internal int CurrentTrack { get; set; } = 3;

        internal int Rows
        {
            get
            {
                return trackBars.Count;
            }
            set
            {
                // Removed rows are unhooked first. New rows share this panel's transform and
                // forward their invalidation.
                while(trackBars.Count > value)
                {
                    int index = trackBars.Count - 1;

                    trackBars[index].Invalidated -= HandleTrackBarInvalidated;
                    trackBars.RemoveAt(index);
                }

                while (trackBars.Count < value)
                {
                    TimelinePanelTrackBar bar = new TimelinePanelTrackBar(transform);

                    bar.Invalidated += HandleTrackBarInvalidated;
                    trackBars.Add(bar);
                }

                UpdatePage();
            }
        }

        private readonly List<TimelinePanelTrackBar> trackBars = new List<TimelinePanelTrackBar>();

        internal TimelinePanelTrackBars(TimelinePanel panel, TimelinePanelLayout layout, TimelinePanelDragManager drag)
            : base(panel, layout, drag)
        {
            this.transform = new TimelineTransform(panel, layout);
        }

        private void HandleTrackBarInvalidated()
        {
            Invalidate();
        }

        private void HandleTracksChanged(Tracks tracks)
        {
            UpdatePage();
        }

        private void UpdatePage()
        {
            // Example: Page 2 with 4 rows binds tracks 8 to 11. With no Tracks, every row gets
            // null.
            int i = 0, index = Page * Rows;

            while(i < trackBars.Count)
            {
                trackBars[i].Track = Tracks?[index];

                i++;
                index++;
            }
        }

        internal override void Draw(Graphics g, Brush bgBrush, Pen pen, Brush brush, Pen darkPen, Brush darkBrush)
        {
            if (!layout.DrawTrackBar)
            {
                return;
            }

            // The passed dark pen and brush are replaced by the main pen colour at alpha 64 and
            // 32.
            darkPen = pen.WithAlpha(64);
            darkBrush = new SolidBrush(pen.Color.WithAlpha(32));

            DrawPages(g, bgBrush, pen, brush, darkPen, darkBrush);
            DrawTracks(g, bgBrush, pen, brush, darkPen, darkBrush);
        }

        private void DrawPages(Graphics g, Brush bgBrush, Pen pen, Brush brush, Pen darkPen, Brush darkBrush)
        {
            RectangleF pagesRect = layout.TrackBarPages;

            g.FillRectangle(darkBrush, pagesRect);

            // The previous button is a square at the top of the strip with side equal to the strip
            // width; the next button is the same size, aligned to the bottom.
            btnPreviousPage = pagesRect.WithHeight(pagesRect.Width);
            btnNextPage = btnPreviousPage.WithBottom(pagesRect.Bottom);

            g.DrawRectangle(pen, pagesRect);
            g.DrawRectangle(pen, btnPreviousPage);
            g.DrawRectangle(pen, btnNextPage);
        }

        private void DrawTracks(Graphics g, Brush bgBrush, Pen pen, Brush brush, Pen darkPen, Brush darkBrush)
        {
            RectangleF labelRect = layout.TrackBarLabels;
            RectangleF barRect = layout.TrackBarBars;
            int row = 0, track = Page * Rows;

            while (row < Rows)
            {
                bool current = track == CurrentTrack;

                // The current row is 1.9 row heights tall and advances 2; other rows are 0.9 tall
                // and advance 1, leaving gaps. Example: RowHeight 20 makes the current row 38
                // tall, with the next row starting 40 below.
                barRect.Height = labelRect.Height = layout.RowHeight
                    * (current ? 1.9f : 0.9f);

                trackBars[row].Draw(
                    g,
                    bgBrush,
                    pen,
                    brush,
                    darkPen,
                    darkBrush,
                    labelRect,
                    barRect,
                    current);

                barRect.Y = labelRect.Y = labelRect.Y + layout.RowHeight * (current ? 2 : 1);

                row++;
                track++;
            }
        }
    }
}
