/*
 * Edits the notes text of a timeline cue. The cue is drawn in the upper half of the content area
 * and the text field in the lower half. Editing starts from the cue's current notes and ends by
 * reporting the original text with the cue's notes. F2 is swallowed here. Note updates from remote
 * sources reach the open text field only when they target the frame being edited.
 */
using System;
using System.Drawing;
using PelreLia.App.Actions;
using PelreLia.App.Model;

namespace PelreLia.App.Controls.Panels {
	internal class NoteEditPanel : CueEditPanel {
		private RectangleF cueRect;
		private RectangleF textRect;


		public override FocusResult HandleAction(IActionContext context, IActionSource source, System.Windows.Forms.KeyEventArgs e, ActionState state) {
			//	Prevent F2
			if (e.KeyCode == System.Windows.Forms.Keys.F2)
				return FocusResult.Consume;

			return base.HandleAction(context, source, e, state);
		}

		protected override void BeginEditCue(TimelineEvent cue) {
			BeginEditing(cue.Notes);
		}

		protected override void EndEditCue(TimelineEvent cue) {
			OnCueCompleted(cue, OriginalText, cue?.Notes);
		}

		protected override void OnPaint(Graphics g, Pen pen, Brush brush, Brush bgBrush) {
			// Worked layout for a 300 px content height: p = 19.8, cueRect is the top 150 px inset
			// by p (110.4 high). textRect starts at the middle (y + 150) and is 130.2 high,
			// leaving a p margin at the bottom.
			var p = ContentRectangle.Height * 0.066f;
			var r = ContentRectangle;
			r.Height = ContentRectangle.Height * 0.5f;
			r.Inflate(-p, -p);
			cueRect = r;
			r.Height += p; 
			r.Y += ContentRectangle.Height * 0.5f - p;
			textRect = r;

			base.OnPaint(g, pen, brush, bgBrush);

			DrawCue(g, pen, brush, bgBrush, cueRect, Cue);
		}

		protected override void DrawTextField(Graphics g, Pen pen, Brush brush, Brush bgBrush, RectangleF a) {
			// The rectangle a is ignored; the text field always uses textRect as last computed in
			// OnPaint.
			base.DrawTextField(g, pen, brush, bgBrush, textRect);
		}

		[Action(nameof(UpdateNoteText), ActionParameter.Required, ActionParameter.Required, ActionParameter.Source, 
			Mode = Mode.Edit, Permissions = Permissions.Notes | Permissions.Edit, LogRateLimit = true)]
		public void UpdateNoteText(int frame, string notes, IActionSource source) {
			// Only remote updates are applied, and only when the edited cue is at the given frame;
			// anything else is dropped without error.
			if (!source.IsRemote)
				return;
			if (Cue == null || Cue.Frame != frame)
				return;

			TextField.UpdateText(notes);
		}
	}
}
