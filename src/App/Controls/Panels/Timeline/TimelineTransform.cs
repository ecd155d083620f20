/*
 * Maps frames to x positions for one timeline band. Apply moves the origin to the band and, when
 * scrolling, puts the current frame (Scroll = CurrentFrame × PixelsPerFrame) at mid-width,
 * clipping one pixel beyond the band. GetClickedFrame reuses the rect from the last Apply.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PelreLia.App.Controls.Panels.Timeline {
	internal sealed class TimelineTransform {
		private readonly TimelinePanel panel;
		private readonly TimelinePanelLayout layout;
		private readonly Matrix transform;
		private RectangleF rect;

		internal float Scroll => panel.CurrentFrame * layout.PixelsPerFrame;

		public TimelineTransform(TimelinePanel panel, TimelinePanelLayout layout) {
			this.panel = panel;
			this.layout = layout;

			transform = new Matrix();
		}

		public void Apply(Graphics g, RectangleF rect, bool scroll = true) {
			this.rect = rect;

			transform.Reset();
			transform.Translate(this.rect.X, this.rect.Y);
			if(scroll) {
				transform.Translate(rect.HalfWidth() - Scroll, 0);
			}

			g.ResetTransform();
			g.SetClipInflated(rect, 1, 1);
			g.Transform = transform;
		}

		public void Release(Graphics g) {
			g.ResetClip();
			g.ResetTransform();
		}

		public int GetClickedFrame(PointF clickedPos) {
			// E.g. a 600 px band showing 300 frames, CurrentFrame 1000, and a click 100 px right
			// of centre gives 1000 + 100 × 0.5 = 1050, truncated toward zero.
			var relativeX = clickedPos.X - rect.X - rect.Width / 2;
			var framesPerPixel = panel.DisplayFrames / rect.Width;
			return (int) (panel.CurrentFrame + relativeX * framesPerPixel);
		}
	}
}
