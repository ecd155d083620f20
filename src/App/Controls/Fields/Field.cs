/*
 * Serves as the abstract base for fields that are painted inside a Panel instead of being controls
 * of their own. The panel forwards mouse events through the MouseEventArgs overloads; these drop
 * input while the field is disabled, track a drag that began inside Rect, and pass plain
 * coordinates to the virtual hooks that subclasses override. Font and colours fall back to the
 * parent's until they are set. Draw builds pens and brushes from them, dimmed when disabled, and
 * then calls the subclass's abstract Draw. Focus goes through the optional ActionManager, which
 * OnTick polls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PelreLia.App.Actions;

namespace PelreLia.App.Controls.Fields {
	internal abstract class Field : IFocus {
		internal Panel Parent { get; }

		internal RectangleF Rect {
			get { return rect; }
			set {
				// The value is assigned before the comparison, so OnResize runs only when the
				// rectangle actually changes.
				if (rect != (rect = value)) OnResize();
			}
		}

		public bool RetainFocus { get { return false; } }
		public bool PropagateNativeKeyDown { get { return false; } }

		public Rectangle FocusRectangle { get { return Parent.RectangleToScreen(Rectangle.Round(Rect)); } }

		internal Font Font {
			get { return font ?? Parent.Font; }
			set { font = value; }
		}

		internal Color ForeColor {
			get {
				// Color.Empty means "unset", so the parent's colour is used until a colour is
				// assigned.
				if (foreColor != Color.Empty) return foreColor;
				return Parent.ForeColor;
			}
			set { foreColor = value; }
		}

		internal Color BackColor {
			get {
				if (backColor != Color.Empty) return backColor;
				return Parent.BackColor;
			}
			set { backColor = value; }
		}

		internal Color BorderColour {
			get {
				if (borderColour != Color.Empty) return borderColour;
				return Parent.ForeColor;
			}
			set { borderColour = value; }
		}

		internal Color HighlightColour {
			get {
				if (highlightColour != Color.Empty) return highlightColour;
				return Parent.HighlightColour;
			}
			set { highlightColour = value; }
		}

		internal bool Active {
			get { return active; }
			set {
				if (active != (active = value)) OnActiveChanged();
			}
		}

		internal bool Enabled {
			get { return enabled; }
			set {
				if (enabled != (enabled = value)) {
					// Disabling a field also clears focus and Active before the listeners are
					// notified.
					if (!value) IsFocused = Active = false;
					EnabledChanged?.Invoke(this, value);
					OnEnabledChanged(value);
				}
			}
		}

		internal bool AcceptFocus { get; set; }

		private readonly ActionManager actionManager;

		internal bool IsFocused { get; set; }

		protected bool Dragging { get; private set; }

		private bool active = true;
		private bool enabled = true;

		protected Field(Panel parent, ActionManager actionManager = null) {
			Parent = parent;
			this.actionManager = actionManager;

			// A field built without an action manager never takes focus, because TryFocus needs
			// the manager.
			AcceptFocus = this.actionManager != null;
		}

		internal virtual Field Accept(FieldValue param) {
			// The handler for the value's EnabledChanged is added only on the first Accept, so
			// accepting again does not stack handlers.
			if (initial) {
				initial = false;
				param.EnabledChanged += sender => { Enabled = param.Enabled; };
			}

			Enabled = param.Enabled;

			return this;
		}

		private bool initial = true;

		internal virtual void Dispose() { }

		internal virtual void OnTick() {
			if (actionManager != null) {
				var focused = IsFocused;
				// The manager can move focus elsewhere; polling on each tick catches the moment
				// this field gains focus and calls OnFocus once for that change.
				IsFocused = actionManager.Focus == this;
				if (IsFocused && !focused) OnFocus();
			}
		}

		public virtual void OnResize() { }

		protected virtual void OnActiveChanged() { }

		protected virtual void OnEnabledChanged(bool enabled) {
			Invalidate();
		}

		internal void OnMouseDown(MouseEventArgs e) {
			if (!Enabled) return;
			// A press outside Rect is ignored, so Dragging only starts for presses on this field.
			if (!Rect.Contains(e.Location)) return;

			Dragging = true;
			OnMouseDown(e.X, e.Y, e.Button);
			Invalidate();
		}

		internal virtual void OnMouseDown(int x, int y, MouseButtons buttons) { }

		internal void OnMouseMove(MouseEventArgs e) {
			if (!Enabled) return;
			OnMouseMove(e.X, e.Y, e.Button);
			// Move hooks run on every move, even outside Rect, but drag hooks run only while a
			// drag that started here is over the field.
			if (Dragging && Rect.Contains(e.Location))
				OnMouseDrag(e.X, e.Y, e.Button);
		}

		protected virtual void OnMouseMove(int x, int y, MouseButtons buttons) { }
		protected virtual void OnMouseDrag(int x, int y, MouseButtons buttons) { }
		internal virtual void OnMouseCaptureChanged(EventArgs e) { }

		internal void OnMouseUp(MouseEventArgs e) {
			if (!Enabled) {
				Dragging = false;
				return;
			}

			var hovered = Rect.Contains(e.Location);
			// A release is handled if the press began here or the pointer is over the field, and
			// only a release over the field asks for focus.
			if (Dragging | hovered) {
				Dragging = false;
				if (hovered) TryFocus();
				OnMouseUp(e.X, e.Y, e.Button);
			}
		}

		protected virtual void OnMouseUp(int x, int y, MouseButtons buttons) { }

		protected virtual void TryFocus() {
			if (!AcceptFocus || actionManager == null || IsFocused) return;

			actionManager.Focus = this;
			// The manager may refuse focus, so success is confirmed by reading the focus back.
			if (actionManager.Focus == this) {
				OnFocus();
				IsFocused = true;
				Invalidate();
			}
		}

		protected virtual void OnFocus() { }

		public virtual FocusResult HandleAction(IActionContext context, IActionSource source, KeyEventArgs e,
			ActionState state) {
			return FocusResult.CancelPass;
		}

		internal void Draw(Graphics g, RectangleF rect) {
			Rect = rect;
			Draw(g);
		}

		internal void Draw(Graphics g) {
			// A disabled field draws at alpha 100 of 255, while the background brush stays opaque.
			var foreColor = ForeColor.WithAlpha(Enabled ? 255 : 100);
			var highlightColour = HighlightColour.WithAlpha(Enabled ? 255 : 100);
			// These pens and brushes are disposed once the subclass's Draw returns, so subclasses
			// must not keep references to them.
			using (var pen = new Pen(foreColor, 1))
			using (var borderPen = new Pen(BorderColour.WithAlpha(Enabled ? 255 : 100), 1))
			using (var brush = new SolidBrush(foreColor))
			using (var bgBrush = new SolidBrush(BackColor))
			using (var highlightBrush = new SolidBrush(highlightColour))
				Draw(g, pen, borderPen, brush, bgBrush, highlightBrush);
		}

		protected abstract void Draw(Graphics g, Pen pen, Pen borderPen, Brush brush, Brush bgBrush,
			Brush highlightBrush);

		protected void Invalidate() {
			// The whole parent panel is repainted, since the field has no window of its own.
			Parent.Invalidate();
		}

		internal event Action<Field> Changed;
		internal event Action<Field> Submitted;

		protected virtual void OnChanged() {
			Changed?.Invoke(this);
		}

		protected virtual void OnSubmit() {
			Submitted?.Invoke(this);
		}

		internal event Action<Field, bool> EnabledChanged;

		private RectangleF rect;
		private Font font;
		private Color foreColor, backColor, borderColour, highlightColour;
	}
}
