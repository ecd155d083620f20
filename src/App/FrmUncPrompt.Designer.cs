using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelreLia.App
{
        partial class FrmUncPrompt
        {
            private System.ComponentModel.IContainer components = null;
            private System.Windows.Forms.TableLayoutPanel layout;
            private System.Windows.Forms.Label lblMessage;
            private System.Windows.Forms.Button btnNetwork;
            private System.Windows.Forms.Button btnLocal;
            private System.Windows.Forms.CheckBox chkRemember;

            protected override void Dispose(bool disposing)
            {
                if (disposing && (this.components != null))
                    this.components.Dispose();
                base.Dispose(disposing);
            }

            private void InitializeComponent()
            {
                System.ComponentModel.ComponentResourceManager resources =
                    new System.ComponentModel.ComponentResourceManager(typeof(FrmUncPrompt));

                this.layout = new TableLayoutPanel();
                this.lblMessage = new Label();
                this.btnLocal = new Button();
                this.btnNetwork = new Button();
                this.chkRemember = new CheckBox();
                this.layout.SuspendLayout();
                this.SuspendLayout();

                // 
                // appearance of the form
                // 
                this.AutoScaleDimensions = new SizeF(9F, 19F);
                this.AutoScaleMode = AutoScaleMode.Font;
                this.AcceptButton = this.btnLocal;
                this.CancelButton = this.btnNetwork;
                this.ControlBox = false;
                this.FormBorderStyle = FormBorderStyle.FixedDialog;
                this.StartPosition = FormStartPosition.CenterScreen;
                this.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
                this.ClientSize = new System.Drawing.Size(973, 331);
                this.BackColor = System.Drawing.Color.Black;
                this.Font = new System.Drawing.Font("Consolas", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                this.ForeColor = System.Drawing.Color.Red;
                this.Name = "FrmUncPrompt";
                this.Text = "PelreLia Startup";

                //
                // Content layout grid
                //
                this.layout.Dock = DockStyle.Fill;
                this.layout.Location = new System.Drawing.Point(0, 0);
                this.layout.Name = "layout";
                this.layout.Size = new System.Drawing.Size(973, 331);
                this.layout.TabIndex = 0;
                this.layout.ColumnCount = 6;
                this.layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10f));
                this.layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10f));
                this.layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30f));
                this.layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30f));
                this.layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10f));
                this.layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10f));
                this.layout.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);

                //
                // title message
                //
                this.layout.SetColumnSpan(this.lblMessage, 4);
                this.lblMessage.Dock = DockStyle.Fill;
                this.lblMessage.Font = new System.Drawing.Font("Consolas", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                this.lblMessage.Location = new System.Drawing.Point(102, 49);
                this.lblMessage.Name = "lblMessage";
                this.lblMessage.Size = new System.Drawing.Size(766, 132);
                this.lblMessage.TabIndex = 0;
                this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                this.lblMessage.Text = resources.GetString("lblMessage.Text");
                this.lblMessage.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);

                //
                // Local Drive
                //
                this.btnLocal.Dock = DockStyle.Fill;
                this.btnLocal.FlatStyle = FlatStyle.Flat;
                this.btnLocal.Location = new System.Drawing.Point(209, 196);
                this.btnLocal.Margin = new Padding(15);
                this.btnLocal.Name = "btnLocal";
                this.btnLocal.Size = new System.Drawing.Size(261, 36);
                this.btnLocal.TabIndex = 1;
                this.btnLocal.Text = "Use Local Drive";
                this.btnLocal.UseVisualStyleBackColor = true;
                this.btnLocal.Click += new EventHandler(this.btnLocal_Click);

                //
                // Network Path
                //
                this.btnNetwork.DialogResult = DialogResult.Cancel;
                this.btnNetwork.Dock = DockStyle.Fill;
                this.btnNetwork.FlatStyle = FlatStyle.Flat;
                this.btnNetwork.Location = new System.Drawing.Point(500, 196);
                this.btnNetwork.Margin = new Padding(15);
                this.btnNetwork.Name = "btnNetwork";
                this.btnNetwork.Size = new System.Drawing.Size(261, 36);
                this.btnNetwork.TabIndex = 2;
                this.btnNetwork.Text = "Use Network Path";
                this.btnNetwork.UseVisualStyleBackColor = true;
                this.btnNetwork.Click += new EventHandler(this.btnNetwork_Click);

                //
                // remember this choice checkbox
                //
                this.layout.SetColumnSpan(this.chkRemember, 2);
                this.chkRemember.Dock = DockStyle.Fill;
                this.chkRemember.FlatStyle = FlatStyle.Flat;
                this.chkRemember.Location = new System.Drawing.Point(209, 251);
                this.chkRemember.Margin = new Padding(15, 4, 15, 4);
                this.chkRemember.Name = "chkRemember";
                this.chkRemember.Size = new System.Drawing.Size(552, 41);
                this.chkRemember.TabIndex = 3;
                this.chkRemember.Text = "Remember this decision";
                this.chkRemember.UseVisualStyleBackColor = true;


                //
                // finalize Layout
                //
                this.layout.RowCount = 5;
                this.layout.RowStyles.Add(new RowStyle(SizeType.Percent, 15f));
                this.layout.RowStyles.Add(new RowStyle(SizeType.Percent, 40f));
                this.layout.RowStyles.Add(new RowStyle(SizeType.Percent, 20f));
                this.layout.RowStyles.Add(new RowStyle(SizeType.Percent, 15f));
                this.layout.RowStyles.Add(new RowStyle(SizeType.Percent, 10f));
                this.layout.Controls.Add(this.btnNetwork, 3, 2);
                this.layout.Controls.Add(this.lblMessage, 1, 1);
                this.layout.Controls.Add(this.btnLocal, 2, 2);
                this.layout.Controls.Add(this.chkRemember, 2, 3);
                this.Controls.Add(this.layout);
                this.layout.ResumeLayout(false);
                this.ResumeLayout(false);
            }
        }
    }
