/*
 * Draws one track row as a dark label cell and a dark bar cell, outlined in the full pen when
 * current, and turns its bound track's Changed and Cleared events into a single Invalidated event.
 */
using System;
using System.Drawing;
using PelreLia.App.Model.Track;

namespace PelreLia.App.Controls.Panels.Timeline
{
    internal class TimelinePanelTrackBar
    {
        internal event Action Invalidated;

        private Track track;
        private readonly TimelineTransform transform;

        internal Track Track
        {
            get
            {
                return track;
            }
            set
            {
                // Handlers are removed from the old track before rebinding, so a row reused for
                // another track no longer reacts to the old one.
                if (track != null)
                {
                    track.Changed -= HandleTrackChanged;
                    track.Cleared -= HandleTrackCleared;
                }

                track = value;

                if (track != null)
                {
                    track.Changed += HandleTrackChanged;
                    track.Cleared += HandleTrackCleared;
                }
            }
        }

        public TimelinePanelTrackBar(TimelineTransform transform)
        {
            this.transform = transform;
        }

        private void HandleTrackChanged(Track track)
        {
            Invalidate();
        }

        private void HandleTrackCleared(Track track)
        {
            Invalidate();
        }

        internal void Draw(Graphics g, Brush bgBrush, Pen pen, Brush brush, Pen darkPen, Brush darkBrush, RectangleF labelRect, RectangleF barRect, bool current)
        {
            DrawLabel(g, bgBrush, pen, brush, darkPen, darkBrush, labelRect, current);
            DrawBar(g, bgBrush, pen, brush, darkPen, darkBrush, barRect, current);
        }

        internal void DrawLabel(Graphics g, Brush bgBrush, Pen pen, Brush brush, Pen darkPen, Brush darkBrush, RectangleF labelRect, bool current)
        {
            g.FillRectangle(darkBrush, labelRect);

            if (current)
            {
                // Only the current row's label gets an outline.
                g.DrawRectangle(pen, labelRect);
            }
        }

        internal void DrawBar(Graphics g, Brush bgBrush, Pen pen, Brush brush, Pen darkPen, Brush darkBrush, RectangleF barRect, bool current)
        {
            g.FillRectangle(darkBrush, barRect);
            // The outline is shrunk by 1 px so its right and bottom edges fall inside barRect.
            g.DrawRectangle(current ? pen : darkPen, new RectangleF(barRect.X, barRect.Y, barRect.Width - 1, barRect.Height - 1));
        }

        protected void Invalidate()
        {
            if (Invalidated != null)
            {
                Invalidated();
            }
        }
    }
}
