using System;
using System.IO;
using System.Security.Cryptography;

namespace PelreLia.App
{
    internal static class FileExtensions
    {
        /// <summary>
        ///  Produce a CheckSum
        /// 
        ///  NOTE: This is more of a hack.
        ///  The point is to just use something fast ... cache updates if it changes.
        /// </summary>
        public static int CheckSum(this byte[] data)
        {
            if (data == null || data.Length == 0) return 0;
            var sum = (ushort)0;
            var checksum = (ushort)0;
            // Bytes are read as big-endian 16-bit words; an odd last byte is padded with 0 as the
            // low byte.
            for (int b = 0; b < data.Length; b += 2)
            {
                var d = (byte)(b >= data.Length - 1 ? 0 : data[b + 1]);
                var n = (ushort)(data[b] << 8 | d);
                sum = (ushort)((int)sum + (int)n);
                checksum = (ushort)((int)checksum ^ (int)n);
            }
            // High 16 bits hold the wrapping sum and low 16 bits the XOR: {01,02,03} gives words
            // 0102 and 0300, so 0x04020202. A sum of 0x8000 or more makes the result negative.
            return sum << 16 | checksum;
        }

        public static string GetSha1Hash(this FileInfo file)
        {
            try
            {
                using (var sha1 = new SHA1CryptoServiceProvider())
                {
                    using (var input = file.OpenRead())
                    {
                        // Uppercase hex without dashes, 40 characters.
                        return BitConverter.ToString(sha1.ComputeHash(input)).Replace("-", "");
                    }
                }
            }
            catch (Exception)
            {
                // NOTE: If a file is locked, readonly, or has some other issue with it's access,
                // then it is guaranteed to not change while on-disk, so match SHA1 accordingly.
                return "0000000000000000000000000000000000000000";
            }
        }

        public static string FlattenName(this FileInfo file, string extension = ".cache")
        {
            // ":\\" is replaced before '\\', so "C:\a b\x.txt" becomes "C-a-b-x-txt.cache".
            return file.FullName.Replace(":\\","-").Replace('\\', '-').Replace('/', '-').Replace(' ', '-').Replace('.', '-') + extension;
        }

        /// <summary>
        /// The 8 tick bytes encode to 12 Base64 characters ending in one '=', which becomes '-'; a
        /// new LastWriteTime gives a new name.
        /// </summary>
        public static string GetCacheName(this FileInfo file, string extension = ".cache")
        {
            // The enforced prefix prevents a mass of temp files if someone selects their desktop as a folder.
            // Just one extra file will appear and will be deleted by the folder cleanup.
            return Convert.ToBase64String(BitConverter.GetBytes(file.LastWriteTimeUtc.Ticks)).Replace('=', '-').Replace('/', '_') + file.Name.Replace(' ', '-').Replace('.', '-') + extension;
        }

        public static bool FullNameEquals(this DirectoryInfo dir, DirectoryInfo other)
        {
            // Case-insensitive comparison of FullName only; no path normalization is done.
            return string.Compare(dir.FullName, other.FullName, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.CompareOptions.IgnoreCase) == 0;
        }
    }
}
