/*
 * Draws an interactive diagram of timecode routing on a 60×20 logical grid: three source boxes
 * (Internal, System, media-player playhead), a generator, an output switch, an output device, and
 * connecting lines, a bypass loop and arrowheads. Each property setter repaints only when its
 * value changes. OnPaint derives OutputEnabled and picks a pen and brush for each element from
 * Source, Playing, TimecodeOutput, TimecodeOffset, OutputDevice.Active and the hovered point.
 * Mouse moves store the pointer and repaint for hover. A left-button release hit-tests the same
 * grid boxes and raises SourceClicked or OutputSwitchClicked, leaving the owner to set Source and
 * the other state, which then repaints.
 */
using PelreLia.App.Audio;
using PelreLia.App.Model;
using PelreLia.LTC;
using PelreLia.Util;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PelreLia.App.Controls.Panels.Timecode
{
    public class TimecodeSourceSelector : Control, IHighlightControl
    {
        private Color highlightColour = Color.Yellow;
        public Color HighlightColour
        {
            get => highlightColour;
            set
            {
                // The left operand reads the old value before the assignment runs, so this
                // compares old with new and calls Invalidate only on a real change; the other
                // setters below use the same pattern.
                if (highlightColour != (highlightColour = value))
                {
                    Invalidate();
                }
            }
        }

        private Color focusColour = Color.White;
        public Color FocusColour
        {
            get => focusColour;
            set
            {
                if (focusColour != (focusColour = value))
                {
                    Invalidate();
                }
            }
        }

        private string mediaPlayerName = "Media Player";
        public string MediaPlayerName
        {
            get => mediaPlayerName;
            set
            {
                if (mediaPlayerName != (mediaPlayerName = value))
                {
                    Invalidate();
                }
            }
        }

        private TimecodeSource source = TimecodeSource.Internal;
        public TimecodeSource Source
        {
            get => source;
            set
            {
                if (source != (source = value))
                {
                    Invalidate();
                }
            }
        }

        private TimecodeOutput timecodeOutput = TimecodeOutput.Always;
        public TimecodeOutput TimecodeOutput
        {
            get => timecodeOutput;
            set
            {
                if (timecodeOutput != (timecodeOutput = value))
                {
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Typed as TimecodeOutput; painting checks it for WhenPlaying to draw the
        /// playhead-to-selector line and uses its BlendIcon text inside the offset box.
        /// </summary>
        private TimecodeOutput timecodeOffset = TimecodeOutput.Disabled;
        public TimecodeOutput TimecodeOffset
        {
            get => timecodeOffset;
            set
            {
                if (timecodeOffset != (timecodeOffset = value))
                {
                    Invalidate();
                }
            }
        }

        private bool playing = false;
        public bool Playing
        {
            get => playing;
            set
            {
                if (playing != (playing = value))
                {
                    Invalidate();
                }
            }
        }

        private bool overrun = false;
        public bool Overrun
        {
            get => overrun;
            set
            {
                if (overrun != (overrun = value))
                {
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// OnPaint reads Active and Type from this without a null check, so it has to be set before
        /// the control first paints.
        /// </summary>
        internal AudioDevice OutputDevice { get; set; }

        /// <summary>
        /// Set only inside OnPaint, so it reflects the state as of the most recent paint, not the
        /// latest property change.
        /// </summary>
        public bool OutputEnabled { get; private set; } = false;

        /// <summary>
        /// Splits the client area into 60 columns by 20 rows; for example, 600×200 pixels gives
        /// 10×10 cells, and other sizes give cells that are not square.
        /// </summary>
        private SizeF GridCellSize => new SizeF(ClientSize.Width / 60f, ClientSize.Height / 20f);

        public event Action<TimecodeSource> SourceClicked;

        public event Action OutputSwitchClicked;

        /// <summary>
        /// Last pointer position in client pixels, used only for hover styling; it starts at (0,0),
        /// which lies outside every box because they all start at grid column 1 or later.
        /// </summary>
        private Point mouse;

        public TimecodeSourceSelector()
        {
            // Painting is done entirely in OnPaint with double buffering, because every mouse move
            // invalidates the whole control; ResizeRedraw keeps the grid scaled to the new size.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // True for any source other than PlayHead.
            var playbackSource = Source != TimecodeSource.PlayHead;

            var outputEnabled =
                TimecodeOutput == TimecodeOutput.Always ||
                (TimecodeOutput == TimecodeOutput.WhenPlaying && Playing);

            // Any non-PlayHead source also forces this on, so it can differ from the local flag:
            // Source=Internal, TimecodeOutput=WhenPlaying, Playing=false gives local false but
            // OutputEnabled true.
            OutputEnabled = outputEnabled || playbackSource;

            var g = e.Graphics;

            var grid = GridCellSize; // 60 * 20
            // The smaller cell side sets the corner radius and the font size (1.5 cells in
            // pixels); 10×10 cells give a 15px font.
            var cell = Math.Min(grid.Width, grid.Height);

            var font = new Font(Font.FontFamily, cell * 1.5f, FontStyle.Regular, GraphicsUnit.Pixel);

            // Each layout box is stored in grid units and scaled to pixels here for the current
            // size.
            var rInternal = Rectangles.InternalSource.ToGrid(grid);
            var rSystem = Rectangles.SystemSource.ToGrid(grid);
            var rOffset = Rectangles.Offset.ToGrid(grid);
            var rPlayhead = Rectangles.PlayHeadSource.ToGrid(grid);
            var rGenerator = Rectangles.Generator.ToGrid(grid);
            var rSwitch = Rectangles.Switch.ToGrid(grid);
            var rOutput = Rectangles.OutputDevice.ToGrid(grid);
            var rHdSource = Rectangles.PlayHeadTitle.ToGrid(grid);
            var rHdTime = Rectangles.PlayHeadTime.ToGrid(grid);
            var rHdState = Rectangles.PlayHeadState.ToGrid(grid);

            var normalPen = new Pen(ForeColor, 1);
            var normalBrush = new SolidBrush(ForeColor);

            var highlightPen = new Pen(HighlightColour, 1);
            var highlightBrush = new SolidBrush(HighlightColour);

            var hoverPen = new Pen(ForeColor, 2);

            // The selected source is highlighted; an unselected box gets the 2px hover pen while
            // the pointer is inside it, otherwise the normal pen.
            var pInternal = Source == TimecodeSource.Internal
                ? highlightPen
                : (rInternal.Contains(mouse)
                    ? hoverPen
                    : normalPen);

            // Brushes colour text and arrowheads and follow selection only; hover never changes
            // them.
            var bInternal = source == TimecodeSource.Internal
                ? highlightBrush
                : normalBrush;

            var pSystem = Source == TimecodeSource.System
                ? highlightPen
                : (rSystem.Contains(mouse)
                    ? hoverPen
                    : normalPen);

            var bSystem = source == TimecodeSource.System
                ? highlightBrush
                : normalBrush;

            // The offset path counts as active only when the playhead is the source.
            var pOffset = source == TimecodeSource.PlayHead
                ? highlightPen
                : normalPen;

            var bOffset = source == TimecodeSource.PlayHead
                ? highlightBrush
                : normalBrush;

            // Hover feedback on the playhead box appears only while another source is selected;
            // when PlayHead is selected this is pOffset, which is then the highlight pen.
            var pPlayhead = playbackSource && rPlayhead.Contains(mouse)
                ? hoverPen
                : pOffset;

            var bPlayhead = source == TimecodeSource.PlayHead
                ? highlightBrush
                : normalBrush;

            // Highlighted only when both hold: the source is PlayHead (so pOffset is highlight)
            // and OutputEnabled, which for PlayHead equals the switch state.
            var pOutput = OutputEnabled
                ? pOffset
                : normalPen;

            var bOutput = OutputEnabled
                ? bOffset
                : normalBrush;

            var pWhenPlaying = Playing
                ? highlightPen
                : normalPen;

            var bWhenPlaying = Playing
                ? highlightBrush
                : normalBrush;

            // The live style follows OutputEnabled, including the case where a non-PlayHead source
            // forces it on.
            var pLive = OutputEnabled
                ? highlightPen
                : normalPen;

            var bLive = OutputEnabled
                ? highlightBrush
                : normalBrush;

            // The device box and its incoming arrow stay normal while the device is inactive, even
            // if output is enabled.
            var pAes = OutputDevice.Active
                ? pLive
                : normalPen;

            var bAes = OutputDevice.Active
                ? bLive
                : normalBrush;

            // The bypass loop lights up exactly when a non-PlayHead source forces OutputEnabled
            // on.
            var pBypass = playbackSource
                ? highlightPen
                : normalPen;

            // Uses the local switch state, not OutputEnabled. Hovered: a 2px highlight pen if
            // enabled, else the hover pen. Not hovered: pLive if enabled, else normal. When the
            // local flag is true, OutputEnabled is too, so pLive is then always the highlight pen.
            var pSwitch = rSwitch.Contains(mouse)
                ? (outputEnabled
                    ? new Pen(HighlightColour, 2)
                    : hoverPen
                )
                : (outputEnabled
                    ? pLive
                    : normalPen
                );

            var bSwitch = outputEnabled
                ? bLive
                : normalBrush;

            g.DrawRoundedRectangle(pInternal, rInternal, cell);
            g.DrawRoundedRectangle(pSystem, rSystem, cell);
            g.DrawRoundedRectangle(pPlayhead, rPlayhead, cell);
            // The generator box, its output line and its arrow always use the highlight pen or
            // brush.
            g.DrawRoundedRectangle(highlightPen, rGenerator, cell);
            g.DrawRoundedRectangle(pSwitch, rSwitch, cell);
            g.DrawRoundedRectangle(pAes, rOutput, cell);
            g.DrawRoundedRectangle(pOffset, rOffset, cell);

            // Three partial rounded rectangles, each drawing only the sides named, form a path
            // from the generator's right edge (34,6) up over the switch (columns 37–41) and down
            // into the output box at (44,6).
            g.DrawRoundedRectangle(pBypass, Lines.ByPassInput.ToGrid(grid), cell, Sides.Right | Sides.Bottom);
            g.DrawRoundedRectangle(pBypass, Lines.ByPassLoop.ToGrid(grid), cell, Sides.Left | Sides.Top | Sides.Right);
            g.DrawRoundedRectangle(pBypass, Lines.ByPassOutput.ToGrid(grid), cell, Sides.Left | Sides.Bottom);

            g.DrawLine(pInternal, Lines.InternalToGenerator.ToGrid(grid));
            g.DrawLine(pSystem, Lines.SystemToGenerator.ToGrid(grid));
            g.DrawLine(highlightPen, Lines.GeneratorToSwitch.ToGrid(grid));
            g.DrawLine(pSwitch, Lines.SwitchToOutput.ToGrid(grid));
            g.DrawLine(pOffset, Lines.OffsetToGenerator.ToGrid(grid));
            // Radius 0 gives a square elbow from the playhead box to the underside of the offset
            // box.
            g.DrawRoundedRectangle(pOffset, Lines.PlayHeadToOffset.ToGrid(grid), 0, Sides.Right | Sides.Bottom);
            g.DrawLine(pOutput, Lines.OffsetToSelector1.ToGrid(grid));
            g.DrawRoundedRectangle(pOutput, Lines.OffsetToSelector2.ToGrid(grid), cell, Sides.Left | Sides.Top | Sides.Right);
            g.DrawLine(pOutput, Lines.OffsetToSelector3.ToGrid(grid));
            g.DrawRoundedRectangle(pWhenPlaying, Lines.PlayHeadToSwitch.ToGrid(grid), cell, Sides.Right | Sides.Bottom);

            // The direct playhead-to-selector line and arrow appear only when TimecodeOffset is
            // WhenPlaying.
            if (TimecodeOffset == TimecodeOutput.WhenPlaying)
            {
                g.DrawLine(pWhenPlaying, Lines.PlayHeadToSelector.ToGrid(grid));
                g.DrawArrowHead(bWhenPlaying, Arrows.PlayHeadToSelector.ToGrid(grid), Sides.Right);
            }

            // The Sides argument gives the direction each arrowhead points.
            g.DrawArrowHead(bInternal, Arrows.InternalToGenerator.ToGrid(grid), Sides.Right);
            g.DrawArrowHead(bSystem, Arrows.SystemToGenerator.ToGrid(grid), Sides.Right);
            g.DrawArrowHead(highlightBrush, Arrows.GeneratorToSwitch.ToGrid(grid), Sides.Right);
            g.DrawArrowHead(bAes, Arrows.SwitchToOutput.ToGrid(grid), Sides.Right);
            g.DrawArrowHead(bWhenPlaying, Arrows.PlayHeadToSwitch.ToGrid(grid), Sides.Top);
            g.DrawArrowHead(bOffset, Arrows.PlayHeadToOffset.ToGrid(grid), Sides.Top);
            g.DrawArrowHead(bOffset, Arrows.OffsetToGenerator.ToGrid(grid), Sides.Top);
            g.DrawArrowHead(bOutput, Arrows.OffsetToSelector.ToGrid(grid), Sides.Left);

            // The leading space pads the label away from the box's left edge.
            g.DrawString(" Internal", font, bInternal, rInternal, StringFormats.LEFT_BOX);
            g.DrawString(" System", font, bSystem, rSystem, StringFormats.LEFT_BOX);
            g.DrawString(" " + MediaPlayerName, font, bPlayhead, rHdSource, StringFormats.LEFT_BOX);
            g.DrawString("Timecode\nGenerator", font, highlightBrush, rGenerator, StringFormats.CENTER_BOX);
            g.DrawString(TimecodeOutput.ShortName(), font, bSwitch, rSwitch, StringFormats.CENTER_BOX);
            g.DrawString(OutputDevice.Type, font, bAes, rOutput, StringFormats.CENTER_BOX);

            // rOffset is a local struct copy already in pixels, so this shifts only the icon text
            // by one pixel, not the drawn box.
            rOffset.X += 1;
            g.DrawString(TimecodeOffset.BlendIcon(), font, bPlayhead, rOffset, StringFormats.CENTER_BOX);

            g.DrawString("00:00", font, bPlayhead, rHdTime, StringFormats.RIGHT_BOX);
            // The time text is fixed; the state reads "OVER" while Overrun is set and "Run"
            // otherwise.
            g.DrawString(Overrun ? "OVER" : "Run", font, bWhenPlaying, rHdState, StringFormats.RIGHT_BOX);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Repaints on every move so hover styling follows the pointer.
            mouse = e.Location;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            // Hit-testing uses the same grid scaling as painting, so clicks match the drawn boxes;
            // the source boxes do not overlap, and the first match returns.
            var grid = GridCellSize; // 60 * 20

            if (Rectangles.InternalSource.ToGrid(grid).Contains(e.Location))
            {
                // Raising the event does not change Source; a listener has to set it. Clicking the
                // already selected source still raises the event.
                OnSourceClicked(TimecodeSource.Internal);
                return;
            }

            if (Rectangles.SystemSource.ToGrid(grid).Contains(e.Location))
            {
                OnSourceClicked(TimecodeSource.System);
                return;
            }

            if (Rectangles.PlayHeadSource.ToGrid(grid).Contains(e.Location))
            {
                OnSourceClicked(TimecodeSource.PlayHead);
                return;
            }

            if (Rectangles.Switch.ToGrid(grid).Contains(e.Location))
            {
                OnOutputSwitchClicked();
            }
        }

        /// <summary>
        /// Virtual so subclasses can intercept clicks; the null-conditional call does nothing when
        /// there are no subscribers.
        /// </summary>
        protected virtual void OnSourceClicked(TimecodeSource obj)
        {
            SourceClicked?.Invoke(obj);
        }

        protected virtual void OnOutputSwitchClicked()
        {
            OutputSwitchClicked?.Invoke();
        }

        /// <summary>
        /// Boxes in grid units (x, y, width, height) on the 60×20 grid; for example, Switch
        /// (37,4,4,4) on a 600×200 control becomes (370,40,40,40) pixels.
        /// </summary>
        private static class Rectangles
        {
            internal static readonly Rectangle InternalSource = new Rectangle(1, 1, 15, 4);
            internal static readonly Rectangle SystemSource = new Rectangle(1, 6, 15, 4);
            internal static readonly Rectangle PlayHeadSource = new Rectangle(1, 11, 15, 8);
            internal static readonly Rectangle Generator = new Rectangle(19, 1, 15, 9);
            internal static readonly Rectangle Switch = new Rectangle(37, 4, 4, 4);
            internal static readonly Rectangle OutputDevice = new Rectangle(44, 4, 15, 4);
            internal static readonly Rectangle PlayHeadTitle = new Rectangle(1, 12, 15, 2);
            internal static readonly Rectangle PlayHeadTime = new Rectangle(9, 14, 6, 2);
            internal static readonly Rectangle PlayHeadState = new Rectangle(9, 16, 6, 2);
            internal static readonly Rectangle Offset = new Rectangle(25, 12, 2, 2);
        }

        /// <summary>
        /// Connector geometry in grid units. Entries typed as Rectangle are drawn as partial
        /// rounded rectangles to form elbows, and a negative height extends upward:
        /// PlayHeadToSwitch spans x 16–39 and y 17 up to 8, from the playhead box's right edge to
        /// the switch's bottom edge (rows 4–8, centre column 39).
        /// </summary>
        private static class Lines
        {
            internal static readonly Line InternalToGenerator = new Line(16, 3, 19, 3);
            internal static readonly Line SystemToGenerator = new Line(16, 8, 19, 8);
            internal static readonly Line GeneratorToSwitch = new Line(34, 6, 37, 6);
            internal static readonly Line SwitchToOutput = new Line(41, 6, 44, 6);
            internal static readonly Rectangle PlayHeadToSwitch = new Rectangle(16, 17, 23, -9);
            internal static readonly Rectangle PlayHeadToOffset = new Rectangle(16, 15, 10, -1);
            internal static readonly Line PlayHeadToSelector = new Line(38, 17, 45, 17);

            internal static readonly Rectangle ByPassInput = new Rectangle(34, 6, 2, -2);
            internal static readonly Rectangle ByPassLoop = new Rectangle(36, 2, 6, 2);
            internal static readonly Rectangle ByPassOutput = new Rectangle(42, 4, 2, 2);

            internal static readonly Line OffsetToSelector1 = new Line(27, 13, 38, 13);
            internal static readonly Rectangle OffsetToSelector2 = new Rectangle(38, 13, 2, -1);
            internal static readonly Line OffsetToSelector3 = new Line(40, 13, 47, 13);
            internal static readonly Line OffsetToGenerator = new Line(26, 12, 26, 10);
        }

        /// <summary>
        /// Bounding boxes of arrowheads placed at line ends; for example, InternalToGenerator
        /// (18,2,1,2) ends at column 19, the generator's left edge, and spans rows 2–4 around the
        /// line at row 3.
        /// </summary>
        private static class Arrows
        {
            internal static readonly Rectangle InternalToGenerator = new Rectangle(18, 2, 1, 2);
            internal static readonly Rectangle SystemToGenerator = new Rectangle(18, 7, 1, 2);
            internal static readonly Rectangle GeneratorToSwitch = new Rectangle(36, 5, 1, 2);
            internal static readonly Rectangle SwitchToOutput = new Rectangle(43, 5, 1, 2);
            internal static readonly Rectangle PlayHeadToSwitch = new Rectangle(38, 8, 2, 1);
            internal static readonly Rectangle PlayHeadToOffset = new Rectangle(25, 14, 2, 1);
            internal static readonly Rectangle OffsetToGenerator = new Rectangle(25, 10, 2, 1);
            internal static readonly Rectangle OffsetToSelector = new Rectangle(27, 12, 1, 2);
            internal static readonly Rectangle PlayHeadToSelector = new Rectangle(44, 16, 1, 2);
        }
    }

    internal static class TimecodeSourceSelectorExtensions
    {
        /// <summary>
        /// Scales grid units to pixels: x and width by cell width, y and height by cell height;
        /// with 10×10 cells, (1,11,15,8) becomes (10,110,150,80), and negative sizes stay negative.
        /// </summary>
        public static RectangleF ToGrid(this Rectangle rect, SizeF grid)
        {
            return new RectangleF
            {
                X = rect.X * grid.Width,
                Y = rect.Y * grid.Height,
                Width = rect.Width * grid.Width,
                Height = rect.Height * grid.Height,
            };
        }

        /// <summary>
        /// Scales a grid point to pixels by the same cell width and height.
        /// </summary>
        public static PointF ToGrid(this Point point, SizeF grid)
        {
            return new PointF(point.X * grid.Width, point.Y * grid.Height);
        }
    }
}
