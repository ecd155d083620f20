using System;
using System.Windows.Forms;

namespace PelreLia.App
{
    // Dead simple prompt with two choices: Network Path or Local Drive.
    // Also has a "Remember this decision" checkbox that defaults to unchecked.
    public partial class FrmUncPrompt : Form
    {
        /// <summary>
        /// Only "Network" or "Local" is ever set; the constructor default means a close without a
        /// button click still reports "Network".
        /// </summary>
        public string Choice { get; private set; }

        public bool RememberChoice => this.chkRemember.Checked;

        public FrmUncPrompt()
        {
            this.InitializeComponent();
            this.Choice = "Network"; // Default choice is Network Path
        }

        private void btnLocal_Click(object sender, EventArgs e)
        {
            this.Choice = "Local";
            // OK here and Cancel in btnNetwork_Click let callers tell the choice from DialogResult
            // alone.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnNetwork_Click(object sender, EventArgs e)
        {
            this.Choice = "Network";
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
