using System.Drawing;
using PelreLia.Util;

namespace PelreLia.App.Audio.WaveForm
{
    /// <summary>
    /// A request to update a control with waveform data for a file.
    /// </summary>
    internal class WaveFormInfo
    {
        public FileRef File { get; }

        /// <summary>
        /// Overview or detail image, depending on which event carries it; it can be null.
        /// </summary>
        public Image Image { get; }

        public WaveFormInfo(FileRef file, Image image)
        {
            this.File = file;
            this.Image = image;
        }
    }
}
