/*
 * Coordinates sending and receiving files in chunks. SendFile or SetStreamingFile create outgoing
 * transfers, and SendUpdates pushes them out round-robin. Incoming packets go through
 * ReceiveUpdate, which confines them to TracksDir, admits or reuses a transfer and, on completion,
 * hands it to an asynchronous save. OnTick drops stalled incoming transfers, asks the sender to
 * resume the most advanced stalled one, and reports finished or failed saves. Every dictionary is
 * keyed by the bare file name; incoming, writing and the local hash cache are handled under the
 * incoming lock, and outgoing under its own lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelreLia.App.Config;
using PelreLia.App.Net.Packets;
using PelreLia.Util;

namespace PelreLia.App.Net.File {
	/// <summary>
	/// Holds all incoming and outgoing file transfers.
	/// </summary>
	internal class FileTransferManager {
		/// <summary>
		/// SendUpdates makes at least this many send attempts per call, or one per outgoing
		/// transfer if there are more.
		/// </summary>
		internal const int UPDATES_PER_TICK = 16;

		/// <summary>
		/// Regardless of recent updates, transfers that do not complete within X seconds
		/// will be discarded due to a stall.
		/// </summary>
		internal const int TRANSFER_STALL_TIME_SECONDS = 600;

		/// <summary>
		/// FileTransfer will normally proceed without asking for updates. If transfer is stalled,
		/// request for reliability or resume. At least 5 seconds must have passed since last request.
		/// </summary>
		internal const int TRANSFER_REQUEST_TIME_SECONDS = 5;

		/// <summary>
		/// WinAmp will refuse to start new transfers if there are 4 active transfers
		/// (either in or out). This is not adjustable because only one file should really be
		/// changing at any one time, so there is not any configuration by which 4 files
		/// would need to change concurrently anyway... but there is some room for one or
		/// two passive transfers as a buffer to handle remote transfer glitches.
		/// </summary>
		internal const int MAX_CONCURRENT_TRANSFERS = 4;

		/// <summary>
		/// Fires when a file is received. The file is not usable until the FIleSaved event fires; in the
		/// interim the file may not be complete or accurate.
		/// </summary>
		public event Action<FileInfo> FileReceived;

		/// <summary>
		/// Fires when a file is saved. This may fire almost immediately after the FileReceived event fires.
		/// </summary>
		public event Action<FileInfo> FileSaved;

		/// <summary>
		/// Fires when a file could not be saved. In this case the file cannot be used, and it must be
		/// transferred again to obtain a complete and workable version for saving.
		/// </summary>
		public event Action<FileInfo> FileSaveFailed;

		/// <summary>
		/// Fires when a transfer is started (receiving first byte).
		/// </summary>
		public event Action<FileTransfer> TransferStarted;

		/// <summary>
		/// Fires when a transfer has ended, for any reason EXCEPT completion - that event is fired
		/// TransferComplete.
		/// </summary>
		public event Action<FileTransfer> TransferStopped;

		/// <summary>
		/// Fires when a transfer has concluded as complete
		/// </summary>
		public event Action<FileTransfer> TransferComplete;

		public DirectoryInfo TracksDir { get; set; }
		public Connection Connection { get; set; }
		public FileTransfer StreamingTransfer { get; private set; }

		/// <summary>
		/// Index of the last outgoing transfer served; it persists between SendUpdates calls so the
		/// round robin resumes where it stopped.
		/// </summary>
		private int cursor;
		private readonly IDictionary<string, FileTransfer> outgoing;
		private readonly IDictionary<string, FileTransfer> incoming;
		/// <summary>
		/// Transfers whose data has been received and whose save has started. They stay here until
		/// OnTick sees the save commit or fail, and while present, packets for that file name are
		/// ignored.
		/// </summary>
		private readonly IDictionary<string, FileTransfer> writing;

		/// <summary>
		/// Cache of local file hashes and write times keyed by file name, used only under the
		/// incoming lock.
		/// </summary>
		private readonly IDictionary<string, LocalFile> localFiles;

		public FileTransferManager(DirectoryInfo tracksDir, Connection connection) {
			TracksDir = tracksDir;
			Connection = connection;

			outgoing = new Dictionary<string, FileTransfer>();
			incoming = new Dictionary<string, FileTransfer>();
			writing = new Dictionary<string, FileTransfer>();
			localFiles = new Dictionary<string, LocalFile>();
		}

		/// <summary>
		/// Makes the file the streaming transfer, which eviction never removes and which stays in
		/// outgoing after completing. Unlike SendFile, a supplied info replaces any existing Info.
		/// With sending disabled or a missing file, the streaming transfer becomes null.
		/// </summary>
		public FileTransfer SetStreamingFile(FileInfo file, string info = null) {
			if (!Settings.FileTransfer.EnableSend) {
				StreamingTransfer = null;
				return null;
			}
			// it may have one already but only if there was already a request, so don't reset it
			StreamingTransfer = GetOutgoingTransfer(file);
			if (StreamingTransfer != null && info != null) {
				StreamingTransfer.Info = info;
			}
			return StreamingTransfer;
		}

		/// <summary>
		/// Send a file.
		/// </summary>
		public FileTransfer SendFile(FileInfo file, string info = null) {
			if (!Settings.FileTransfer.EnableSend) {
				return null;
			}
			FileTransfer transfer = GetOutgoingTransfer(file);
			// Info is filled in only when the transfer has none yet, so a second SendFile for the
			// same file keeps the first description.
			if (transfer != null && transfer.Info == null && info != null) {
				transfer.Info = info;
			}
			return transfer;
		}

		/// <summary>
		/// Local or server only:
		/// Tick to allow transfers to time out or request updates.
		/// </summary>
		public void OnTick(bool isRemote) {
			// The writing dictionary is also processed under this lock, matching ReceiveUpdate,
			// which touches it while holding the same lock.
			lock (incoming) {
				FileTransfer[] them = incoming.Values.ToArray();
				FileTransfer requestTransfer = null;
				// maxProgress starts at -1 so even a transfer with zero progress can be chosen.
				// Only the single candidate with the most progress is requested each tick; the
				// others wait for later ticks.
				int maxProgress = -1;

				foreach (FileTransfer transfer in them) {
					double sinceUpdate = (DateTime.UtcNow - transfer.LastUpdate).TotalSeconds;
					// A transfer idle for over 600 seconds is dropped whether or not this side is
					// remote; a later packet can start it again.
					if (sinceUpdate > TRANSFER_STALL_TIME_SECONDS) {
						// transfer is stalled, remove it
						Logger.Info("FILETRANSFER: Removing stalled transfer {0}", transfer);
						OnTransferStopped(transfer);
						incoming.Remove(transfer.File.Name);
					} else if (isRemote && sinceUpdate > TRANSFER_REQUEST_TIME_SECONDS) {
						// we waited a while for the transfer to get up to speed, but now
						// we have to request updates since it's stalled
						if (Settings.FileTransfer.EnableReceive && (DateTime.UtcNow - transfer.LastRequest).TotalSeconds > TRANSFER_REQUEST_TIME_SECONDS) {
							// this transfer hasn't been asked for updates in a while... but only
							// ask for the one that has retained the most progress
							if (transfer.Progress > maxProgress) {
								requestTransfer = transfer;
								maxProgress = transfer.Progress;
							}
						}
					}
				}

				// now if we need to request updates, do that
				if (requestTransfer != null) {
					Logger.Info("FILETRANSFER: Requesting update for incomplete transfer {0}", requestTransfer);
					// LastRequest is stamped before sending, so this transfer is not requested
					// again for at least five seconds.
					requestTransfer.LastRequest = DateTime.UtcNow;
					Connection.SendFileRequest(
						requestTransfer.RemoteHost, 
						Actions.ActionSources.Local.SessionId,
						requestTransfer.Name,
						requestTransfer.Hash);
				}

				// Saves still in progress stay in place and are checked again on the next tick;
				// committed or failed ones are reported once and removed.
				foreach (FileTransfer transfer in writing.Values.ToArray()) {
					if (transfer.Committed) {
						Logger.Info("FILETRANSFER: Write complete for {0}", transfer);
						OnFileSaved(transfer.File);
						writing.Remove(transfer.Name);
					} else if (transfer.CommitFailed) {
						Logger.Error("FILETRANSFER: Write failed for {0}", transfer);
						OnFileSaveFailed(transfer.File);
						writing.Remove(transfer.Name);
					}
				}
			}
		}

		/// <summary>
		/// Local - send some file transfer updates.
		/// </summary>
		public void SendUpdates() {
			lock (outgoing) {
				if (outgoing.Count < 1) {
					return;
				}
				// Attempts are counted from the whole outgoing size, not the ready ones. With 3
				// outgoing transfers, all ready, 16 attempts are made and the cursor cycles
				// through them, about five sends each.
				int attempts = Math.Max(UPDATES_PER_TICK, outgoing.Count);
				// Only ready transfers take part; if none are ready, nothing is sent this call.
				var transfers = outgoing.Values.Where(ft => ft.Ready).ToArray();
				if (transfers.Length < 1) {
					return;
				}
				do {
					// round robin the outgoing transfers: always increment by 1 so one is favored at most
					FileTransfer transfer = transfers[cursor = (cursor + 1) % transfers.Length];
					// SendUpdate returning true means the transfer finished. A finished ordinary
					// transfer is removed, raises TransferComplete then TransferStopped, and ends
					// the call, because the array still holds it. The streaming transfer stays in
					// outgoing, raises only TransferComplete, and the loop goes on.
					if (transfer.SendUpdate(Connection)) {
						// transfer complete must mean we are done with the file
						if (transfer != StreamingTransfer) {
							outgoing.Remove(transfer.File.Name);
						}
						OnTransferComplete(transfer);

						if (transfer != StreamingTransfer) {
							OnTransferStopped(transfer);
							return;
						}
					}
					attempts--;
				} while (attempts > 0);
			}
		}

		/// <summary>
		/// Drops every outgoing transfer and the streaming one, raising TransferStopped for each
		/// before the dictionary is cleared.
		/// </summary>
		public void TerminateSend() {
			lock (outgoing) {
				StreamingTransfer = null;
				foreach (FileTransfer transfer in outgoing.Values) {
					OnTransferStopped(transfer);
				}
				outgoing.Clear();
			}
		}

		/// <summary>
		/// Remote or Server - receive an update
		/// </summary>
		public void ReceiveUpdate(FileTransferPacket packet) {
			if (!Settings.FileTransfer.EnableReceive) {
				return;
			}

			if (!packet.Valid) {
				Logger.Debug("FILETRANSFER: received invalid packet for {0}", packet.File);
				return;
			}
			// FullName is the normalized absolute path, so a name with .. segments is resolved
			// before the prefix check and can be rejected.
			FileInfo file = new FileInfo(Path.Combine(TracksDir.FullName, packet.File));
			if (!IsInTracksDir(file)) {
				Logger.Error("FILETRANSFER: received packet for file outside tracks folder {0}", packet.File);
				return;
			}
			lock (incoming) {
				ReceiveUpdate(packet, file);
			}
		}

		private bool IsInTracksDir(FileInfo file) {
			string baseDir = TracksDir.FullName;
			// A trailing separator is appended so a sibling folder sharing the prefix does not
			// pass: with base /music/tracks the check uses /music/tracks/, and /music/tracks2/a
			// fails.
			if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseDir.EndsWith(Path.AltDirectorySeparatorChar.ToString())) {
				baseDir += Path.DirectorySeparatorChar;
			}
			// The prefix comparison ignores case.
			return file.FullName.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
		}

		private void ReceiveUpdate(FileTransferPacket packet, FileInfo file) {
			// While the previous copy of this file is still being saved, further packets for it
			// are ignored.
			if (writing.ContainsKey(file.Name)) {
				return;
			}
			// First look only for an existing transfer; a new one is created below only when the
			// local copy is absent or differs.
			var transfer = GetIncomingTransfer(file, packet, false);
			if (transfer == null) {
				// admitting the transfer failed... may be because there were too many already,
				// but we might be able to replace an existing attempt with one of a different hash
				bool mismatchedHash = false;
				if (file.Exists) {
					// GetLocalFile reuses a cached hash for up to 60 seconds. A tick is 100
					// nanoseconds, so write times differing by fewer than 10 ticks count as equal.
					// An equal hash and time leave transfer null, and the packet is dropped.
					LocalFile localFile = GetLocalFile(file);
					// For Mono: it sets file times to the microsecond only, so a saved copy may be up
					// to 9 ticks off the sender's time.
					mismatchedHash = localFile.Hash != packet.Hash || Math.Abs((localFile.LastWriteTimeUtc - packet.LastWriteTimeUtc).Ticks) >= 10;
				} else {
					// The file is gone, so any cached hash for it is discarded.
					RemoveLocalFile(file);
				}

				// this admits a replacement over the previous one if it's actually available
				// and needed (the file does not exist or hash mismatches)
				if (!file.Exists || mismatchedHash) {
					// Creation can still fail when four incoming transfers already exist, leaving
					// transfer null.
					transfer = GetIncomingTransfer(file, packet, true);
				}
				// if creation refused again, the transfer is refused
			}

			ReceiveUpdate(packet, file, transfer);
		}

		/// <summary>
		/// Remote or Server - receive an update on the incoming transfer.
		/// </summary>
		private void ReceiveUpdate(FileTransferPacket packet, FileInfo file, FileTransfer incomingTransfer) {
			if (incomingTransfer == null) {
				// the transfer was refused admission - nothing to do since it already is not accepted
				return;
			}

			if (!packet.Valid) {
				Logger.Error("FILETRANSFER: received invalid packet for {0}", incomingTransfer);
				return;
			}

			// Valid chunk indexes run from 0 to Chunks minus 1. An index outside that range
			// discards the transfer, so the next packet can create a fresh one.
			if (packet.Chunk >= incomingTransfer.Chunks || packet.Chunk < 0) {
				Logger.Error("FILETRANSFER: received chunk out of range for {0}", incomingTransfer);
				// get rid of the transfer but allow it to be restarted immediately
				OnTransferStopped(incomingTransfer);
				incoming.Remove(file.Name);
				return;
			}

			// A packet whose hash differs from the hash the transfer was started with is handled
			// the same way, removing the transfer.
			if (packet.Hash != incomingTransfer.RemoteHash) {
				// the matching of transfer is done by this chunk's hash... sometimes a patch comes in
				// which does not match the incoming transfer because the incoming already
				// obsoleted it by sending more data before the patch was termianted
				Logger.Error("FILETRANSFER: received chunk with mismatched hash for {0}", incomingTransfer);
				// get rid of the transfer but allow it to be restarted immediately
				OnTransferStopped(incomingTransfer);
				incoming.Remove(file.Name);
				return;
			}

			// A false result means the transfer still expects more chunks.
			if (!incomingTransfer.ReceiveUpdate(packet)) {
				return;
			}

			// From here the transfer is finished: it leaves incoming and raises TransferStopped
			// before the hash check, so a failed check still frees the slot.
			OnTransferStopped(incomingTransfer);
			incoming.Remove(file.Name);

			// double check file hash here and don't remove the file, etc if it doesn't match
			if (packet.Hash != incomingTransfer.Hash) {
				// On mismatch the data is neither announced nor saved, and any cached local hash
				// is kept.
				Logger.Error("FILETRANSFER: Hash mismatch for completed transfer {0} expected={1} remote={2} local={3}", 
					incomingTransfer,
					packet.Hash,
					incomingTransfer.RemoteHash,
					incomingTransfer.Hash);
				return;
			}
			Logger.Info("FILETRANSFER: Receive complete for {0}", incomingTransfer);

			// The cached hash is dropped because the file on disk is about to be replaced, and
			// FileReceived fires before the save starts.
			RemoveLocalFile(file);
			OnFileReceived(file);

			// asynchronously write to file
			incomingTransfer.Save();
			// Registering in writing lets OnTick report the save result and blocks new packets for
			// this name until then.
			writing[file.Name] = incomingTransfer;
			OnTransferComplete(incomingTransfer);
		}

		/// <summary>
		/// Get (or create as necessary) a transfer for this file.
		/// </summary>
		private FileTransfer GetOutgoingTransfer(FileInfo file) {
			// Returns null for a null or missing file. An existing entry for the name is returned
			// as is, even if the file has changed since.
			if (file == null || !file.Exists) {
				return null;
			}
			lock (outgoing) {
				if (!outgoing.ContainsKey(file.Name)) {
					// At the limit of four, the non-streaming transfer with the oldest LastUpdate
					// is stopped and evicted to make room for the new one.
					if (outgoing.Count >= MAX_CONCURRENT_TRANSFERS) {
						// is there an oldest transfer with respect to updated-time? remove it from outgoing
						// but don't remove the current file transfer, ever
						FileTransfer oldTransfer = null;
						foreach (FileTransfer ft in outgoing.Values) {
							if (ft != StreamingTransfer
								&& (oldTransfer == null
								|| ft.LastUpdate < oldTransfer.LastUpdate)) {
								oldTransfer = ft;
							}
						}

						if (oldTransfer != null) {
							Logger.Debug("FILETRANSFER: Removing oldest transfer {0}", oldTransfer);
							oldTransfer.Stop();
							OnTransferStopped(oldTransfer);
							outgoing.Remove(oldTransfer.File.Name);
						}
					}

					outgoing[file.Name] = new FileTransfer(file);
					OnTransferStarted(outgoing[file.Name]);
					Logger.Info("FILETRANSFER: Sending file {0}", file);
				}
				return outgoing[file.Name];
			}
		}

		/// <summary>
		/// Gets (or creates if it does not exist and createIfNotExist is true) an incoming transfer for this file.
		/// </summary>
		private FileTransfer GetIncomingTransfer(FileInfo file, FileTransferPacket packet, bool createIfNotExist) {
			string filename = file.Name;
			// Callers hold the incoming lock. Without createIfNotExist, or with four incoming
			// transfers already, no transfer is made and null is returned.
			if (!incoming.ContainsKey(filename)) {
				if (!createIfNotExist) {
					return null;
				}
				if (incoming.Count >= MAX_CONCURRENT_TRANSFERS) {
					return null;
				}
				incoming[filename] = new FileTransfer(file, packet);
				OnTransferStarted(incoming[file.Name]);
				Logger.Info("FILETRANSFER: Receiving incoming file {0} with hash={1}", file, packet.Hash);
			}
			return incoming[filename];
		}

		private LocalFile GetLocalFile(FileInfo file) {
			string filename = file.Name;
			if (localFiles.ContainsKey(filename)) {
				LocalFile localFile = localFiles[filename];
				// An entry older than 60 seconds is rehashed in place; a new entry is hashed at
				// once by the LocalFile constructor.
				if ((DateTime.UtcNow - localFile.Updated).TotalSeconds > LocalFile.CACHE_TIME_SECONDS) {
					// too stale, reload
					localFile.Update();
				}
				return localFile;
			}

			LocalFile res = new LocalFile(file);
			localFiles.Add(filename, res);
			return res;
		}

		private void RemoveLocalFile(FileInfo file) {
			if (localFiles.ContainsKey(file.Name)) {
				localFiles.Remove(file.Name);
			}
		}

		/// <summary>
		/// Fires when a file has finished transferring to the remote.
		/// </summary>
		protected virtual void OnFileReceived(FileInfo file) {
			// Each On method raises its event on the calling thread and does nothing without
			// subscribers. Most calls come from inside the incoming or outgoing lock, so handlers
			// run while that lock is held.
			FileReceived?.Invoke(file);
		}

		/// <summary>
		/// Fires when a transferred file has been saved to disk (succcessfully!)
		/// </summary>
		protected virtual void OnFileSaved(FileInfo file) {
			FileSaved?.Invoke(file);
		}

		/// <summary>
		/// Fires when a file transfer fails to write.
		/// </summary>
		protected virtual void OnFileSaveFailed(FileInfo file) {
			FileSaveFailed?.Invoke(file);
		}

		protected virtual void OnTransferStarted(FileTransfer obj) {
			TransferStarted?.Invoke(obj);
		}

		protected virtual void OnTransferStopped(FileTransfer obj) {
			TransferStopped?.Invoke(obj);
		}

		protected virtual void OnTransferComplete(FileTransfer transfer) {
			TransferComplete?.Invoke(transfer);
		}

		/// <summary>
		/// Class to cache the hash and last modified information for a local file.
		/// Useful as it can take a lot of time, like if we hash the file on every update request.
		/// </summary>
		internal class LocalFile {

			/// <summary>
			/// Acceptable staleness for data in this file. 60 seconds = 1 minute.
			/// </summary>
			internal const int CACHE_TIME_SECONDS = 60;
			/// <summary>
			/// Time of the last refresh, compared against CACHE_TIME_SECONDS by GetLocalFile.
			/// </summary>
			public DateTime Updated { get; private set; }
			public FileInfo File { get; }
			public DateTime LastWriteTimeUtc { get; private set; }
			public string Hash { get; private set; }
			
			public LocalFile(FileInfo file) {
				File = file;
				Update();
			}

			/// <summary>
			/// Refreshes the metadata for this local file. This is an expensive operation.
			/// </summary>
			public void Update() {
				// Updated is stamped before the expensive hash, so the cache age counts from the
				// start of the refresh.
				Updated = DateTime.UtcNow;
				LastWriteTimeUtc = File.LastWriteTimeUtc;
				Hash = FileExtensions.GetSha1Hash(File);
			}
		}
	}
}
