/*
 * Converts between Image and byte arrays, encoding as PNG on the way out and decoding on the way
 * in; a null argument returns null in both directions.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace PelreLia.App
{
    internal static class ImageExtensions
    {
        public static byte[] ToByteArray(this Image image)
        {
            if (image == null) return null;
            using (var ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        public static Image ToImage(this byte[] data)
        {
            if (data == null) return null;
            // The stream must stay open for the lifetime of the image.
            var ms = new MemoryStream(data);
            return Image.FromStream(ms);
        }
    }
}
