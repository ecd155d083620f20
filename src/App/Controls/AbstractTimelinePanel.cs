/*
 * Base panel for timeline views. It holds the current frame, the frame count and the framerate,
 * pushes the count and rate into the shared Timeline, and repaints when any of these or the cue or
 * highlight choice changes. On each paint it builds pens and brushes from its colours and hands
 * them to the subclass's abstract OnPaint. Start must run first to attach the core's Timeline;
 * until then the panel works on Timeline.DUMMY. Subclasses raise TimelineSeek and
 * TimelineSectionClicked through the protected helpers and react to edit mode in BeginEditing and
 * EndEditing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PelreLia;
using PelreLia.App.Controls.Panels;
using PelreLia.App.Model;

namespace PelreLia.App.Controls
{
	public abstract class AbstractTimelinePanel : Panel, ISeekableTimeline
	{
		private Timeline timeline = Timeline.DUMMY;
		private bool editing;
		private int currentFrame;
		private int totalFrames;
        private int framerate;

		private CueType cueType;
		private HighlightType highlight;

		public event Action<int> TimelineSeek;
		public event Action<int> TimelineSectionClicked;

		public bool Editing
		{
			get => editing;
            // BeginEditing or EndEditing runs only on a real transition, and before the field is
            // updated, so the hooks still see the old Editing value; setting the same value twice
            // calls neither.
            set
			{
				if (!editing & value)
                {
					BeginEditing();
                }
				else if (editing && !value)
                {
					EndEditing();
                }
				editing = value;
			}
		}

		public bool Marking { get; set; }

		public int CurrentFrame
		{
			get => currentFrame;
			set
			{
				// The left operand is read before the assignment runs, so this compares the old
				// value with the new one and notifies only when they differ.
				if (currentFrame != (currentFrame = value))
				{
					OnCurrentFrameChanged(value);
				}
			}
		}

        public int Framerate
        {
            get => framerate <= 0 ? Core.Framerate : framerate;
            set {
                if (framerate != (framerate = value))
                {
                    OnFramesChanged();
                }
            }
        }

		public int TotalFrames
		{
			get => totalFrames;
			set
			{
				if (totalFrames != (totalFrames = value))
				{
					OnFramesChanged();
				}
			}
		}

		public Timeline Timeline => timeline;
		
		/// <summary>
		/// Returns the Frame of the last cue, in enumeration order, that lies before CurrentFrame,
		/// or 0 when there is none; with cues 10, 20 and 30 and CurrentFrame 25 it gives 20.
		/// </summary>
		public int PreviousCue
		{
			get
			{
				var prev = 0;
				foreach (var te in Timeline)
				{
					if (te.Frame < CurrentFrame)
					{
						prev = te.Frame;
					}
				}
				return prev;
			}
		}

		/// <summary>
		/// A cue on the very next frame is skipped: with CurrentFrame 9 and cues 10 and 15 this
		/// returns 15. Returns -1 when no cue qualifies.
		/// </summary>
		public int NextCue
		{
			get
			{
                foreach (var te in this.Timeline)
				{
					if (te.Frame > CurrentFrame + 1)
					{
						return te.Frame;
					}
				}
				return -1;
			}
		}

		public CueType CueType
        {
            get => cueType;
            set
			{
				if (cueType != (cueType = value))
				{
					this.Invalidate();
				}
			}
        }

		public HighlightType Highlight
		{
			get => highlight;
            set
			{
				if (highlight != (highlight = value))
				{
					this.Invalidate();
				}
			}
		}

		protected abstract void OnPaint(Graphics g, Brush bgBrush, Pen pen, Brush brush, Pen darkPen, Brush darkBrush);

		internal Color SelectionColour => HighlightColour.WithAlpha(96);

        string ITickable.Name => Name;

        public virtual void Start(Core core)
		{
			// The timeline is attached before Framerate is set, so if the rate changes,
			// OnFramesChanged pushes it into the core's timeline and not into the previous one.
			timeline = core.Timeline;
			Framerate = Core.Framerate;
			Font = new Font("Consolas", 20, FontStyle.Regular, GraphicsUnit.Pixel);
		}
		
		public virtual void OnTick()
        {
        }

		public void Clear()
        {
			Timeline.Clear();
            if(TotalFrames > 0 || CurrentFrame > 0)
            { 
                TotalFrames = 0;
                CurrentFrame = 0;
                Invalidate();
            }
        }

		protected virtual void OnCurrentFrameChanged(int frame)
		{
            Invalidate();
		}

		protected virtual void OnFramesChanged()
		{
            Invalidate();
			if (Timeline != null)
			{
				Timeline.Framerate = Framerate;
				Timeline.TotalFrames = TotalFrames;
			}
        }

		protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Brush bgBrush = new SolidBrush(BackColor);
            Pen pen = new Pen(ForeColor);
            Brush brush = new SolidBrush(ForeColor);
            Color c = ForeColor.WithAlpha(64);
            Pen darkPen = new Pen(c);
            Brush darkBrush = new SolidBrush(c);
            OnPaint(g, bgBrush, pen, brush, darkPen, darkBrush);
        }

        protected void OnTimelineSeek(int frame) => TimelineSeek?.Invoke(frame);

        protected void OnSectionClicked(int frame) => TimelineSectionClicked?.Invoke(frame);

		protected virtual void BeginEditing() { }
		protected virtual void EndEditing() { }

		/// <summary>
		/// Cuts one pixel off the height, then splits it into equal bands stacked downward, each
		/// closed by a line on its right edge. With height 31 and three colours, each band is 10
		/// high, at offsets 0, 10 and 20. An empty list draws only the right edge line.
		/// </summary>
		public static void DrawColours(Graphics g, Pen borderPen, RectangleF rect, IList<Color> colours)
        {
            rect.Height -= 1;
            if (colours.Count < 1)
            {
                g.DrawLine(borderPen, rect.Right, rect.Top, rect.Right, rect.Bottom);
            }
            else
            {
                rect.Height = rect.Height / colours.Count;
                foreach (Color col in colours)
                {
                    g.FillRectangle(new SolidBrush(col), rect);
                    g.DrawLine(borderPen, rect.Right, rect.Top, rect.Right, rect.Bottom);
                    rect.Offset(0, rect.Height);
                }
            }
        }
	}
}
