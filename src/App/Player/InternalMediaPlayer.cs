/*
 * Plays the playlist's current track on an AudioDevice through NAudio. Each change of file
 * rebuilds a MediaFoundationReader wrapped in a SampleChannel that carries volume and mute, and
 * makes it the device source. Setting Status sends Stop, Play or Pause to the device and records
 * the wanted state. OnTick, called regularly, resends that command when the device reports
 * otherwise, ticks the playlist and saves settings after volume changes. A device stop during
 * playback counts as the track ending and advances the playlist.
 */
using System;
using System.IO;
using PelreLia.App.Audio;
using PelreLia.App.Config;
using PelreLia.App.Controls;
using PelreLia.App.Model;
using PelreLia.Util;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace PelreLia.App.Player
{
	internal class InternalMediaPlayer : IMediaPlayer
	{
		public event Action<bool>   MutedChanged;
		public event Action<ushort> VolumeChanged;

		public AudioDevice Device   { get; }
		public Playlist    Playlist { get; }
		public WaveFormat  WaveFormat => reader.WaveFormat;

		public void Dispose()
		{
			Playlist.Changed        -= HandlePlaylistChanged;
			Playlist.CurrentChanged -= HandleTrackChanged;
			Device.PlaybackStopped  -= HandlePlaybackStopped;
			reader?.Dispose();
			reader  = null;
			channel = null;
		}

		public string Name => "Media Player";
		public bool Available => true;
		
		public int PositionMS
		{
			get => (int)(reader?.CurrentTime.TotalMilliseconds ?? 0);
			set
			{
				if (reader == null)
				{
					return;
				}

				try
				{
					// Milliseconds become TimeSpan ticks at 10,000 per millisecond, so 1500 gives
					// 15,000,000 ticks, and negatives clamp to 0. Clearing desiredPosition makes a
					// pending paused position apply only once.
					var ms = Math.Max(value * 10000L, 0);
					reader.CurrentTime = new TimeSpan(ms);
					desiredPosition    = -1;
				}
				catch(Exception e_)
				{
					Logger.Error("MEDIAPLAYER: Error setting position", e_);
				}
			}
		}

		public int TotalMS
			=> (int)(reader?.TotalTime.TotalMilliseconds ?? 0);

		public double TotalSeconds
			=> reader?.TotalTime.TotalSeconds ?? 0;

		public FileInfo File
		{
			get => file;
			set
			{
				// The old value is compared before the assignment, so the reader is rebuilt only
				// when a different FileInfo object arrives.
				if (file != (file = value))
				{
					CreateReader();
				}
			}
		}

		private void CreateReader()
		{
			reader?.Dispose();
			channel = null;
			if (file != null && file.Exists)
			{
				reader  = new MediaFoundationReader(file.FullName);
				channel = new SampleChannel(reader);
				ApplyVolume();
				Device.Source = new SampleToWaveProvider(channel);
				// A fresh reader always starts Stopped; if status already was Stopped this does
				// not reach SetStatus.
				Status        = PlayState.Stopped;
			}
			else
			{
				Device.Source = null;
				reader = null;
			}
		}

		public PlayState Status
		{
			get => status;
			set
			{
				if (status != (status = value))
				{
					SetStatus(value);
				}
			}
		}

		private void SetStatus(PlayState value)
		{
			desiredPosition = -1;
			if (reader == null)
			{
				return;
			}

			switch (value)
			{
				case PlayState.Stopped:
					Device.Stop();
					reader.Position = 0;
					desiredState    = PlaybackState.Stopped;
					break;
				case PlayState.Playing:
					Device.Play();
					desiredState = PlaybackState.Playing;
					break;
				case PlayState.Paused:
					Device.Pause();
					desiredState    = PlaybackState.Paused;
					// The pause position is kept so OnTick can restore it if the device has to be
					// paused again.
					desiredPosition = PositionMS;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public bool Mute
		{
			get => mute;
			set
			{
				mute = value;
				ApplyVolume();
				OnMutedChanged(mute);
			}
		}

		public ushort Volume
		{
			get => volume;
			set
			{
				volume                        = value.Clamp((ushort)255);
				Settings.Output.Media.Volume = value;
				// Marks the settings dirty so OnTick saves once per tick instead of on each volume
				// step.
				volumeChanged                 = true;
				ApplyVolume();
				OnVolumeChanged(volume);
			}
		}

		public InternalMediaPlayer(AudioDevice device, Playlist playlist)
		{
			this.volume = Settings.Output.Media.Volume.Clamp((ushort)255);
			this.Device = device;
			this.Playlist = playlist;
			Playlist.Changed        += HandlePlaylistChanged;
			Playlist.CurrentChanged += HandleTrackChanged;
			Device.PlaybackStopped  += HandlePlaybackStopped;
			// Loads the current entry at once so a reader exists before the first Playlist event.
			HandleTrackChanged(Playlist, Playlist.Current);
		}

		// Only towards the end of the day would it occur to me to save the
		// Playlist here.
		private void HandlePlaylistChanged(Playlist playlist)
		{
			Playlist.Save(true);
		}

		private void HandleTrackChanged(Playlist playlist, PlaylistEntry current)
		{
			File = current?.File;
		}

		private void HandlePlaybackStopped(object sender, StoppedEventArgs e)
		{
			// A stop that was not asked for is the end of the track: the next entry follows.
			var ended = status == PlayState.Playing;
			// status is set directly rather than through Status, so SetStatus does not send
			// another Stop to the device that has just stopped.
			status = PlayState.Stopped;
			desiredState = PlaybackState.Stopped;
			CreateReader();
			if (reader != null)
			{
				reader.Position = 0;
			}
			if (ended) Playlist.Next();
		}

		private void ApplyVolume()
		{
			try
			{
				// Volume 0..255 maps to 0..1, so 128 gives about 0.502; mute forces 0.
				if (channel != null)
				{
					//NOTE: NAudio-specific; modifies the "volume" that flows thru' its pipes, as it were.
					//WAVEOUT is where the actual hardware/DirectSound stuff is done.
					channel.Volume = Mute ? 0 : (volume / 255f).Clamp(0f, 1f);
				}
			}
			catch(Exception ex)
			{
				Logger.Error("MEDIAPLAYER: Error setting volume", ex);
			}
		}

		public void OnTick()
		{
			var desired = Device.PlaybackState;
			// Both states must be known and differ before the wanted command is resent; a null on
			// either side leaves the device alone.
			if (desired.HasValue && desiredState.HasValue && desired != desiredState)
			{
				switch (desiredState.Value)
				{
					case PlaybackState.Stopped:
						Device.Stop();
						break;
					case PlaybackState.Playing:
						Device.Play();
						break;
					case PlaybackState.Paused:
						Device.Pause();
						if (desiredPosition > -1)
						{
							PositionMS = desiredPosition;
						}
						break;
					default:
						break;
				}
			}

			Playlist.OnTick();
			if (volumeChanged)
			{
				volumeChanged = false;
				Settings.Save();
			}
		}

		public bool Initialise() => true;

		public bool Next() => Playlist.Next();

		public bool Prev() => Playlist.Prev();

		public bool Goto(int index) => Playlist.Goto(index);

		private FileInfo    file;
		private PlayState   status;
		private PlaybackState? desiredState;
		private int desiredPosition;
		private WaveStream    reader;
		private SampleChannel channel;
		private ushort        volume;
		private bool          mute;
		private bool          volumeChanged;

		protected virtual void OnMutedChanged(bool muted)
		{
			MutedChanged?.Invoke(muted);
		}

		protected virtual void OnVolumeChanged(ushort volume)
		{
			VolumeChanged?.Invoke(volume);
		}
	}
}
