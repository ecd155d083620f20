/*
 * Renders waveforms on one background thread and hands the results to the consuming thread through
 * a polled queue. Request pushes onto a stack, so the newest foreground request is served first.
 * GenerateInBackground queues work that runs only when no foreground request is waiting, and that
 * work raises no events. The worker renders through per-file WaveFormData instances, which are
 * cached in data and locked while in use, then queues each finished file. OnTick drains the
 * finished files and the error messages and raises the events on the caller's thread. Start must
 * run before anything is rendered.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using PelreLia.Util;
using NAudio.WaveFormRenderer;
using PelreLia.App.Net.Packets;

namespace PelreLia.App.Audio.WaveForm
{
    internal class WaveFormProvider
    {
        public event Action<WaveFormData> WaveFormAvailable;

        public event Action<WaveFormInfo> OverviewAvailable;

        public event Action<WaveFormInfo> DetailAvailable;

        public event Action<string> InternalError;

        /// <summary>
        /// Both pens draw semi-transparent white at width 2 and are shared by the overview and
        /// detail settings.
        /// </summary>
        private static readonly Pen TOP_PEAK_PEN = new Pen(Color.FromArgb(64, 255, 255, 255), 2);
        private static readonly Pen BOTTOM_PEAK_PEN = new Pen(Color.FromArgb(64, 255, 255, 255), 2);

        /// <summary>
        /// Holds one WaveFormData per file, keyed by FileRef.Key. It is locked for every lookup or
        /// insert.
        /// </summary>
        private readonly IDictionary<string, WaveFormData> data = new Dictionary<string, WaveFormData>();

        /// <summary>
        /// Requests are served last in, first out: after requesting A then B, B is rendered first.
        /// </summary>
        private readonly Stack<FileRef> requestQueue = new Stack<FileRef>();
        /// <summary>
        /// This queue is guarded by requestQueue's lock, so the worker sees both queues
        /// consistently.
        /// </summary>
        private readonly Queue<FileRef> backgroundQueue = new Queue<FileRef>();
        private readonly Queue<FileRef> completedQueue = new Queue<FileRef>();
        /// <summary>
        /// Messages are added on the worker thread and raised in OnTick.
        /// </summary>
        private readonly Queue<string> internalErrors = new Queue<string>();
        private readonly WaveFormRenderer renderer = new WaveFormRenderer();
        private readonly IPeakProvider peakProvider = new RmsPeakProvider(1600);

        /// <summary>
        /// The overview and detail settings differ only in width: the overview is 2048 px wide and
        /// the detail is 20480 px, with the same heights and pens.
        /// </summary>
        private readonly WaveFormRendererSettings overviewSettings = new StandardWaveFormRendererSettings {
            DecibelScale = true,
            TopPeakPen = TOP_PEAK_PEN,
            BottomPeakPen = BOTTOM_PEAK_PEN,
            BackgroundColor = Color.Transparent,
            Width = 2 * 1024,
            BottomHeight = 32,
            TopHeight = 32,
        };

        private readonly WaveFormRendererSettings detailSettings = new StandardWaveFormRendererSettings {
            DecibelScale = true,
            TopPeakPen = TOP_PEAK_PEN,
            BottomPeakPen = BOTTOM_PEAK_PEN,
            BackgroundColor = Color.Transparent,
            Width = 20 * 1024,
            BottomHeight = 32,
            TopHeight = 32,
        };

        private Thread rendererThread;

        /// <summary>
        /// The field is volatile so the worker loop sees Stop's write without a lock.
        /// </summary>
        private volatile bool running = true;

        public WaveFormProvider(DirectoryInfo cacheDir)
        {
            CacheDir = cacheDir;
        }

        private DirectoryInfo CacheDir { get; }

        public void Start()
        {
            this.rendererThread = new Thread(RendererThreadProc) { Name = "WaveForm Renderer Thread", IsBackground = true };
            this.rendererThread.Start();
        }

        public void Stop()
        {
            this.running = false;
            // Stop waits up to 200 ms for the loop to exit, then aborts the thread.
            this.rendererThread?.Join(200);
            this.rendererThread?.Abort();
            this.rendererThread = null;
        }

        public void Request(FileInfo file) => this.Request(new FileRef(file));

        public void Request(FileRef file)
        {
            if(file == null) return;
            lock(this.requestQueue) this.requestQueue.Push(file);
        }

        public void GenerateInBackground(FileInfo file) => this.GenerateInBackground(new FileRef(file));

        public void GenerateInBackground(FileRef file)
        {
            if(file == null) return;
            lock(this.requestQueue) this.backgroundQueue.Enqueue(file);
        }

        public void OnTick() {
            lock(this.completedQueue) {
                while(this.completedQueue.Count > 0) {
                    var file = completedQueue.Dequeue();
                    WaveFormData data;
                    // The indexer expects the key to exist; GetData adds the key before any file
                    // reaches completedQueue.
                    lock(this.data) data = this.data[file.Key];
                    lock(data) {
                        this.OnOverviewAvailable(new WaveFormInfo(file, data.Overview));
                        this.OnDetailAvailable(new WaveFormInfo(file, data.Detail));
                        this.OnWaveFormAvailable(data);
                    }
                }
                // Errors are drained while still holding completedQueue's lock.
                while(this.internalErrors.Count > 0)
                    this.OnInternalError(this.internalErrors.Dequeue());
            }
        }

        public void HandleRemoteWaveFormData(WaveFormPacket packet)
        {
            // The packet's last-write time is carried into the FileRef, and the cache name is
            // derived from it.
            var file = new FileRef(packet.File, packet.LastWriteTimeUtc);
            var data = this.GetData(file);
            // Locking the instance keeps a render on the worker thread from running at the same
            // time.
            lock(data)
                data.ReceiveRemoteData(packet.OverviewBytes, packet.DetailBytes);
            // The file is queued even when ReceiveRemoteData made no change, so the events fire
            // anyway.
            lock(this.completedQueue)
                completedQueue.Enqueue(file);
        }

        private void RendererThreadProc()
        {
            do
            {
                // Stays true for stack requests; background work sets it to false so no events are
                // dispatched.
                bool foreground = true;
                FileRef request = null;
                lock(this.requestQueue)
                {
                    if(this.requestQueue.Count > 0) request = this.requestQueue.Pop();
                    if(request == null && this.backgroundQueue.Count > 0) {
                        request = this.backgroundQueue.Dequeue();
                        foreground = false;
                    }
                }
                if(request != null) this.ProcessRequest(request, foreground);
                // The 10 ms sleep runs after each pass, whether or not there was work.
                Thread.Sleep(10);
            } while(this.running);
        }

        private void ProcessRequest(FileRef file, bool dispatchEvents)
        {
            var waveform = this.GetData(file);
            // The lock on the per-file instance stops a remote update from interleaving with the
            // render.
            lock(waveform) try {
                waveform.Render(this.renderer, this.peakProvider, this.overviewSettings, this.detailSettings);
            } catch(DllNotFoundException dllException) {
                Logger.Error("WAVEFORM: Media Feature Pack is not installed", dllException);
                // A missing library returns before queuing, so no completion events fire for this
                // file.
                internalErrors.Enqueue("Error rendering audio waveform, Media Feature Pack is not installed. " + dllException.Message);
                return;
            } catch(Exception exception) {
                // Other failures are only logged. Foreground requests still dispatch events with
                // whatever images the instance already holds.
                Logger.Error("WAVEFORM: Error rendering waveform for {0}: {1}", file, exception);
            }
            if(!dispatchEvents) return;
            lock(this.completedQueue)
                completedQueue.Enqueue(file);
        }

        private WaveFormData GetData(FileRef file)
        {
            // The cache file sits in CacheDir, named by the file's GetCacheName with a .waveform
            // suffix.
            var cacheName = new FileRef(Path.Combine(this.CacheDir.FullName, file.GetCacheName(".waveform")), file.LastWriteTimeUtc);
            WaveFormData waveform;
            lock(this.data) {
                // The first access to a file loads its cache, or an empty instance. Later calls
                // return that same instance.
                if(!this.data.ContainsKey(file.Key)) this.data[file.Key] = WaveFormData.Load(file, cacheName);
                waveform = this.data[file.Key];
            }
            return waveform;
        }

        protected virtual void OnWaveFormAvailable(WaveFormData data) => WaveFormAvailable?.Invoke(data);
        protected virtual void OnOverviewAvailable(WaveFormInfo info) => OverviewAvailable?.Invoke(info);
        protected virtual void OnDetailAvailable(WaveFormInfo info) => DetailAvailable?.Invoke(info);
        protected virtual void OnInternalError(string message) => InternalError?.Invoke(message);
    }
}
