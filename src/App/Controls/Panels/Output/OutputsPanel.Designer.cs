namespace PelreLia.App.Controls.Panels.Output {
    sealed partial class OutputsPanel {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.layout = new PelreLia.App.Controls.TableLayoutPanelEx();
            this.btnTrigOff = new PelreLia.App.Controls.FunctionButton();
            this.btnTrigLatch = new PelreLia.App.Controls.FunctionButton();
            this.btnTrigOn = new PelreLia.App.Controls.FunctionButton();
            this.btnAddOutput = new PelreLia.App.Controls.FunctionButton();
            this.pnlOutputScroll = new System.Windows.Forms.Panel();
            this.pnlOutputs = new System.Windows.Forms.Panel();
            this.newOutputDropdown = new PelreLia.App.Controls.Panels.Output.NewOutputDropdown();
            this.layout.SuspendLayout();
            this.pnlOutputScroll.SuspendLayout();
            this.SuspendLayout();
            // 
            // layout
            // 
            this.layout.BackColor = System.Drawing.Color.Transparent;
            this.layout.ColumnCount = 5;
            this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 15F));
            this.layout.Controls.Add(this.btnTrigOff, 0, 0);
            this.layout.Controls.Add(this.btnTrigLatch, 1, 0);
            this.layout.Controls.Add(this.btnTrigOn, 2, 0);
            this.layout.Controls.Add(this.btnAddOutput, 4, 0);
            this.layout.Controls.Add(this.pnlOutputScroll, 0, 1);
            this.layout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layout.HighlightColour = System.Drawing.Color.Yellow;
            this.layout.Location = new System.Drawing.Point(0, 0);
            this.layout.Name = "layout";
            this.layout.RowCount = 2;
            this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layout.Size = new System.Drawing.Size(197, 100);
            this.layout.TabIndex = 0;
            // 
            // btnTrigOff
            // 
            this.btnTrigOff.ActionId = null;
            this.btnTrigOff.Checked = false;
            this.btnTrigOff.CheckedGlyph = null;
            this.btnTrigOff.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnTrigOff.DrawBorder = true;
            this.btnTrigOff.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnTrigOff.Font = new System.Drawing.Font("Consolas", 10F);
            this.btnTrigOff.FunctionKey = System.Windows.Forms.Keys.None;
            this.btnTrigOff.Glyph = null;
            this.btnTrigOff.HighlightColour = System.Drawing.Color.Yellow;
            this.btnTrigOff.Icon = null;
            this.btnTrigOff.Location = new System.Drawing.Point(3, 3);
            this.btnTrigOff.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.btnTrigOff.Name = "btnTrigOff";
            this.btnTrigOff.RightClickActionId = null;
            this.btnTrigOff.Size = new System.Drawing.Size(46, 34);
            this.btnTrigOff.TabIndex = 2;
            this.btnTrigOff.Text = "Off";
            this.btnTrigOff.UseVisualStyleBackColor = false;
            this.btnTrigOff.Click += new System.EventHandler(this.HandleTriggerButton);
            // 
            // btnTrigLatch
            // 
            this.btnTrigLatch.ActionId = null;
            this.btnTrigLatch.Checked = false;
            this.btnTrigLatch.CheckedGlyph = null;
            this.btnTrigLatch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnTrigLatch.DrawBorder = true;
            this.btnTrigLatch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnTrigLatch.Font = new System.Drawing.Font("Consolas", 10F);
            this.btnTrigLatch.FunctionKey = System.Windows.Forms.Keys.None;
            this.btnTrigLatch.Glyph = null;
            this.btnTrigLatch.HighlightColour = System.Drawing.Color.Yellow;
            this.btnTrigLatch.Icon = null;
            this.btnTrigLatch.Location = new System.Drawing.Point(52, 3);
            this.btnTrigLatch.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.btnTrigLatch.Name = "btnTrigLatch";
            this.btnTrigLatch.RightClickActionId = null;
            this.btnTrigLatch.Size = new System.Drawing.Size(46, 34);
            this.btnTrigLatch.TabIndex = 2;
            this.btnTrigLatch.Text = "Latch";
            this.btnTrigLatch.UseVisualStyleBackColor = false;
            this.btnTrigLatch.Click += new System.EventHandler(this.HandleTriggerButton);
            // 
            // btnTrigOn
            // 
            this.btnTrigOn.ActionId = null;
            this.btnTrigOn.Checked = false;
            this.btnTrigOn.CheckedGlyph = null;
            this.btnTrigOn.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnTrigOn.DrawBorder = true;
            this.btnTrigOn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnTrigOn.Font = new System.Drawing.Font("Consolas", 10F);
            this.btnTrigOn.FunctionKey = System.Windows.Forms.Keys.None;
            this.btnTrigOn.Glyph = null;
            this.btnTrigOn.HighlightColour = System.Drawing.Color.Yellow;
            this.btnTrigOn.Icon = null;
            this.btnTrigOn.Location = new System.Drawing.Point(101, 3);
            this.btnTrigOn.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.btnTrigOn.Name = "btnTrigOn";
            this.btnTrigOn.RightClickActionId = null;
            this.btnTrigOn.Size = new System.Drawing.Size(46, 34);
            this.btnTrigOn.TabIndex = 3;
            this.btnTrigOn.Text = "Arm";
            this.btnTrigOn.UseVisualStyleBackColor = false;
            this.btnTrigOn.Click += new System.EventHandler(this.HandleTriggerButton);
            // 
            // btnAddOutput
            // 
            this.btnAddOutput.ActionId = null;
            this.btnAddOutput.Checked = false;
            this.btnAddOutput.CheckedGlyph = null;
            this.btnAddOutput.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnAddOutput.DrawBorder = true;
            this.btnAddOutput.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAddOutput.Font = new System.Drawing.Font("Consolas", 10F);
            this.btnAddOutput.FunctionKey = System.Windows.Forms.Keys.None;
            this.btnAddOutput.Glyph = null;
            this.btnAddOutput.HighlightColour = System.Drawing.Color.Yellow;
            this.btnAddOutput.Icon = null;
            this.btnAddOutput.Location = new System.Drawing.Point(169, 3);
            this.btnAddOutput.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.btnAddOutput.Name = "btnAddOutput";
            this.btnAddOutput.RightClickActionId = null;
            this.btnAddOutput.Size = new System.Drawing.Size(28, 34);
            this.btnAddOutput.TabIndex = 4;
            this.btnAddOutput.Text = "Add";
            this.btnAddOutput.UseVisualStyleBackColor = false;
            this.btnAddOutput.Click += new System.EventHandler(this.HandleAddButton);
            // 
            // pnlOutputScroll
            // 
            this.pnlOutputScroll.AutoScroll = true;
            this.layout.SetColumnSpan(this.pnlOutputScroll, 5);
            this.pnlOutputScroll.Controls.Add(this.pnlOutputs);
            this.pnlOutputScroll.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlOutputScroll.Location = new System.Drawing.Point(3, 40);
            this.pnlOutputScroll.Margin = new System.Windows.Forms.Padding(3, 0, 0, 3);
            this.pnlOutputScroll.Name = "pnlOutputScroll";
            this.pnlOutputScroll.Size = new System.Drawing.Size(194, 57);
            this.pnlOutputScroll.TabIndex = 0;
            // 
            // pnlOutputs
            // 
            this.pnlOutputs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlOutputs.Location = new System.Drawing.Point(0, 0);
            this.pnlOutputs.Margin = new System.Windows.Forms.Padding(0);
            this.pnlOutputs.Name = "pnlOutputs";
            this.pnlOutputs.Size = new System.Drawing.Size(194, 32);
            this.pnlOutputs.TabIndex = 0;
            // 
            // newOutputDropdown
            // 
            this.newOutputDropdown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.newOutputDropdown.Name = "newOutputDropdown";
            this.newOutputDropdown.Visible = false;
            this.newOutputDropdown.VisibleChanged += new System.EventHandler(this.UpdateAddButton);
            this.newOutputDropdown.OptionClicked += new System.Action<PelreLia.App.Outputs.Output.OutputType>(this.HandleAddOutput);
            // 
            // OutputsPanel
            // 
            this.Controls.Add(this.newOutputDropdown);
            this.Controls.Add(this.layout);
            this.Padding = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.layout.ResumeLayout(false);
            this.pnlOutputScroll.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private TableLayoutPanelEx layout;
        private FunctionButton btnTrigOff;
        private FunctionButton btnTrigOn;
        private FunctionButton btnTrigLatch;
        private FunctionButton btnAddOutput;
        private System.Windows.Forms.Panel pnlOutputScroll;
        private System.Windows.Forms.Panel pnlOutputs;
        private NewOutputDropdown newOutputDropdown;
    }
}
