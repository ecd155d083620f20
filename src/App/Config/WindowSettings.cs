/*
 * Stores the main and overlay window placement as the window section of Settings' JSON file, with
 * Clear supplying defaults for use before anything is loaded. Upgrade and Verify do nothing for
 * this section.
 */
using System.Drawing;
using System.Runtime.Serialization;

namespace PelreLia.App.Config
{
    [DataContract]
    internal sealed class WindowSettings : ISettings
    {
        /// <summary>
        /// The Name values are the JSON keys; changing one stops existing files from supplying that
        /// member.
        /// </summary>
        [DataMember(Name = "position", Order = 0)] public Point Position { get; set; }
        [DataMember(Name = "size", Order = 1)] public Size Size { get; set; }
        [DataMember(Name = "fullScreen", Order = 2)] public bool FullScreen { get; set; }
        [DataMember(Name = "maximised", Order = 3)] public bool Maximized { get; set; }

        [DataMember(Name = "overlayPosition", Order = 4)] public Point OverlayPosition { get; set; }
        [DataMember(Name = "overlaySize", Order = 5)] public Size OverlaySize { get; set; }
        [DataMember(Name = "overlayMaximised", Order = 6)] public bool OverlayMaximised { get; set; }

        /// <summary>
        /// These defaults last only until a file containing a window section is loaded; every
        /// member then comes from that section, and a key missing from it arrives as zero or false.
        /// </summary>
        public void Clear()
        {
            Position = new Point(100, 100);
            Size = new Size(1163, 719);
            FullScreen = false;
            Maximized = true;
            OverlayPosition = new Point(100, 100);
            OverlaySize = new Size(854, 480);
            OverlayMaximised = false;
        }

        public void Upgrade(int version)
        {
        }

        public void Verify()
        {
        }
    }
}
