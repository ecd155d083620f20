/*
 * Draws a mute button and a horizontal volume bar, turning mouse clicks and drags on them into
 * SetVolume and SetMute actions sent through Core. Core holds the volume on a 0–255 scale. The
 * control only reads it when painting, and repaints whenever Core reports a volume, mute, device
 * or source-name change. Until Start supplies the Core, the setters do nothing.
 */
using PelreLia.App.Actions;
using PelreLia.App.Controls.Panels;
using PelreLia.Util;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelreLia.App.Controls
{
  public class VolumeControl : Panel, IPanel, ITickable
  {
    private Core core;
    private bool dragging;
    private bool muteClicked;

    internal ushort Volume
    {
      get => core.Volume;
      set
      {
        if (core != null)
          core.Volume = value;
      }
    }

    internal float VolumePct
    {
      // Maps 0–255 to 0–1; the setter scales back and clamps, so 0.5 becomes 127.5 and is stored
      // as 127.
      get => core.Volume / 255f;
      set
      {
        if (core != null)
          core.Volume = (ushort)(value * 255).Clamp(0, 255);
      }
    }

    internal bool Mute
    {
      get => core.Mute;
      set
      {
        if (core != null)
          core.Mute = value;
      }
    }

    public void Start(Core core)
    {
      this.core = core;
      core.MutedChanged              += UpdateVolume;
      core.VolumeChanged             += UpdateVolume;
      core.MediaPlayerDeviceChanged  += UpdateVolume;
      core.SourceNameChanged         += UpdateVolume;
      UpdateVolume();
    }

    public void OnTick()
    {
    }

    private void UpdateVolume()
    {
      Invalidate();
    }

    private void UpdateVolume(string sourceName)
    {
      Invalidate();
    }

    private void ApplyVolume(float pos, float max)
    {
      // The position is taken as a share of the bar width and clamped, so a drag past either end
      // sets 0 or 255; 30 px into a 200 px bar gives 38.
      var volume = (ushort)(pos / max * 255).Clamp(0, 255);
      core.HandleAction(ActionSources.Local, "SetVolume", volume);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      if (e.Button != MouseButtons.Left)
        return;

      InitRectangles(out var muteRect, out var barRect);

      // Mute only arms on press; it toggles on release if the pointer is still over the button, so
      // sliding off cancels it.
      if (muteRect.Contains(e.Location))
        muteClicked = true;

      if (barRect.Contains(e.Location))
      {
        dragging    = true;
        ApplyVolume(e.X - barRect.X, barRect.Width);
      }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      // Once a drag starts on the bar, it follows the pointer anywhere until the left button is
      // released.
      if (dragging)
      {
        InitRectangles(out _, out var barRect);
        ApplyVolume(e.X - barRect.X, barRect.Width);
      }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      if (e.Button != MouseButtons.Left)
        return;

      InitRectangles(out var muteRect, out _);

      if (muteClicked && muteRect.Contains(e.Location))
        core.HandleAction(ActionSources.Local, "SetMute", !Mute);

      dragging    = false;
      muteClicked = false;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      var g         = e.Graphics;
      var borderPen = new Pen(ForeColor, 1);
      var textBrush = new SolidBrush(ForeColor);
      var bgBrush   = new SolidBrush(BackColor);

      InitRectangles(out var muteRect, out var barRect);

      var muteFont  = new Font(Fonts.FontAwesome, muteRect.Height * 0.5f, FontStyle.Regular, GraphicsUnit.Pixel);
      var valueFont = new Font(Font.FontFamily, muteRect.Height * 0.5f, FontStyle.Regular, GraphicsUnit.Pixel);
      if (Mute)
      {
        var text = "\uf026×";
        g.DrawRectangle(borderPen, muteRect);
        g.FillRectangle(textBrush, muteRect);
        g.DrawString(text, muteFont, bgBrush, muteRect, StringFormats.CENTER_BOX);
      }
      else
      {
        var text = "\uf028";
        g.DrawRectangle(borderPen, muteRect);
        g.DrawString(text, muteFont, textBrush, muteRect, StringFormats.CENTER_BOX);
      }

      g.DrawRectangle(borderPen, barRect);
      // The slider is 20% of the bar height wide and travels over the bar width minus its own
      // width, so at 100% it ends flush with the right border.
      var sliderW = barRect.Height * 0.2f;
      var totalW = barRect.Width - sliderW;
      var sliderX = VolumePct * totalW;

      var innerRect = barRect;
      innerRect.Width = sliderX;
      g.FillRectangle(new SolidBrush(ForeColor.WithAlpha(64)), innerRect);

      var text1 = (Math.Round(VolumePct * 100f)).ToString("F0") + "%";
      g.DrawString(text1, valueFont, textBrush, barRect, StringFormats.CENTER_BOX);

      var sliderRect = new RectangleF(barRect.X + sliderX, barRect.Y, sliderW, barRect.Height);
      g.FillRectangle(textBrush, sliderRect);

      // Redrawing the percentage in the background colour, clipped to the slider, keeps the part
      // of the text the slider covers readable.
      g.SetClip(sliderRect);
      g.DrawString(text1, valueFont, bgBrush, barRect, StringFormats.CENTER_BOX);
      g.ResetClip();
    }

    private void InitRectangles(out RectangleF muteRect, out RectangleF barRect)
    {
      var bounds = ClientRectangle;
      // One pixel shorter, so the rectangles' bottom edge, which DrawRectangle paints one pixel
      // beyond the height, stays inside the client area.
      bounds.Height--;

      muteRect       = (RectangleF)bounds;
      muteRect.Width = bounds.Height;

      barRect        = muteRect;
      barRect.X      += muteRect.Width * 1.4f;
      // The mute square is as wide as the height, and the bar starts 1.4 heights in and is 10
      // heights wide. A 21 px control gives a 20 px square and a bar 200 px wide starting at x 28.
      barRect.Width  = muteRect.Width * 10;
    }

    [Action("IncreaseVolume",  Keys.Multiply, 8,  Repeat = true, Role = Role.Server, Permissions = Permissions.Playback)]
    [Action("DecreaseVolume",  Keys.Divide,   -8, Repeat = true, Role = Role.Server, Permissions = Permissions.Playback)]
    [HelpText(Category.Media, "IncreaseVolume",  "Increase the media player volume by 3%")]
    [HelpText(Category.Media, "DecreaseVolume",  "Decrease the media player volume by 3%")]
    public void AdjustVolume(int offset)
    {
      // The offset comes from the action attribute: 8 of 255 is about 3% per step, clamped at both
      // ends.
      Volume = (ushort)(Volume + offset).Clamp(0, 255);
    }

    string ITickable.Name => Name;
  }
}
