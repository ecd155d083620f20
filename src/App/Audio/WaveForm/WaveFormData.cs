/*
 * Holds the overview and detail waveform images for one audio file and saves them, with cache
 * metadata, to a cache file through XmlObject serialization. Render reuses the images when the
 * source file's last-write time, SHA-1 hash and VERSION all match the stored values. Otherwise it
 * renders both images again and saves. Load restores a cached instance or creates an empty one,
 * then sets the file and cache paths itself. ReceiveRemoteData fills in only the images that are
 * still missing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using PelreLia.Util;
using NAudio.Wave;
using NAudio.WaveFormRenderer;

namespace PelreLia.App.Audio.WaveForm {
    [DataContract]
    public class WaveFormData : XmlObject {
        /// <summary>
        /// Changing this value makes every stored cache entry fail Render's check, so all waveforms
        /// are rendered again.
        /// </summary>
        private const int VERSION = 1;

        [DataMember(Order = 2)] private DateTime lastWriteTimeUtc;
        [DataMember(Order = 3)] private string hash;
        [DataMember(Order = 4)] private int version;

        /// <summary>
        /// This field is not a DataMember, so it is never serialized; Load and the public
        /// constructor set it.
        /// </summary>
        private FileRef cacheFile;

        [DataMember(Order = 1)] internal FileRef File { get; private set; }

        internal Image Overview { get; private set; }
        [DataMember(Order = 5, Name = "Overview")]
        internal byte[] OverviewBytes { get => Overview.ToByteArray(); set => Overview = value.ToImage(); }

        internal Image Detail { get; private set; }
        [DataMember(Order = 6, Name = "Detail")]
        internal byte[] DetailBytes { get => Detail.ToByteArray(); set => Detail = value.ToImage(); }

        private WaveFormData() { }

        public WaveFormData(FileRef file, FileRef cacheFile) {
            this.File = file;
            this.cacheFile = cacheFile;
        }

        public bool Render(WaveFormRenderer renderer, IPeakProvider peakProvider, WaveFormRendererSettings overviewSettings, WaveFormRendererSettings detailSettings) {
            // If the source file is missing, Render reports success only when both images already
            // exist, for example from the cache or a remote source.
            if(!File.Exists) return Overview != null && Detail != null;
            // check cache. if both the modified time and the hash match, the image is still valid
            string newHash = File.GetSha1Hash();
            if(lastWriteTimeUtc == File.LastWriteTimeUtc && hash == newHash && version == VERSION) {
                Logger.Debug("WAVEFORM: Using cached waveform for {0}", this.File);
                return true;
            }
            Logger.Info("WAVEFORM: Rendering waveform for {0}", File);
            using(var reader = new MediaFoundationReader(this.File.FullName)) {
                Overview = renderer.Render(reader, peakProvider, overviewSettings);
                // The reader is rewound so the detail render starts from the beginning, as the
                // overview render did.
                reader.Position = 0;
                Detail = renderer.Render(reader, peakProvider, detailSettings);
            }
            lastWriteTimeUtc = File.LastWriteTimeUtc;
            hash = newHash;
            version = VERSION;
            // The metadata is updated before saving, so the cache entry describes the images it
            // holds.
            Save();
            return true;
        }

        /// <summary>
        /// Only null images are replaced. The return value says whether anything changed.
        /// </summary>
        internal bool ReceiveRemoteData(byte[] overviewBytes, byte[] detailBytes) {
            bool hasChanges = false;
            if(Overview == null) {
                OverviewBytes = overviewBytes;
                hasChanges = true;
            }
            if(Detail == null) {
                DetailBytes = detailBytes;
                hasChanges = true;
            }
            if(!hasChanges) return false;
            // Hmmm, this are hacked so the remote version is written in the cache file
            lastWriteTimeUtc = File.LastWriteTimeUtc;
            Save();
            return true;
        }

        public void Save() => this.Save(cacheFile);

        public static WaveFormData Load(FileRef file, FileRef cacheFile) {
            var data = Read<WaveFormData>(cacheFile);
            // A cache file that cannot be read gives a fresh instance with no images.
            if(data == null) return new WaveFormData(file, cacheFile);
            data.File = file;
            data.cacheFile = cacheFile;
            return data;
        }

    }
}
