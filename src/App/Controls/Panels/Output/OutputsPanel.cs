/*
 * Shows one OutputPanel per output held by the OutputManager, under a row of buttons for the armed
 * state and for adding outputs. Start must run before anything that reads outputManager: it
 * subscribes to the manager's ArmedChanged and OutputsChanged events, which drive UpdateArmButtons
 * and UpdateOutputs. The trigger buttons write the armed state back to the manager, and the add
 * dropdown calls outputManager.Add. Ticks and highlight colour are passed on to every child panel,
 * and delete clicks from them are re-raised through DeleteClicked rather than handled here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PelreLia.App.Actions;
using PelreLia.App.Outputs;

namespace PelreLia.App.Controls.Panels.Output {
    sealed partial class OutputsPanel : DialogPanel, IPanel, ITickable {
        private Core core;
        private OutputManager outputManager;
        private ActionManager actionManager;
        /// <summary>
        /// Keys are exactly the outputs that currently have a panel; UpdateOutputs keeps this in
        /// step with outputManager.Outputs.
        /// </summary>
        private readonly IDictionary<IOutput, OutputPanel> outputPanels
            = new Dictionary<IOutput, OutputPanel>();
        /// <summary>
        /// Reads and writes the first layout row, which holds the buttons.
        /// </summary>
        public float ButtonHeight { get { return layout.RowStyles[0].Height; } set { layout.RowStyles[0].Height = value; } }
        internal event Action<object, IOutput> DeleteClicked;

        public OutputsPanel() {
            InitializeComponent();

            btnTrigOff.Icon = "\uf10c"; // circle-o
            // The Tag holds the ArmedState that HandleTriggerButton casts and assigns, so all
            // three buttons share one Click handler.
            btnTrigOff.Tag = ArmedState.Disarmed;

            btnTrigLatch.Icon = "\uf18e";
            btnTrigLatch.Tag = ArmedState.Lazy;

            btnTrigOn.Icon = "\uf01d";
            btnTrigOn.Tag = ArmedState.Armed;

            btnAddOutput.Glyph = "\uf067"; // plus
        }

        private void HandleAddOutput(PelreLia.App.Outputs.Output.OutputType type) {
            this.outputManager.Add(type);
        }

        private void UpdateAddButton(object sender, EventArgs e) {
            btnAddOutput.Checked = newOutputDropdown.Visible;
        }

        /// <summary>
        /// Sets outputManager and actionManager, which UpdateArmButtons, UpdateOutputs and new
        /// OutputPanels rely on.
        /// </summary>
        public void Start(Core core) {
            this.core = core;
            outputManager = core.OutputManager;
            outputManager.ArmedChanged += HandleArmedChanged;
            outputManager.OutputsChanged += HandleOutputsChanged;

            actionManager = core.ActionManager;

            UpdateArmButtons();
            UpdateOutputs();
        }

        protected override void OnPaint(PaintEventArgs e) {
            pnlOutputs.BackColor = BackColor;

            base.OnPaint(e);
        }

        public void OnTick() {
            foreach (var outputPanel in outputPanels.Values)
                outputPanel.OnTick();
        }

        private void HandleArmedChanged(ArmedState armed) {
            UpdateArmButtons();
        }

        private void HandleOutputsChanged(OutputManager outputManager) {
            UpdateOutputs();
        }

        protected override void OnUpdateHighlight(Color highlightColour) {
            base.OnUpdateHighlight(highlightColour);
            BorderColour = highlightColour;

            foreach (var p in outputPanels.Values)
                p.HighlightColour = highlightColour;
        }

        protected override void OnResize(EventArgs eventargs) {
            base.OnResize(eventargs);

            // Font size follows the panel width, e.g. Width 200 gives a 5 pixel font.
            Font = new Font(Font.FontFamily, Width * 0.025f, FontStyle.Regular, GraphicsUnit.Pixel);

            // The dropdown is 66% of the width (300 gives 198), one row tall per output type,
            // placed just below the button row and right-aligned.
            newOutputDropdown.Width = (int)(Width * 0.66f);
            newOutputDropdown.Height = newOutputDropdown.OutputTypes.Count * newOutputDropdown.RowHeight;
            newOutputDropdown.Top = btnTrigOff.Bottom;
            newOutputDropdown.Left = DisplayRectangle.Right - newOutputDropdown.Width;

            // Resize can arrive before Start, when there is no manager to read outputs from.
            if (outputManager != null)
                UpdateOutputs();
        }

        private void UpdateArmButtons() {
            btnTrigOff.Checked = outputManager.Armed == ArmedState.Disarmed;
            btnTrigLatch.Checked = outputManager.Armed == ArmedState.Lazy;
            btnTrigOn.Checked = outputManager.Armed == ArmedState.Armed;
        }

        private void UpdateOutputs() {
            var outputs = outputManager.Outputs;

            // Remove any output panel whose output has been removed from the model
            var panelsToRemove = outputPanels.Where(kv => !outputs.Contains(kv.Key)).Select(kv => kv.Key).ToArray();
            foreach (var removedOutput in panelsToRemove) {
                var outputPanel = outputPanels[removedOutput];
                outputPanel.DeleteClicked -= HandleDeleteClicked;
                pnlOutputs.Controls.Remove(outputPanel);
                outputPanels.Remove(removedOutput);
                outputPanel.Dispose();
            }

            // Create a new output panel for any new outputs
            foreach (var newOutput in outputs.Where(o => !outputPanels.ContainsKey(o))) {
                var outputPanel = new OutputPanel(this, newOutput, actionManager);
                outputPanel.DeleteClicked += HandleDeleteClicked;
                outputPanel.HighlightColour = HighlightColour;
                outputPanels.Add(newOutput, outputPanel);
                pnlOutputs.Controls.Add(outputPanel);
                // The name uses the count after adding, so the third panel added is named
                // pnlOutput3.
                outputPanel.Name = "pnlOutput" + outputPanels.Count;
            }

            pnlOutputScroll.SuspendLayout();
            // arrange and size all the panels
            var top = 0;
            foreach (var p in outputPanels.Values) {
                p.Left = 0;
                p.Top = top;
                p.Height = p.RequiredHeight;
                top += p.RequiredHeight + 3;
            }

            // Update the height of the panel
            pnlOutputs.Height = top;

            // Layout is resumed before reading DisplayRectangle so the width and scrollbar
            // visibility reflect the new height; 2 pixels are taken off while the vertical
            // scrollbar shows.
            pnlOutputScroll.ResumeLayout(true);
            var width = pnlOutputScroll.DisplayRectangle.Width - (pnlOutputScroll.VerticalScroll.Visible ? 2 : 0);
            foreach (var p in outputPanels.Values) {
                p.Width = width;
            }

            Invalidate();
        }

        private void HandleDeleteClicked(object sender, IOutput output) {
            // With no subscriber the click is ignored.
            DeleteClicked?.Invoke(sender, output);
        }

        private void HandleTriggerButton(object sender, EventArgs e) {
            outputManager.Armed = (ArmedState)((Control)sender).Tag;
        }

        private void HandleAddButton(object sender, EventArgs e) {
            this.newOutputDropdown.Visible = !newOutputDropdown.Visible;
        }

        string ITickable.Name { get { return Name; } }
    }
}
