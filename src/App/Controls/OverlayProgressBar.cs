/*
 * Draws an outlined bar with a second outline marking a window Core.Framerate frames wide that
 * starts at CurrentFrame; setting either frame count repaints only when it changes.
 */
using PelreLia.Util;
using System.Drawing;
using System.Windows.Forms;

namespace PelreLia.App.Controls
{
	public class OverlayProgressBar : Control
	{
		private int totalFrames;
		private int currentFrame;

		public int TotalFrames
		{
			get { return totalFrames; }
			set
			{
				if(totalFrames != (totalFrames = value)) Invalidate();
			}
		}

		public int CurrentFrame
		{
			get { return currentFrame; }
			set
			{
				if(currentFrame != (currentFrame = value)) Invalidate();
			}
		}

		public OverlayProgressBar()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			var bounds = (RectangleF) ClientRectangle;
			bounds.Inflate(-1, -1);
			var pen = new Pen(ForeColor, 2);
			e.Graphics.DrawRectangle(pen, bounds);

			if(TotalFrames > 0)
			{
				// The scale covers TotalFrames plus one window so that a window at the last frame
				// still fits. At 300 px wide, 120 frames and a Framerate of 30, each frame is 2
				// px, so frame 60 draws at x 120 and is 60 px wide.
				var width = ClientSize.Width / (float) (TotalFrames + Core.Framerate);
				bounds.X = width * CurrentFrame.Clamp(0, totalFrames);
				bounds.Width = width * Core.Framerate;
				e.Graphics.DrawRectangle(pen, bounds);
			}
		}
	}
}
