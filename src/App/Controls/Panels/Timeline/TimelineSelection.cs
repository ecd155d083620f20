/*
 * Holds a frame range in which -1 marks an unset end, clamps End on read to TotalFrames, and
 * raises Changed when a value changes or Cleared when a valid selection is cleared. Range converts
 * to and from SelectionRange, with All standing for no selection.
 */
using System;

namespace PelreLia.App.Controls.Panels.Timeline
{
    public class TimelineSelection
    {
        private int selectionStart = -1, selectionEnd = -1;
        private int totalFrames;

        public event Action Changed;
        public event Action Cleared;

        public bool IsValid
        {
            get
            {
                // Both ends must be set and End must not precede Start; a zero-length selection is
                // valid.
                return selectionStart > -1
                    && selectionEnd > -1
                    && selectionEnd >= selectionStart;
            }
        }

        public int TotalFrames
        {
            get
            {
                return totalFrames;
            }
            set
            {
                totalFrames = value;

                // Changed is raised when the total shrinks below the stored end, because End reads
                // clamp to the new total.
                if (value < selectionEnd)
                {
                    OnChanged();
                }
            }
        }

        public int Start
        {
            get
            {
                return selectionStart;
            }
            set
            {
                // The old value is compared with the new clamped one. Negative input becomes 0, so
                // Start cannot unset the selection.
                if (selectionStart != (selectionStart = Math.Max(0, value)))
                {
                    OnChanged();
                }
            }
        }

        public int End
        {
            get
            {
                // Example: a stored end of 500 with 400 total frames reads as 400.
                return Math.Min(TotalFrames, selectionEnd);
            }
            set
            {
                if (selectionEnd != (selectionEnd = value))
                {
                    OnChanged();
                }
            }
        }

        public SelectionRange Range
        {
            get
            {
                if (Start <= -1)
                {
                    return SelectionRange.All;
                }
                else
                {
                    // An unset or earlier end means "to the end". Example: start 100 with end -1
                    // gives 100 to TotalFrames.
                    return new SelectionRange(Start, End > Start ? End : TotalFrames);
                }
            }
            set
            {
                if (value == SelectionRange.All)
                {
                    selectionStart = -1;
                    selectionEnd = -1;
                }
                else
                {
                    selectionStart = value.Start;
                    selectionEnd = value.End;
                }

                // Raised on every assignment, even if nothing changed.
                OnChanged();
            }
        }

        public void Clear()
        {
            if (!IsValid)
                return;

            selectionStart = -1; selectionEnd = -1;

            OnCleared();
        }

        public void Offset(int frames)
        {
            if (!IsValid)
                return;

            // Moves both ends without clamping and without raising Changed.
            selectionStart += frames;
            selectionEnd += frames;
        }

        protected virtual void OnChanged()
        {
            if (Changed != null)
            {
                Changed();
            }
        }

        protected virtual void OnCleared()
        {
            if (Cleared != null)
            {
                Cleared();
            }
        }
    }
}
