using System;
using System.Diagnostics;
using System.Windows.Forms;
using PelreLia.App;
using PelreLia.App.Actions;
using Xunit;

namespace PelreLia.Tests {
    /// <summary>
    /// One main window for the tests that need the running program, made as Program.Main makes
    /// it and pumped by the tests themselves instead of Application.Run.
    /// </summary>
    public sealed class AppFixture : IDisposable {
        internal MainFrm Form { get; }
        internal Core Core => Form.Core;

        public AppFixture() {
            _ = TestData.Dir;
            Application.AddMessageFilter(new KeyDownPreprocessor());
            Form = new MainFrm();
            Form.Show();
            // Past the splash, with Initialise done on the first tick.
            Pump(2500);
        }

        /// <summary>
        /// Runs the message loop for the given time, or until the condition holds.
        /// </summary>
        internal bool Pump(int ms, Func<bool> until = null) {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < ms) {
                Application.DoEvents();
                if (until != null && until()) {
                    return true;
                }
                System.Threading.Thread.Sleep(5);
            }
            return until == null || until();
        }

        /// <summary>
        /// Runs an action as its key or button does, from this station.
        /// </summary>
        internal void Run(string actionId, params object[] args) {
            Core.HandleAction(ActionSources.Local, actionId, args);
            Pump(100);
        }

        /// <summary>
        /// For Mono, whose DoEvents skips what its Application.Run does with a key-down before
        /// dispatching it (PreProcessMessage, where the main window takes keys in ProcessCmdKey).
        /// </summary>
        private sealed class KeyDownPreprocessor : IMessageFilter {
            public bool PreFilterMessage(ref Message m) =>
                (m.Msg == 0x100 || m.Msg == 0x104) && Control.FromChildHandle(m.HWnd)?.PreProcessMessage(ref m) == true;
        }

        public void Dispose() {
            Form.Dispose();
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> {
    }
}
