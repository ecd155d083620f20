/*
 * Draws a row of options, each with a selection glyph and its display name, and selects the option
 * whose drawn area gets a mouse release. Draw rebuilds the hit rectangles in option order, so
 * entry i of rectangles matches entry i of values. Value only takes strings from the option list.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PelreLia.App.Actions;
using PelreLia.Util;

namespace PelreLia.App.Controls.Fields {
	internal class RadioField : Field {
		public RadioField(Panel parent, ActionManager actionManager = null) : base(parent, actionManager) {}

		public virtual string Value {
			get { return value; }
			set {
				if (value == this.value) return;
				// A string that is not in the option list becomes the empty string, which selects
				// no option.
				this.value = Sanitise(value);
				// While the field is inactive, a new value is stored silently, with no Changed
				// event and no repaint.
				if (!Active) return;

				OnChanged();
				Invalidate();
			}
		}

		private readonly IList<string> values = new List<string>();

		private readonly IList<RectangleF> rectangles = new List<RectangleF>();

		internal override Field Accept(FieldValue param) {
			base.Accept(param);
			this.param = param;

			value = param.Value;
			// The option list is filled only on the first Accept, and later Accepts keep those
			// options.
			if (values.Count == 0)
				foreach (var v in param.Values)
					values.Add(v);
			return this;
		}

		private string value = "";

		private string Sanitise(string value) {
			if (!values.Contains(value))
				return "";
			return value;
		}

		protected override void OnMouseUp(int x, int y, MouseButtons buttons) {
			for (var i = 0; i < rectangles.Count; i++) {
				var rectangle = rectangles[i];
				if (!rectangle.Contains(x, y)) continue;
				Value = values[i];
				OnSubmit();
				break;
			}
		}

		private FieldValue param;

		protected override void Draw(Graphics g, Pen pen, Pen borderPen, Brush brush, Brush bgBrush,
			Brush highlightBrush) {
			rectangles.Clear();
			var textRect = Rect;

			g.SetClip(textRect);
			foreach (var v in values) {
				var optionRect = textRect;
				var selected = v == value;
				var checkCircle = selected ? "\uF303" : "\uF096";
				g.DrawStringEx(ref textRect, Font, selected && Enabled ? highlightBrush : brush,
					StringFormats.LEFT_BOX, checkCircle, param.ValueName(v), " ");
				// textRect.X is read back after DrawStringEx to give each option's width, which
				// becomes its hit rectangle.
				optionRect.Width = textRect.X - optionRect.X;
				rectangles.Add(optionRect);
			}

			g.ResetClip();
		}
	}
}
