/*
 * An edit panel for a title, which shows a read-only file name in the top half and the title text
 * field in the bottom half. BeginEditTitle stores the file name and starts editing with the given
 * title. OnPaint computes both rectangles and keeps the text field's rectangle in a field for
 * DrawTextField. UpdateTitle replaces the field text only when the action comes from a remote
 * source.
 */
using System;
using System.Drawing;
using PelreLia.App.Actions;

namespace PelreLia.App.Controls.Panels
{
    class TitleEditPanel : EditPanel
    {
        private string fileName;
        private RectangleF textRect;

        public void BeginEditTitle(string fileName, string title)
        {
            this.fileName = fileName;

            BeginEditing(title);
        }

        protected override void OnPaint(System.Drawing.Graphics g, Pen pen, Brush brush, Brush bgBrush)
        {
            float margin = ContentRectangle.Height * 0.066f;
            RectangleF rect = ContentRectangle;
            rect.Height = ContentRectangle.Height * 0.5f;

            // With a content height of 100 and a margin of 6.6, the file row gets y +6.6 and
            // height 36.8. The text rectangle then grows to 43.4 and is moved down to start at the
            // midpoint, ending 6.6 above the bottom.
            rect.Inflate(-margin, -margin);

            RectangleF fileRect = rect;
            rect.Height += margin;
            rect.Y += ContentRectangle.Height * 0.5f - margin;
            // This is set before base.OnPaint runs, so any DrawTextField call made during it uses
            // this frame's layout.
            textRect = rect;

            base.OnPaint(g, pen, brush, bgBrush);

            RectangleF labelRect = fileRect;

            labelRect.Width = g.MeasureString("File:", TextField.Font, fileRect.Size, Util.StringFormats.LEFT_BOX).Width;
            fileRect.X += labelRect.Width;
            fileRect.Width -= labelRect.Width;

            g.DrawString("File:", TextField.Font, brush, labelRect, Util.StringFormats.LEFT_BOX);

            g.FillRectangle(((SolidBrush)brush).WithAlpha(40), fileRect);
            g.DrawString(fileName ?? "", TextField.Font, brush, fileRect, Util.StringFormats.LEFT_BOX);
        }

        protected override void DrawTextField(Graphics g, Pen pen, Brush brush, Brush bgBrush, RectangleF a)
        {
            // The passed rectangle is ignored in favour of the lower-half rectangle computed in
            // OnPaint.
            base.DrawTextField(g, pen, brush, bgBrush, textRect);
        }

        [Action("UpdateTitle", ActionParameter.Required, ActionParameter.Source, Mode = Mode.Edit, Permissions = Permissions.Notes | Permissions.Edit)]
        public void UpdateTitle(string title, IActionSource source)
        {
            // Actions from a local source are ignored, so only remote updates overwrite the text
            // field.
            if (!source.IsRemote)
                return;

            TextField.UpdateText(title);
        }
    }
}
