/*
 * Shows an overlay window with a title, a progress bar and a time label, with colours and timing
 * taken from the settings. Its bounds and maximised state are restored on load and show. Each
 * later move or resize saves them, drops the border while maximised and scales the title font to
 * the window height. OnTick and the pass-through properties feed the time label and progress bar.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PelreLia.App.Config;
using PelreLia.App.Controls;

namespace PelreLia.App
{
	public class OverlayFrm : Form, IHighlightControl
	{
		public OverlayFrm()
		{
			InitializeComponent();
			// Captured now because Load's bound changes fire Move and Resize in the Normal state,
			// which reset OverlayMaximised to false before Shown reads this copy.
			wasMaximised = Settings.Window.OverlayMaximised;

			this.lblTime.ForeColor = Settings.Colours.OverlayForeColour;
			this.lblTime.FocusColour = Settings.Colours.OverlayForeColour;
			this.lblTime.HighlightColour = Settings.Colours.OverlayForeColour;
			this.lblTime.LowlightColour = Settings.Colours.OverlayForeColour;
			this.ForeColor = Settings.Colours.OverlayForeColour;

			this.BackColor = Settings.Colours.OverlayBackColour;

			lblTime.Framerate = Core.Framerate;
			lblTime.CountdownSeconds = Settings.Output.CountdownSeconds;
			lblTime.CountdownFramesOnly = Settings.Output.CountdownSeconds < 2;
		}

		public void HandleCountdownDurationChanged(int countdownSeconds)
		{
			this.lblTime.CountdownSeconds = countdownSeconds;
			this.lblTime.CountdownFramesOnly = countdownSeconds < 2;
		}

		private void HandleLoad(object sender, EventArgs e)
		{
			// Saved bounds pass through MainFrm.EnsureWindowVisible, and the returned bounds are
			// both applied and written back so the settings match the window.
			var restored = MainFrm.EnsureWindowVisible(Settings.Window.OverlayPosition,
													   Settings.Window.OverlaySize);
			this.Location = Settings.Window.OverlayPosition = restored.Location;
			this.Size = Settings.Window.OverlaySize = restored.Size;
		}

		private void HandleMoveSize(object sender, EventArgs e)
		{
			// Mono: auto-scaling in InitializeComponent resizes the form before it has a window;
			// storing that would overwrite the remembered bounds.
			if (!this.IsHandleCreated)
			{
				return;
			}
			// Bounds are kept only from the Normal state, so the next restore uses the last
			// unmaximised position and size.
			if (this.WindowState == FormWindowState.Normal)
			{
				Settings.Window.OverlayPosition   = this.Location;
				Settings.Window.OverlaySize       = this.Size;
				Settings.Window.OverlayMaximised  = false;
				Settings.Save();
			}
			else if (this.WindowState == FormWindowState.Maximized)
			{
				this.FormBorderStyle              = FormBorderStyle.None;
				Settings.Window.OverlayMaximised  = true;
				Settings.Save();
			}
			else
			{
				this.FormBorderStyle              = FormBorderStyle.Sizable;
				Settings.Window.OverlayMaximised  = false;
				Settings.Save();
			}

			// Title height is 5% of the client height, capped at 120 pixels: a 618-pixel client
			// gives 30.9. A zero height, as when minimised, gives 0, which Font rejects, hence the
			// early return.
			var fontSize = Math.Min(ClientSize.Height * 0.05f, 120);
			if (fontSize < 0.1f)
			{
				return;
			}
			this.lblTitle.Font = new Font(this.lblTitle.Font.FontFamily, fontSize, GraphicsUnit.Pixel);
		}

		public void OnTick()
		{
			this.lblTime.OnTick();
		}

		private void HandleKeyUp(object sender, KeyEventArgs e)
		{
			// Escape first leaves maximised mode and restores the border; only a second Escape, or
			// one while not maximised, closes the form.
			if (e.KeyCode == Keys.Escape)
			{
				if (WindowState == FormWindowState.Maximized)
				{
					this.WindowState = FormWindowState.Normal;
					this.FormBorderStyle = FormBorderStyle.Sizable;
				}
				else
				{
					this.Close();
				}
			}
		}

		private readonly bool wasMaximised;

		private void HandleShown(object sender, EventArgs e)
		{
			if (wasMaximised)
			{
				WindowState = FormWindowState.Maximized;
			}
		}

		public Color HighlightColour
		{
			get => this.lblTime.HighlightColour;
			set => this.lblTime.HighlightColour = value;
		}

		public Color FocusColour
		{
			get => this.lblTime.FocusColour;
			set => this.lblTime.FocusColour = value;
		}

		public ITimeSource TimeSource
		{
			get => lblTime.TimeSource;
			set => this.lblTime.TimeSource = value;
		}

		public Font TimeFont
		{
			get => lblTime.Font;
			set => lblTime.Font = value;
		}

		public string Title
		{
			get => lblTitle.Text;
			set => lblTitle.Text = value;
		}

		public int TotalFrames
		{
			get => progressBar.TotalFrames;
			set => progressBar.TotalFrames = value;
		}

		public int CurrentFrame
		{
			get => progressBar.CurrentFrame;
			set => progressBar.CurrentFrame = value;
		}

		private IContainer components;
		private TableLayoutPanel tableLayoutPanel1;
		private TimeLabel lblTime;
		private Label lblTitle;
		private OverlayProgressBar progressBar;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays the controls on a six by six percentage grid, with the time label spanning four
		/// rows at column 4, and routes both Move and Resize to HandleMoveSize.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(OverlayFrm));
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.lblTime = new TimeLabel();
			this.lblTitle = new Label();
			this.progressBar = new OverlayProgressBar();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 6;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 4F));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40F));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 2F));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 4F));
			this.tableLayoutPanel1.Controls.Add(this.lblTime, 4, 1);
			this.tableLayoutPanel1.Controls.Add(this.lblTitle, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.progressBar, 1, 3);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new Point(0, 0);
			this.tableLayoutPanel1.Margin = new Padding(0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 6;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 5F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 2.5F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 7.5F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 5F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 7.5F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 72.5F));
			this.tableLayoutPanel1.Size = new Size(1135, 618);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// lblTime
			// 
			this.lblTime.CountdownFont = new Font("Digital-7 Mono", 84F);
			this.lblTime.CountdownFramesOnly = false;
			this.lblTime.CountdownSeconds = 1;
			this.lblTime.Dock = DockStyle.Fill;
			this.lblTime.FocusColour = Color.White;
			this.lblTime.Font = new Font("Digital-7 Mono", 41F);
			this.lblTime.ForeColor = Color.White;
			this.lblTime.Framerate = 30;
			this.lblTime.Highlight = HighlightType.Forward;
			this.lblTime.HighlightColour = Color.White;
			this.lblTime.Location = new Point(807, 33);
			this.lblTime.LowlightColour = Color.Gray;
			this.lblTime.Name = "lblTime";
			this.tableLayoutPanel1.SetRowSpan(this.lblTime, 4);
			this.lblTime.SegmentColour = Color.FromArgb(24, 24, 24);
			this.lblTime.Segments = "";
			this.lblTime.Size = new Size(277, 131);
			this.lblTime.TabIndex = 0;
			this.lblTime.TimeSource = null;
			this.lblTime.TopTextOnly = false;
			// 
			// lblTitle
			// 
			this.tableLayoutPanel1.SetColumnSpan(this.lblTitle, 3);
			this.lblTitle.Dock = DockStyle.Fill;
			this.lblTitle.Font = new Font("Consolas", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.lblTitle.Location = new Point(45, 45);
			this.lblTitle.Margin = new Padding(0);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new Size(759, 46);
			this.lblTitle.TabIndex = 1;
			this.lblTitle.Text = "PelreLia";
			// 
			// progressBar
			// 
			this.tableLayoutPanel1.SetColumnSpan(this.progressBar, 2);
			this.progressBar.CurrentFrame = 0;
			this.progressBar.Dock = DockStyle.Fill;
			this.progressBar.Location = new Point(48, 94);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new Size(731, 24);
			this.progressBar.TabIndex = 2;
			this.progressBar.Text = "overlayProgressBar1";
			this.progressBar.TotalFrames = 0;
			// 
			// OverlayFrm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.Black;
			this.ClientSize = new Size(1135, 618);
			this.Controls.Add(this.tableLayoutPanel1);
			this.ForeColor = Color.White;
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.Name = "OverlayFrm";
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "PelreLia Overlay";
			this.Load += new EventHandler(this.HandleLoad);
			this.Shown += new EventHandler(this.HandleShown);
			this.KeyUp += new KeyEventHandler(this.HandleKeyUp);
			this.Move += new EventHandler(this.HandleMoveSize);
			this.Resize += new EventHandler(this.HandleMoveSize);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
