/*
 * Edits the section marker of a timeline cue. A cue can start a named section with colours, end a
 * section, or have neither. The two flags startSection and endSection hold this choice, and the
 * toggle methods keep them from both being true. The Section property builds the result from the
 * flags, the text field and the colour list. BeginEditCue loads the state from a cue, and clicks
 * and keys change it. Each paint recomputes the button and swatch rectangles that the next
 * mouse-down tests against. Changes and completion are reported through SectionModified and
 * SectionCompleted, which carry the cue and the current Section.
 */
#region Using Directives

using PelreLia.App.Actions;
using PelreLia.App.Config;
using PelreLia.App.Model;
using PelreLia.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

#endregion

// ReSharper disable once CheckNamespace
namespace PelreLia.App.Controls.Panels
{
    internal class SectionEditPanel : CueEditPanel
    {
        #region Private Fields

        /// <summary>
        /// Colours of the section being edited; the add button is drawn only while there are fewer
        /// than four.
        /// </summary>
        private readonly List<Color> colours = new List<Color>();
        /// <summary>
        /// Swatch rectangles from the last paint, in the same order as colours, so index i of one
        /// matches index i of the other.
        /// </summary>
        private readonly List<RectangleF> colourButtons = new List<RectangleF>();

        private Font fontAwesome;
        /// <summary>
        /// Cleared at the start of every paint and set by whichever hovered element is drawn last.
        /// </summary>
        private string hoverText = "";

        /// <summary>
        /// When both flags are false, the cue has no section marker.
        /// </summary>
        private bool endSection;
        private bool startSection;

        private RectangleF btnEndSection;
        private RectangleF btnStartSection;
        private RectangleF btnAddColour;
        private RectangleF cueRect;
        private RectangleF textRect;

        private Point mouse;

        #endregion

        #region Public Properties

        /// <summary>
        /// End mode gives Section.None, start mode gives a new Section built from the current text
        /// and colours, and neither gives null.
        /// </summary>
        public Section Section => endSection
            ? Section.None
            : startSection
                ? new Section(TextField.Text, colours)
                : null;

        #endregion

        #region Public Methods

        public override FocusResult HandleAction(IActionContext context, IActionSource source, KeyEventArgs e,
                                                 ActionState state)
        {
            // In end mode, typing a printable key (any character at or above a space) switches to
            // start mode, restores the original name and focuses the field.
            if (endSection && e.KeyCode.GetKeyChar() >= ' ')
            {
                ToggleStartSection();

                TextField.Enabled = TextField.IsFocused = true;
            }

            // F2 is passed on at once without base handling, and any mode switch above has already
            // happened.
            return e.KeyCode == Keys.F2 ? FocusResult.Pass : base.HandleAction(context, source, e, state);
        }

        #endregion

        #region Overrides of HotkeyPanel

        protected override void OnResize(System.EventArgs eventargs)
        {
            base.OnResize(eventargs);

            // Below 32 pixels of height the previous icon font is kept, so fontAwesome stays unset
            // until the panel is at least that tall.
            if (ContentRectangle.Height < 32)
                return;

            // Icon font size is 36.8% of the content height; a height of 50 gives 18.4 pixels.
            fontAwesome = new Font(Fonts.FontAwesome, ContentRectangle.Height * 0.368f, FontStyle.Regular,
                                   GraphicsUnit.Pixel);
        }

        public override void OnTick()
        {
            base.OnTick();

            // On every tick the text field is enabled and focused only in start mode.
            TextField.Enabled = TextField.IsFocused = startSection;
        }

        #endregion

        #region Overrides of CueControlPanel<Section>

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Stored for the hover tests made during the next paint.
            mouse = e.Location;

            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            Invalidate();

            if (e.Button == MouseButtons.Left)
            {
                // Hit tests use the rectangles recorded by the last paint.
                if (btnStartSection.Contains(e.Location))
                {
                    ToggleStartSection();
                }

                if (btnEndSection.Contains(e.Location))
                {
                    ToggleEndSection();
                }

                if (btnAddColour.Contains(e.Location))
                {
                    AddColour();
                }
            }

            for (int i = 0; i < colourButtons.Count; i++)

            {
                if (colourButtons[i].Contains(e.Location))
                {
                    // Left click opens the colour dialog for that swatch; right click removes the
                    // colour.
                    if (e.Button == MouseButtons.Left)
                        ModifyColour(i);
                    else if (e.Button == MouseButtons.Right)
                        DeleteColour(i);
                }
            }
        }

        public void ToggleStartEnd()
        {
            // Cycles the state: with neither flag set it turns on start; from start it switches to
            // end, because turning end on clears start; from end it switches back to neither.
            if (startSection || endSection)
            {
                ToggleEndSection();
            }
            else
            {
                ToggleStartSection();
            }

            Invalidate();
        }

        private void ToggleStartSection()
        {
            // Turning start on clears end and restores the original name with the cursor at its
            // end; turning it off leaves the text as it is.
            startSection = !startSection;

            if (startSection)
            {
                endSection = false;
                TextField.Text = OriginalText;
                TextField.CursorPos = TextField.Text.Length;
            }
        }

        private void ToggleEndSection()
        {
            endSection = !endSection;

            // Turning end on clears start and empties the name.
            if (endSection)
            {
                startSection = false;
                TextField.Text = "";
            }
        }

        private void AddColour()
        {
            ColorDialog dialog = new ColorDialog {Color = Color.White, FullOpen = true};

            if (dialog.ShowDialog() != DialogResult.OK)
                return;

            AddColour(dialog.Color);
        }

        private void AddColour(Color colour)
        {
            foreach (Color c in colours)
            {
                // A colour whose Delta to any existing colour is below 0.1 counts as a
                // near-duplicate and is not added.
                if (c.Delta(colour) < 0.1f)
                    return;
            }

            colours.Add(colour);

            Invalidate();
        }

        private void ModifyColour(int index)
        {
            Color previously = colours[index];

            ColorDialog dialog = new ColorDialog
                                 {
                                     Color = previously,
                                     CustomColors = new[] {previously.ToRgb()},
                                     FullOpen = true
                                 };

            // Cancelling, or picking the same colour, leaves the list and display unchanged.
            if (dialog.ShowDialog() != DialogResult.OK || dialog.Color == previously)
                return;

            colours[index] = dialog.Color;

            Invalidate();
        }

        private void DeleteColour(int index)
        {
            colours.RemoveAt(index);
            Invalidate();
        }

        protected override void BeginEditCue(TimelineEvent cue)
        {
            colours.Clear();

            // Only a cue whose Section equals Section.None opens in end mode; any other cue,
            // including one with no section, opens in start mode.
            endSection = cue.Section == Section.None;
            startSection = !endSection;

            if (cue.HasSection)
                colours.AddRange(cue.Section.Colours);

            // The name may be null when the cue has no section.
            BeginEditing(cue.Section?.Name);
        }

        protected override void EndEditCue(TimelineEvent cue)
        {
            // Reported with the original text and the cue's stored section name; the colour list
            // is cleared afterwards.
            OnCueCompleted(cue, OriginalText, cue.Section?.Name);
            colours.Clear();
        }

        protected override void OnPaint(Graphics g, Pen pen, Brush brush, Brush bgBrush)
        {
            hoverText = "";

            // Splits the content into a cue row (top half) and a text row (bottom half). With a
            // height of 100 and Y at 0, pad is 6.6: cueRect runs from Y 6.6 with height 36.8, and
            // textRect starts at Y 50 with height 43.4.
            float pad = ContentRectangle.Height * 0.066f;
            RectangleF rect = ContentRectangle;
            rect.Height = ContentRectangle.Height * 0.5f;
            rect.Inflate(-pad, -pad);

            cueRect = rect;

            rect.Height += pad;
            rect.Y += (ContentRectangle.Height * 0.5f - pad);

            textRect = rect;

            // The rectangles are computed before the base paint, so any DrawTextField call made
            // during it uses the current textRect.
            base.OnPaint(g, pen, brush, bgBrush);

            Pen highlightPen = new Pen(HighlightColour, 1f);
            Brush highlightBrush = new SolidBrush(HighlightColour);

            rect = cueRect;
            // Buttons are 1.5 times the cue row height wide, and the second is offset by 1.7
            // heights. With a height of 36.8 the buttons are 55.2 wide, the second sits 62.56
            // further right, and the cue starts 125.12 in.
            rect.Width = cueRect.Height * 1.5f;

            btnEndSection = DrawButton(g, pen, brush, bgBrush, highlightPen, highlightBrush, rect, "]", endSection,
                                       "End Section");
            rect.Offset(cueRect.Height * 1.7f, 0);

            btnStartSection = DrawButton(g, pen, brush, bgBrush, highlightPen, highlightBrush, rect, "[", startSection,
                                         "Start section");

            float offsetX = cueRect.Height * 3.4f;

            cueRect.X += offsetX;
            cueRect.Width -= offsetX;

            DrawCue(g, pen, brush, bgBrush, cueRect, Cue);
        }

        private RectangleF DrawButton(Graphics g, Pen pen, Brush brush, Brush bgBrush, Pen highlightPen,
                                      Brush highlightBrush, RectangleF rect, string icon, bool active,
                                      string hoverText)
        {
            bool hasMouse = rect.Contains(mouse);
            // The active state is drawn in the highlight colour. The hovered state adds a fill at
            // alpha 64 and records this button's hover text.
            Pen usedPen = active ? highlightPen : pen;
            Brush usedBrush = active ? highlightBrush : brush;

            if (hasMouse)
            {
                // The cast requires the brush passed in to be a SolidBrush.
                g.FillRectangle(((SolidBrush) usedBrush).WithAlpha(64), rect);
                this.hoverText = hoverText;
            }

            g.DrawRectangle(usedPen, rect);
            g.DrawString(icon, fontAwesome, usedBrush, rect, Util.StringFormats.CENTER_BOX);

            return rect;
        }

        protected override void DrawTextField(Graphics g, Pen pen, Brush brush, Brush bgBrush, RectangleF a)
        {
            // The rectangle passed in is ignored; the text always goes into textRect from the last
            // layout.
            base.DrawTextField(g, pen, brush, bgBrush, textRect);
        }

        protected override void DrawCue(Graphics g, Pen pen, Brush brush, Brush bgBrush, RectangleF rect, TimelineEvent cue)
        {
            base.DrawCue(g, pen, brush, bgBrush, rect, cue);
        }

        protected override void DrawControls(Graphics g, Pen pen, Brush brush, Brush bgBrush, RectangleF rect, TimelineEvent cue)
        {
            base.DrawControls(g, pen, brush, bgBrush, rect, cue);

            if (cue == null)
                return;

            Pen highlightPen = new Pen(HighlightColour, 2);
            Brush highlightBrush = new SolidBrush(HighlightColour);

            // Hit areas are rebuilt on every paint. An empty add-button rectangle keeps hidden
            // buttons from matching clicks.
            colourButtons.Clear();
            btnAddColour = RectangleF.Empty;

            if (startSection)
            {
                RectangleF colourRect = rect;
                // Swatches are square, the height of the row, and each starts 1.2 widths after the
                // previous one.
                colourRect.Width = rect.Height;

                foreach (Color colour in colours)
                {
                    colourButtons.Add(colourRect);

                    g.FillRectangle(new SolidBrush(colour), colourRect);

                    bool hasMouse = colourRect.Contains(mouse);
                    g.DrawRectangle(hasMouse ? highlightPen : pen, colourRect);

                    colourRect.Offset(colourRect.Width * 1.2f, 0);

                    if (hasMouse)
                        hoverText = "Click to modify, right click to delete";
                }

                // The add button takes the next swatch slot, drawn 2 pixels lower, and exists only
                // while there are fewer than four colours.
                if (colours.Count < 4)
                {
                    btnAddColour = colourRect;
                    colourRect.Y += 2;

                    bool hasMouse = colourRect.Contains(mouse);
                    g.DrawString("\uF055", fontAwesome, hasMouse ? highlightBrush : brush, colourRect,
                                 Util.StringFormats.CENTER_BOX);

                    colourRect.Offset(colourRect.Width * 1.2f, 0);

                    if (hasMouse)
                        hoverText = "Add colour";
                }

                // The remaining rectangle is moved past the swatches and add button, so the hover
                // text is drawn to their right.
                float offsetX = colourRect.X - rect.X;
                rect.X += offsetX;
                rect.Width -= offsetX;
            }

            if (hoverText != null)
            {
                // Hover text is drawn at 35% of the row height.
                Font hoverFont = new Font(Font.FontFamily, rect.Height * 0.35f, FontStyle.Regular, GraphicsUnit.Pixel);
                g.DrawString(hoverText, hoverFont, brush, rect, Util.StringFormats.LEFT_BOX);
            }
        }

        protected override void OnTextModified(string originalText, string text)
        {
            // Listeners get the section as it stands after the edit, before the base class handles
            // the change.
            SectionModified?.Invoke(this, new EventArgs(LastCue, Section, originalText, text));
            base.OnTextModified(originalText, text);
        }

        protected override void OnCueCompleted(TimelineEvent cue, string originalText, string text)
        {
            SectionCompleted?.Invoke(this, new EventArgs(cue, Section, originalText, text));
            base.OnCueCompleted(cue, originalText, text);
        }

        protected override void OnCompleted(string originalText, string text)
        {
            // LastCue is read before the base call, and that value is the cue the event reports.
            TimelineEvent cue = LastCue;

            base.OnCompleted(originalText, text);

            SectionCompleted?.Invoke(this, new EventArgs(cue, Section, originalText, text));
        }

        #endregion

        #region Events

        public event EventHandler<EventArgs> SectionModified;
        public event EventHandler<EventArgs> SectionCompleted;

        #endregion

        #region Nested Types

        /// <summary>
        /// Adds the edited cue and the resulting Section to the base edit arguments; either may be
        /// null.
        /// </summary>
        public class EventArgs : EditPanel.EventArgs
        {
            #region Constructors

            public EventArgs(TimelineEvent cue, Section section, string originalText, string text) : base(originalText,
                text)
            {
                Cue = cue;
                Section = section;
            }

            #endregion

            #region Public Properties

            public TimelineEvent Cue { get; }

            public Section Section { get; }

            #endregion
        }

        #endregion
    }
}
