using PelreLia.App.Controls;
using PelreLia.LTC;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelreLia.App.Controls.Panels.Timecode
{
	using Timecode = PelreLia.LTC.Timecode;

    partial class TimecodePanel : ITickable
    {
		string ITickable.Name => Name;

		void InitializeComponent ()
		{
			layout = new TableLayoutPanel();
			buttonLayout = new TableLayoutPanel();
			lblDevice = new Label();
			nsHours = new NumberSpinner(1, 24);
			nsMinutes = new NumberSpinner(1, 60);
			nsSeconds = new NumberSpinner(1, 60);
			nsFrames = new NumberSpinner(1, (int)Math.Floor(Timecode.FramesPerSecond));
			nsFrameOffset = new NumberSpinner(1, 0);
			btnZero = new GlyphButton();
			btnNow = new GlyphButton();
			btnStop = new GlyphButton();
			btnRun = new GlyphButton();
			sourceSelector = new TimecodeSourceSelector ();
			lblOverrun = new Label();
			lstOverrun = new ComboBoxEx();
			lblTimecodeOffset = new Label();
			lstTimecodeOffset = new ComboBoxEx();

			buttonLayout.SuspendLayout();
			layout.SuspendLayout();
			SuspendLayout();

			layout.BackColor = System.Drawing.Color.Transparent;
			layout.ColumnCount = 8;
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 17F));
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 8F));
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 12.5F));
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 12.5F));
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 17F));
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 8F));
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 12.5F));
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 12.5F));
			layout.Controls.Add(lblDevice, 0, 0);
			layout.Controls.Add(nsHours, 0, 1);
			layout.Controls.Add(nsMinutes, 2, 1);
			layout.Controls.Add(nsSeconds, 4, 1);
			layout.Controls.Add(nsFrames, 6, 1);
			layout.Controls.Add(buttonLayout, 2, 2);
			layout.Controls.Add(sourceSelector, 0, 3);
			layout.Controls.Add(lblOverrun, 0, 4);
			layout.Controls.Add(lstOverrun, 1, 4);
			layout.Controls.Add(lblTimecodeOffset, 4, 4);
			layout.Controls.Add(lstTimecodeOffset, 5, 4);
			layout.Dock = DockStyle.Fill;
			layout.Name = "layout_";
			layout.RowCount = 5;
			layout.RowStyles.Add(new RowStyle(SizeType.Percent, 8F));
			layout.RowStyles.Add(new RowStyle(SizeType.Percent, 23F));
			layout.RowStyles.Add(new RowStyle(SizeType.Percent, 10F));
			layout.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			layout.RowStyles.Add(new RowStyle(SizeType.Percent, 9F));
			layout.Size = new System.Drawing.Size(647, 380);
			layout.TabIndex = 0;

			layout.SetColumnSpan(lblDevice, 8);
			lblDevice.AutoEllipsis = true;
			lblDevice.BackColor = System.Drawing.Color.Transparent;
			lblDevice.Click += HandleDeviceClicked;
			lblDevice.Cursor = Cursors.Hand;
			lblDevice.Dock = DockStyle.Fill;
			lblDevice.Font = new System.Drawing.Font("Consolas", 12.5F, FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			lblDevice.Location = new System.Drawing.Point(33, 130);
			lblDevice.Name = "lblDevice";
			lblDevice.TabIndex = 4;
			lblDevice.Text = "Disabled";
			lblDevice.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

			layout.SetColumnSpan(nsHours, 2);
			nsHours.Dock = DockStyle.Fill;
			nsHours.DoubleDigits = true;
			nsHours.Location = new System.Drawing.Point(0, 0);
			nsHours.Name = "nsHours";
			nsHours.Size = new System.Drawing.Size(150, 150);
			nsHours.TabIndex = 0;
			nsHours.Text = "Hours";
			nsHours.ValueChanged += HandleValueChanged;

			layout.SetColumnSpan(nsMinutes, 2);
			nsMinutes.Dock = DockStyle.Fill;
			nsMinutes.DoubleDigits = true;
			nsMinutes.Location = new System.Drawing.Point(0, 0);
			nsMinutes.Name = "nsMinutes";
			nsMinutes.Size = new System.Drawing.Size(150, 150);
			nsMinutes.TabIndex = 1;
			nsMinutes.Text = "Minutes";
			nsMinutes.ValueChanged += HandleValueChanged;

			layout.SetColumnSpan(nsSeconds, 2);
			nsSeconds.Dock = DockStyle.Fill;
			nsSeconds.DoubleDigits = true;
			nsSeconds.Location = new System.Drawing.Point(0, 0);
			nsSeconds.Name = "nsSeconds";
			nsSeconds.Size = new System.Drawing.Size(150, 150);
			nsSeconds.TabIndex = 2;
			nsSeconds.Text = "Seconds";
			nsSeconds.ValueChanged += HandleValueChanged;

			layout.SetColumnSpan(nsFrames, 2);
			nsFrames.Dock = DockStyle.Fill;
			nsFrames.DoubleDigits = true;
			nsFrames.Location = new System.Drawing.Point(0, 0);
			nsFrames.Name = "nsFrames";
			nsFrames.Size = new System.Drawing.Size(150, 150);
			nsFrames.TabIndex = 3;
			nsFrames.Text = "Frames";
			nsFrames.ValueChanged += HandleValueChanged;

			nsFrameOffset.BackColor = System.Drawing.Color.Transparent;
			nsFrameOffset.DoubleDigits = true;
			nsFrameOffset.Name = "nsFrameOffset";
			nsFrameOffset.TabIndex = 4;
			nsFrameOffset.Size = new System.Drawing.Size(32, 32);
			nsFrameOffset.Text = "Offset";
			nsFrameOffset.MinValue = -29;
			nsFrameOffset.MaxValue = 29;
			nsFrameOffset.Editing = true;

			layout.SetColumnSpan(buttonLayout, 6);
			buttonLayout.Margin = new Padding(8, 0, 6, 0);
			buttonLayout.BackColor = System.Drawing.Color.Transparent;
			buttonLayout.ColumnCount = 4;
			buttonLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
			buttonLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
			buttonLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
			buttonLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
			buttonLayout.Controls.Add(btnZero, 0, 0);
			buttonLayout.Controls.Add(btnNow, 1, 0);
			buttonLayout.Controls.Add(btnStop, 2, 0);
			buttonLayout.Controls.Add(btnRun, 3, 0);
			buttonLayout.Dock = DockStyle.Fill;
			buttonLayout.Name = "buttonLayout";
			buttonLayout.RowCount = 1;
			buttonLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			buttonLayout.TabIndex = 0;

			btnZero.Dock = DockStyle.Fill;
			btnZero.Margin = new Padding(3, 0, 3, 0);
			btnZero.FlatStyle = FlatStyle.Flat;
			btnZero.Font = new System.Drawing.Font("Consolas", 10f);
			btnZero.Location = new System.Drawing.Point(495, 341);
			btnZero.Name = "btnZero";
			btnZero.Size = new System.Drawing.Size(118, 34);
			btnZero.TabIndex = 3001;
			btnZero.Text = "Zero";
			btnZero.UseVisualStyleBackColor = true;
			btnZero.Click += HandleZeroClick;

			btnNow.Dock = DockStyle.Fill;
			btnNow.Margin = new Padding(3, 0, 3, 0);
			btnNow.FlatStyle = FlatStyle.Flat;
			btnNow.Font = new System.Drawing.Font("Consolas", 10f);
			btnNow.Location = new System.Drawing.Point(495, 341);
			btnNow.Name = "btnNow";
			btnNow.Size = new System.Drawing.Size(118, 34);
			btnNow.TabIndex = 3002;
			btnNow.Text = "Now";
			btnNow.UseVisualStyleBackColor = true;
			btnNow.Click += HandleNowClick;

			btnStop.Dock = DockStyle.Fill;
			btnStop.Margin = new Padding(3, 0, 3, 0);
			btnStop.FlatStyle = FlatStyle.Flat;
			btnStop.Glyph = "\uF04D";
			btnStop.Font = new System.Drawing.Font("Consolas", 10f);
			btnStop.Location = new System.Drawing.Point(495, 341);
			btnStop.Name = "btnStop";
			btnStop.Size = new System.Drawing.Size(118, 34);
			btnStop.TabIndex = 3003;
			btnStop.Text = "Stop";
			btnStop.UseVisualStyleBackColor = true;
			btnStop.Click += HandleStopClick;

			btnRun.Dock = DockStyle.Fill;
			btnRun.Margin = new Padding(3, 0, 3, 0);
			btnRun.FlatStyle = FlatStyle.Flat;
			btnRun.Glyph = "\uF04B";
			btnRun.Font = new System.Drawing.Font("Consolas", 10f);
			btnRun.Location = new System.Drawing.Point(495, 341);
			btnRun.Name = "btnRun";
			btnRun.Size = new System.Drawing.Size(118, 34);
			btnRun.TabIndex = 3004;
			btnRun.Text = "Run";
			btnRun.UseVisualStyleBackColor = true;
			btnRun.Click += HandleRunClick;

			layout.SetColumnSpan(sourceSelector, 8);
			sourceSelector.Dock = DockStyle.Fill;
			sourceSelector.Location = new System.Drawing.Point(0, 0);
			sourceSelector.Name = "sourceSelector";
			sourceSelector.SourceClicked += HandleSourceClicked;
			sourceSelector.OutputSwitchClicked += HandleOutputSwitchClicked;

			lblOverrun.Dock = DockStyle.Fill;
			lblOverrun.Location = new System.Drawing.Point(33, 2);
			lblOverrun.Name = "lblOverrun";
			lblOverrun.Size = new System.Drawing.Size(611, 32);
			lblOverrun.TabIndex = 4;
			lblOverrun.Text = "Overrun";
			lblOverrun.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

			layout.SetColumnSpan(lstOverrun, 3);
			lstOverrun.Dock = DockStyle.Fill;
			lstOverrun.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			lstOverrun.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			lstOverrun.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			lstOverrun.FormattingEnabled = true;
			lstOverrun.HighlightColor = System.Drawing.Color.Gray;
			lstOverrun.Location = new System.Drawing.Point(0, 0);
			lstOverrun.Margin = new Padding(5);
			lstOverrun.Name = "lstOverrun";
			lstOverrun.Size = new System.Drawing.Size(32, 32);
			lstOverrun.TabIndex = 2006;

			lblTimecodeOffset.Dock = DockStyle.Fill;
			lblTimecodeOffset.Location = new System.Drawing.Point(33, 2);
			lblTimecodeOffset.Name = "lblTimecodeOffset";
			lblTimecodeOffset.Size = new System.Drawing.Size(611, 32);
			lblTimecodeOffset.TabIndex = 4;
			lblTimecodeOffset.Text = "Offset";
			lblTimecodeOffset.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

			layout.SetColumnSpan(lstTimecodeOffset, 3);
			lstTimecodeOffset.Dock = DockStyle.Fill;
			lstTimecodeOffset.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			lstTimecodeOffset.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			lstTimecodeOffset.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			lstTimecodeOffset.FormattingEnabled = true;
			lstTimecodeOffset.HighlightColor = System.Drawing.Color.Gray;
			lstTimecodeOffset.Location = new System.Drawing.Point(0, 0);
			lstTimecodeOffset.Margin = new Padding(5);
			lstTimecodeOffset.Name = "lstTimecodeOffset";
			lstTimecodeOffset.Size = new System.Drawing.Size(32, 32);
			lstTimecodeOffset.TabIndex = 2007;

			Font = new Font("Consolas", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			Padding = new Padding (1);
			ShowCloseButton = false;
			this.Controls.Add(nsFrameOffset);
			this.Controls.Add(layout);

			buttonLayout.ResumeLayout(false);
			layout.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
