/*
 * Keeps one in-memory Timeline and persists it as "<media base name>.cuelist" text files under a
 * "cuelists" directory, with a "remote" subdirectory that caches timelines received from other
 * hosts. Incoming packets replace the in-memory timeline and are saved through a CachedData entry
 * held in a dictionary keyed by media base name. LoadTimeline reconciles the local file and the
 * cache by last-write time. When the cache is newer, it can ask the user through MessageDialogHost
 * which copy to keep, and it raises Changed only after that choice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PelreLia.App.Net.Packets;
using PelreLia.Util;

namespace PelreLia.App.Model
{
	public sealed class TimelineData
	{
		public event Action Changed;

		public DirectoryInfo CueListDir { get; }

		public DirectoryInfo RemoteCacheDir { get; }

		public Timeline Timeline { get; }

		internal IMessageDialogHost MessageDialogHost { get; set; }

		/// <summary>
		/// Create does nothing if a directory already exists, so constructing this on an existing
		/// data directory keeps earlier cue lists.
		/// </summary>
		public TimelineData(DirectoryInfo dataDir)
		{
			Timeline = new Timeline();
			CueListDir = new DirectoryInfo(Path.Combine(dataDir.FullName,
				"cuelists"));
			CueListDir.Create();
			Logger.Info("TIMELINEDATA: Cuelist directory is {0}", CueListDir);
			RemoteCacheDir = new DirectoryInfo(Path.Combine(CueListDir.FullName,
				"remote"));
			RemoteCacheDir.Create();
			Logger.Info("TIMELINEDATA: Remote cache directory is {0}", RemoteCacheDir);
		}

		/// <summary>
		/// Returns false when there is no media file or the write throws. The host name is stamped
		/// before serializing so that it is written into the file.
		/// </summary>
		public bool SaveLocal(FileRef currentFile, string hostName)
		{
			var cueListFile = GetCueListFile(currentFile);
			if (cueListFile == null)
				return false;

			Timeline.HostName = hostName;
			try
			{
				File.WriteAllText(cueListFile.FullName,
					Timeline.ToString(TimestampType.Forward));
				// FileInfo caches attributes, so Refresh is needed to read the new write time.
				// That time then becomes the timeline's stamp for later comparisons with the
				// cache.
				cueListFile.Refresh();
				Timeline.LastWriteTimeUtc = cueListFile.LastWriteTimeUtc;
				return true;
			}
			catch (Exception ex)
			{
				Logger.Warn("TIMELINEDATA: SaveTimeline", ex);
				return false;
			}
		}

		/// <summary>
		/// The in-memory timeline is replaced even when mediaFile is null. The cache is written
		/// only for a non-empty timeline that carries a real timestamp.
		/// </summary>
		internal void ReceiveRemoteTimeline(FileRef mediaFile, TimelinePacket packet)
		{
			Timeline.FromString(packet.TimelineData);
			Timeline.LastWriteTimeUtc = packet.LastWriteTimeUtc;

			// An existing entry for this base name is returned unchanged, so the host name passed
			// here only takes effect the first time.
			var cachedData = GetCachedData(mediaFile, packet.HostName);
			if (cachedData == null) return;

			if (string.IsNullOrEmpty(Timeline.HostName))
			{
				Timeline.HostName = packet.HostName;
			}

			if (Timeline.Count > 0 && Timeline.LastWriteTimeUtc > DateTime.MinValue)
			{
				cachedData.Save(Timeline);
			}
		}

		public void LoadTimeline(FileRef mediaFile, string hostName)
		{
			var cueListFile = GetCueListFile(mediaFile);
			var cached = GetCachedData(mediaFile, hostName);

			// if the file exists, load it, and compare with the cached data
			if (cueListFile.Exists)
			{
				LoadLocalDataFile(cueListFile, hostName);
				cached?.Load();
				// Stops when the cache has no timeline or the local file is at least as new. For
				// example, local written at t and cache at t+5 minutes continues to the prompt.
				if (cached?.Timeline == null || cueListFile.LastWriteTimeUtc >= cached.LastWriteTimeUtc)
					return;

				// Without a dialog host, the local data stays loaded and the newer cache is
				// ignored.
				if (MessageDialogHost != null)
				{
					var deviceName = string.IsNullOrEmpty(cached.Timeline.HostName)
						? "UNKNOWN"
						: cached.Timeline.HostName;
					MessageDialogHost.ShowMessageDialog(
						Path.GetFileNameWithoutExtension(cueListFile.Name),
						$"Newer remote timeline data from {deviceName} is available, would you like to load it? This will overwrite your local timeline data.",
						"Yes, overwrite",
						() =>
						{
							// FileInfo.CopyTo without overwrite throws when the target exists, so
							// the local file is deleted first.
							cueListFile.Delete();
							cached.CopyTo(cueListFile);
							LoadLocalDataFile(cueListFile, hostName);
							OnChanged();
						},
						"No, use local",
						() =>
						{
							// Aligning the cache time (and its file stamp) with the local file
							// makes the >= check above pass next time, so the user is not asked
							// again.
							cached.LastWriteTimeUtc = cueListFile.LastWriteTimeUtc;
							LoadLocalDataFile(cueListFile, hostName);
							OnChanged();
						});
				}
				return;
			}
			// otherwise, copy data from the remote cache (if it exists)
			else if (cached?.Exists ?? false)
			{
				// This path, unlike the dialog callbacks, does not raise Changed.
				cached.CopyTo(cueListFile);
				LoadLocalDataFile(cueListFile, hostName);
				return;
			}

			// otherwise, clear the timeline.
			Timeline.FromString("");
		}

		/// <summary>
		/// Refresh picks up current existence and timestamp. If reading or parsing fails, the
		/// failure is logged and Timeline may be left partly updated.
		/// </summary>
		private void LoadLocalDataFile(FileInfo cueListFile, string hostName)
		{
			cueListFile?.Refresh();
			if (cueListFile == null || !cueListFile.Exists) return;

			try
			{
				var fileData = File.ReadAllText(cueListFile.FullName);
				Timeline.FromString(fileData);
				Timeline.HostName = hostName;
				Timeline.LastWriteTimeUtc = cueListFile.LastWriteTimeUtc;
			}
			catch (Exception ex)
			{
				Logger.Warn("TIMELINEDATA: LoadLocalDataFile", ex);
			}
		}

		private FileInfo GetCueListFile(FileRef mediaFile)
		{
			return mediaFile == null
				? null
				: new FileInfo(Path.Combine(CueListDir.FullName,
					mediaFile.BaseName + ".cuelist"));
		}

		private FileInfo GetRemoteCueListFile(FileRef mediaFile)
		{
			return mediaFile == null
				? null
				: new FileInfo(Path.Combine(RemoteCacheDir.FullName,
					mediaFile.BaseName + ".cuelist"));
		}

		/// <summary>
		/// Media files that share a base name share one entry and one cache file.
		/// </summary>
		private CachedData GetCachedData(FileRef mediaFile, string hostName)
		{
			if (mediaFile == null) return null;

			var mediaFileName = mediaFile.BaseName;
			if (cachedData.TryGetValue(mediaFileName, out var data))
				return data;

			var cache = new CachedData(GetRemoteCueListFile(mediaFile),
				mediaFile, hostName);
			return cachedData[mediaFileName] = cache;
		}

		private class CachedData
		{
			public FileInfo CacheFile { get; }
			public string MediaFileName { get; }
			public string HostName { get; }
			public Timeline Timeline { get; private set; }
			private DateTime lastWriteTimeUtc;

			public bool Exists
			{
				get
				{
					CacheFile.Refresh();
					return CacheFile.Exists;
				}
			}

			/// <summary>
			/// The setter also stamps the cache file on disk, ignoring failures, so the disk time
			/// and the in-memory value match for the next Load.
			/// </summary>
			public DateTime LastWriteTimeUtc
			{
				get => lastWriteTimeUtc;
				set
				{
					CacheFile.Refresh();
					if (CacheFile.Exists)
					{
						try
						{
							CacheFile.LastWriteTimeUtc = value;
						}
						catch
						{
							// ignore
						}
					}

					lastWriteTimeUtc = value;
				}
			}

			public CachedData(FileInfo cacheFile, FileRef mediaFile, string hostName)
			{
				CacheFile = cacheFile;
				MediaFileName = mediaFile.BaseName;
				HostName = hostName;
			}

			/// <summary>
			/// On a successful parse, this records the file's write time. If the read throws,
			/// Timeline is cleared and the recorded time is left unchanged.
			/// </summary>
			public void Load()
			{
				CacheFile.Refresh();
				if (CacheFile.Exists)
				{
					try
					{
						var file = File.ReadAllText(CacheFile.FullName);
						if (Read(file))
						{
							lastWriteTimeUtc = CacheFile.LastWriteTimeUtc;
						}
					}
					catch (Exception)
					{
						Timeline = null;
					}
				}
			}

			public bool Read(string data)
			{
				try
				{
					Timeline = new Timeline();
					Timeline.FromString(data);
					return true;
				}
				catch (Exception)
				{
					Timeline = null;
					return false;
				}
			}

			/// <summary>
			/// The copy fails, and is only logged, if the target already exists.
			/// </summary>
			public void CopyTo(FileInfo cueListFile)
			{
				CacheFile.Refresh();
				if (CacheFile.Exists)
				{
					try
					{
						CacheFile.CopyTo(cueListFile.FullName);
					}
					catch (Exception ex)
					{
						Logger.Error("TIMELINEDATA", ex);
					}
				}
			}

			/// <summary>
			/// After writing, the file is stamped with the timeline's own time (for a packet, the
			/// sender's time) rather than the local write time.
			/// </summary>
			public void Save(Timeline timeline)
			{
				try
				{
					var data = timeline.ToString(TimestampType.Forward);
					File.WriteAllText(CacheFile.FullName, data);
					LastWriteTimeUtc = timeline.LastWriteTimeUtc;
				}
				catch (Exception ex)
				{
					Logger.Warn("TIMELINEDATA: SaveRemoteTimeline", ex);
				}
			}
		}

		private readonly IDictionary<string, CachedData> cachedData =
			new Dictionary<string, CachedData>();

		private void OnChanged()
		{
			Changed?.Invoke();
		}
	}
}
