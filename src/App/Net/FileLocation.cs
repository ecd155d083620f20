/*
 * Describes a file by its absolute path and by a relative form from Win32.PathRelativePathTo, and
 * can turn that description back into an existing FileInfo. Only the two path strings are written
 * to and read from packet streams, so a deserialised instance has no cached FileInfo and must
 * search again. Resolve caches its first hit, so later calls return the same FileInfo without
 * checking that it still exists.
 */
using System.IO;
using PelreLia.Util;

namespace PelreLia.App.Net {
    internal class FileLocation : IStreamSerialisable {
        private FileInfo resolved;
        public string FullName { get; private set; }
        public string RelativeName { get; private set; }

        public FileLocation() {}

        public FileLocation(string file) {
            FullName = Path.GetFullPath(file);
            RelativeName = Win32.PathRelativePathTo(FullName, null);
        }

        public FileLocation(FileInfo file) {
            this.resolved = file;
            FullName = file.FullName;
            RelativeName = Win32.PathRelativePathTo(file.FullName, null);
        }

        public FileLocation(FileRef file) {
            resolved = file.Info;
            FullName = file.FullName;
            RelativeName = Win32.PathRelativePathTo(file.FullName, null);
        }

        /// <summary>
        /// Tries the absolute path, then the relative form under Program.StartupPath, then just the
        /// file name in each search directory in order. A miss returns null and caches nothing.
        /// </summary>
        public FileInfo Resolve(params DirectoryInfo[] searchDirs) {
            if (resolved != null) {
                return resolved;
            }
            FileInfo test = FullName != null ? new FileInfo(FullName) : null;
            if (test != null && test.Exists) {
                return resolved = test;
            }
            test = RelativeName != null ? new FileInfo(Path.Combine(Program.StartupPath, RelativeName)) : null;
            if (test != null && test.Exists) {
                return resolved = test;
            }
            string fileName = Path.GetFileName(FullName ?? RelativeName);
            foreach (DirectoryInfo dir in searchDirs) {
                FileInfo file = new FileInfo(Path.Combine(dir.FullName, fileName));
                if (file.Exists) {
                    return resolved = file;
                }
            }
            return null;
        }

        public void WriteToStream(PacketOutputStream stream) {
            stream.WriteString(FullName);
            stream.WriteString(RelativeName);
        }

        public void ReadFromStream(PacketInputStream stream) {
            FullName = stream.ReadString();
            RelativeName = stream.ReadString();
        }
    }
}
