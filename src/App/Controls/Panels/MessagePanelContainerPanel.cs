/*
 * Paints a panel as a translucent coloured fill over its whole client area instead of a normal
 * background. The constructor turns on user painting together with Opaque, and CreateParams adds
 * an extra extended window style bit when the handle is created. OnPaint then sets high-quality
 * rendering and fills ClientRectangle using SourceCopy compositing.
 */
#region Using Directives

using PelreLia.App.Config;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

#endregion

namespace PelreLia.App.Controls.Panels
{
    // ReSharper disable once CheckNamespace
    public class MessagePanelContainerPanel : Panel
    {
        #region Constructors

        public MessagePanelContainerPanel()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            // With Opaque set, the framework does not paint a background before OnPaint, so the
            // fill below makes up the whole look.
            SetStyle(ControlStyles.Opaque, true);
        }

        #endregion

        #region Public Properties

        public override Color ForeColor
        {
            get => base.ForeColor;
            set => base.ForeColor = value;
        }

        public override Color BackColor
        {
            get => base.BackColor;
            set => base.BackColor = value;
        }

        #endregion

        #region Protected Properties

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // Extended style flags are read when the window handle is created, so this has no
                // effect on a handle that already exists.
                cp.ExStyle |= 32;
                return cp;
            }
        }

        #endregion

        #region Overrides

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

             e.Graphics.CompositingQuality = CompositingQuality.HighQuality;
             e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
             // SourceCopy writes the brush colour, alpha included, straight to the target instead
             // of blending it with what is already there.
             e.Graphics.CompositingMode = CompositingMode.SourceCopy;
             e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
             e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

             // The fill colour has alpha 100 out of 255; a new brush is created on every paint.
             e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(100, 255, 0, 255)), ClientRectangle);
        }

        protected override void OnResize(EventArgs eventargs)
        {
            base.OnResize(eventargs);
        }
        #endregion
    }
}
