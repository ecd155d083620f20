using System.Drawing;
using System.Windows.Forms;

namespace PelreLia.App.Controls.Panels.Help
{
    partial class HelpPanel
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tooltip = new System.Windows.Forms.ToolTip(this.components);
            this.lblAbout = new System.Windows.Forms.Label();
            this.layout = new PelreLia.App.Controls.TableLayoutPanelEx();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblClose = new System.Windows.Forms.Label();
            this.modeLayout = new PelreLia.App.Controls.TableLayoutPanelEx();
            this.pnlKeyboard = new PelreLia.App.Controls.Panels.Help.HelpPanelKeyboardPanel();
            this.layout.SuspendLayout();
            this.SuspendLayout();
            // 
            // tooltip
            // 
            this.tooltip.AutoPopDelay = 30000;
            this.tooltip.InitialDelay = 16;
            this.tooltip.OwnerDraw = true;
            this.tooltip.ReshowDelay = 16;
            this.tooltip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.tooltip.ToolTipTitle = "About";
            this.tooltip.UseAnimation = false;
            this.tooltip.UseFading = false;
            this.tooltip.Draw += new System.Windows.Forms.DrawToolTipEventHandler(this.DrawTooltip);
            this.tooltip.Popup += new System.Windows.Forms.PopupEventHandler(this.ShowTooltip);
            // 
            // lblAbout
            // 
            this.lblAbout.AutoSize = true;
            this.lblAbout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblAbout.Font = new System.Drawing.Font("Consolas", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAbout.Location = new System.Drawing.Point(183, 0);
            this.lblAbout.Name = "lblAbout";
            this.lblAbout.Size = new System.Drawing.Size(4, 10);
            this.lblAbout.TabIndex = 0;
            this.lblAbout.Text = "😱";
            this.lblAbout.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.tooltip.SetToolTip(this.lblAbout, "About PelreLia");
            this.lblAbout.MouseUp += new System.Windows.Forms.MouseEventHandler(this.HandleAboutClicked);
            // 
            // layout
            // 
            this.layout.ColumnCount = 5;
            this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 2F));
            this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 82F));
            this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 4F));
            this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 2F));
            this.layout.Controls.Add(this.lblTitle, 1, 0);
            this.layout.Controls.Add(this.lblAbout, 2, 0);
            this.layout.Controls.Add(this.lblClose, 3, 0);
            this.layout.Controls.Add(this.modeLayout, 1, 1);
            this.layout.Controls.Add(this.pnlKeyboard, 1, 3);
            this.layout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layout.HighlightColour = System.Drawing.Color.Yellow;
            this.layout.Location = new System.Drawing.Point(0, 0);
            this.layout.Name = "layout";
            this.layout.RowCount = 4;
            this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 5F));
            this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 3F));
            this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 81F));
            this.layout.Size = new System.Drawing.Size(200, 100);
            this.layout.TabIndex = 0;
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTitle.Font = new System.Drawing.Font("Consolas", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(13, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(164, 10);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Keyboard Command Reference";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblClose
            // 
            this.lblClose.AutoSize = true;
            this.lblClose.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblClose.Font = new System.Drawing.Font("Consolas", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblClose.Location = new System.Drawing.Point(193, 0);
            this.lblClose.Name = "lblClose";
            this.lblClose.Size = new System.Drawing.Size(1, 10);
            this.lblClose.TabIndex = 0;
            this.lblClose.Text = "❌";
            this.lblClose.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblClose.MouseUp += new System.Windows.Forms.MouseEventHandler(this.HandleCloseClicked);
            // 
            // modeLayout
            // 
            this.layout.SetColumnSpan(this.modeLayout, 3);
            this.modeLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.modeLayout.HighlightColour = System.Drawing.Color.Yellow;
            this.modeLayout.Location = new System.Drawing.Point(10, 10);
            this.modeLayout.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.modeLayout.Name = "modeLayout";
            this.modeLayout.RowCount = 1;
            this.modeLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.modeLayout.Size = new System.Drawing.Size(183, 5);
            this.modeLayout.TabIndex = 5;
            // 
            // pnlKeyboard
            // 
            this.pnlKeyboard.Category = PelreLia.App.Actions.Category.None;
            this.layout.SetColumnSpan(this.pnlKeyboard, 3);
            this.pnlKeyboard.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlKeyboard.Font = new System.Drawing.Font("Consolas", 10F);
            this.pnlKeyboard.HighlightColour = System.Drawing.Color.Yellow;
            this.pnlKeyboard.Location = new System.Drawing.Point(13, 21);
            this.pnlKeyboard.LowlightColour = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.pnlKeyboard.Name = "pnlKeyboard";
            this.pnlKeyboard.Size = new System.Drawing.Size(180, 76);
            this.pnlKeyboard.TabIndex = 0;
            // 
            // HelpPanel
            // 
            this.Controls.Add(this.layout);
            this.layout.ResumeLayout(false);
            this.layout.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private Label lblTitle;
        private HelpPanelKeyboardPanel pnlKeyboard;
        private TableLayoutPanelEx layout;
        private Label lblClose;
        private ToolTip tooltip;
        private TableLayoutPanelEx modeLayout;
        private Label lblAbout;
    }
}
