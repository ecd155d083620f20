/*
 * A settings panel that shows and edits the global Settings store, saving after each change, and
 * pushes network and audio device choices into the Core handed to Start. The constructor builds
 * one toggle button per new-cue-type flag and records the designer row heights, which OnResize
 * later scales to the panel height. Start stores the Core and wires the host-name box into the
 * ActionManager focus system; OnVisibleChanged reloads every control from Settings while the
 * updating flag keeps change handlers from writing back. Colour edits go through static dialog
 * helpers that keep colours readable and distinct, then raise ColoursChanged so listeners recolour
 * and the panel refreshes its own toggles.
 */
using PelreLia.App.Audio;
using PelreLia.App.Config;
using PelreLia.App.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PelreLia.App.Actions;
using PelreLia.App.Net;

namespace PelreLia.App.Controls.Panels{
	public partial class SettingsPanel: DialogPanel, IPanel, ITickable{
		/// <summary>
		/// Base heights of the layout rows as set in the designer; OnResize always scales from
		/// these, so repeated resizes never compound.
		/// </summary>
		private readonly float[] rowHeights;
		/// <summary>
		/// Sum of the base heights, percent row included: 17 rows of 32, two of 48 and the 100 of
		/// the percent row give 740.
		/// </summary>
		private readonly float totalRowHeight;
		/// <summary>
		/// Lets OnPaint push ForeColor into the lists only when the panel's ForeColor has changed
		/// since the last paint.
		/// </summary>
		private Color lastForeColor;
		private Core core;
		/// <summary>
		/// True while the panel fills controls itself; the handlers that check it return early, so
		/// reloading lists doesn't write back to Core or Settings.
		/// </summary>
		private bool updating;
		/// <summary>
		/// Handle registered with the ActionManager when the host-name box gains focus and passed
		/// to UnFocus when it loses it.
		/// </summary>
		private FocusedControl txtHostNameFocusHandle;
		/// <summary>
		/// One button per cue-type flag, filled in the constructor and recoloured by
		/// UpdateCueTypeButtons.
		/// </summary>
		private readonly IDictionary<CueType, Button> cueTypeButtons = new Dictionary<CueType, Button>();
		/// <summary>
		/// Shown in the last column of the cue-type row only while no flag is set.
		/// </summary>
		private readonly Label lblNewCueTypeAuto;

		public event Action<string> HostNameChanged;
		public event Action<int> CountdownSecondsChanged;
		public event Action ColoursChanged;
		public event Action FontsChanged;

		/// <summary>
		/// The swatch's BackColor is the stored value; the setter sets both colours so the flat
		/// button shows one solid colour.
		/// </summary>
		public Color MainColour{
			get{
				return btnMainColour.BackColor;
			}
			set{
				btnMainColour.ForeColor = btnMainColour.BackColor = value;
			}
		}

		public Color CueColour{
			get{
				// Reads ForeColor, which the setter keeps equal to BackColor.
				return btnHighlightColour.ForeColor;
			}
			set{
				btnHighlightColour.ForeColor = btnHighlightColour.BackColor = value;
			}
		}

		public Color RemoteColour{
			get{
				return btnRemoteColour.BackColor;
			}
			set{
				btnRemoteColour.ForeColor = btnRemoteColour.BackColor = value;
			}
		}

		public SettingsPanel(){
			InitializeComponent();
			// Selecting index 0 needs at least one entry in Fonts.TimeFonts.
			lstTimeFont.Items.AddRange(Fonts.TimeFonts);
			lstTimeFont.SelectedIndex = 0;
			// Must follow InitializeComponent, which creates the layout rows copied here.
			rowHeights = new float[layout.RowCount];
			for(var i = 0;i < layout.RowCount;i++){
				rowHeights[i] = layout.RowStyles[i].Height;
			}
			totalRowHeight = rowHeights.Sum();
			txtHostName.Text = Settings.Connection.HostName;

			// Enum.GetValues sorts by value, so the loop below skips index 0, the lowest value.
			// With N values, buttons fill columns 0 to N-2 and the Automatic label takes column
			// N-1; e.g. 4 values give 3 buttons and the label in column 3.
			var cueTypes = (CueType[])Enum.GetValues(typeof(CueType));
			newCueTypeLayout.ColumnCount = cueTypes.Length;
			for(var i = 1;i < cueTypes.Length;i++){
				var cueType = cueTypes[i];
				var button = new Button{
					Dock = DockStyle.Fill,
					FlatStyle = FlatStyle.Flat,
					Margin = new Padding(0, 0, 3, 0),
					// Mono draws no text when the line is taller than the button's inner area (23 px
					// buttons at the smallest row scale); a negative padding gives the letter room.
					Padding = new Padding(-2),
					Text = cueType.ButtonText(),
				};
				newCueTypeLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 32));
				newCueTypeLayout.Controls.Add(button, i - 1, 0);
				cueTypeButtons[cueType] = button;
				// cueType is declared inside the loop, so each lambda toggles its own flag.
				button.Click += (sender, e) => ToggleCueType(cueType);
			}
			lblNewCueTypeAuto = new Label{
				Dock = DockStyle.Fill,
				Name = nameof(lblNewCueTypeAuto),
				Text = "Automatic",
				TextAlign = ContentAlignment.MiddleLeft,
				Padding = new Padding(3, 0, 0, 0),
				Visible = false,
			};
			newCueTypeLayout.Controls.Add(lblNewCueTypeAuto, cueTypes.Length - 1, 0);
		}

		public void Start(Core core){
			this.core = core;
			// Fill the device lists with updating set so the initial selections aren't sent to the
			// Core.
			updating = true;
			UpdateDeviceLists();
			updating = false;
			txtHostName.GotFocus += (sender, e) => {
				txtHostName.ForeColor = HighlightColour;
				txtHostName.Text = Settings.Connection.HostName;
				// While the box has focus, its callback decides what happens to actions: those not
				// from a local source pass on, Escape, Return or a cancel state end editing
				// (Return also commits the text), and every other key propagates to the text box.
				this.core.ActionManager.Focus = txtHostNameFocusHandle = new FocusedControl(txtHostName, (context, source, ke, state) => {
					if(!source.IsLocal){
						return FocusResult.Pass;
					} else if(state == ActionState.Cancel || ke.KeyCode == Keys.Escape || ke.KeyCode == Keys.Return){
						if(ke.KeyCode == Keys.Return){
							SetHostName(txtHostName.Text);
						}
						// Any state other than the enum's default value gives CancelConsume; a
						// plain key press gives Consume.
						return state != default(ActionState) ? FocusResult.CancelConsume : FocusResult.Consume;
					} else{
						return FocusResult.Propagate;
					}
				});
				return;
			};
			txtHostName.LostFocus += (sender, e) => {
				this.core.ActionManager.UnFocus(txtHostNameFocusHandle);
				UpdateHostNameColour();
				// Uncommitted edits are dropped: the box shows the saved name, or the Core's own
				// name when the saved one is empty.
				txtHostName.Text = Settings.Connection.HostName != "" ? Settings.Connection.HostName : this.core.Connection.HostName;
			};
		}

		/// <summary>
		/// The value is upper-cased and passed through Verify before saving; the event fires only
		/// when the stored result differs, so typing "stage" over a stored "STAGE" raises nothing.
		/// </summary>
		private void SetHostName(string hostName){
			var oldHostName = Settings.Connection.HostName;
			Settings.Connection.HostName = hostName.ToUpperInvariant();
			Settings.Connection.Verify();
			Settings.Save();
			if(oldHostName != Settings.Connection.HostName){
				OnHostNameChanged(Settings.Connection.HostName);
			}
		}

		public void OnTick(){}

		/// <summary>
		/// lblUseTimeColour isn't set here because UpdateCheckBoxes colours it from the
		/// timer-colour setting.
		/// </summary>
		protected override void OnUpdateHighlight(Color highlightColour){
			base.OnUpdateHighlight(highlightColour);
			lstNetAdapter.HighlightColor = highlightColour;
			lblNetAdapter.ForeColor = highlightColour;
			lblHostName.ForeColor = highlightColour;
			lblMediaDevice.ForeColor = highlightColour;
			lstMediaDevice.HighlightColor = highlightColour;
			lblTimecodeDevice.ForeColor = highlightColour;
			lstTimecodeDevice.HighlightColor = highlightColour;
			lblColours.ForeColor = highlightColour;
			lblMainColour.ForeColor = highlightColour;
			lblHighlightColour.ForeColor = highlightColour;
			lblRemoteColour.ForeColor = highlightColour;
			chkUseTimeColour.HighlightColour = highlightColour;
			chkUseRemoteColour.HighlightColour = highlightColour;
			lblUseRemoteColour.ForeColor = highlightColour;
			lblTimeFont.ForeColor = highlightColour;
			lblCountdownSeconds.ForeColor = highlightColour;
			lblNewCueType.ForeColor = highlightColour;
			lblFileTransfers.ForeColor = highlightColour;
			chkEnableFileSend.HighlightColour = highlightColour;
			lblEnableFileSend.ForeColor = highlightColour;
			chkEnableFileReceive.HighlightColour = highlightColour;
			lblEnableFileReceive.ForeColor = highlightColour;
			UpdateHostNameColour();
		}

		private void UpdateHostNameColour(){
			// An empty saved name is shown darkened, marking the text as the Core's fallback name
			// rather than a saved setting.
			txtHostName.ForeColor = txtHostName.Focused ? HighlightColour : Settings.Connection.HostName == "" ? ControlPaint.Dark(ForeColor) : ForeColor;
		}
		
		protected override void OnResize(EventArgs eventargs){
			base.OnResize(eventargs);
			var height = (float)pnlLayout.Padding.Vertical;
			// Example: a client height of 772 gives (772 - 32) / 740 = 1.0; a height of 400 gives
			// about 0.5, clamped up to 0.6.
			var rowScale = ((pnlLayout.ClientSize.Height - 32) / totalRowHeight).Clamp(0.6f, 1.25f);
			for(var i = 0;i < rowHeights.Length;i++){
				// Scaled heights are written into the live RowStyles and summed; at scale 1.0,
				// padding 64 plus 740 gives a scroll height of 804.
				height += layout.RowStyles[i].Height = rowHeights[i] * rowScale;
			}
			pnlLayout.AutoScrollMinSize = new Size(0, (int)height);
			// Pixel size is 2.5% of the layout height, kept between 10 and 18; a 600 px layout
			// gives 15.
			var fontSize = (layout.Height * 0.025f).ClampRounded(10, 18);
			this.Font = new Font(this.Font.FontFamily, fontSize, FontStyle.Regular, GraphicsUnit.Pixel);

			foreach(ColumnStyle style in newCueTypeLayout.ColumnStyles){
				if(style.SizeType == SizeType.Absolute){
					// Square buttons as tall as the row, plus 3 px for each button's right margin.
					style.Width = newCueTypeLayout.Height + 3;
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e){
			base.OnPaint(e);
			if(ForeColor != lastForeColor){
				lastForeColor = ForeColor;
				lstNetAdapter.ForeColor = ForeColor;
				lstMediaDevice.ForeColor = ForeColor;
				lstTimecodeDevice.ForeColor = ForeColor;
				lstTimeFont.ForeColor = ForeColor;
				nsCountdownSeconds.ForeColor = ForeColor;
				UpdateHostNameColour();
			}
		}

		private void UpdateDeviceLists(){
			// A previous selection of -1 becomes 0, the blank adapter entry added below.
			var t = Math.Max(lstNetAdapter.SelectedIndex, 0);
			lstNetAdapter.Items.Clear();
			lstNetAdapter.Items.Add(new NetworkAdapterInfo());
			foreach(var networkAdapter in NetworkAdapterInfo.GetAll(core?.Connection.ServerAddress)){
				lstNetAdapter.Items.Add(networkAdapter);
			}
			for(var i = 0;i < lstNetAdapter.Items.Count;i++){
				var address = ((NetworkAdapterInfo)lstNetAdapter.Items[i]).Address;
				// The saved interface wins over the previous index when an adapter's address text
				// matches it; entries with a null address never match.
				if(address != null && address.ToString().Equals(Settings.Connection.ServerInterface)){
					t = i;
					break;
				}
			}
			lstNetAdapter.SelectedIndex = t;

			t = lstMediaDevice.SelectedIndex;
			lstMediaDevice.Items.Clear();
			// The null entry stands for the external player, with DeviceId AudioDeviceId.Empty.
			lstMediaDevice.Items.Add(new MediaDeviceInfo(null));
			if(core != null){
				// Devices are listed in order of their display text.
				foreach(var device in core.AudioDevices.Devices.OrderBy(device => device.ToString())){
					lstMediaDevice.Items.Add(new MediaDeviceInfo(device));
				}
			}
			for(var i = 0;i < lstMediaDevice.Items.Count;i++){
				if(((MediaDeviceInfo)lstMediaDevice.Items[i]).DeviceId == core?.AudioDevices.Media.DeviceId){
					t = i;
					break;
				}
			}
			// No match with nothing previously selected leaves -1, so Math.Max falls back to the
			// first entry.
			lstMediaDevice.SelectedIndex = Math.Max(0, t);

			t = lstTimecodeDevice.SelectedIndex;
			lstTimecodeDevice.Items.Clear();
			// The timecode list holds AudioDeviceInfo items directly, with NoDevice as its first
			// entry.
			lstTimecodeDevice.Items.Add(AudioDeviceInfo.NoDevice);
			if(core != null){
				foreach(var device in core.AudioDevices.Devices.OrderBy(device => device.ToString())){
					lstTimecodeDevice.Items.Add(device);
				}
			}
			for(var i = 0;i < lstTimecodeDevice.Items.Count;i++){
				if(((AudioDeviceInfo)lstTimecodeDevice.Items[i]).DeviceId == core?.AudioDevices.Timecode.DeviceId){
					t = i;
					break;
				}
			}
			lstTimecodeDevice.SelectedIndex = Math.Max(0, t);
		}

		protected override void OnVisibleChanged(EventArgs e){
			txtHostName.BackColor = BackColor;
			nsCountdownSeconds.BackColor = BackColor;
			base.OnVisibleChanged(e);
			if(Visible){
				// Enables or disables only the panel's direct children.
				foreach(Control control in Controls){
					control.Enabled = true;
				}
				updating = true;
				lstTimeFont.SelectedIndex = 0;
				nsCountdownSeconds.Value = Settings.Output.CountdownSeconds;
				// Counts the fonts before the one whose Id matches the saved font; when none
				// match, the count equals the length and the modulo gives 0, e.g. 3 % 3 with three
				// fonts.
				lstTimeFont.SelectedIndex = Fonts.TimeFonts.TakeWhile(font => font.Id != Settings.Display.TimeFont).Count()%Fonts.TimeFonts.Length;
				UpdateCheckBoxes();
				UpdateDeviceLists();
				UpdateCueTypeButtons();
				updating = false;
				lblNetAdapter.Focus();
				// Reads core.Connection when the saved name is empty, so Start must already have
				// supplied the Core.
				txtHostName.Text = Settings.Connection.HostName != "" ? Settings.Connection.HostName : core.Connection.HostName;
			} else{
				foreach(Control control in Controls){
					control.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Searches only direct children of the layout by Name; an unknown name, or a control
		/// nested deeper such as the cue-type buttons, does nothing.
		/// </summary>
		public void FocusControl(string controlName){
			if(!Visible){
				return;
			}
			foreach(Control control in layout.Controls){
				if(control.Name == controlName){
					control.Focus();
					return;
				}
			}
		}

		private void HandleTimeFontChanged(object sender, EventArgs e){
			if(!Visible || core == null || updating){
				return;
			}
			Settings.Display.TimeFont = Fonts.TimeFonts[lstTimeFont.SelectedIndex].Id;
			Settings.Save();
			OnFontsChanged();
		}

		private void HandleCountdownSecondsChanged(object sender, EventArgs e){
			Settings.Output.CountdownSeconds = (int)nsCountdownSeconds.Value;
			Settings.Save();
			OnCountdownSecondsChanged(Settings.Output.CountdownSeconds);
		}

		private void HandleNetAdapterChanged(object sender, EventArgs e){
			if(!Visible || core == null || updating){
				return;
			}
			// A selection that isn't a NetworkAdapterInfo sends a null address.
			core.Connection.ServerAddress = (lstNetAdapter.SelectedItem as NetworkAdapterInfo)?.Address;
		}

		private void HandleMediaDeviceChanged(object sender, EventArgs e){
			if(!Visible || core == null || updating){
				return;
			}
			core.MediaPlayerDevice = (lstMediaDevice.SelectedItem as MediaDeviceInfo)?.DeviceId ?? AudioDeviceId.Empty;
		}

		private void HandleTimecodeDeviceChanged(object sender, EventArgs e){
			if(!Visible || core == null || updating){
				return;
			}
			core.AudioDevices.Timecode.DeviceId = (lstTimecodeDevice.SelectedItem as AudioDeviceInfo)?.DeviceId ?? AudioDeviceId.Empty;
		}

		[Action("ChangeForeColour", Keys.C, null, null, Control = Modifier.Require, Alt = Modifier.Require, Shift = Modifier.Require, HiddenFromHelp = true)]
		private void HandleChangeForeColour(object sender, EventArgs e){
			if(ChangeForeColour()){
				OnColoursChanged();
			}
		}

		/// <summary>
		/// List entry for the media player: a null device means the external player, otherwise the
		/// text is prefixed "Internal: ".
		/// </summary>
		internal class MediaDeviceInfo{
			public MediaDeviceInfo(AudioDeviceInfo audioDeviceInfo){
				AudioDeviceInfo = audioDeviceInfo;
			}

			public AudioDeviceInfo AudioDeviceInfo{
				get;
			}

			public AudioDeviceId DeviceId => AudioDeviceInfo?.DeviceId ?? AudioDeviceId.Empty;

			public override string ToString(){
				if(AudioDeviceInfo == null){
					return "External: Winamp";
				}
				return "Internal: " + AudioDeviceInfo;
			}
		}

		[Action("ChangeHighlightColour", Keys.H, null, null, Control = Modifier.Require, Alt = Modifier.Require, Shift = Modifier.Require, HiddenFromHelp = true)]
		private void HandleChangeHighlightColour(object sender, EventArgs e){
			if(ChangeHighlightColour()){
				OnColoursChanged();
			}
		}

		private void HandleChangeRemoteColour(object sender, EventArgs e){
			if(ChangeRemoteColour()){
				OnColoursChanged();
			}
		}

		/// <summary>
		/// The designer wires both the toggle and its label to this handler, so clicking either
		/// flips the setting.
		/// </summary>
		private void HandleChangeUseTimeColour(object sender, EventArgs e){
			if(!Visible || core == null || updating){
				return;
			}
			Settings.Colours.UseCueColourForTime = !Settings.Colours.UseCueColourForTime;
			Settings.Save();
			OnColoursChanged();
		}

		private void HandleChangeUseRemoteColour(object sender, EventArgs e){
			if(!Visible || core == null || updating){
				return;
			}
			Settings.Colours.UseForeColourRemote = !Settings.Colours.UseForeColourRemote;
			Settings.Save();
			OnColoursChanged();
		}

		/// <summary>
		/// Not guarded by updating or visibility and raises no event; only the toggles are
		/// refreshed.
		/// </summary>
		private void HandleChangeFileTransferSend(object sender, EventArgs e){
			Settings.FileTransfer.EnableSend = !Settings.FileTransfer.EnableSend;
			Settings.Save();
			UpdateCheckBoxes();
		}

		private void HandleChangeFileTransferReceive(object sender, EventArgs e){
			Settings.FileTransfer.EnableReceive = !Settings.FileTransfer.EnableReceive;
			Settings.Save();
			UpdateCheckBoxes();
		}

		protected virtual void OnCountdownSecondsChanged(int countdownSeconds){
			CountdownSecondsChanged?.Invoke(countdownSeconds);
		}

		protected virtual void OnColoursChanged(){
			// The time-colour label and the new-cue-type buttons take their colours from this
			// panel, which the listener (MainFrm.ApplyColours) recolours, so they are refreshed after.
			ColoursChanged?.Invoke();
			UpdateCheckBoxes();
			UpdateCueTypeButtons();
		}

		protected virtual void OnFontsChanged(){
			FontsChanged?.Invoke();
		}

		protected virtual void OnHostNameChanged(string hostName){
			HostNameChanged?.Invoke(hostName);
		}

		private void UpdateCheckBoxes(){
			// Label text and colour follow the setting, showing which colour the timer currently
			// uses.
			lblUseTimeColour.Text = Settings.Colours.UseCueColourForTime ? "Timer Uses Highlight Colour" : "Timer Uses Main Colour";
			lblUseTimeColour.ForeColor = Settings.Colours.UseCueColourForTime ? CueColour : MainColour;
			chkUseTimeColour.Checked = Settings.Colours.UseCueColourForTime;
			chkUseRemoteColour.Checked = Settings.Colours.UseForeColourRemote;
			chkEnableFileSend.Checked = Settings.FileTransfer.EnableSend;
			chkEnableFileReceive.Checked = Settings.FileTransfer.EnableReceive;
		}

		private void ToggleCueType(CueType cueType){
			// XOR flips just this flag; with A|B set, toggling B leaves A, and clearing the last
			// flag gives None, which shows the Automatic label.
			Settings.Editor.NewCueType ^= cueType;
			Settings.Save();
			UpdateCueTypeButtons();
			// Moves focus from the clicked button back to the panel.
			Focus();
		}

		private void UpdateCueTypeButtons(){
			var newCueTypes = Settings.Editor.NewCueType;
			foreach(var cueTypeButton in cueTypeButtons){
				var active = newCueTypes.HasFlag(cueTypeButton.Key);
				// Active flags are shown with foreground and background swapped.
				cueTypeButton.Value.BackColor = active ? ForeColor : BackColor;
				cueTypeButton.Value.ForeColor = active ? BackColor : ForeColor;
			}
			lblNewCueTypeAuto.Visible = newCueTypes == CueType.None;
		}

		/// <summary>
		/// Static, so callers without a panel instance can use it; returns true only when the
		/// dialog is confirmed and the colour saved. The current colours are offered as the
		/// dialog's custom colours.
		/// </summary>
		public static bool ChangeForeColour(){
			var dialog = new ColorDialog{
				Color = Settings.Colours.ForeColour,
				CustomColors = new []{Settings.Colours.ForeColour.ToRgb(), Settings.Colours.ForeColourRemote.ToRgb(), Settings.Colours.CueColour.ToRgb()},
				FullOpen = true,
			};
			if(dialog.ShowDialog() != DialogResult.OK){
				return false;
			}
			Settings.Colours.ForeColour = dialog.Color;
			// On a near-black background (brightness under 0.1), a main colour darker than 0.25 is
			// lightened once.
			if(Settings.Colours.BackColour.GetBrightness() < 0.1f){
				if(Settings.Colours.ForeColour.GetBrightness() < 0.25f){
					Settings.Colours.ForeColour = ControlPaint.Light(Settings.Colours.ForeColour);
				}
			}
			// A main colour equal to the highlight colour is darkened; if that makes it too dark
			// on a dark background, main takes the chosen colour and the highlight becomes a
			// twice-lightened copy, so the two stay distinct.
			if(Settings.Colours.ForeColour == Settings.Colours.CueColour){
				Settings.Colours.ForeColour = ControlPaint.Dark(Settings.Colours.ForeColour);
				// Go back to original colour if it's too dark
				if(Settings.Colours.BackColour.GetBrightness() < 0.1f){
					if(Settings.Colours.ForeColour.GetBrightness() < 0.25f){
						Settings.Colours.ForeColour = Settings.Colours.CueColour;
						Settings.Colours.CueColour = ControlPaint.LightLight(ControlPaint.LightLight(Settings.Colours.ForeColour));
					}
				}
			}
			Settings.Save();
			return true;
		}

		public static bool ChangeRemoteColour(){
			var dialog = new ColorDialog{
				Color = Settings.Colours.ForeColourRemote,
				CustomColors = new []{Settings.Colours.ForeColour.ToRgb(), Settings.Colours.ForeColourRemote.ToRgb(), Settings.Colours.CueColour.ToRgb()},
				FullOpen = true,
			};
			if(dialog.ShowDialog() != DialogResult.OK){
				return false;
			}
			Settings.Colours.ForeColourRemote = dialog.Color;
			if(Settings.Colours.BackColour.GetBrightness() < 0.1f){
				if(Settings.Colours.ForeColourRemote.GetBrightness() < 0.25f){
					Settings.Colours.ForeColourRemote = ControlPaint.Light(Settings.Colours.ForeColourRemote);
				}
			}
			if(Settings.Colours.ForeColourRemote == Settings.Colours.CueColour){
				Settings.Colours.ForeColourRemote = ControlPaint.Dark(Settings.Colours.ForeColourRemote);
				// Go back to original colour if it's too dark
				if(Settings.Colours.BackColour.GetBrightness() < 0.1f){
					if(Settings.Colours.ForeColourRemote.GetBrightness() < 0.25f){
						Settings.Colours.ForeColourRemote = Settings.Colours.CueColour;
						Settings.Colours.CueColour = ControlPaint.LightLight(ControlPaint.LightLight(Settings.Colours.ForeColourRemote));
					}
				}
			}
			// Choosing the same colour as the main colour turns the separate remote colour off;
			// any other choice turns it on.
			Settings.Colours.UseForeColourRemote = Settings.Colours.ForeColourRemote != Settings.Colours.ForeColour;
			Settings.Save();
			return true;
		}

		public static bool ChangeHighlightColour(){
			var dialog = new ColorDialog{
				Color = Settings.Colours.CueColour,
				CustomColors = new []{Settings.Colours.ForeColour.ToRgb(), Settings.Colours.ForeColourRemote.ToRgb(), Settings.Colours.CueColour.ToRgb()},
				FullOpen = true,
			};
			if(dialog.ShowDialog() != DialogResult.OK){
				return false;
			}
			Settings.Colours.CueColour = dialog.Color;
			if(Settings.Colours.BackColour.GetBrightness() < 0.1f){
				if(Settings.Colours.CueColour.GetBrightness() < 0.25f){
					Settings.Colours.CueColour = ControlPaint.Light(Settings.Colours.CueColour);
				}
			}
			// A highlight equal to the main colour is replaced by a twice-lightened copy of the
			// main colour.
			if(Settings.Colours.ForeColour == Settings.Colours.CueColour){
				Settings.Colours.CueColour = ControlPaint.LightLight(ControlPaint.LightLight(Settings.Colours.ForeColour));
			}
			Settings.Save();
			return true;
		}

		[Action("ChangeFocusColour", Keys.F, new object[]{}, Control = Modifier.Require, Alt = Modifier.Require, Shift = Modifier.Require, HiddenFromHelp = true)]
		public void ChangeFocusColour(){
			var dialog = new ColorDialog{
				Color = Settings.Colours.FocusColour,
				CustomColors = new []{Settings.Colours.FocusColour.ToRgb(), Settings.Colours.ForeColour.ToRgb(), Settings.Colours.ForeColourRemote.ToRgb(), Settings.Colours.CueColour.ToRgb()},
				FullOpen = true,
			};
			if(dialog.ShowDialog() != DialogResult.OK){
				return;
			}
			// Focus and background colours are saved as chosen, with no brightness or clash
			// adjustment.
			Settings.Colours.FocusColour = dialog.Color;
			Settings.Save();
			OnColoursChanged();
		}

		[Action("ChangeBackgroundColour", Keys.B, new object[]{}, Control = Modifier.Require, Alt = Modifier.Require, Shift = Modifier.Require, HiddenFromHelp = true)]
		public void ChangeBackgroundColour(){
			var dialog = new ColorDialog{
				Color = Settings.Colours.BackColour,
				CustomColors = new []{Settings.Colours.BackColour.ToRgb(), Settings.Colours.ForeColour.ToRgb(), Settings.Colours.ForeColourRemote.ToRgb(), Settings.Colours.CueColour.ToRgb()},
				FullOpen = true,
			};
			if(dialog.ShowDialog() != DialogResult.OK){
				return;
			}
			Settings.Colours.BackColour = dialog.Color;
			Settings.Save();
			OnColoursChanged();
		}

		private void PreventFocus(object sender, EventArgs e){
			// When the number box gains focus, focus goes straight back to the panel, so the box
			// never keeps keyboard focus.
			Focus();
		}
	}
}
