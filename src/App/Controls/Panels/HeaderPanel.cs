/*
 * A title bar panel with a centred caption, two number spinners for an hour and minute offset on
 * the left, and a permission indicator on the right. HandleResize lays the three child controls
 * out and sets the font from the panel's height. OnPaint fills the background and draws the
 * caption. Either spinner changing raises TimeOffsetChanged, and a right mouse release raises
 * RightClicked. Start and OnTick are passed on to the children.
 */
using PelreLia.App.Net;
using System;
using System.Drawing;
using System.Windows.Forms;
using PelreLia.Util;

namespace PelreLia.App.Controls.Panels
{
    public class HeaderPanel : Panel, IPanel, ITickable
    {
        public event Action TimeOffsetChanged;
        public event EventHandler RightClicked;

        public NumberSpinner nsHourOffset { get; private set; }
        public NumberSpinner nsMinuteOffset { get; private set; }

        /// <summary>
        /// Both offsets live only in the spinners, so reading one always returns the spinner's
        /// current value.
        /// </summary>
        public int HourOffset { get { return nsHourOffset.Value; } set { nsHourOffset.Value = value; } }
        public int MinuteOffset { get { return nsMinuteOffset.Value; } set { nsMinuteOffset.Value = value; } }

        public override System.Drawing.Font Font {
            get {
                return base.Font;
            }
            // The font is pushed into both spinners, so the font that HandleResize sets also
            // rescales the spinner text.
            set {
                nsHourOffset.Font = value;
                nsMinuteOffset.Font = value;

                base.Font = value;
            }
        }

        bool editing = false;
        public bool Editing
        {
            get { return editing; }
            set
            {
                // The left operand reads the old value before the assignment runs, so Invalidate
                // fires only when the flag actually changes.
                if (editing != (editing = value))
                    Invalidate();
            }
        }

        bool marking = false;
        public bool Marking
        {
            get { return marking; }
            set
            {
                // The children get the new state on every set, even when it is unchanged; only the
                // repaint depends on a change.
                nsHourOffset.Editing = value;
                nsMinuteOffset.Editing = value;
                nsHourOffset.Invert = value;
                nsMinuteOffset.Invert = value;
                pnlPermissions.Invert = value;

                if (marking != (marking = value))
                    Invalidate();
            }
        }

        string title = null;
        public string Title
        {
            // Falls back to the control's Text when no title has been set.
            get { return title ?? Text; }
            set {
                // Empty or whitespace input is stored as null, so the getter falls back to Text
                // instead of showing a blank caption.
                string value2 = string.IsNullOrWhiteSpace(value) ? null : value;

                if (title != (title = value2))
                    Invalidate();
            }
        }

        PermissionIndicatorPanel pnlPermissions;
        public HeaderPanel()
        {
            InitializeComponent();
        }

        void InitializeComponent()
        {
            SuspendLayout();

            nsHourOffset = new NumberSpinner(1, 24)
            {
                BackColor = System.Drawing.Color.Transparent,
                Name = "nsHourOffset",
                Size = new System.Drawing.Size(32, 32),
                TabIndex = 2,
                Text = "Hours",
            };
            nsHourOffset.ValueChanged += HandleTimeOffsetChanged;

            nsMinuteOffset = new NumberSpinner(10, 60)
            {
                BackColor = System.Drawing.Color.Transparent,
                Name = "nsMinuteOffset",
                Size = new System.Drawing.Size(32, 32),
                TabIndex = 3,
                Text = "Minutes",
            };
            nsMinuteOffset.ValueChanged += HandleTimeOffsetChanged;


            pnlPermissions = new PermissionIndicatorPanel {
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right,
                Name = "pnlPermissions"
            };

            Resize += HandleResize;
            MouseUp += HandleMouseUp;

            Controls.Add(nsHourOffset);
            Controls.Add(nsMinuteOffset);
            Controls.Add(pnlPermissions);

            ResumeLayout(false);
        }

        public void Start(Core core)
        {
            pnlPermissions.Start(core);
        }

        public void OnTick()
        {
            nsHourOffset.OnTick();
            nsMinuteOffset.OnTick();
            pnlPermissions.OnTick();
        }

        private void HandleMouseUp(object sender, MouseEventArgs e)
        {
            // Only the right button is handled; other buttons do nothing.
            switch (e.Button)
            {
                case MouseButtons.Right:
                    OnRightClicked();
                    break;
            }
        }

        /// <summary>
        /// Both spinners share this handler, and the sender and value are dropped, so listeners
        /// read HourOffset and MinuteOffset themselves.
        /// </summary>
        void HandleTimeOffsetChanged(NumberSpinner sender, int offset)
        {
            TimeOffsetChanged?.Invoke();
        }

        private void HandleResize(object sender, EventArgs e)
        {
            // The font is 60% of the height, capped at 40 px. For a 500×50 client: size 30,
            // caption 400 wide, sideWidth 50, each spinner 25 wide at x 0 and 25, then sideWidth
            // 33 puts the permissions panel at x 465, y 4, size 33×42.
            float size = Math.Min(ClientSize.Height * 0.6f, 40.0f);

            // A client area that is near zero in height, as when minimised, would give an unusable
            // font size, so layout is skipped.
            if (size < 0.1f)
                return;

            int textContainerWidth = (int)(ClientSize.Width * 0.8);
            int sideWidth = (ClientSize.Width - textContainerWidth) / 2;

            Font = new Font(Font.FontFamily, size, GraphicsUnit.Pixel);

            nsHourOffset.Location = new System.Drawing.Point(0, 0);
            nsHourOffset.Size = new System.Drawing.Size(sideWidth / 2, ClientSize.Height);

            nsMinuteOffset.Location = new System.Drawing.Point(sideWidth / 2, 0);
            nsMinuteOffset.Size = new System.Drawing.Size(sideWidth / 2, ClientSize.Height);

            // The permissions panel takes two thirds of the side strip and sits 2 px in from the
            // right edge.
            sideWidth = sideWidth * 2 / 3;

            pnlPermissions.Location = new System.Drawing.Point(ClientSize.Width - sideWidth - 2, 4);
            pnlPermissions.Size = new Size(sideWidth, ClientSize.Height - 8);

            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            RectangleF rect = ClientRectangle;
            // When Marking is set, the foreground and background colours swap for both the fill
            // and the caption text.
            Brush backBrush = new SolidBrush(Marking ? ForeColor : BackColor);
            Brush backBrush2 = new SolidBrush(Marking ? BackColor : ForeColor);

            e.Graphics.FillRectangle(backBrush, rect);

            Pen pen = new System.Drawing.Pen(ForeColor, 1.0f);
            e.Graphics.DrawLine(pen, rect.Left, rect.Top, rect.Right, rect.Top);
            e.Graphics.DrawLine(pen, rect.Left, rect.Bottom - 1, rect.Right, rect.Bottom - 1);

            // The caption spans the middle 80% of the width, matching textContainerWidth in
            // HandleResize, so it stays clear of the side controls.
            RectangleF captionRect = new RectangleF(rect.Width * 0.1f, 0, rect.Width * 0.8f, rect.Height);
            e.Graphics.DrawString(Title, Font, backBrush2, captionRect, StringFormats.CENTER_BOX);
            nsHourOffset.FieldColour = BackColor;
            nsMinuteOffset.FieldColour = BackColor;
        }

        protected virtual void OnRightClicked()
        {
            RightClicked?.Invoke(this, EventArgs.Empty);
        }

        string ITickable.Name => Name;
    }
}
