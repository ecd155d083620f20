/*
 * Shows a prompt inside the panel and reports which button the user chose. Show sets the title,
 * message and button captions, stores the accept and reject callbacks and makes the panel visible.
 * A button click runs its stored callback, then UnShow clears both callbacks and hides the panel.
 * Without a reject callback the reject button is hidden and the accept button takes its column
 * too.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace PelreLia.App.Controls.Panels {
	public class MessagePanel : DialogPanel {
		private Action acceptAction;
		private Action rejectAction;


		private TableLayoutPanel layout;
		private Label lblMessage;
		private Button btnAccept;
		private Button btnReject;


		public string Message {
			get => lblMessage.Text;
			set {
				lblMessage.Text = value;
				Invalidate();
			}
		}

		public override Color ForeColor {
			get => base.ForeColor;
			set {
				base.ForeColor = value;
				btnAccept.ForeColor = value;
				btnReject.ForeColor = value;
			}
		}



		public MessagePanel() {
			InitializeComponent();

			btnAccept.Click += HandleAcceptClick;
			btnReject.Click += HandleRejectClick;
		}

		protected override void OnUpdateHighlight(Color highlightColour) {
			base.OnUpdateHighlight(highlightColour);
			lblMessage.ForeColor = highlightColour;
		}

		protected override void OnResize(EventArgs eventargs) {
			base.OnResize(eventargs);

			// Font height is one sixteenth of the client height, clamped to 8–32 px: a 320 px tall
			// panel gives 20 px text, shared by the label and both buttons.
			lblMessage.Font = new Font(Font.FontFamily, (ClientSize.Height * 0.0625f).Clamp(8, 32), FontStyle.Regular,
				GraphicsUnit.Pixel);
			btnAccept.Font = lblMessage.Font;
			btnReject.Font = lblMessage.Font;
			
			// The button row is set back to a fixed 40 px on every resize, so the message row
			// alone absorbs height changes.
			layout.RowStyles[2] = new RowStyle(SizeType.Absolute, 40);
		}


		private void HandleAcceptClick(object sender, EventArgs e) {
			acceptAction?.Invoke();
			// Runs after the callback so the callbacks are already cleared when the panel hides,
			// and a later click cannot replay an old action.
			UnShow();
		}

		private void HandleRejectClick(object sender, EventArgs e) {
			rejectAction?.Invoke();
			UnShow();
		}

		public void Show(string title, string message, string acceptText, Action acceptAction, string rejectText, Action rejectAction = null) {
			Text = title;
			Message = message;

			btnAccept.Text = acceptText ?? "OK";
			btnReject.Text = rejectText ?? "Cancel";

			this.acceptAction = acceptAction;
			this.rejectAction = rejectAction;

			btnReject.Visible = (rejectAction != null);

			layout.SuspendLayout();
			// With no reject button, accept spans columns 2 and 3; layout is suspended so the span
			// and visibility change apply in one pass.
			layout.SetColumnSpan(btnAccept, (rejectAction != null ? 1 : 2));
			layout.ResumeLayout(true);

			Visible = true;
		}

		public void UnShow() {
			acceptAction = rejectAction = null;
			Visible = false;
		}


		private void InitializeComponent() {
			this.layout = new System.Windows.Forms.TableLayoutPanel();
			this.lblMessage = new System.Windows.Forms.Label();
			this.btnAccept = new System.Windows.Forms.Button();
			this.btnReject = new System.Windows.Forms.Button();
			this.layout.SuspendLayout();
			this.SuspendLayout();
			// 
			// layout
			// 
			this.layout.ColumnCount = 6;
			this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 5F));
			this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 45F));
			this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
			this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
			this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 45F));
			this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 5F));
			this.layout.Controls.Add(this.lblMessage, 1, 1);
			this.layout.Controls.Add(this.btnAccept, 2, 2);
			this.layout.Controls.Add(this.btnReject, 3, 2);
			this.layout.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layout.Name = "layout";
			this.layout.RowCount = 4;
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 5F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 80F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 15F));
			this.layout.TabIndex = 0;
			this.layout.SetColumnSpan(this.lblMessage, 4);
			// 
			// lblMessage
			// 
			this.lblMessage.AutoSize = true;
			this.lblMessage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblMessage.Location = new System.Drawing.Point(33, 0);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.TabIndex = 0;
			this.lblMessage.Text = "{{ Prompt Text }}";
			this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// btnAccept
			// 
			this.btnAccept.Dock = System.Windows.Forms.DockStyle.Fill;
			this.btnAccept.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnAccept.Font = new System.Drawing.Font("Consolas", 6F);
			this.btnAccept.Location = new System.Drawing.Point(495, 341);
			this.btnAccept.Name = "btnAccept";
			this.btnAccept.Size = new System.Drawing.Size(118, 34);
			this.btnAccept.TabIndex = 2005;
			this.btnAccept.Text = "OK";
			this.btnAccept.UseVisualStyleBackColor = true;
			this.btnAccept.Click += HandleAcceptClick;
			// 
			// btnReject
			// 
			this.btnReject.Dock = System.Windows.Forms.DockStyle.Fill;
			this.btnReject.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnReject.Font = new System.Drawing.Font("Consolas", 6F);
			this.btnReject.Location = new System.Drawing.Point(495, 341);
			this.btnReject.Name = "btnReject";
			this.btnReject.Size = new System.Drawing.Size(118, 34);
			this.btnReject.TabIndex = 2005;
			this.btnReject.Text = "Cancel";
			this.btnReject.UseVisualStyleBackColor = true;
			this.btnReject.Click += HandleRejectClick;
			// 
			// MessagePanel
			// 
			this.Font = new System.Drawing.Font("Consolas", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Controls.Add(this.layout);
			this.layout.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	}
}
