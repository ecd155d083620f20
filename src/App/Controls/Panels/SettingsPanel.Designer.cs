namespace PelreLia.App.Controls.Panels {
	partial class SettingsPanel {
		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.pnlLayout = new System.Windows.Forms.Panel();
			this.layout = new System.Windows.Forms.TableLayoutPanel();
			this.lblNetAdapter = new System.Windows.Forms.Label();
			this.lstNetAdapter = new PelreLia.App.Controls.ComboBoxEx();
			this.lblHostName = new System.Windows.Forms.Label();
			this.txtHostName = new System.Windows.Forms.TextBox();
			this.lblMediaDevice = new System.Windows.Forms.Label();
			this.lstMediaDevice = new PelreLia.App.Controls.ComboBoxEx();
			this.lblTimecodeDevice = new System.Windows.Forms.Label();
			this.lstTimecodeDevice = new PelreLia.App.Controls.ComboBoxEx();
			this.lblCountdownSeconds = new System.Windows.Forms.Label();
			this.nsCountdownSeconds = new System.Windows.Forms.NumericUpDown();
			this.lblColours = new System.Windows.Forms.Label();
			this.btnMainColour = new System.Windows.Forms.Button();
			this.lblMainColour = new System.Windows.Forms.Label();
			this.btnHighlightColour = new System.Windows.Forms.Button();
			this.lblHighlightColour = new System.Windows.Forms.Label();
			this.btnRemoteColour = new System.Windows.Forms.Button();
			this.lblRemoteColour = new System.Windows.Forms.Label();
			this.chkUseRemoteColour = new PelreLia.App.Controls.GlyphButton();
			this.lblUseRemoteColour = new System.Windows.Forms.Label();
			this.chkUseTimeColour = new PelreLia.App.Controls.GlyphButton();
			this.lblUseTimeColour = new System.Windows.Forms.Label();
			this.lblTimeFont = new System.Windows.Forms.Label();
			this.lstTimeFont = new PelreLia.App.Controls.ComboBoxEx();
			this.lblNewCueType = new System.Windows.Forms.Label();
			this.newCueTypeLayout = new System.Windows.Forms.TableLayoutPanel();
			this.lblFileTransfers = new System.Windows.Forms.Label();
			this.chkEnableFileSend = new PelreLia.App.Controls.GlyphButton();
			this.lblEnableFileSend = new System.Windows.Forms.Label();
			this.chkEnableFileReceive = new PelreLia.App.Controls.GlyphButton();
			this.lblEnableFileReceive = new System.Windows.Forms.Label();
			this.layout.SuspendLayout();
			this.pnlLayout.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlLayout
			// 
			this.pnlLayout.AutoScroll = true;
			this.pnlLayout.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlLayout.Name = "pnlLayout";
			this.pnlLayout.Padding = new System.Windows.Forms.Padding(2, 32, 2, 32);
			this.pnlLayout.Controls.Add(this.layout);
			// 
			// layout
			// 
			this.layout.ColumnCount = 9;
			this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
			this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 64F));
			this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
			this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 64F));
			this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
			this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 64F));
			this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
			this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 80F));
			this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
			this.layout.Controls.Add(this.lblNetAdapter, 1, 0);
			this.layout.Controls.Add(this.lstNetAdapter, 1, 1);
			this.layout.Controls.Add(this.lblHostName, 1, 2);
			this.layout.Controls.Add(this.txtHostName, 1, 3);
			this.layout.Controls.Add(this.lblMediaDevice, 1, 4);
			this.layout.Controls.Add(this.lstMediaDevice, 1, 5);
			this.layout.Controls.Add(this.lblTimecodeDevice, 1, 6);
			this.layout.Controls.Add(this.lstTimecodeDevice, 1, 7);
			this.layout.Controls.Add(this.lblCountdownSeconds, 1, 8);
			this.layout.Controls.Add(this.nsCountdownSeconds, 1, 9);
			this.layout.Controls.Add(this.lblColours, 1, 10);
			this.layout.Controls.Add(this.btnMainColour, 1, 11);
			this.layout.Controls.Add(this.lblMainColour, 2, 11);
			this.layout.Controls.Add(this.btnHighlightColour, 3, 11);
			this.layout.Controls.Add(this.lblHighlightColour, 4, 11);
			this.layout.Controls.Add(this.btnRemoteColour, 5, 11);
			this.layout.Controls.Add(this.lblRemoteColour, 6, 11);
			this.layout.Controls.Add(this.chkUseTimeColour, 1, 12);
			this.layout.Controls.Add(this.lblUseTimeColour, 2, 12);
			this.layout.Controls.Add(this.chkUseRemoteColour, 5, 12);
			this.layout.Controls.Add(this.lblUseRemoteColour, 6, 12);
			this.layout.Controls.Add(this.lblTimeFont, 1, 13);
			this.layout.Controls.Add(this.lstTimeFont, 1, 14);
			this.layout.Controls.Add(this.lblNewCueType, 1, 15);
			this.layout.Controls.Add(this.newCueTypeLayout, 1, 16);
			this.layout.Controls.Add(this.lblFileTransfers, 1, 17);
			this.layout.Controls.Add(this.chkEnableFileSend, 1, 18);
			this.layout.Controls.Add(this.lblEnableFileSend, 2, 18);
			this.layout.Controls.Add(this.chkEnableFileReceive, 5, 18);
			this.layout.Controls.Add(this.lblEnableFileReceive, 6, 18);
			this.layout.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layout.Name = "layout";
			this.layout.RowCount = 20;
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 48F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 48F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
			this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layout.TabIndex = 0;
			// 
			// lblNetAdapter
			// 
			this.layout.SetColumnSpan(this.lblNetAdapter, 7);
			this.lblNetAdapter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblNetAdapter.Location = new System.Drawing.Point(33, 2);
			this.lblNetAdapter.Name = "lblNetAdapter";
			this.lblNetAdapter.Size = new System.Drawing.Size(611, 32);
			this.lblNetAdapter.TabIndex = 4;
			this.lblNetAdapter.Text = "Multicast Network Adapter";
			this.lblNetAdapter.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lstNetAdapter
			// 
			this.lstNetAdapter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right));
			this.layout.SetColumnSpan(this.lstNetAdapter, 7);
			this.lstNetAdapter.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.lstNetAdapter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lstNetAdapter.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lstNetAdapter.FormattingEnabled = true;
			this.lstNetAdapter.HighlightColor = System.Drawing.Color.Gray;
			this.lstNetAdapter.Location = new System.Drawing.Point(30, 34);
			this.lstNetAdapter.Margin = new System.Windows.Forms.Padding(0);
			this.lstNetAdapter.Name = "lstNetAdapter";
			this.lstNetAdapter.Size = new System.Drawing.Size(586, 30);
			this.lstNetAdapter.TabIndex = 2000;
			this.lstNetAdapter.SelectedIndexChanged += new System.EventHandler(this.HandleNetAdapterChanged);
			// 
			// lblHostName
			// 
			this.layout.SetColumnSpan(this.lblHostName, 7);
			this.lblHostName.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblHostName.Location = new System.Drawing.Point(33, 2);
			this.lblHostName.Name = "lblHostName";
			this.lblHostName.Size = new System.Drawing.Size(611, 32);
			this.lblHostName.TabIndex = 4;
			this.lblHostName.Text = "Local Host Name";
			this.lblHostName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtHostName
			// 
			this.txtHostName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right));
			this.layout.SetColumnSpan(this.txtHostName, 7);
			this.txtHostName.MaxLength = 15;
			this.txtHostName.Location = new System.Drawing.Point(30, 34);
			this.txtHostName.Margin = new System.Windows.Forms.Padding(0);
			this.txtHostName.Name = "txtHostName";
			this.txtHostName.Size = new System.Drawing.Size(586, 30);
			this.txtHostName.TabIndex = 2000;
			// 
			// lblMediaDevice
			// 
			this.layout.SetColumnSpan(this.lblMediaDevice, 7);
			this.lblMediaDevice.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblMediaDevice.Location = new System.Drawing.Point(33, 66);
			this.lblMediaDevice.Name = "lblMediaDevice";
			this.lblMediaDevice.Size = new System.Drawing.Size(611, 32);
			this.lblMediaDevice.TabIndex = 5;
			this.lblMediaDevice.Text = "Media Player";
			this.lblMediaDevice.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lstMediaDevice
			// 
			this.lstMediaDevice.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.layout.SetColumnSpan(this.lstMediaDevice, 7);
			this.lstMediaDevice.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.lstMediaDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lstMediaDevice.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lstMediaDevice.FormattingEnabled = true;
			this.lstMediaDevice.HighlightColor = System.Drawing.Color.Gray;
			this.lstMediaDevice.Location = new System.Drawing.Point(30, 98);
			this.lstMediaDevice.Margin = new System.Windows.Forms.Padding(0);
			this.lstMediaDevice.Name = "lstMediaDevice";
			this.lstMediaDevice.Size = new System.Drawing.Size(586, 30);
			this.lstMediaDevice.TabIndex = 2001;
			this.lstMediaDevice.SelectedIndexChanged += new System.EventHandler(this.HandleMediaDeviceChanged);
			// 
			// lblTimecodeDevice
			// 
			this.layout.SetColumnSpan(this.lblTimecodeDevice, 7);
			this.lblTimecodeDevice.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblTimecodeDevice.Location = new System.Drawing.Point(33, 66);
			this.lblTimecodeDevice.Name = "lblTimecodeDevice";
			this.lblTimecodeDevice.Size = new System.Drawing.Size(611, 32);
			this.lblTimecodeDevice.TabIndex = 5;
			this.lblTimecodeDevice.Text = "Linear Timecode Output Device";
			this.lblTimecodeDevice.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lstTimecodeDevice
			// 
			this.lstTimecodeDevice.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.layout.SetColumnSpan(this.lstTimecodeDevice, 7);
			this.lstTimecodeDevice.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.lstTimecodeDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lstTimecodeDevice.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lstTimecodeDevice.FormattingEnabled = true;
			this.lstTimecodeDevice.HighlightColor = System.Drawing.Color.Gray;
			this.lstTimecodeDevice.Location = new System.Drawing.Point(30, 98);
			this.lstTimecodeDevice.Margin = new System.Windows.Forms.Padding(0);
			this.lstTimecodeDevice.Name = "lstTimecodeDevice";
			this.lstTimecodeDevice.Size = new System.Drawing.Size(586, 30);
			this.lstTimecodeDevice.TabIndex = 2001;
			this.lstTimecodeDevice.SelectedIndexChanged += new System.EventHandler(this.HandleTimecodeDeviceChanged);
			// 
			// lblCountdownSeconds
			// 
			this.layout.SetColumnSpan(this.lblCountdownSeconds, 7);
			this.lblCountdownSeconds.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblCountdownSeconds.Location = new System.Drawing.Point(33, 130);
			this.lblCountdownSeconds.Name = "lblCountdownSeconds";
			this.lblCountdownSeconds.Size = new System.Drawing.Size(611, 32);
			this.lblCountdownSeconds.TabIndex = 2006;
			this.lblCountdownSeconds.Text = "Countdown Seconds";
			this.lblCountdownSeconds.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// nsCountdownSeconds
			// 
			this.nsCountdownSeconds.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.layout.SetColumnSpan(this.nsCountdownSeconds, 7);
			this.nsCountdownSeconds.Location = new System.Drawing.Point(30, 162);
			this.nsCountdownSeconds.Margin = new System.Windows.Forms.Padding(0);
			this.nsCountdownSeconds.Name = "nsCountdownSeconds";
			this.nsCountdownSeconds.Size = new System.Drawing.Size(586, 30);
			this.nsCountdownSeconds.TabIndex = 2007;
			this.nsCountdownSeconds.Maximum = new decimal(new int[] {
																		60,
																		0,
																		0,
																		0});
			this.nsCountdownSeconds.GotFocus += new System.EventHandler(this.PreventFocus);
			this.nsCountdownSeconds.ValueChanged += new System.EventHandler(this.HandleCountdownSecondsChanged);
			// 
			// lblColours
			// 
			this.layout.SetColumnSpan(this.lblColours, 7);
			this.lblColours.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblColours.Location = new System.Drawing.Point(33, 194);
			this.lblColours.Name = "lblColours";
			this.lblColours.Size = new System.Drawing.Size(611, 32);
			this.lblColours.TabIndex = 7;
			this.lblColours.Text = "Colours";
			this.lblColours.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnMainColour
			// 
			this.btnMainColour.BackColor = System.Drawing.Color.Red;
			this.btnMainColour.Dock = System.Windows.Forms.DockStyle.Fill;
			this.btnMainColour.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnMainColour.ForeColor = System.Drawing.Color.Red;
			this.btnMainColour.Location = new System.Drawing.Point(33, 229);
			this.btnMainColour.Name = "btnMainColour";
			this.btnMainColour.Size = new System.Drawing.Size(34, 26);
			this.btnMainColour.TabIndex = 2002;
			this.btnMainColour.UseVisualStyleBackColor = false;
			this.btnMainColour.Click += new System.EventHandler(this.HandleChangeForeColour);
			// 
			// lblMainColour
			// 
			this.lblMainColour.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblMainColour.Location = new System.Drawing.Point(73, 226);
			this.lblMainColour.Name = "lblMainColour";
			this.lblMainColour.Size = new System.Drawing.Size(134, 32);
			this.lblMainColour.TabIndex = 8;
			this.lblMainColour.Text = "Main";
			this.lblMainColour.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnHighlightColour
			// 
			this.btnHighlightColour.BackColor = System.Drawing.Color.Yellow;
			this.btnHighlightColour.Dock = System.Windows.Forms.DockStyle.Fill;
			this.btnHighlightColour.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnHighlightColour.ForeColor = System.Drawing.Color.Yellow;
			this.btnHighlightColour.Location = new System.Drawing.Point(213, 229);
			this.btnHighlightColour.Name = "btnHighlightColour";
			this.btnHighlightColour.Size = new System.Drawing.Size(34, 26);
			this.btnHighlightColour.TabIndex = 2003;
			this.btnHighlightColour.UseVisualStyleBackColor = false;
			this.btnHighlightColour.Click += new System.EventHandler(this.HandleChangeHighlightColour);
			// 
			// lblHighlightColour
			// 
			this.lblHighlightColour.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblHighlightColour.Location = new System.Drawing.Point(253, 226);
			this.lblHighlightColour.Name = "lblHighlightColour";
			this.lblHighlightColour.Size = new System.Drawing.Size(134, 32);
			this.lblHighlightColour.TabIndex = 9;
			this.lblHighlightColour.Text = "Highlight";
			this.lblHighlightColour.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnRemoteColour
			// 
			this.btnRemoteColour.BackColor = System.Drawing.Color.Yellow;
			this.btnRemoteColour.Dock = System.Windows.Forms.DockStyle.Fill;
			this.btnRemoteColour.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnRemoteColour.ForeColor = System.Drawing.Color.Yellow;
			this.btnRemoteColour.Location = new System.Drawing.Point(213, 229);
			this.btnRemoteColour.Name = "btnRemoteColour";
			this.btnRemoteColour.Size = new System.Drawing.Size(34, 26);
			this.btnRemoteColour.TabIndex = 2003;
			this.btnRemoteColour.UseVisualStyleBackColor = false;
			this.btnRemoteColour.Click += new System.EventHandler(this.HandleChangeRemoteColour);
			// 
			// lblRemoteColour
			// 
			this.layout.SetColumnSpan(this.lblRemoteColour, 2);
			this.lblRemoteColour.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblRemoteColour.Location = new System.Drawing.Point(253, 226);
			this.lblRemoteColour.Name = "lblRemoteColour";
			this.lblRemoteColour.Size = new System.Drawing.Size(134, 32);
			this.lblRemoteColour.TabIndex = 9;
			this.lblRemoteColour.Text = "Main (Remote)";
			this.lblRemoteColour.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// chkUseTimeColour
			// 
			this.chkUseTimeColour.CheckedGlyph = "\uF205";
			this.chkUseTimeColour.DrawBorder = false;
			this.chkUseTimeColour.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chkUseTimeColour.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkUseTimeColour.Glyph = "\uF304";
			this.chkUseTimeColour.Location = new System.Drawing.Point(213, 229);
			this.chkUseTimeColour.MaxFontSize = 24;
			this.chkUseTimeColour.MinFontSize = 12;
			this.chkUseTimeColour.Name = "chkUseTimeColour";
			this.chkUseTimeColour.Size = new System.Drawing.Size(34, 26);
			this.chkUseTimeColour.TabIndex = 2003;
			this.chkUseTimeColour.UseVisualStyleBackColor = false;
			this.chkUseTimeColour.Click += new System.EventHandler(this.HandleChangeUseTimeColour);
			// 
			// lblUseTimeColour
			// 
			this.layout.SetColumnSpan(this.lblUseTimeColour, 3);
			this.lblUseTimeColour.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblUseTimeColour.Location = new System.Drawing.Point(253, 226);
			this.lblUseTimeColour.Name = "lblUseTimeColour";
			this.lblUseTimeColour.Size = new System.Drawing.Size(134, 32);
			this.lblUseTimeColour.TabIndex = 9;
			this.lblUseTimeColour.Text = "Timer Use Highlight Colour";
			this.lblUseTimeColour.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblUseTimeColour.Click += new System.EventHandler(this.HandleChangeUseTimeColour);
			// 
			// chkUseRemoteColour
			// 
			this.chkUseRemoteColour.CheckedGlyph = "\uF205";
			this.chkUseRemoteColour.DrawBorder = false;
			this.chkUseRemoteColour.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chkUseRemoteColour.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkUseRemoteColour.Glyph = "\uF304";
			this.chkUseRemoteColour.Location = new System.Drawing.Point(213, 229);
			this.chkUseRemoteColour.MaxFontSize = 24;
			this.chkUseRemoteColour.MinFontSize = 12;
			this.chkUseRemoteColour.Name = "chkUseRemoteColour";
			this.chkUseRemoteColour.Size = new System.Drawing.Size(34, 26);
			this.chkUseRemoteColour.TabIndex = 2003;
			this.chkUseRemoteColour.UseVisualStyleBackColor = false;
			this.chkUseRemoteColour.Click += new System.EventHandler(this.HandleChangeUseRemoteColour);
			// 
			// lblUseRemoteColour
			// 
			this.layout.SetColumnSpan(this.lblUseRemoteColour, 2);
			this.lblUseRemoteColour.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblUseRemoteColour.Location = new System.Drawing.Point(253, 226);
			this.lblUseRemoteColour.Name = "lblUseRemoteColour";
			this.lblUseRemoteColour.Size = new System.Drawing.Size(134, 32);
			this.lblUseRemoteColour.TabIndex = 9;
			this.lblUseRemoteColour.Text = "Use Remote Colour";
			this.lblUseRemoteColour.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblUseRemoteColour.Click += new System.EventHandler(this.HandleChangeUseRemoteColour);
			// 
			// lblTimeFont
			// 
			this.layout.SetColumnSpan(this.lblTimeFont, 7);
			this.lblTimeFont.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblTimeFont.Location = new System.Drawing.Point(33, 266);
			this.lblTimeFont.Name = "lblTimeFont";
			this.lblTimeFont.Size = new System.Drawing.Size(611, 32);
			this.lblTimeFont.TabIndex = 12;
			this.lblTimeFont.Text = "Timer Display Font";
			this.lblTimeFont.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lstTimeFont
			// 
			this.lstTimeFont.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.layout.SetColumnSpan(this.lstTimeFont, 7);
			this.lstTimeFont.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.lstTimeFont.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lstTimeFont.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.lstTimeFont.FormattingEnabled = true;
			this.lstTimeFont.HighlightColor = System.Drawing.Color.Gray;
			this.lstTimeFont.Location = new System.Drawing.Point(30, 298);
			this.lstTimeFont.Margin = new System.Windows.Forms.Padding(0);
			this.lstTimeFont.Name = "lstTimeFont";
			this.lstTimeFont.Size = new System.Drawing.Size(586, 30);
			this.lstTimeFont.TabIndex = 2004;
			this.lstTimeFont.SelectedIndexChanged += new System.EventHandler(this.HandleTimeFontChanged);
			// 
			// lblNewCueType
			// 
			this.layout.SetColumnSpan(this.lblNewCueType, 7);
			this.lblNewCueType.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblNewCueType.Location = new System.Drawing.Point(33, 194);
			this.lblNewCueType.Name = "lblNewCueType";
			this.lblNewCueType.Size = new System.Drawing.Size(611, 32);
			this.lblNewCueType.TabIndex = 7;
			this.lblNewCueType.Text = "Type for new cues";
			this.lblNewCueType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// newCueTypeLayout
			// 
			this.layout.SetColumnSpan(this.newCueTypeLayout, 7);
			this.newCueTypeLayout.Dock = System.Windows.Forms.DockStyle.Fill;
			this.newCueTypeLayout.Name = "newCueTypeLayout";
			this.newCueTypeLayout.RowCount = 1;
			this.newCueTypeLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.newCueTypeLayout.TabIndex = 8000;
			// 
			// lblFileTransfers
			// 
			this.layout.SetColumnSpan(this.lblFileTransfers, 7);
			this.lblFileTransfers.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblFileTransfers.Location = new System.Drawing.Point(33, 194);
			this.lblFileTransfers.Name = "lblFileTransfers";
			this.lblFileTransfers.Size = new System.Drawing.Size(611, 32);
			this.lblFileTransfers.TabIndex = 7;
			this.lblFileTransfers.Text = "File Transfers";
			this.lblFileTransfers.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// chkEnableFileSend
			// 
			this.chkEnableFileSend.CheckedGlyph = "\uF205";
			this.chkEnableFileSend.DrawBorder = false;
			this.chkEnableFileSend.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chkEnableFileSend.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkEnableFileSend.Glyph = "\uF304";
			this.chkEnableFileSend.Location = new System.Drawing.Point(213, 229);
			this.chkEnableFileSend.MaxFontSize = 24;
			this.chkEnableFileSend.MinFontSize = 12;
			this.chkEnableFileSend.Name = "chkEnableFileSend";
			this.chkEnableFileSend.Size = new System.Drawing.Size(34, 26);
			this.chkEnableFileSend.TabIndex = 2013;
			this.chkEnableFileSend.UseVisualStyleBackColor = false;
			this.chkEnableFileSend.Click += new System.EventHandler(this.HandleChangeFileTransferSend);
			// 
			// lblEnableFileSend
			// 
			this.layout.SetColumnSpan(this.lblEnableFileSend, 3);
			this.lblEnableFileSend.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblEnableFileSend.Location = new System.Drawing.Point(253, 226);
			this.lblEnableFileSend.Name = "lblEnableFileSend";
			this.lblEnableFileSend.Size = new System.Drawing.Size(134, 32);
			this.lblEnableFileSend.TabIndex = 9;
			this.lblEnableFileSend.Text = "Enable Send";
			this.lblEnableFileSend.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblEnableFileSend.Click += new System.EventHandler(this.HandleChangeFileTransferSend);
			// 
			// chkEnableFileReceive
			// 
			this.chkEnableFileReceive.CheckedGlyph = "\uF205";
			this.chkEnableFileReceive.DrawBorder = false;
			this.chkEnableFileReceive.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chkEnableFileReceive.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkEnableFileReceive.Glyph = "\uF304";
			this.chkEnableFileReceive.Location = new System.Drawing.Point(213, 229);
			this.chkEnableFileReceive.MaxFontSize = 24;
			this.chkEnableFileReceive.MinFontSize = 12;
			this.chkEnableFileReceive.Name = "chkEnableFileReceive";
			this.chkEnableFileReceive.Size = new System.Drawing.Size(34, 26);
			this.chkEnableFileReceive.TabIndex = 2014;
			this.chkEnableFileReceive.UseVisualStyleBackColor = false;
			this.chkEnableFileReceive.Click += new System.EventHandler(this.HandleChangeFileTransferReceive);
			// 
			// lblEnableFileReceive
			// 
			this.layout.SetColumnSpan(this.lblEnableFileReceive, 2);
			this.lblEnableFileReceive.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblEnableFileReceive.Location = new System.Drawing.Point(253, 226);
			this.lblEnableFileReceive.Name = "lblEnableFileReceive";
			this.lblEnableFileReceive.Size = new System.Drawing.Size(134, 32);
			this.lblEnableFileReceive.TabIndex = 9;
			this.lblEnableFileReceive.Text = "Enable Receive";
			this.lblEnableFileReceive.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblEnableFileReceive.Click += new System.EventHandler(this.HandleChangeFileTransferReceive);
			// 
			// SettingsPanel
			// 
			this.Controls.Add(this.pnlLayout);
			this.Font = new System.Drawing.Font("Consolas", 12F);
			this.Padding = new System.Windows.Forms.Padding(2, 32, 2, 2);
			this.layout.ResumeLayout(false);
			this.pnlLayout.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.Label lblNetAdapter;
		private ComboBoxEx lstNetAdapter;
		private System.Windows.Forms.Label lblHostName;
		private System.Windows.Forms.TextBox txtHostName;
		private System.Windows.Forms.Label lblMediaDevice;
		private ComboBoxEx lstMediaDevice;
		private System.Windows.Forms.Label lblTimecodeDevice;
		private ComboBoxEx lstTimecodeDevice;
		private System.Windows.Forms.Label lblCountdownSeconds;
		private System.Windows.Forms.NumericUpDown nsCountdownSeconds;
		private System.Windows.Forms.Label lblColours;
		private System.Windows.Forms.Button btnMainColour;
		private System.Windows.Forms.Label lblMainColour;
		private System.Windows.Forms.Button btnHighlightColour;
		private System.Windows.Forms.Label lblHighlightColour;
		private System.Windows.Forms.Button btnRemoteColour;
		private System.Windows.Forms.Label lblRemoteColour;
		private GlyphButton chkUseTimeColour;
		private System.Windows.Forms.Label lblUseTimeColour;
		private GlyphButton chkUseRemoteColour;
		private System.Windows.Forms.Label lblUseRemoteColour;
		private System.Windows.Forms.Label lblTimeFont;
		private ComboBoxEx lstTimeFont;
		private System.Windows.Forms.Label lblNewCueType;
		private System.Windows.Forms.TableLayoutPanel newCueTypeLayout;
		private System.Windows.Forms.Panel pnlLayout;
		private System.Windows.Forms.TableLayoutPanel layout;
		private System.Windows.Forms.Label lblFileTransfers;
		private GlyphButton chkEnableFileSend;
		private System.Windows.Forms.Label lblEnableFileSend;
		private GlyphButton chkEnableFileReceive;
		private System.Windows.Forms.Label lblEnableFileReceive;
	}
}
