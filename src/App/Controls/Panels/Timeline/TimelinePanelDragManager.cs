/*
 * Tracks one mouse drag on the timeline panel, from press to release, and reports it through
 * events. Begin records the pressed target, frame and time and picks a drag type from the button
 * and target. Update is then fed pointer positions and raises Dragging with either a relative
 * delta or an absolute frame. Stop(MouseEventArgs) decides whether the gesture was a drag or a
 * click, commits or clears the panel selection, and resets the state. Start and End expose the
 * live selection range so it can be drawn while dragging.
 */
using System;
using System.Windows.Forms;

namespace PelreLia.App.Controls.Panels.Timeline {
    internal class TimelinePanelDragManager {
        private int dragOffset;
        private DateTime dragTime = DateTime.MinValue;
        private int initialFrame = -1;
        private int currentFrame = -1;
        internal TimelinePanel panel;

        internal event Action<TimelinePanelDragType> BeginDragging;
        internal event Action<int, bool> Dragging;
        internal event Action StopDragging;
        internal event EventHandler<MouseEventArgs> Clicked;
        public TimelinePanelTarget Target { get; private set; }
        public TimelinePanelDragType Type { get; private set; }
        public TimelinePanelDragManager(TimelinePanel panel) {
            this.panel = panel;
        }

        /// <summary>
        /// currentFrame stays -1 until a Selection-type Update sets it, so in this class only
        /// selection drags report true here.
        /// </summary>
        public bool IsDragging => currentFrame != -1;
        public int Delta => currentFrame - initialFrame;
        /// <summary>
        /// Start and End order the two frames, so dragging leftwards still gives Start &lt;= End.
        /// Both read 0 for targets other than the bars, or before the first update.
        /// </summary>
        public int Start => Target == TimelinePanelTarget.ProgressBar || Target == TimelinePanelTarget.TimelineBar ? currentFrame == -1 ? 0 : Math.Min(initialFrame, currentFrame) : 0;
        public int End => Target == TimelinePanelTarget.ProgressBar || Target == TimelinePanelTarget.TimelineBar ? currentFrame == -1 ? 0 : Math.Max(initialFrame, currentFrame) : 0;
        private double TotalMilliseconds => (DateTime.UtcNow - dragTime).TotalMilliseconds;

        public void Begin(MouseEventArgs e, TimelinePanelTarget clickedTarget, int clickedFrame) {
            Begin(e, clickedTarget, clickedFrame, panel.CurrentFrame, panel.DisplayFrames);
        }

        public void Begin(MouseEventArgs e, TimelinePanelTarget clickedTarget, int clickedFrame, int currentFrame, int displayFrames) {
            Target = clickedTarget;
            dragTime = DateTime.UtcNow;
            initialFrame = clickedFrame;
            Type = e.Button == MouseButtons.Left ? TimelinePanelDragType.Selection :
                   clickedTarget == TimelinePanelTarget.ProgressBar ? TimelinePanelDragType.Progress : TimelinePanelDragType.Timeline;
            this.currentFrame = -1;
            // dragOffset is the distance from the current frame to the press. A progress drag
            // pressed more than half the visible frame window away is downgraded to None, so
            // Update ignores it. Example: with 100 display frames, current 500 and a press at 560,
            // |60*2| = 120 > 100.
            dragOffset = clickedFrame - currentFrame;
            if (Type == TimelinePanelDragType.Progress && Math.Abs(dragOffset * 2) > displayFrames) {
                Type = TimelinePanelDragType.None;
            }
            OnBeginDragging();
        }

        public void Update(TimelinePanelClick clicked) {
            switch (Type) {
                case TimelinePanelDragType.Selection:
                    currentFrame = clicked.Frame;
                    panel.Selection.Clear();
                    OnDragging(0, false);
                    break;
                case TimelinePanelDragType.Timeline:
                    if (clicked) {
                        // Relative: the delta is positive when the pointer has moved left of where
                        // the drag began.
                        int delta = initialFrame - clicked.Frame;
                        OnDragging(delta, false);
                    }
                    break;
                case TimelinePanelDragType.Progress:
                    if (clicked) {
                        // Subtracting the press offset keeps the same distance between the pointer
                        // and the reported frame. Example: with offset 10 and the pointer at 600,
                        // the absolute frame is 590.
                        OnDragging(clicked.Frame - dragOffset, true);
                    }
                    break;
            }
        }

        public void Stop(MouseEventArgs e) {
            // && binds tighter than ||. A gesture counts as a drag if a target was held for over
            // 250 ms, or if a selection drag moved more than 5 frames.
            bool dragEnough = Target != TimelinePanelTarget.None && TotalMilliseconds > 250 || IsDragging && Math.Abs(Delta) > 5;
            if (e.Button != MouseButtons.Left) {
                Stop();
                // Non-left buttons never commit a selection; a short right press is reported as a
                // click.
                if (e.Button == MouseButtons.Right && !dragEnough) OnClicked(e);
                return;
            }

            if ((Target != TimelinePanelTarget.None && IsDragging) && dragEnough) {
                // Start and End must be read before Stop, which resets the frames they derive
                // from.
                panel.Selection.Start = Start;
                panel.Selection.End = End;
            } else {
                panel.Selection.Clear();
                OnClicked(e);
            }
            Stop();
        }

        public void Stop() {
            Target = TimelinePanelTarget.None;
            initialFrame = currentFrame = -1;
            OnStopDragging();
        }

        protected virtual void OnBeginDragging() {
            BeginDragging?.Invoke(Type);
        }

        protected virtual void OnDragging(int frames, bool absolute) {
            Dragging?.Invoke(frames, absolute);
        }

        protected virtual void OnStopDragging() {
            StopDragging?.Invoke();
        }

        protected virtual void OnClicked(MouseEventArgs e) {
            Clicked?.Invoke(this, e);
        }
    }
}
