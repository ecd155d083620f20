/*
 * Base panel that hosts one text field for editing a string and reports it through two events.
 * Modified fires with the trimmed text on every change, and Completed fires with the original and
 * trimmed text when editing ends. BeginEditing loads the text and shows the panel. Keyboard
 * actions arrive through HandleAction, while mouse input and ticks are forwarded to the field.
 * Editing ends on the close button, on Escape or Return key-up, on a cancel action, or when the
 * action context leaves Edit mode.
 */
using PelreLia.App.Actions;
using PelreLia.App.Controls.Fields;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelreLia.App.Controls.Panels
{
  internal abstract class EditPanel : DialogPanel, IPanel, ITickable, IFocus
  {
    public class EventArgs : System.EventArgs
    {
      public string OriginalText { get; }
      public string Text { get; }

      public EventArgs(string originalText, string text)
      {
        OriginalText = originalText;
        Text         = text;
      }
    }

    public event EventHandler<EventArgs> Modified;
    public event EventHandler<EventArgs> Completed;

    public bool     RetainFocus          => true;
    public bool     PropagateNativeKeyDown => true;
    public Rectangle FocusRectangle      => RectangleToScreen(ClientRectangle);

    internal TextField TextField { get; }
    protected string      OriginalText { get; set; }

    protected EditPanel()
    {
      // The field starts focused and limited to 64 characters, and its Changed event drives
      // OnTextModified.
      TextField = new TextField(this, null)
        {
          AutoSize   = true,
          IsFocused  = true,
          MaxLength  = 64
        };
      TextField.Changed    += HandleTextChanged;
    }

    public virtual void Start(Core core)
    {
      ShowCloseButton = true;
    }

    public virtual void OnTick()
    {
      TextField.OnTick();
    }

    protected void BeginEditing(string text)
    {
      // Null becomes an empty string, and the same value is kept as OriginalText so completion
      // handlers can compare it with the edit.
      OriginalText = TextField.Text = text ?? "";
      TextField.CursorPos = TextField.Text.Length;
      Visible = true;
      Invalidate();
    }

    private void HandleTextChanged(Field field)
    {
      OnTextModified(OriginalText, TextField.Text.Trim());
    }

    protected override void OnCloseClicked()
    {
      OnCompleted(OriginalText, TextField.Text.Trim());
      base.OnCloseClicked();
    }

    public virtual FocusResult HandleAction(IActionContext context, IActionSource source, KeyEventArgs e, ActionState state)
    {
      if (state == ActionState.Cancel)
      {
        OnCompleted(OriginalText, TextField.Text.Trim());
        return FocusResult.CancelPass;
      }

      // Any action arriving outside Edit mode closes the edit and passes the action on.
      if (context.Mode != Mode.Edit)
      {
        OnCompleted(OriginalText, TextField.Text.Trim());
        return FocusResult.Pass;
      }

      // Escape and Return both complete with the current text. The key-down is consumed too so it
      // does not reach other handlers, and completion waits for the key-up.
      if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Return)
      {
        if (state == ActionState.KeyUp)
          OnCompleted(OriginalText, TextField.Text.Trim());
        return FocusResult.Consume;
      }

      // Remaining key-ups are swallowed here, so the field only ever sees the other action states.
      if (state == ActionState.KeyUp)
        return FocusResult.Consume;

      return TextField.Enabled
        ? TextField.HandleAction(context, source, e, state)
        : UnhandledAction(context, source, e, state);
    }

    protected virtual FocusResult UnhandledAction(IActionContext context, IActionSource source, KeyEventArgs e, ActionState state)
    {
      // Keys that neither move the cursor, edit, act as modifiers nor produce a character are
      // passed on. All typing keys are consumed so they cannot fire shortcuts while this panel has
      // focus.
      if (e.KeyCode != Keys.Left && e.KeyCode != Keys.Right && e.KeyCode != Keys.Home && e.KeyCode != Keys.End &&
          e.KeyCode != Keys.Delete && e.KeyCode != Keys.Back &&
          e.KeyCode != Keys.ShiftKey && e.KeyCode != Keys.Alt && e.KeyCode != Keys.ControlKey &&
          e.KeyCode != Keys.Capital &&
          e.KeyCode.GetKeyChar() == 0)
      {
        return FocusResult.CancelPass;
      }

      return FocusResult.Consume;
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      TextField.OnMouseDown(e);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      TextField.OnMouseMove(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      TextField.OnMouseUp(e);
    }

    protected sealed override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      var pen       = new Pen(ForeColor, 1);
      var brush     = new SolidBrush(ForeColor);
      var bgBrush   = new SolidBrush(BackColor);

      OnPaint(e.Graphics, pen, brush, bgBrush);
    }

    protected virtual void OnPaint(Graphics g, Pen pen, Brush brush, Brush bgBrush)
    {
      // A margin of 6.6% of the content height on every side: a height of 100 gives 6.6 and a
      // field 86.8 high.
      var margin = ContentRectangle.Height * 0.066f;
      var fieldRect = ContentRectangle;
      fieldRect.Inflate(-margin, -margin);

      DrawTextField(g, pen, brush, bgBrush, fieldRect);
    }

    protected virtual void DrawTextField(Graphics g, Pen pen, Brush brush, Brush bgBrush, RectangleF rect)
    {
      // Font size is 60% of the field height in pixels (86.8 gives about 52), rebuilt only when it
      // changes.
      var desiredFontSize = rect.Height * 0.6f;
      if (Math.Abs(TextField.Font.Size - desiredFontSize) > 0.001f)
      {
        TextField.Font = new Font(Font.FontFamily, desiredFontSize, 
          FontStyle.Regular, GraphicsUnit.Pixel);
      }
      // Alpha 64 of 255 gives a roughly quarter-opaque tint of the foreground.
      TextField.BackColor = ForeColor.WithAlpha(64);
      TextField.Draw(g, rect);
    }

    protected virtual void OnTextModified(string originalText, string text)
    {
      Modified?.Invoke(this, new EventArgs(originalText, text));
    }

    protected virtual void OnCompleted(string originalText, string text)
    {
      Completed?.Invoke(this, new EventArgs(originalText, text));
    }

    string ITickable.Name => Name;
  }
}
