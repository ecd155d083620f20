/*
 * Draws a large timecode readout into an off-screen bitmap and copies it to the screen on paint.
 * OnTick polls the ITimeSource and stores the top time, remaining time and countdown. The bitmap
 * is redrawn only when one of these or a display setting has changed; the dirty flag records that.
 * fontChanged additionally asks UpdateFontSize to refit the fonts before drawing. A running
 * countdown replaces the timecodes with a centred countdown and progress bars; otherwise one or
 * two timecode lines are drawn over dimmed background segments.
 */
using PelreLia.App.Config;
using PelreLia.Util;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PelreLia.App.Controls
{
  public sealed class TimeLabel : Control, IHighlightControl, ITickable
  {
    private const int MAX_FONT_SIZE           = 2000;

    private bool   fontChanged           = true;
    private float  textHeight            = 10;
    private float  countdownTextHeight   = 10;
    private int    countdownTime         = -1;
    private bool   dirty                 = true;

    /// <summary>
    /// Ticks left before a lost connection is shown: reset to 10 on each connected tick and counted
    /// down afterwards; at 0 the times reset and draw as dashes.
    /// </summary>
    private int    connected;
    private int    topTime;
    private int    bottomTime;
    private int    framerate             = Core.Framerate;
    private int    countdownSeconds      = 3;
    /// <summary>
    /// Full countdown length in frames, used as the 100% mark of the progress bars; 3 seconds at a
    /// rate of 25 gives 75.
    /// </summary>
    private int    maxCountdownFrames    = 3 * Core.Framerate;
    private bool   countdownFramesOnly;
    private HighlightType highlight;
    private bool   topTextOnly;

    private string       segments              = "8";
    private FontFamily   fontFamily            = Fonts.Digital;
    private Bitmap       buffer;
    private Color        highlightColour       = Color.Yellow;
    private Color        focusColour           = Color.White;
    private Color        lowlightColour        = Color.FromArgb(128, 128, 128);
    private Color        segmentColour         = Color.FromArgb(24, 24, 24);

    private IContainer   components;

    public event EventHandler RightClicked;

    public int Framerate
    {
      // The getter falls back to Core.Framerate for values of zero or less; the setter also
      // recomputes the countdown length.
      get => framerate <= 0 ? Core.Framerate : framerate;
      set
      {
        framerate           = value;
        maxCountdownFrames  = value * countdownSeconds;
      }
    }

    public int CountdownSeconds
    {
      get => countdownSeconds;
      set
      {
        // Each setter uses the same pattern: compare the old value with the assigned one, store
        // it, and OR the result into dirty, so an unchanged value never clears an earlier flag.
        dirty               |= countdownSeconds != (countdownSeconds = value);
        maxCountdownFrames  = framerate * value;
        // fontChanged takes the whole dirty flag, so a redraw already pending for another reason
        // also triggers a font refit.
        fontChanged         |= dirty;
      }
    }

    public bool CountdownFramesOnly
    {
      get => countdownFramesOnly;
      set
      {
        dirty       |= countdownFramesOnly != (countdownFramesOnly = value);
        fontChanged |= dirty;
      }
    }

    public HighlightType Highlight
    {
      get => highlight;
      set
      {
        dirty       |= highlight != (highlight = value);
        fontChanged |= dirty;
      }
    }

    public ITimeSource TimeSource { get; set; }

    public override Color ForeColor
    {
      get => base.ForeColor;
      set => dirty |= base.ForeColor != (base.ForeColor = value);
    }

    public Color HighlightColour
    {
      get => highlightColour;
      set
      {
        if (highlightColour != (highlightColour = value))
        {
          dirty = true;
          Invalidate();
        }
      }
    }

    public Color FocusColour
    {
      get => focusColour;
      set
      {
        if (focusColour != (focusColour = value))
        {
          dirty = true;
          Invalidate();
        }
      }
    }

    public Color TimeColor
    {
      get => Settings.Colours.UseCueColourForTime ? HighlightColour : ForeColor;
    }

    public Color LowlightColour
    {
      get => lowlightColour;
      set => dirty |= lowlightColour != (lowlightColour = value);
    }

    public Color SegmentColour
    {
      get => segmentColour;
      set => dirty |= segmentColour != (segmentColour = value);
    }

    public bool TopTextOnly
    {
      get => topTextOnly;
      set
      {
        dirty       |= topTextOnly != (topTextOnly = value);
        fontChanged |= dirty;
      }
    }

    public string Segments
    {
      get => segments;
      set => dirty |= segments != (segments = value);
    }

    public FontFamily FontFamily
    {
      get => fontFamily;
      set
      {
        if (fontFamily != (fontFamily = value))
        {
          fontChanged = true;
          dirty       = true;
        }
      }
    }

    public Font CountdownFont { get; set; }

    public TimeLabel()
    {
      CountdownFont = Font = new Font(FontFamily, 148, FontStyle.Regular, GraphicsUnit.Pixel);

      InitializeComponent();

      SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
      SetStyle(ControlStyles.UserPaint, true);

      // Any invalidation from outside marks the bitmap for redraw at the next paint or tick.
      Invalidated += HandleInvalidated;
    }

    private void HandleInvalidated(object sender, InvalidateEventArgs e)
    {
      dirty = true;
    }

    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);

      // A zero-sized control keeps its existing bitmap, since a bitmap of zero width or height
      // cannot be created. If allocation fails, the warning is logged and the previous bitmap, or
      // null, stays in use.
      if (Size.Width <= 0 || Size.Height <= 0)
        return;

      try
      {
        buffer = new Bitmap(ClientSize.Width, ClientSize.Height);
      }
      catch (Exception x)
      {
        Logger.Warn("UI: Could not create TimeLable render buffer: {0}", x);
      }
      fontChanged = true;

      Invalidate();
    }

    public void OnTick()
    {
      var newTopTime    = topTime;
      var newBottomTime = bottomTime;
      var newCountdown  = countdownTime;

      if (TimeSource != null && TimeSource.Connected)
      {
        newTopTime    = highlight == HighlightType.ForwardOffset ? TimeSource.OffsetFrame : TimeSource.CurrentFrame;
        newBottomTime = TimeSource.RemainingFrames;
        // A countdown of -1 means none; a countdown is only shown while the source flags one and
        // its frame is positive.
        newCountdown  = TimeSource.CountdownFrame > 0 && TimeSource.Countdown
          ? TimeSource.CountdownFrame
          : -1;
        connected     = 10;
      }
      else if (connected > 0)
      {
        // Short drop-outs of fewer than 10 ticks keep the last times on screen; the reset to zeros
        // happens only on the tick that reaches 0.
        if (--connected == 0)
        {
          dirty         = true;
          newTopTime    = 0;
          newBottomTime = 0;
          newCountdown  = -1;
        }
      }

      dirty |= topTime != (topTime = newTopTime);
      dirty |= bottomTime != (bottomTime = newBottomTime);
      dirty |= countdownTime != (countdownTime = newCountdown);

      if (dirty)
        UpdateText();
    }

    private void UpdateText(bool force = false)
    {
      if (buffer == null | force)
        OnResize(EventArgs.Empty);

      if (buffer == null)
        return;

      if (fontChanged | force)
        UpdateFontSize();

      using (var graphics = Graphics.FromImage(buffer))
      {
        graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
        graphics.Clear(BackColor);

        var clientSize = ClientSize;
        if (countdownTime > -1)
        {
          // The box is raised slightly: its top sits countdownTextHeight/2.2 above the middle
          // instead of half the height.
          var countdownRect = new RectangleF(
            0,
            clientSize.Height * 0.5f - countdownTextHeight / 2.2f,
            clientSize.Width,
            countdownTextHeight);
          var brush  = new SolidBrush(HighlightColour);

          var countdownString = countdownTime.ToCountdownString(framerate, CountdownFramesOnly);

          graphics.DrawString(countdownString, CountdownFont, brush, countdownRect, StringFormats.CENTER_BOX);

          // Show an hourglass as a progress bar.
          var progress = (float)countdownTime / maxCountdownFrames;

          // With 45 of 75 frames left, progress is 0.6; on a 400 px wide control that gives bars
          // 240 px wide starting at x 80. One bar sits near the top and one near the bottom, each
          // half of a twelfth of the height tall.
          var i = clientSize.Width / 2;
          var w = (int)(i * progress);
          var h = clientSize.Height / 12;

          graphics.FillRectangle(brush, i - w, clientSize.Height - h, w * 2, h / 2);
          graphics.FillRectangle(brush, i - w, h / 2,                 w * 2, h / 2);
        }
        else
        {
          clientSize.Height += (int)(clientSize.Height * 0.094);

          // No CD: Show the timecodes.
          var tc1             = topTime.ToTimeString(framerate, highlight == HighlightType.ForwardOffset);
          var tc2             = bottomTime.ToTimeString(framerate, false);
          if (highlight == HighlightType.ForwardFrames)
            tc2 = topTime.ToString("0");
          if (TopTextOnly && highlight == HighlightType.Reverse)
            tc1 = tc2;
          if (connected == 0)
          {
            // Show the TCs as dashes while disconnected
            tc1 = tc1.ToDigitString("-");
            tc2 = tc2.ToDigitString("-");
          }

          var topTimePos   = clientSize.Height * (TopTextOnly ? 0.5f : 0.27f);
          var topRect      = new RectangleF(0,   topTimePos - textHeight/2, clientSize.Width, textHeight);

          var bottomRect   = topRect;
          var segBrush     = new SolidBrush(SegmentColour);
          // Each character of Segments draws a dimmed copy of the timecode in SegmentColour
          // beneath the real digits, giving the look of unlit display segments.
          foreach (var c in Segments)
            graphics.DrawString(tc1.ToDigitString(c.ToString()), Font, segBrush, topRect, StringFormats.CENTER_BOX);

          // The top line uses TimeColor when it is the only line or the mode is forward or Both;
          // otherwise it is dimmed to LowlightColour.
          var tc1Brush     = new SolidBrush(TopTextOnly || highlight.isForward() || highlight == HighlightType.Both ? TimeColor : LowlightColour);
          var tc2Brush     = tc1Brush;
          graphics.DrawString(tc1, Font, tc1Brush, topRect, StringFormats.CENTER_BOX);

          if (!TopTextOnly)
          {
            var tc2Col = !highlight.isForward() ? TimeColor : LowlightColour;
            bottomRect.Offset(0, clientSize.Height * 0.46f);

            var bottomText = tc2;
            var format     = StringFormats.CENTER_BOX;
            var bottomBox  = bottomRect;

            if (highlight == HighlightType.ForwardFrames)
            {
              // Align right, reserve width for top timecode.
              format             = StringFormats.RIGHT_BOX;
              var topTimeWidth   = graphics.MeasureString(tc1, Font, topRect.Size, StringFormats.CENTER_BOX).Width;
              // Shifting the right-aligned box left by half the spare width puts its right edge
              // under the end of the centred top time. In a 400 px row with a 300 px top time, it
              // moves 50 px, so both end at 350.
              bottomBox.X        -= (bottomRect.Width - topTimeWidth) * 0.5f;
              bottomText         = new string('0', Math.Max(5, tc2.Length));
              tc2Col             = ForeColor;
            }

            foreach (var c in Segments)
              graphics.DrawString(bottomText.ToDigitString(c.ToString()), Font, segBrush, bottomBox, format);

            tc2Brush = new SolidBrush(tc2Col);
            graphics.DrawString(tc2, Font, tc2Brush, bottomBox, format);
          }

          // In top-only Reverse, bottomRect was never offset, so the dash lands on the top line,
          // in tc2Brush, which then equals the top colour.
          if (!TopTextOnly || highlight == HighlightType.Reverse)
          {
            if (highlight != HighlightType.ForwardFrames)
            {
              // A little dash to split the two times.
              var sepSize = graphics.MeasureString("-" + tc2 + "-", Font).Width;
              graphics.DrawString("-", Font, tc2Brush, (bottomRect.Width -sepSize) * 0.5f, bottomRect.Top);
            }
          }
        }
      }

      // Invalidate raises Invalidated, whose handler sets dirty, so dirty must be cleared after it
      // or every redraw would leave the bitmap marked stale.
      Invalidate();
      dirty = false;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      if (buffer == null)
        UpdateText(true);

      if (buffer == null)
        return;

      if (dirty)
        UpdateText();

      e.Graphics.DrawImageUnscaled(buffer, 0, 0);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      if (e.Button == MouseButtons.Right)
        OnRightClicked();
    }

    private void UpdateFontSize()
    {
      // Samples are the widest strings each font must fit: a four-field timecode for
      // ForwardOffset, otherwise three fields with a three-digit first field.
      string countdownSample = CountdownFramesOnly ? "00" : countdownSeconds.ToString().ToDigitString("8") + ":00";
      string timecodeSample = highlight == HighlightType.ForwardOffset ? "00:00:00:00" : "000:00:00";

      int borderX = DisplayRectangle.Width  - Margin.Horizontal;
      int borderY = DisplayRectangle.Height - Margin.Vertical;
      int guideY  = (TopTextOnly ? borderY : borderY / 2);

      // Too small to fit: fontChanged stays set so the next update tries again.
      if (borderX < 32 || borderY < 32)
        return;

      var tcDone = false;
      var cdDone = false;

      using (var graphics = CreateGraphics())
      {
        // Linear search up from size 1. The first size whose sample overflows the width or the
        // allowed height ends the search for that font, and the size below it is used. If no size
        // up to MAX_FONT_SIZE overflows, the font is left unchanged. Sizes here are in points, the
        // default unit of this Font constructor.
        for (int i = 1; i <= MAX_FONT_SIZE && !(tcDone && cdDone); i++)
        {
          using (var font = new Font(FontFamily, i))
          {
            if (!tcDone)
            {
              var tcSize = graphics.MeasureString(timecodeSample, font);
              if (tcSize.Width > borderX || tcSize.Height > guideY)
              {
                Font   = new Font(FontFamily, i - 1);
                tcDone = true;
              }
              textHeight = tcSize.Height;
            }
            if (!cdDone)
            {
              var cdSize = graphics.MeasureString(countdownSample, font);
              if (cdSize.Width > borderX || cdSize.Height > borderY)
              {
                CountdownFont = new Font(FontFamily, i - 1);

                cdDone        = true;
              }
              countdownTextHeight = cdSize.Height;
            }
          }
        }
      }
      fontChanged = false;
    }

    private void OnRightClicked()
    {
      RightClicked?.Invoke(this, EventArgs.Empty);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      components = new Container();
    }

    string ITickable.Name => Name;
  }
}
