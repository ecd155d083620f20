/*
 * Interactive test form that draws a Track into a 1600 by 512 bitmap, shown as the form's
 * background, and lets the mouse and keyboard edit it. Every Changed event from the track redraws
 * the bitmap. Each redraw also writes the track to a string, loads that string into a second track
 * seeded with other keyframes, and prints a line when the two strings differ. The handlers turn
 * the cursor's y into a value with 255 - (y - 127), so y 128 gives 254 and y 382 gives 0.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PelreLia.App.Model.Track;
using PelreLia.Util;

namespace PelreLia.App.Model.Track
{
    public partial class TrackTestForm : Form
    {
        private const int FRAMES = 1600;

        private Track track = new Track("Test");
        private Bitmap graph = new Bitmap(FRAMES, 512);

        private KeyFrame dragging;
        private Point pos;

        public TrackTestForm()
        {
            InitializeComponent();

            track.Changed += HandleTrackChanged;

            using (Graphics g = Graphics.FromImage(graph))
            {
                g.Clear(Color.Black);
            }

            RenderTrack();

            BackgroundImage = graph;
        }

        private void HandleTrackChanged(Track track) => RenderTrack();

        private void btnRender_Click(object sender, EventArgs e) => RenderTrack();

        private void RenderTrack()
        {
            using (Graphics g = Graphics.FromImage(graph))
            {
                g.Clear(Color.Black);

                // The two blue lines bound the plot band at y 127 and 384, and ticks every 30
                // frames mark the lower line.
                g.DrawLine(Pens.Blue, 0, 127, FRAMES, 127);
                g.DrawLine(Pens.Blue, 0, 384, FRAMES, 384);
                for (int i = 0; i < FRAMES; i += 30)
                {
                    g.DrawLine(Pens.Blue, i, 384, i, 390);
                }

                // After the shift down by 128, a value v is drawn at 255 - v, so 0 sits at y 383
                // and 255 at y 128. The magenta line marks the track's Length.
                g.TranslateTransform(0, 128);
                g.DrawLine(Pens.Magenta, track.Length, 0, track.Length, 255);
                var prev = 0;
                for (int i = 0; i < FRAMES; i++)
                {
                    // Frames past Length read the track's last value, so the curve stays flat
                    // beyond the magenta marker.
                    var v = track[i];
                    g.DrawLine(Pens.Lime, i - 1, 255 - prev, i, 255 - v);
                    prev = v;
                }
                g.ResetTransform();

                foreach (var kf in track)
                {
                    if (kf == dragging)
                    {
                        g.DrawLine(Pens.Red, kf.Frame, 128, kf.Frame, 383);
                    }
                    // Each marker is a 4-pixel square centred on the keyframe's frame and on 384
                    // minus its value; the keyframe being dragged is yellow and gets a red guide
                    // line.
                    g.FillRectangle(kf == dragging ? Brushes.Yellow : Brushes.Magenta, kf.Frame - 2, 384 - kf.Value - 2, 4, 4);
                    g.DrawLine(Pens.Cyan, kf.Frame, 120, kf.Frame, 128);
                    g.DrawString(kf.Frame.ToString(), Font, Brushes.Cyan, kf.Frame, 90);
                    g.DrawString(kf.Type.ToString().Substring(0, 3), Font, Brushes.Cyan, kf.Frame, 100);
                    g.DrawString(kf.Value.ToString(), Font, Brushes.Cyan, kf.Frame, 110);
                }
            }

            var s = track.ToString();
            Console.WriteLine(">>> " + s);

            var track2 = new Track("foo");
            track2.AddKeyFrame(100, KeyFrameType.Linear, 255);
            track2.AddKeyFrame(200, KeyFrameType.Linear, 0);
            track2.AddKeyFrame(300, KeyFrameType.Linear, 128);
            // The seeded keyframes, one of them at frame 2000, differ from the test track.
            // FromString must therefore remove the ones the string lacks, update shared frames and
            // add the rest before the strings can match.
            track2.AddKeyFrame(2000, KeyFrameType.Pulse, 255, 60);
            track2.FromString(s);
            var s2 = track2.ToString();
            Console.WriteLine("--> " + s2);
            if (s2 != s)
            {
                Console.WriteLine("ERROR: Mismatched!");
            }

            Invalidate();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Acts on the keyframe nearest to frame 700, judged by frame alone.
            track.GetNearestKeyFrame(700).Value += 20;
        }

        private void button2_Click(object sender, EventArgs e)
        {
            track.GetNearestKeyFrame(700).Value -= 20;
        }

        private void TrackTestForm_MouseDown(object sender, MouseEventArgs e)
        {
            // Only a left-button press strictly inside the plot band starts a drag.
            if (e.Y <= 127 || e.Y >= 384 || e.Button != MouseButtons.Left)
            {
                return;
            }

            dragging = track.GetNearestKeyFrame(e.X, 255 - (e.Y - 127));
        }

        private void TrackTestForm_MouseMove(object sender, MouseEventArgs e)
        {
            pos = e.Location;
            if (dragging == null)
            {
                return;
            }

            // The move and the value change run in one transaction, so the track fires Changed
            // once per mouse step and the form redraws once. MoveKeyFrame does nothing when
            // another keyframe already holds the target frame.
            track.BeginTransaction();
            track.MoveKeyFrame(dragging.Frame, e.X.Clamp(0, FRAMES));
            dragging.Value = 255 - (e.Y - 127);
            track.EndTransaction();
        }

        private void TrackTestForm_MouseUp(object sender, MouseEventArgs e)
        {
            dragging = null;
        }

        private void TrackTestForm_KeyUp(object sender, KeyEventArgs e)
        {
            // Keys act only while the last mouse position lies in the plot band, from 128 to 384
            // inclusive.
            if (pos.Y < 128 || pos.Y > 384)
            {
                return;
            }

            if (e.KeyCode == Keys.A)
            {
                track.AddKeyFrame(pos.X, KeyFrameType.Smooth, 255 - (pos.Y - 127));
            }
            else if (e.KeyCode == Keys.E)
            {
                track.Length = pos.X;
            }
            else
            {
                var kf = track.GetNearestKeyFrame(pos.X, 255 - (pos.Y - 127));
                if (kf == null)
                {
                    return;
                }
                if (e.KeyCode == Keys.D)
                {
                    track.RemoveKeyFrame(kf);
                }
                else if (e.KeyCode == Keys.L)
                {
                    kf.Type = KeyFrameType.Linear;
                }
                else if (e.KeyCode == Keys.S)
                {
                    kf.Type = KeyFrameType.Smooth;
                }
                else if (e.KeyCode == Keys.H)
                {
                    kf.Type = KeyFrameType.Hold;
                }
                else if (e.KeyCode == Keys.P)
                {
                    kf.Type = KeyFrameType.Pulse;
                }
                else if (e.KeyCode == Keys.B)
                {
                    kf.Type = KeyFrameType.Bounce;
                }
                else if (e.KeyCode == Keys.PageUp)
                {
                    kf.Pulse += 1;
                }
                else if (e.KeyCode == Keys.PageDown)
                {
                    kf.Pulse -= 1;
                }
            }
        }
    }
}
