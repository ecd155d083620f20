/*
 * Shows and edits the current timecode through four spinners, kept in step with a timecode
 * provider by polling in OnTick, and holds the overrun, timecode-offset and frame-offset settings.
 * Start must run before OnTick, since OnTick reads the core and provider fields that Start fills.
 * Start loads the saved settings before it attaches the change handlers, so loading them neither
 * raises events nor saves again. The spinners accept edits only while the internal source is
 * selected and stopped, and edits go straight to that source. The buttons either drive the
 * internal source or, for the play head, end the overrun.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using PelreLia.LTC;
using PelreLia.App.Model;

namespace PelreLia.App.Controls.Panels.Timecode
{
	using Timecode = PelreLia.LTC.Timecode;

	public partial class TimecodePanel : DialogPanel, IPanel, ITickable
	{
		/// <summary>
		/// Each construction takes the next Index and appends itself to Values, so Index equals the
		/// entry's position in Values and in lstOverrun, which the constructor fills from Values in
		/// the same order.
		/// </summary>
		internal struct OverrunTime
		{
			internal static readonly List<OverrunTime> Values = new List<OverrunTime> ();

			private static int nextIndex = 0;

			/// <summary>
			/// The call order fixes the indices: Disabled is 0, 10 s is 1, and so on up to
			/// Unlimited at 7; entries with no text get "N Seconds", so 60 shows as "60 Seconds".
			/// </summary>
			static OverrunTime ()
			{
				ValueOf (0, "Disabled");
				ValueOf (10);
				ValueOf (30);
				ValueOf (60);
				ValueOf (5 * 60, "5 Minutes");
				ValueOf (15 * 60, "15 Minutes");
				ValueOf (60 * 60, "1 Hour");
				ValueOf (int.MaxValue, "Unlimited");
			}

			internal int Index { get; }
			internal int Seconds { get; }
			internal string Text { get; }

			private OverrunTime (int seconds, string text = null)
			{
				Index = nextIndex++;
				Seconds = seconds;
				Text = text ?? $"{seconds} Seconds";

				Values.Add (this);
			}

			public override string ToString () => Text;

			/// <summary>
			/// Always registers a new entry, even for a duplicate Seconds value; the OverrunSeconds
			/// setter searches the list before it calls this.
			/// </summary>
			internal static OverrunTime ValueOf (int seconds, string text = null) => new OverrunTime (seconds, text);
		}

		/// <summary>
		/// Last frame offset seen, which HandleFrameOffsetChanged uses to detect a change away from
		/// zero.
		/// </summary>
		private int frameOffset = 0;

		private Core core;
		private TimecodeProvider timecodeProvider;
		private InternalTimecodeSource internalTimecodeSource;
		private string timecodeDeviceType;

		/// <summary>
		/// Copies of provider and selector state from the previous tick, compared on each OnTick so
		/// that controls are redrawn only when something changes.
		/// </summary>
		private TimecodeSource source = TimecodeSource.PlayHead;
		private bool outputEnabled = false;
		private bool offsetEnabled = false;

		private TableLayoutPanel layout;
		private TableLayoutPanel buttonLayout;
		private Label lblDevice;
		private Label lblOverrun;
		private ComboBoxEx lstOverrun;
		private Label lblTimecodeOffset;
		private ComboBoxEx lstTimecodeOffset;
		private NumberSpinner nsHours;
		private NumberSpinner nsMinutes;
		private NumberSpinner nsSeconds;
		private NumberSpinner nsFrames;
		private NumberSpinner nsFrameOffset;
		private GlyphButton btnZero;
		private GlyphButton btnNow;
		private GlyphButton btnStop;
		private GlyphButton btnRun;
		private TimecodeSourceSelector sourceSelector;

		/// <summary>
		/// nsFrameOffset is not set here; OnPaint and OnUpdateHighlight colour it. UpdateControls
		/// then puts the highlight back on the spinners when the internal source is active.
		/// </summary>
		public override Color ForeColor
		{
			get => base.ForeColor;
			set
			{
				base.ForeColor = value;
				nsHours.ForeColor = value;
				nsMinutes.ForeColor = value;
				nsSeconds.ForeColor = value;
				nsFrames.ForeColor = value;
				lblDevice.ForeColor = value;
				btnZero.ForeColor = value;
				btnNow.ForeColor = value;
				btnStop.ForeColor = value;
				btnRun.ForeColor = value;
				sourceSelector.ForeColor = value;
				UpdateControls ();
			}
		}

		public override Color BackColor
		{
			get => base.BackColor;
			set
			{
				base.BackColor = value;
				nsHours.BackColor = value;
				nsMinutes.BackColor = value;
				nsSeconds.BackColor = value;
				nsFrames.BackColor = value;
				btnZero.BackColor = value;
				btnNow.BackColor = value;
				btnStop.BackColor = value;
				btnRun.BackColor = value;
				sourceSelector.BackColor = value;
			}
		}

		public int OverrunSeconds
		{
			// Unboxes the selected item, so an item must be selected, as it is once Start has set
			// a value.
			get => ((OverrunTime)lstOverrun.SelectedItem).Seconds;
			// If the value matches an existing entry, that index is selected; if several match,
			// the last one wins. If none matches, a new entry is added to both Values and the
			// list: 120 becomes "2 Minutes" and 45 becomes "45 Seconds".
			set
			{
				var found = false;
				foreach (var o in OverrunTime.Values)
				{
					if (o.Seconds == value)
					{
						found = true;
						lstOverrun.SelectedIndex = o.Index;
					}
				}

				if (found) return;

				var newOverrun = OverrunTime
					.ValueOf (value, value % 60 == 0 ? $"{value / 60} Minutes" : null);
				lstOverrun.Items.Add (newOverrun);
				lstOverrun.SelectedIndex = newOverrun.Index;
			}
		}

		public TimecodeOutput TimecodeOffset
		{
			// Maps the enum straight to the list index, which depends on the constructor adding
			// the items in Enum.GetValues order, so the enum values must run 0, 1, 2 and so on.
			get => (TimecodeOutput)lstTimecodeOffset.SelectedIndex;
			set => lstTimecodeOffset.SelectedIndex = (int)value;
		}

		public int FrameOffset
		{
			get => nsFrameOffset.Value;
			// The chained assignment stores value in the cache after the spinner is set, so a
			// handler raised by the spinner still sees the old offset.
			set => frameOffset = nsFrameOffset.Value = value;
		}

		internal Timecode Timecode
		{
			get => new Timecode (
				(short)nsHours.Value,
				(short)nsMinutes.Value,
				(short)nsSeconds.Value,
				(short)nsFrames.Value);
			set
			{
				nsHours.Value = value.Hours;
				nsMinutes.Value = value.Minutes;
				nsSeconds.Value = value.Seconds;
				nsFrames.Value = value.Frames;
			}
		}

		internal string OutputDeviceName
		{
			get => lblDevice.Text;
			set => lblDevice.Text = value;
		}

		public event Action<int> OverrunSecondsChanged;
		public event Action<TimecodeOutput> TimecodeOffsetChanged;
		public event Action<int> FrameOffsetChanged;
		public event Action DeviceClicked;

		public TimecodePanel ()
		{
			InitializeComponent ();

			// The lists are filled before any selection handler is attached, so nothing fires
			// here.
			foreach (var o in OverrunTime.Values) lstOverrun.Items.Add (o);
			foreach (TimecodeOutput o in Enum.GetValues(typeof(TimecodeOutput))) lstTimecodeOffset.Items.Add(o.DropdownName());
		}

		public void Start (Core core)
		{
			this.core = core;
			timecodeProvider = core.TimecodeProvider;
			internalTimecodeSource = core.TimecodeProvider.InternalTimecodeSource;
			timecodeDeviceType = core.AudioDevices.Timecode.Type;
			sourceSelector.OutputDevice = core.AudioDevices.Timecode;

			// Both selections are set before their handlers are subscribed, so the loaded values
			// are not written back to the config.
			OverrunSeconds = Config.Settings.Output.Timecode.OverrunSeconds;
			TimecodeOffset = Config.Settings.Output.Timecode.Offset;
			lstOverrun.SelectedIndexChanged += HandleOverrunChanged;
			lstTimecodeOffset.SelectedIndexChanged += HandleTimecodeOffsetChanged;

			frameOffset = nsFrameOffset.Value = Config.Settings.Output.Timecode.FrameOffset;
			nsFrameOffset.ValueChanged += HandleFrameOffsetChanged;
		}

		protected override void OnResize (EventArgs eventargs)
		{
			base.OnResize (eventargs);

			var rowHeights = layout.GetRowHeights ();

			// The font is sized in pixels to half the height of the device row, with 4 as the
			// floor; a 30 px row gives a 15 px font.
			var maxHeight = Math.Max (rowHeights[0] * 0.5f, 4);
			Font = lblDevice.Font = new Font (Font.FontFamily, maxHeight, FontStyle.Regular, GraphicsUnit.Pixel);

			// nsFrameOffset sits outside the table, so it is placed by hand: the size of the hours
			// spinner plus 3 px of width, fixed to the bottom right just above the last row.
			nsFrameOffset.Size = new Size (nsHours.Width + 3, nsHours.Height);
			nsFrameOffset.Location = new Point (
				ClientSize.Width - nsFrameOffset.Width - 3,
				ClientSize.Height - nsFrameOffset.Height - 3 - rowHeights[4]);

		}

		protected override void OnPaint (PaintEventArgs e)
		{
			layout.BackColor = BackColor;
			buttonLayout.BackColor = BackColor;
			base.OnPaint (e);

			// Draws an outline around the offset spinner, in the highlight colour while the offset
			// is in effect.
			nsFrameOffset.ForeColor = offsetEnabled ? HighlightColour : ForeColor;
			e.Graphics.DrawRectangle (
				new Pen (nsFrameOffset.ForeColor) { Width = 1 },
				nsFrameOffset.Left, nsFrameOffset.Top,
			nsFrameOffset.Width + 10, nsFrameOffset.Height - 1);
		}

		public void OnTick ()
		{
			OutputDeviceName = core.AudioDevices.Timecode.Name;

			// All four spinners share one Editing flag, and it is true only while the internal
			// source is selected and stopped; otherwise they show the provider's timecode.
			nsFrames.Editing = nsSeconds.Editing = nsMinutes.Editing = nsHours.Editing =
				timecodeProvider.Source == TimecodeSource.Internal &&
				!internalTimecodeSource.Running;

			if (!nsFrames.Editing) Timecode = timecodeProvider.Timecode;

			sourceSelector.Playing = core.Playing;
			sourceSelector.Overrun = core.Overrun;
			sourceSelector.TimecodeOutput = core.TimecodeOutput;
			sourceSelector.TimecodeOffset = TimecodeOffset;
			sourceSelector.MediaPlayerName = core.MediaPlayer.Name;
			sourceSelector.Source = timecodeProvider.Source;

			if (timecodeDeviceType != (timecodeDeviceType = sourceSelector.OutputDevice.Type)) sourceSelector.Invalidate ();

			var oldOutputEnabled = outputEnabled;
			if (oldOutputEnabled != (outputEnabled = sourceSelector.OutputEnabled)) nsFrameOffset.Invalidate ();

			if (source != (source = timecodeProvider.Source))
			{
				UpdateControls ();
				nsFrameOffset.Invalidate ();
			}

			// The offset counts as in effect only while output is on, the play head is the source
			// and an offset mode other than the first is chosen; OnPaint reads this when it
			// colours the outline.
			offsetEnabled = outputEnabled && timecodeProvider.Source == TimecodeSource.PlayHead && TimecodeOffset != 0;

			nsHours.OnTick ();
			nsMinutes.OnTick ();
			nsSeconds.OnTick ();
			nsFrames.OnTick ();
			nsFrameOffset.OnTick ();

			UpdateRunStop ();
		}

		private void UpdateRunStop ()
		{
			// For any source other than the internal one, Run is disabled and Stop is enabled only
			// while the play head is overrunning. For the internal source, both are enabled and
			// their checked state follows Running.
			if (source != TimecodeSource.Internal || internalTimecodeSource == null)
			{
				btnStop.Enabled = source == TimecodeSource.PlayHead && core.Overrun;
				btnRun.Enabled = false;
				return;
			}

			btnStop.Enabled = btnRun.Enabled = true;
			btnStop.Checked = !internalTimecodeSource.Running;
			btnRun.Checked = internalTimecodeSource.Running;
		}

		private void HandleValueChanged (NumberSpinner sender, int value)
		{
			// Passes edits on only while the spinners are editable, so the values OnTick writes in
			// are not sent back to the internal source.
			if (nsHours.Editing) internalTimecodeSource.Set ((short)nsHours.Value, (short)nsMinutes.Value, (short)nsSeconds.Value, (short)nsFrames.Value);
		}

		private void HandleOverrunChanged (object sender, EventArgs e)
		{
			OverrunSeconds = OverrunSeconds;
			OnOverrunSecondsChanged (OverrunSeconds);

			Config.Settings.Output.Timecode.OverrunSeconds = OverrunSeconds;
			Config.Settings.Save ();
		}

		private void HandleTimecodeOffsetChanged (object sender, EventArgs e)
		{
			OnTimecodeOffsetChanged (TimecodeOffset);

			Config.Settings.Output.Timecode.Offset = TimecodeOffset;
			Config.Settings.Save ();

			Invalidate ();
		}

		private void HandleSourceClicked (TimecodeSource source)
		{
			timecodeProvider.Source = source;
		}

		private void HandleOutputSwitchClicked ()
		{
			core.TimecodeOutput = core.TimecodeOutput + 1;
		}

		protected override void OnUpdateHighlight (Color highlightColour)
		{
			base.OnUpdateHighlight (highlightColour);

			BorderColour = highlightColour;
			nsHours.HighlightColour = highlightColour;
			nsMinutes.HighlightColour = highlightColour;
			nsSeconds.HighlightColour = highlightColour;
			nsFrames.HighlightColour = highlightColour;
			nsFrameOffset.HighlightColour = highlightColour;
			nsFrameOffset.ForeColor = offsetEnabled ? highlightColour : ForeColor;
			btnZero.HighlightColour = highlightColour;
			btnNow.HighlightColour = highlightColour;
			btnStop.HighlightColour = highlightColour;
			btnRun.HighlightColour = highlightColour;
			sourceSelector.HighlightColour = highlightColour;
			lstOverrun.HighlightColor = highlightColour;
			lstTimecodeOffset.HighlightColor = highlightColour;

			UpdateControls ();
		}

		protected override void OnUpdateFocusColour (Color focusColour)
		{
			base.OnUpdateFocusColour (focusColour);

			nsHours.FocusColour = focusColour;
			nsMinutes.FocusColour = focusColour;
			nsSeconds.FocusColour = focusColour;
			nsFrames.FocusColour = focusColour;
			UpdateControls ();
		}

		private void UpdateControls ()
		{
			// The null-conditional lets this run from the colour setters before Start, when the
			// provider is still null and the result is false.
			var internalActive = timecodeProvider?.Source == TimecodeSource.Internal;

			nsFrames.ForeColor = nsSeconds.ForeColor = nsMinutes.ForeColor = nsHours.ForeColor =
				internalActive ? HighlightColour : ForeColor;

			lstOverrun.ForeColor = ForeColor;
			lstTimecodeOffset.ForeColor = ForeColor;

			btnZero.Enabled = btnNow.Enabled = internalActive;
		}

		private void HandleZeroClick (object sender, EventArgs e)
		{
			if (source == TimecodeSource.Internal)
			{
				internalTimecodeSource.Reset ();
				Timecode = internalTimecodeSource.Timecode;
			}
		}

		private void HandleNowClick (object sender, EventArgs e)
		{
			if (source == TimecodeSource.Internal)
			{
				// Sets the time since local midnight, for example 14:30:05.5, then copies it into
				// the spinners so the display changes at once instead of on the next tick.
				internalTimecodeSource.Set (DateTime.Now - DateTime.Today);
				Timecode = internalTimecodeSource.Timecode;
			}
		}

		private void HandleStopClick (object sender, EventArgs e)
		{
			if (source == TimecodeSource.Internal)
			{
				internalTimecodeSource.Stop ();
				Timecode = internalTimecodeSource.Timecode;
			}
			else if (source == TimecodeSource.PlayHead)
			{
				// For the play head, Stop only ends the overrun.
				core.Overrun = false;
			}

			UpdateRunStop ();
		}

		private void HandleRunClick (object sender, EventArgs e)
		{
			if (source == TimecodeSource.Internal)
			{
				internalTimecodeSource.Run ();
			}

			UpdateRunStop ();
		}

		private void HandleFrameOffsetChanged (NumberSpinner sender, int offset)
		{
			var oldOffset = frameOffset;
			frameOffset = nsFrameOffset.Value;

			FrameOffsetChanged?.Invoke(offset);

			// The first time the frame offset leaves zero while the offset mode is still the first
			// value, it switches to WhenPlaying. That change raises the list's handler, which
			// saves it.
			if (oldOffset == 0 && FrameOffset != 0 && TimecodeOffset == 0)
				TimecodeOffset = TimecodeOutput.WhenPlaying;
		}

		private void HandleDeviceClicked (object sender, EventArgs e)
		{
			DeviceClicked?.Invoke ();
		}

		protected virtual void OnOverrunSecondsChanged (int overrunSeconds)
		{
			OverrunSecondsChanged?.Invoke (overrunSeconds);
		}

		protected virtual void OnTimecodeOffsetChanged (TimecodeOutput timecodeOffset)
		{
			TimecodeOffsetChanged?.Invoke (timecodeOffset);
		}
	}
}
