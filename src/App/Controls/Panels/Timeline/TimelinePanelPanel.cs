/*
 * Abstract base for the drawable strips inside the timeline panel. Each subclass draws itself with
 * brushes supplied by the host, answers mouse presses and clicks, and maps points to frames. The
 * base forwards read-only state from the owning panel and hands each strip the same layout and
 * drag manager it was given. Strips report back through the Invalidated, Seek and SectionClicked
 * events, since the panel reference itself is private.
 */
using PelreLia.Util;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace PelreLia.App.Controls.Panels.Timeline {
    internal abstract class TimelinePanelPanel {
        private readonly TimelinePanel panel;
        protected readonly TimelinePanelLayout layout;
        protected readonly TimelineSelection selection;
        protected readonly TimelinePanelDragManager drag;

        internal event Action Invalidated;
        internal event Action<int> Seek;
        internal event Action<int> SectionClicked;

        protected int Framerate => panel.Framerate;
        protected int TotalFrames => panel.TotalFrames;
        /// <summary>
        /// Integer division truncates: 250 frames at 30 fps gives 8.
        /// </summary>
        protected int TotalSeconds => panel.TotalFrames / panel.Framerate;
        protected int CurrentFrame => panel.CurrentFrame;
        protected PelreLia.App.Model.Timeline Timeline => panel.Timeline;
        protected PelreLia.App.Model.CueType CueType => panel.CueType;
        protected HighlightType Highlight => panel.Highlight;
        protected int DisplayFrames => panel.DisplayFrames;
        protected bool Marking => panel.Marking;
        protected Font Font => panel.Font;
        protected Color ForeColor => panel.ForeColor;
        protected Color BackColor => panel.BackColor;
        protected ImageAttributes ForeColorMatrix => panel.ForeColorMatrix;
        protected Color HighlightColour => panel.HighlightColour;
        protected Color SelectionColour => panel.SelectionColour;

        internal TimelinePanelPanel(TimelinePanel panel, TimelinePanelLayout layout, TimelinePanelDragManager drag) {
            this.panel = panel;
            this.layout = layout;
            // The selection is captured once at construction rather than read through the panel
            // each time.
            this.selection = panel.Selection;
            this.drag = drag;
        }

        internal abstract void Draw(Graphics g, Brush bgBrush, Pen pen, Brush brush, Pen darkPen, Brush darkBrush);

        /// <summary>
        /// Returning true tells the caller the press was consumed; the base consumes nothing.
        /// </summary>
        internal virtual bool HandleMouseDown(MouseEventArgs e) {
            return false;
        }

        internal virtual bool HandleMouseClicked(MouseEventArgs e) {
            return false;
        }

        /// <summary>
        /// Shortcut that ignores cue selection and drag target and returns only the frame of the
        /// full overload.
        /// </summary>
        internal int GetClickedFrame(PointF clickedPos) {
            return GetClickedFrame(clickedPos, false, TimelinePanelTarget.None).Frame;
        }

        internal virtual TimelinePanelClick GetClickedFrame(PointF clickedPos, bool selectCues, TimelinePanelTarget dragTarget) {
            return TimelinePanelClick.None;
        }

        protected void OnSeek(int frame) {
            Seek?.Invoke(frame);
        }

        protected void OnSectionClicked(int frame) {
            SectionClicked?.Invoke(frame);
        }

        protected void Invalidate() {
            Invalidated?.Invoke();
        }
    }
}
