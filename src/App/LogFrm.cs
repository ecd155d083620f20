/*
 * Shows the application's log as coloured RTF in a read-only rich text box. The EventLogged
 * handler queues logger events, and each OnTick drains the queue. Every event is escaped and
 * appended to an in-memory RTF body whose length is capped. The whole document is then rebuilt
 * from a fixed header plus that body, and the view is scrolled to the end. Window position, size,
 * maximised state and open state are kept in the registry settings, and a user close only hides
 * the form.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using PelreLia.App.Config;
using PelreLia.App.Controls;
using PelreLia.Util;

namespace PelreLia.App
{
	public partial class LogFrm : Form, ITickable
	{
		/// <summary>
		/// Cap on the length of the RTF body. The oldest whole messages are dropped to stay under
		/// it, and because the whole document is reassigned on each change, the cap also bounds
		/// that cost.
		/// </summary>
		private const int MAX_BACKLOG_LENGTH = 32768;
		/// <summary>
		/// Read in the constructor, before Load and Move can write LogWindowMaximised as false
		/// while the window is still in normal state. HandleShown uses it to restore the maximised
		/// state.
		/// </summary>
		private readonly bool wasMaximised;
		/// <summary>
		/// Concurrent, so the logger's handler can enqueue from whichever thread raises the event
		/// while OnTick dequeues.
		/// </summary>
		private readonly ConcurrentQueue<Logger.Event> events = new ConcurrentQueue<Logger.Event>();
		private string rtfHeader;
		private string logText;

		public LogFrm()
		{
			InitializeComponent();

			this.SetStyle(ControlStyles.DoubleBuffer, true);
			this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			this.SetStyle(ControlStyles.ResizeRedraw, true);

			wasMaximised = Settings.Registry.LogWindowMaximised;

			InitLog();

			Logger.Instance.EventLogged += e => { events.Enqueue(e); };
		}


		public void OnTick()
		{
			// While the form is hidden, events stay queued and are all appended once it is visible
			// again.
			if (!Visible) {
				return;
			}

			var logModified = false;
			while (events.TryDequeue(out var ev)) {
				AppendLogMessage(ev);
				logModified = true;
			}

			txtLog.SuspendUpdates();

			if (logModified) {
				// The header opens the outer group with {\rtf1, and the single closing brace here
				// ends it.
				txtLog.Rtf = $"{rtfHeader}{logText}\\par\n}}";
				ScrollToBottom();
			}

			txtLog.ResumeUpdates();
		}


		private void HandleLoad(object sender, EventArgs e)
		{
			var windowRect = MainFrm.EnsureWindowVisible(Settings.Registry.LogWindowPosition, Settings.Registry.LogWindowSize);
			Location = Settings.Registry.LogWindowPosition = windowRect.Location;
			Size = Settings.Registry.LogWindowSize = windowRect.Size;
		}


		private void HandleMoveSize(object sender, EventArgs e)
		{
			// Mono: auto-scaling in InitializeComponent resizes the form before it has a window;
			// storing that would overwrite the remembered bounds.
			if (!IsHandleCreated) {
				return;
			}
			switch (WindowState) {
				case FormWindowState.Normal:
					Settings.Registry.LogWindowPosition = Location;
					Settings.Registry.LogWindowSize = Size;
					Settings.Registry.LogWindowMaximised = false;
					break;
				case FormWindowState.Maximized:
					Settings.Registry.LogWindowMaximised = true;
					break;
				default:
					Settings.Registry.LogWindowMaximised = false;
					break;
			}

			ScrollToBottom();
		}


		private void HandleShown(object sender, EventArgs e)
		{
			Settings.Registry.LogWindowOpen = true;
			if (wasMaximised) {
				WindowState = FormWindowState.Maximized;
			}
		}


		private void AppendLogMessage(Logger.Event e)
		{
			if (e.Level == Logger.Level.None) {
				return;
			}

			// Entry 0 of the colour table is the empty default before its first ';'. A level with
			// numeric value 2 therefore selects \cf3, the third colour appended in InitLog.
			var colorIndex = (int) e.Level + 1;
			// Mono: a space, not a newline, ends \cf here; Mono's reader skips the newline and
			// takes the line's leading digits as part of the colour number.
			var message = $"\\cf{colorIndex} {EscapeRtf(e.Line)}\\par\n";
			var newLog = $"{logText}{message}";
			// EscapeRtf turns line breaks into \par followed by a space, so \par plus newline only
			// ends whole messages and trimming drops the oldest ones entirely. Without such a
			// separator, only the last MAX_BACKLOG_LENGTH characters are kept.
			while (newLog.Length > MAX_BACKLOG_LENGTH) {
				var i = newLog.IndexOf("\\par\n", StringComparison.Ordinal);
				newLog = i > 0 ? newLog.Substring(i + 5) : newLog.Substring(newLog.Length - MAX_BACKLOG_LENGTH);
			}

			logText = newLog;
		}


		private void InitLog()
		{
			var sb = new StringBuilder();
			sb.Append("{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang2057{\\fonttbl{\\f0\\fnil\\fcharset0 Consolas;}}\n");
			sb.Append(@"{\colortbl ;");
			sb.Append(Color.FromArgb(128, 255, 128).ToRTFColour()); // Trace
			sb.Append(Color.FromArgb(0, 191, 255).ToRTFColour()); // Info
			sb.Append(Color.FromArgb(255, 174, 66).ToRTFColour()); // Warn
			sb.Append(Color.FromArgb(255, 128, 128).ToRTFColour()); // Error
			sb.Append("}\n");
			sb.Append(@"\viewkind4\uc1\pard\cf1\f0\fs16" + "\n");
			rtfHeader = sb.ToString();
			logText = "";
		}


		private void ScrollToBottom()
		{
			// Putting the caret at the end and then sending SB_BOTTOM keeps the newest line in
			// view after the Rtf text is replaced or the window is moved or resized.
			txtLog.SelectionStart = txtLog.Text.Length;
			Win32.SendMessage(txtLog.Handle, Win32.WM_VSCROLL, Win32.SB_BOTTOM, 0);
		}


		/// <summary>Encodes a string into RTF backslash escape sequences.</summary>
		/// <see href="http://www.biblioscape.com/rtf15_spec.htm#Heading76" />
		private static string EscapeRtf(string str)
		{
			var sb = new StringBuilder();
			foreach (var c in str) {
				switch (c) {
					case '\\':
					case '{':
					case '}':
						sb.Append($"\\{c}");
						break;

					case '\r':
						// Do nothing
						break;

					case '\n':
						sb.Append(@"\par ");
						break;

					default:
						if (c <= 0x7f) {
							sb.Append(c);
						} else {
							sb.Append("\\u" + Convert.ToUInt32(c).ToString() + "?");
						}

						break;
				}
			}

			return sb.ToString();
		}


		private void LogFrm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Only a user close is turned into hiding. Other close reasons, such as application
			// exit, let the form close.
			if (e.CloseReason == CloseReason.UserClosing) {
				e.Cancel = true;
				Visible = false;
				Settings.Registry.LogWindowOpen = false;
			}
		}

		string ITickable.Name => Name;
	}
}
