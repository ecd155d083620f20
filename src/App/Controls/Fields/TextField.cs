/*
 * Implements a single-line editable text field drawn on a parent panel. Text is limited to
 * MaxLength and the caret blinks via OnTick. Draw scrolls the text sideways to keep the caret in
 * view and stores that offset in hScrollPos. GetTextPos uses the offset from the last Draw to turn
 * a mouse x into a caret index. HandleAction edits and moves the caret on key-down, consumes the
 * matching key-ups, and submits and unfocuses on Return, Escape or Cancel. Escape first restores
 * the text captured when focus was gained.
 */
using System.Drawing;
using System.Windows.Forms;
using PelreLia.App.Actions;
using PelreLia.Util;

namespace PelreLia.App.Controls.Fields
{
    internal class TextField : Field
    {
        private string text = "";
        /// <summary>
        /// Subclasses can override this to draw the text in a smaller area than Rect.
        /// </summary>
        protected virtual RectangleF FieldRect => Rect;
        /// <summary>
        /// Captured in OnFocus and restored by Escape in HandleAction.
        /// </summary>
        private string oldText;
        internal virtual RectangleF VisibleRect { get; private set; }
        internal bool AutoSize { get; set; }
        internal int MaxLength { get; set; } = 1024;

        /// <summary>
        /// Any value is clamped to 0..Text.Length and triggers a redraw. For example, End sets
        /// Length+1, which is stored as Length.
        /// </summary>
        internal int CursorPos
        {
            get { return cursorPos; }
            set
            {
                cursorPos = value;

                if (cursorPos > Text.Length)
                    cursorPos = Text.Length;
                else if (cursorPos < 0)
                    cursorPos = 0;

                Invalidate();
            }
        }

        private int cursorTicks = 0;
        private bool cursorState = false;
        private int cursorPos = 0;
        /// <summary>
        /// Pixels by which the text is shifted left. Draw updates it, and it is reset on activation
        /// changes, on resize and whenever Draw finds the field unfocused or the text fitting.
        /// </summary>
        private float hScrollPos = 0;

        public TextField(Panel parent, ActionManager actionManager = null) : base(parent, actionManager)
        {
        }

        internal override Field Accept(FieldValue param)
        {
            base.Accept(param);
            Text = param.Value;

            if (param.Type == FieldValueType.IPAddress)
                MaxLength = 15;

            return this;
        }

        public virtual string Text
        {
            get { return text; }
            set
            {
                // The equality check runs before Sanitise. The caret is clamped even when
                // inactive, but OnChanged and the redraw happen only while Active.
                if (value == text)
                    return;

                text = Sanitise(value);

                if (cursorPos > text.Length)
                    cursorPos = text.Length;

                if (!Active)
                    return;

                OnChanged();
                Invalidate();
            }
        }

        internal override void OnTick()
        {
            base.OnTick();

            bool oldState = cursorState;

            // The counter cycles through 0..39. The caret shows for ticks 0..20 and hides for
            // 21..39, and resetting cursorTicks to 0 after a move makes it visible at once.
            cursorTicks = ++cursorTicks % 40;

            cursorState = cursorTicks < 21;

            if (!Active)
                return;
            // A redraw is requested only when the blink state flips.
            if (cursorState != oldState)
                Invalidate();
        }

        protected override void OnActiveChanged()
        {
            base.OnActiveChanged();
            hScrollPos = 0;
        }

        public override void OnResize()
        {
            base.OnResize();
            hScrollPos = 0;
        }

        protected override void OnFocus()
        {
            base.OnFocus();
            oldText = text;
        }

        internal override void OnMouseDown(int x, int y, MouseButtons buttons)
        {
        }

        protected override void OnMouseMove(int x, int y, MouseButtons buttons)
        {
        }

        protected override void OnMouseUp(int x, int y, MouseButtons buttons)
        {
            // The caret jumps to the character boundary nearest the click and is shown
            // immediately.
            CursorPos = GetTextPos(x);
            cursorTicks = 0;
            Invalidate();
        }

        protected override void OnMouseDrag(int x, int y, MouseButtons buttons)
        {
        }

        protected int GetTextPos(int x)
        {
            // A temporary Graphics from the parent is used only for measuring and is disposed
            // afterwards.
            using (var g = Parent.CreateGraphics())
            {
                return GetTextPos(x, g);
            }
        }

        protected int GetTextPos(int x, Graphics g)
        {
            float textPadding = FieldRect.Height * 0.125f;

            // hScrollPos is added to turn the on-screen x into a position in the unscrolled text.
            return GetTextPos(x + hScrollPos, g, GetTextRect(g, textPadding));
        }

        /// <summary>
        /// Measures prefixes of growing length until one is wider than x, then picks whichever
        /// boundary is nearer. With prefix widths 8 and 16 and x = 13, 13 − 8 = 5 is not less than
        /// 16 − 13 = 3, so index 2 is returned. A click right of the box returns MaxLength, which
        /// CursorPos clamps to Text.Length.
        /// </summary>
        private int GetTextPos(float x, Graphics g, RectangleF rect)
        {
            if (x < rect.X)
                return 0;

            if (x > rect.Right)
                return MaxLength;

            x -= rect.X;
            SizeF lastSize = SizeF.Empty;

            for (int i = 1; i < Text.Length; i += 1)
            {
                var size = g.MeasureString(
                    Text.Substring(0, i),
                    Font,
                    rect.Location,
                    StringFormats.LEFT_BOX
                );

                if (size.Width > x)
                {
                    if (x - lastSize.Width < size.Width - x)
                        return i - 1;
                    else
                        return i;
                }

                lastSize = size;
            }

            return Text.Length;
        }

        public override FocusResult HandleAction(IActionContext context, IActionSource source, KeyEventArgs e, ActionState state)
        {
            // A disabled field passes every key on with CancelPass.
            if (!Enabled)
                return FocusResult.CancelPass;

            if (state == ActionState.Cancel || e.KeyCode == Keys.Escape || e.KeyCode == Keys.Return)
            {
                if (e.KeyCode == Keys.Escape)
                {
                    // Assigning the field directly bypasses the Text setter, so the restore raises
                    // no OnChanged and is not sanitised.
                    text = oldText;

                    if (cursorPos > text.Length)
                        cursorPos = text.Length;
                }

                OnSubmit();
                IsFocused = false;
                Invalidate();

                // A key-down is consumed. A key-up or a Cancel state also tells the caller to
                // cancel focus.
                return state != ActionState.KeyDown ? FocusResult.CancelConsume : FocusResult.Consume;
            }

            // Releases of keys handled on key-down are swallowed. Releasing any other key submits
            // the field and passes the key on.
            if (state == ActionState.KeyUp)
            {
                if (e.KeyCode == Keys.Left ||
                    e.KeyCode == Keys.Right ||
                    e.KeyCode == Keys.Home ||
                    e.KeyCode == Keys.End ||
                    e.KeyCode == Keys.Delete ||
                    e.KeyCode == Keys.Back ||
                    e.KeyCode == Keys.ShiftKey ||
                    e.KeyCode == Keys.Alt ||
                    e.KeyCode == Keys.ControlKey ||
                    e.KeyCode == Keys.Capital ||
                    e.KeyCode.GetKeyChar() != '\0'
                    )
                {
                    return FocusResult.Consume;
                }

                OnSubmit();
                Invalidate();
                return FocusResult.CancelPass;
            }

            switch (e.KeyCode)
            {
                case Keys.ShiftKey:
                case Keys.ControlKey:
                case Keys.Capital:
                case Keys.Alt:
                    return FocusResult.Consume;

                case Keys.Left:
                    if (e.ControlOnly() && CursorPos > 0)
                    {
                        // The search starts before the character just left of the caret, so a
                        // caret already after a space jumps to the previous word. In "ab cd ef"
                        // with the caret at 6, "ab cd" has its last space at 2, so the caret moves
                        // to 3. With no space it falls through to a single step.
                        int index = Text.Substring(0, CursorPos - 1).LastIndexOf(' ');

                        if (index > -1)
                        {
                            CursorPos = index + 1;
                            return FocusResult.Consume;
                        }
                    }

                    CursorPos--;
                    cursorTicks = 0;
                    return FocusResult.Consume;

                case Keys.Right:
                    if (e.ControlOnly() && CursorPos < Text.Length)
                    {
                        // The index is relative to the caret, and the caret lands just past the
                        // next space. In "ab cd" with the caret at 0, the space is at 2, so the
                        // caret moves to 3.
                        int index = Text.Substring(CursorPos).IndexOf(' ');

                        if (index > -1)
                        {
                            CursorPos += index + 1;
                            return FocusResult.Consume;
                        }
                    }

                    CursorPos++;
                    cursorTicks = 0;
                    return FocusResult.Consume;

                case Keys.Home:
                    CursorPos = 0;
                    cursorTicks = 0;
                    return FocusResult.Consume;

                case Keys.End:
                    CursorPos = Text.Length + 1;
                    cursorTicks = 0;
                    return FocusResult.Consume;

                case Keys.Delete:
                    {
                        // Removes the character at the caret and leaves the caret where it is. At
                        // the end of the text nothing is removed.
                        string start = (CursorPos == 0) ? "" : Text.Substring(0, CursorPos);
                        string end = (CursorPos < Text.Length) ? Text.Substring(CursorPos + 1) : "";
                        Text = start + end;
                        return FocusResult.Consume;
                    }

                case Keys.Back:
                    {
                        // Removes the character before the caret.
                        string start = (CursorPos > 0) ? Text.Substring(0, CursorPos - 1) : "";
                        string end = Text.Substring(CursorPos);
                        int lastCursorPos = CursorPos;
                        Text = start + end;

                        // If the Text setter already pulled the caret back, it is not moved again.
                        // For "abc" with the caret at 3, the setter clamps it to 2. For the caret
                        // at 2, the result is "ac" with the caret still at 2, so it is decremented
                        // to 1.
                        if (lastCursorPos > 0 && CursorPos == lastCursorPos)
                            CursorPos--;

                        return FocusResult.Consume;
                    }
            }

            char c = e.KeyCode.GetKeyChar();

            // A key whose GetKeyChar result is '\0' is consumed but cancels focus.
            if (c == '\0')
                return FocusResult.CancelConsume;

            // A character is inserted at the caret only when the text is below MaxLength and
            // AcceptChar allows it. A rejected character is still consumed.
            if (!(Text.Length >= MaxLength || !AcceptChar(c)))
            {
                string start = Text.Substring(0, CursorPos);
                string end = Text.Substring(CursorPos);
                Text = start + c + end;
                CursorPos++;
            }

            return FocusResult.Consume;
        }

        /// <summary>
        /// A subclass hook for limiting which characters can be typed.
        /// </summary>
        protected virtual bool AcceptChar(char keyChar)
        {
            return keyChar != '\0';
        }

        /// <summary>
        /// Text longer than MaxLength is cut to its first MaxLength characters.
        /// </summary>
        protected virtual string Sanitise(string value)
        {
            if (value.Length <= MaxLength)
                return value;

            return value.Substring(0, MaxLength);
        }

        protected RectangleF GetTextRect(Graphics g, float padding)
        {
            return GetTextRect(g, padding, FieldRect);
        }

        /// <summary>
        /// The text box is as wide as MaxLength zeros plus the padding. It is inset by the padding
        /// on the left and by one pixel at the top and bottom.
        /// </summary>
        private RectangleF GetTextRect(Graphics g, float padding, RectangleF rect)
        {
            SizeF size = g.MeasureString(
                new string('0', MaxLength),
                Font,
                rect.Location,
                StringFormats.LEFT_BOX
            );

            rect.X += padding;
            rect.Y += 1;
            rect.Width = size.Width + padding;
            rect.Height -= 2;

            return rect;
        }

        protected override void Draw(Graphics g, Pen pen, Pen borderPen, Brush brush, Brush bgBrush, Brush highlightBrush)
        {
            RectangleF rect = FieldRect;
            // The padding is one eighth of the field height. For example, a 24 px field gets 3 px.
            float padding = rect.Height * 0.125f;
            RectangleF textRect = GetTextRect(g, padding, rect);

            // With AutoSize, the drawn box shrinks to the measured full-length width plus padding
            // on both sides.
            if (AutoSize && textRect.Width < rect.Width)
                rect.Width = textRect.Width + padding * 2;

            string caret = Text.Substring(0, CursorPos);

            // With the caret at 0, the padding is used in place of a measured width. The caret is
            // later drawn 0.75 × padding left of this point.
            float caretPos = (CursorPos == 0) ?
                padding :
                g.MeasureString(
                    caret,
                    Font,
                    PointF.Empty,
                    StringFormats.LEFT_BOX
                ).Width;

            float textWidth = g.MeasureString(
                Text,
                Font,
                PointF.Empty,
                StringFormats.LEFT_BOX
                ).Width - hScrollPos;

            // Scrolling applies only while focused and when the full-length text box is wider than
            // the field. The first step pulls the text back when its end leaves empty space. The
            // next step shifts it so the caret stays between the padding and the visible width.
            if (IsFocused && textRect.Width > rect.Width)
            {
                float position = caretPos - hScrollPos;
                float visibleWidth = rect.Width - padding;

                if (hScrollPos > 0 && textWidth < visibleWidth)
                    hScrollPos -= visibleWidth - textWidth;

                if (position > visibleWidth)
                    hScrollPos += position - visibleWidth;
                else if (position - padding < 0)
                    hScrollPos += position - padding;

                if (hScrollPos < 0)
                    hScrollPos = 0;
            }
            else
            {
                hScrollPos = 0;
            }

            // This is the box after any AutoSize shrink.
            VisibleRect = rect;

            g.FillRectangle(bgBrush, rect);
            g.DrawRectangle(borderPen, rect);

            // The clip uses the full FieldRect, inset by half a pixel, not the shrunk box.
            RectangleF clientRect = FieldRect;
            clientRect.Inflate(-0.5f, -0.5f);
            g.SetClip(clientRect);
            g.TranslateTransform(-hScrollPos, 0);
            g.DrawString(Text, Font, IsFocused ? highlightBrush : brush, textRect, StringFormats.LEFT_BOX);

            if (cursorState && IsFocused)
            {
                // The caret is a quarter of the padding wide, but never narrower than one pixel.
                float width = System.Math.Max(padding * 0.25f, 1f);
                g.FillRectangle(brush, textRect.Left + caretPos - (padding * 0.75f), textRect.Y + textRect.Height * 0.1f, width, textRect.Height * 0.8f);
            }

            // The transform and clip are reset so that later drawing on this Graphics is not
            // shifted or clipped.
            g.ResetTransform();
            g.ResetClip();
        }

        internal void UpdateText(string text)
        {
            // A caret at the end of the old text stays at the end of the new text, and any other
            // caret is only clamped.
            bool atEnd = CursorPos == Text.Length;
            Text = text;

            if (CursorPos > Text.Length || atEnd)
                CursorPos = Text.Length;
        }
    }
}
