/*
 * Edits a single timeline cue on top of the text-editing panel. Assigning Cue arms the panel, and
 * the next OnTick calls the subclass's BeginEditCue. Clearing Cue makes the next tick call
 * EndEditCue for the remembered cue and hide the panel. LastCue carries the cue across that gap,
 * so text changes and completion are still reported against it. DrawCue lays out one row as a
 * cue-number square, a timecode box and a remaining area handed to DrawControls.
 */
using PelreLia.App.Config;
using PelreLia.App.Controls.Fields;
using PelreLia.App.Model;
using PelreLia.LTC;
using PelreLia.Util;
using System;
using System.Drawing;
using System.Globalization;

namespace PelreLia.App.Controls.Panels
{
  internal abstract class CueEditPanel : EditPanel
  {
    private TimelineEvent cue;
    private ITimeSource   timeSource;
    private Font          timeFont;

    protected abstract void BeginEditCue(TimelineEvent cue);
    protected abstract void EndEditCue(TimelineEvent cue);

    public class EventArgs : EditPanel.EventArgs
    {
      public TimelineEvent Cue { get; }

      public EventArgs(TimelineEvent cue, string originalText, string text) : base(originalText, text)
      {
        Cue = cue;
      }
    }

    public event EventHandler<EventArgs> CueModified;
    public event EventHandler<EventArgs> CueCompleted;

    public TimelineEvent Cue
    {
      get => cue;
      set
      {
        // Setting null keeps the previous cue in LastCue, so OnTick can still end its edit and
        // OnCompleted can still report it.
        LastCue          = value ?? cue;
        cue              = value;
        TextField.Active = cue != null;
      }
    }

    protected TimelineEvent LastCue { get; private set; }

    public override void Start(Core core)
    {
      base.Start(core);
      timeSource = core;
    }

    public override void OnTick()
    {
      base.OnTick();
      // BeginEditCue is called again on every tick until the panel becomes visible.
      if (Cue != null && !Visible)
      {
        BeginEditCue(Cue);
      }
      else if (Cue == null && Visible)
      {
        if (LastCue != null)
        {
          EndEditCue(LastCue);
          LastCue = null;
        }
        Visible = false;
        Invalidate();
      }
    }

    protected virtual void DrawCue(Graphics g, Pen pen, Brush brush, Brush bgBrush, RectangleF rect, TimelineEvent cue)
    {
      if (cue == null)
      {
        DrawControls(g, pen, brush, bgBrush, rect, null);
        return;
      }

      // The digital font is sized to the row height in pixels and rebuilt only when that height
      // changes.
      if (timeFont == null || Math.Abs(timeFont.Size - rect.Height) > 0.001f)
        timeFont = new Font(Fonts.Digital, rect.Height, GraphicsUnit.Pixel);

      var cueRect = rect;
      cueRect.Width = rect.Height;

      if (cue.HasCue)
      {
        var cueFont = new Font(TextField.Font, FontStyle.Bold);
        g.FillRectangle(brush, cueRect);
        g.DrawString(cue.Cue.ToString(CultureInfo.InvariantCulture), cueFont, bgBrush, cueRect, StringFormats.CENTER_BOX);
      }
      g.DrawRectangle(pen, cueRect);

      var sampleText = Settings.Display.Highlight.isForward()
        ? Settings.Display.Highlight == HighlightType.ForwardOffset ? "00:00:00:00" : "00:00:00"
        : "-00:00:00";

      var timeSize = g.MeasureString(sampleText, timeFont);
      var timeRect = rect;
      timeRect.X += rect.Height * 1.2f;
      timeRect.Width = timeSize.Width;

      // Reverse modes show the frames from the cue to the end of the timeline: with TotalFrames
      // 1500 and a cue at frame 500, the text is -1000 frames formatted as time.
      var frame = Settings.Display.Highlight.isForward()
        ? cue.Frame
        : timeSource.TotalFrames - cue.Frame;
      // ForwardOffset adds the source's hour and minute offsets converted to frames, rounded to a
      // whole frame.
      if (Settings.Display.Highlight == HighlightType.ForwardOffset)
        frame += (int)Math.Round(timeSource.HourOffset * LTC.Timecode.FramesPerHour + timeSource.MinuteOffset * LTC.Timecode.FramesPerMinute);

      var timeText = (Settings.Display.Highlight.isForward() ? "" : "-")
        + frame.ToTimeString(Core.Framerate, Settings.Display.Highlight == HighlightType.ForwardOffset);
      var textRect = new RectangleF(timeRect.X - 8, timeRect.Y + 4, timeRect.Width + 4, timeRect.Height - 2);

      g.DrawRectangle(pen, timeRect);
      g.DrawString(timeText, timeFont, brush, textRect, StringFormats.RIGHT_BOX);

      // The time box starts 1.2 row heights in, so skipping its width plus 1.4 heights leaves a
      // gap of 0.2 heights before the controls area.
      var split   = timeSize.Width + rect.Height * 1.4f;
      rect.X     += split;
      rect.Width -= split;

      DrawControls(g, pen, brush, bgBrush, rect, cue);
    }

    protected virtual void DrawControls(Graphics graphics, Pen pen, Brush brush, Brush bgBrush,
      RectangleF rect, TimelineEvent cue)
    {
    }

    protected override void OnTextModified(string originalText, string text)
    {
      base.OnTextModified(originalText, text);
      CueModified?.Invoke(this, new EventArgs(LastCue, originalText, text));
    }

    protected virtual void OnCueCompleted(TimelineEvent cue, string originalText, string text)
    {
      CueCompleted?.Invoke(this, new EventArgs(cue, originalText, text));
    }
    protected override void OnCompleted(string originalText, string text)
    {
      base.OnCompleted(originalText, text);
      // The text passed here is the cue's Notes rather than the field text. LastCue is then
      // cleared, so a later tick with no cue hides the panel without calling EndEditCue.
      CueCompleted?.Invoke(this, new EventArgs(LastCue, originalText, LastCue?.Notes));
      LastCue = null;
    }
  }
}
