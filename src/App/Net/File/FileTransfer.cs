/*
 * Tracks one file moving between hosts as an array of chunks. On the sending side, a background
 * thread reads the whole file into chunks, hashes it and then sets Ready. After that, SendUpdate
 * emits one chunk per call in order. On the receiving side, ReceiveUpdate stores chunks in any
 * order until all are present, then stops accepting data and computes the hash. Save then writes
 * the chunks to disk on a background thread via a side file. Events report when sending completes,
 * when receiving completes and when the transfer is cancelled.
 */
using System;
using System.IO;
using System.Threading;
using PelreLia.App.Net.Packets;
using PelreLia.Util;

namespace PelreLia.App.Net.File {
    class FileTransfer {
        /// <summary>
        /// Chunk size used when sending. A receiver takes its chunk size from the data length of
        /// the packet it was built from instead.
        /// </summary>
        const int CHUNK_SIZE = 4096;

        readonly bool server;
        readonly byte[][] data;
        readonly bool[] chunkState;
        readonly int chunkSize;

        /// <summary>
        /// readable, committed and commitFailed are set on the IO thread and read from other
        /// threads, hence volatile.
        /// </summary>
        volatile bool readable;
        /// <summary>
        /// True only while a receiver still accepts chunks. It is cleared once every chunk is
        /// present, and only then can hashing and Save proceed.
        /// </summary>
        bool writable;
        volatile bool committed;
        volatile bool commitFailed;

        Thread ioThread;

        public event Action<FileTransfer> SendComplete;
        public event Action<FileTransfer> ReceiveComplete;
        public event Action<FileTransfer> Cancelled;

        public string Info { get; set; }
        public FileInfo File { get; }
        public string Name => File.Name;
        public int Length { get; }
        public int Chunks { get; }
        public string Hash { get; private set; }
        public string RemoteHash { get; }
        public string RemoteHost { get; }
        public DateTime LastWriteTimeUtc { get; private set; }

        public int CurrentChunk { get; set; }
        public bool Sending => server;
        /// <summary>
        /// A sender reports how many chunks it has sent so far. A receiver counts the chunks it
        /// holds, so chunks that arrive out of order still count.
        /// </summary>
        public int Progress {
            get {
                if (server)
                    return CurrentChunk;

                int progress = 0;
                for (var i = 0; i < Chunks; i++) {
                    if (data[i] != null)
                        progress++;
                }
                return progress;
            }
        }

        public bool[] DownloadState {
            get {
                return server ? null : chunkState;
            }
        }

        public bool Ready => readable;
        public bool Complete => Progress == Chunks;
        public bool Committed => committed;
        public bool CommitFailed => commitFailed;
        public DateTime LastUpdate { get; set; }
        public DateTime LastRequest { get; set; }

        /// <summary>
        /// Sending side: passing length 0 makes the private constructor choose server mode, so the
        /// length comes from the file on disk.
        /// </summary>
        public FileTransfer (FileInfo file) : this (file, 0, CHUNK_SIZE) {
            RemoteHash = Hash;
            RemoteHost = "";
        }

        /// <summary>
        /// Receiving side: the chunk size is the length of this packet's data. ChunkStream indexes
        /// every chunk by that size, so the sender's chunks must have the same size.
        /// </summary>
        public FileTransfer (FileInfo file, FileTransferPacket packet) : this (file, packet.Length, packet.Data.Length) {
            RemoteHash = packet.Hash;
            RemoteHost = packet.HostName;
            LastWriteTimeUtc = packet.LastWriteTimeUtc;
        }

        FileTransfer (FileInfo file, int length, int chunkSize) {
            File = file;
            server = length == 0;
            this.chunkSize = chunkSize;

            writable = !server;

            Length = server ? (int)File.Length : length;
            // Rounds up so a partial last chunk gets its own slot. For example, 10000 bytes at
            // 4096 gives 3 chunks, and an empty file gives 0.
            Chunks = (int)Math.Ceiling ((double)Length / this.chunkSize);
            data = new byte[Chunks][];
            chunkState = server ? null : new bool[Chunks];

            Load ();
        }

        void Load () {
            if (server) {
                LastUpdate = DateTime.UtcNow;

                //Begin reading thread
                ioThread = new Thread (Read) { IsBackground = true, Name = "File Transfer IO Thread" };
                ioThread.Start ();
            } else {
                Hash = "0000000000000000000000000000000000000000";
            }
        }

        /// <summary>
        /// Fills every chunk from the file. On any failure it logs and returns before readable is
        /// set, so the transfer never becomes Ready.
        /// </summary>
        void Read () {
            try {
                using (var stream = File.OpenRead ()) {
                    for (var i = 0; i < Chunks; i++) {
                        data[i] = new byte[chunkSize];

                        // A short read is accepted only on the last chunk; on any earlier chunk it
                        // is treated as an error.
                        if (stream.Read (data[i], 0, chunkSize) < chunkSize) {
                            if (i < Chunks - 1)
                                throw new IOException ($"Could not read entire file: {File.FullName} Expected {Chunks} chunks but found {i}");
                            break;
                        }
                    }
                }
            } catch (Exception e) {
                Logger.Error ("FILETRANSFER: Read", e);
                ioThread = null;
                return;
            }

            // writable is false on the sending side, so this hashes the real data. The hash covers
            // exactly Length bytes, not the unused tail of the last chunk.
            Hash = GetSha1Hash ();
            LastWriteTimeUtc = File.LastWriteTimeUtc;
            readable = true;
            ioThread = null;
        }

        /// <summary>
        /// Callers poll Committed or CommitFailed to learn the outcome of the background write.
        /// </summary>
        public void Save () {
            committed = false;
            ioThread = new Thread (Write) { IsBackground = true, Name = "File Transfer IO Thread" };
            ioThread.Start ();
        }

        void Write () {
            if (writable) {
                ioThread = null;
                throw new InvalidOperationException ("Could not write unfinalised transfer for " + File.FullName);
            }

            try {
                if (File.Exists) {
                    string hash = File.GetSha1Hash ();
                    // Skips the write when the file already on disk has the same hash and
                    // modification time as the received copy, and still reports success.
                    if (hash == Hash && File.LastWriteTimeUtc == LastWriteTimeUtc) {
                        Logger.Warn ("FILETRANSFER: Not saving {0} because received file details match", File);
                        committed = true;
                        return;
                    }
                }

                Logger.Info ("FILETRANSFER: Saving {0} because received file hash matches", File);

                //To destination via temp file
                FileInfo temp = new FileInfo (File.FullName + ".xfer");

                using (var destination = temp.Create ()) {
                    using (var source = ToStream ()) {
                        source.CopyTo (destination, chunkSize);
                    }
                }

                Logger.Info ("FILETRANSFER: Renaming {0} to {1}", temp, File);
                if (File.Exists)
                    File.Delete ();
                temp.MoveTo (File.FullName);

                //Set the last write time on our copy
                File.LastWriteTimeUtc = LastWriteTimeUtc;

                committed = true;
            } catch (Exception e) {
                Logger.Error ("FILETRANSFER: Write", e);
                commitFailed = true;
            }

            ioThread = null;
        }

        /// <summary>
        /// Sends the current chunk and advances to the next. After the last chunk it resets to 0,
        /// raises SendComplete and returns true. It relies on the chunks having been loaded, as
        /// shown by Ready.
        /// </summary>
        public bool SendUpdate (Connection connection) {
            connection.SendFileData (Name, Hash, LastWriteTimeUtc, Length, CurrentChunk, data[CurrentChunk]);

            CurrentChunk++;

            if (CurrentChunk >= Chunks) {
                CurrentChunk = 0;
                OnSendComplete ();

                return true;
            }

            return false;
        }

        public bool ReceiveUpdate (FileTransferPacket packet) {
            if (!packet.Valid) {
                Logger.Error ("FILETRANSFER: {0} received invalid packet", this);
                return false;
            }

            // Rejects indexes outside 0..Chunks-1 before they are used to index data and
            // chunkState.
            if (packet.Chunk >= Chunks || packet.Chunk < 0) {
                Logger.Error ("FILETRANSFER: {0} received chunk out of range", this);
                return false;
            }

            // Chunks that arrive after completion count as success but leave the stored data
            // unchanged.
            if (!writable) {
                Logger.Warn ("FILETRANSFER: {0} ignored packet, receive completed", this);
                return true;
            }

            data[packet.Chunk] = packet.Data;
            chunkState[packet.Chunk] = true;
            LastUpdate = DateTime.UtcNow;

            // Completion is worked out by counting non-null chunks, so a repeated chunk only
            // overwrites its slot and never completes a transfer early. writable must be cleared
            // before hashing, because GetSha1Hash does not hash while it is set.
            if (Complete) {
                //No more writing now
                writable = false;

                //Calculate our hash
                Hash = GetSha1Hash ();

                OnReceiveComplete ();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Raises Cancelled first, then aborts any running IO thread, ignoring any failure to
        /// abort.
        /// </summary>
        public void Stop () {
            OnCancelled ();

            if (ioThread != null) {
                try {
                    ioThread.Abort ();
                } catch { }
            }
        }

        /// <summary>
        /// Hashes all chunk data as one stream and returns it as uppercase hex without separators.
        /// While chunks are still being received, or on any error, it returns a fixed string
        /// instead.
        /// </summary>
        string GetSha1Hash () {
            if (writable)
                return "0000000000000000000000000000000000000000";

            try {
                using (var sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider ()) {
                    using (var data = ToStream ()) {
                        return BitConverter.ToString (sha1.ComputeHash (data)).Replace ("-", "");
                    }
                }
            } catch (Exception) {
                return "0000000000000000000000000000000000000000";
            }
        }

        Stream ToStream () => new ChunkStream (data, Length, chunkSize);

        public override string ToString () => $"FileTransfer(\"{File.FullName}\",{Progress}/{Chunks} {chunkSize}b chunks)";

        protected virtual void OnSendComplete () => SendComplete?.Invoke (this);

        protected virtual void OnReceiveComplete () => ReceiveComplete?.Invoke (this);

        protected virtual void OnCancelled () => Cancelled?.Invoke (this);
    }
}
