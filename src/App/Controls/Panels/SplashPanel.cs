#region Using Directives

using PelreLia.App.Config;
using PelreLia.Properties;
using PelreLia.Util;
using System.Drawing;
using System.Windows.Forms;

#endregion

// ReSharper disable CheckNamespace
namespace PelreLia.App.Controls.Panels
{
    public class SplashPanel : Panel
    {
        #region Private Fields

        private const string PLATFORM = "32-bit";

        #endregion

        #region Public Properties

        /// <summary>
        /// Read only during painting; setting it does not repaint on its own.
        /// </summary>
        public bool ShowInfo { get; set; }

        #endregion

        #region Constructors

        public SplashPanel()
        {
            InitializeComponent();

            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            // Double buffering together with ResizeRedraw repaints the whole panel on resize
            // without visible flicker.
            SetStyle(ControlStyles.DoubleBuffer, true);
        }

        #endregion

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Color logoColour = Settings.Colours.ForeColour;

            // A foreground with saturation below 0.1 would make the colour layer look grey, so the
            // cue colour is used instead.
            if (logoColour.GetSaturation() < 0.1f)
                logoColour = Settings.Colours.CueColour;

            Color textColour = Settings.Colours.FocusColour;
            Brush textBrush = new SolidBrush(textColour);

            int logoWidth = Resources.LogoSplitWhite.Width;
            int logoHeight = Resources.LogoSplitWhite.Height;

            double aspect = Width / (double) ClientSize.Height;
            double logoAspect = logoWidth / (double) logoHeight;

            Rectangle logoRect;

            // A panel wider than the logo fits it to the height and centres it horizontally.
            // Example: a 800×600 logo in a 1000×600 panel gives scale 1 and rectangle (100, 0,
            // 800, 600). Otherwise it fits the width and centres vertically: a 400×600 panel gives
            // scale 0.5 and rectangle (0, 150, 400, 300).
            if (aspect > logoAspect)
            {
                float scale = ClientSize.Height / (float) logoHeight;
                int offset = (int) ((Width - logoWidth * scale) * 0.5f);
                logoRect = new Rectangle(offset, 0, (int) (logoWidth * scale), (int) (logoHeight * scale));
            }
            else
            {
                float scale = ClientSize.Width / (float) logoWidth;
                int offset = (int) ((Height - logoHeight * scale) * 0.5f);
                logoRect = new Rectangle(0, offset, (int) (logoWidth * scale), (int) (logoHeight * scale));
            }
            
            // Both layers use the same source and target rectangles so they line up exactly.
            e.Graphics.DrawImage(Resources.LogoSplitWhite, logoRect, 0, 0, logoWidth, logoHeight, GraphicsUnit.Pixel, textColour.GetRecolorMatrix());
            e.Graphics.DrawImage(Resources.LogoSplitColour, logoRect, 0, 0, logoWidth, logoHeight, GraphicsUnit.Pixel, logoColour.GetRecolorMatrix());

            // The caption strip starts 72.05% down the logo and is 3.5% of its height tall.
            RectangleF footerRect = new RectangleF(
                                                   logoRect.X,
                                                   logoRect.Y + logoRect.Height * 0.7205f,
                                                   logoRect.Width,
                                                   logoRect.Height * 0.035f);

            // Font sizes come from strip heights in pixels, so the text scales with the logo.
            Font footerFont = new Font(Font.FontFamily, footerRect.Height * 0.55f, FontStyle.Regular,
                                       GraphicsUnit.Pixel);

            e.Graphics.DrawString("playback powered by", footerFont, textBrush, footerRect, Util.StringFormats.CENTER_BOX);

            if (ShowInfo)
            {
                // The first notice line sits 83.5% down the logo and is 2.8% of its height.
                RectangleF libRect = new RectangleF(
                                                    logoRect.X,
                                                    logoRect.Y + logoRect.Height * 0.835f,
                                                    logoRect.Width,
                                                    logoRect.Height * 0.028f);

                Font libFont = new Font(Font.FontFamily, libRect.Height * 0.5f, FontStyle.Regular, GraphicsUnit.Pixel);

                e.Graphics.DrawString("NAudio is Copyright © Sam Porter licensed under the MIT License", libFont,
                                      textBrush,
                                      libRect, Util.StringFormats.CENTER_BOX);

                // The second notice moves down 1.5 line heights, and each later one moves down
                // 0.9.
                libRect.Offset(0, libRect.Height * 1.5f);

                e.Graphics.DrawString("LXProtocols (sACN and ArtNet) Copyright © Lee Ridley and Contributors licensed " +
                                      "under the MIT License", libFont, textBrush, libRect,
                                      Util.StringFormats.CENTER_BOX);

                libRect.Offset(0, libRect.Height * 0.9f);
                e.Graphics.DrawString("Art-Net™ Designed by and Copyright Artistic Licence", libFont, textBrush, libRect,
                                      Util.StringFormats.CENTER_BOX);

                libRect.Offset(0, libRect.Height * 0.9f);
                e.Graphics.DrawString(("FontAwesome is Copyright © Chris Dale 2016. Licensed under SIL OFL 1.1"),
                                      libFont, textBrush, libRect, Util.StringFormats.CENTER_BOX);

                SolidBrush brush = new SolidBrush(ForeColor);

                // The version block is 40.877% of the logo width, centred horizontally, and starts
                // 16% down the logo.
                float versionWidth = logoRect.Width * 0.40877f;
                RectangleF versionRect = new RectangleF(logoRect.X + (logoRect.Width - versionWidth) * 0.5f,
                                                        logoRect.Y + logoRect.Height * 0.16f,
                                                        versionWidth,
                                                        logoRect.Height * 0.035f);

                Font versionFont = new Font(Font.FontFamily, versionRect.Height * 0.65f, FontStyle.Regular,
                                            GraphicsUnit.Pixel);

                e.Graphics.DrawString("PelreLia " + Core.Version + Core.DevBuildString, new Font(versionFont, FontStyle.Bold),
                                      brush,
                                      versionRect, Util.StringFormats.CENTER_BOX);

                // Each following line of the version block sits 3% of the logo height lower.
                versionRect.Y += logoRect.Height * 0.03f;
                e.Graphics.DrawString(PLATFORM, new Font(versionFont, FontStyle.Bold), brush, versionRect,
                                      Util.StringFormats.CENTER_BOX);

                versionRect.Y += logoRect.Height * 0.03f;
                e.Graphics.DrawString("Copyright © 2016-2025 Alex Morgan & Jamie Carter",
                                      versionFont, textBrush, versionRect, Util.StringFormats.CENTER_BOX);

                versionRect.Y += logoRect.Height * 0.03f;
                e.Graphics.DrawString("All Rights Reserved",
                                      versionFont, textBrush, versionRect, Util.StringFormats.CENTER_BOX);
            }
        }

        /// <summary>
        /// Sets the panel's default font, whose family is used by every text drawn in OnPaint.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // SplashPanel
            // 
            Font = new Font("Segoe UI Semilight", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte) (0)));
            ResumeLayout(false);

        }
    }
}
