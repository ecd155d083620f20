/*
 * Identifies a file by its name and last-write time, keeping a FileInfo for checks and file
 * operations. Data-contract serialization stores only the full path and the time. After
 * deserialization, Name and Info are rebuilt from the path. Equality, hashing, Key and the cache
 * name use only the name and the time, so same-named files in different folders with equal times
 * compare equal.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using PelreLia.App;

namespace PelreLia.Util
{
    [DataContract]
    public class FileRef
    {
        public string Name { get; private set; }

        [DataMember(Name = "Path")]
        public string FullName { get; private set; }

        [DataMember(Name = "Time")]
        public DateTime LastWriteTimeUtc { get; private set; }

        /// <summary>
        ///     The subject of the file ref, represented as a FileInfo object
        /// </summary>
        public FileInfo Info { get; private set; }

        /// <summary>
        /// Name and tick count joined by "@", for example "song.wav@5".
        /// </summary>
        public string Key
        {
            get { return Name + "@" + LastWriteTimeUtc.Ticks; }
        }

        /// <summary>
        /// Reflects FileInfo's cached state until Refresh is called.
        /// </summary>
        public bool Exists
        {
            get { return Info.Exists; }
        }

        public string BaseName
        {
            get { return Path.GetFileNameWithoutExtension(Name); }
        }

        public string DirectoryName
        {
            get { return Path.GetDirectoryName(FullName); }
        }


        #region Constructors

        /// <summary>
        /// The time from the chained constructor is replaced by whatever FileInfo reports for the
        /// path.
        /// </summary>
        public FileRef(string fullName)
            : this(Path.GetFileName(fullName), fullName, DateTime.MinValue)
        {
            Info = new FileInfo(fullName);
            LastWriteTimeUtc = Info.LastWriteTimeUtc;
        }

        /// <summary>
        /// Keeps the caller's time even if the file on disk has a different one, so equality goes
        /// by the given time.
        /// </summary>
        public FileRef(string fullName, DateTime lastWriteTimeUtc)
            : this(Path.GetFileName(fullName), fullName, lastWriteTimeUtc)
        {
            Info = new FileInfo(fullName);
        }

        public FileRef(FileInfo file)
            : this(file.Name, file.FullName, file.LastWriteTimeUtc)
        {
            Info = file;
        }

        private FileRef(string name, string fullName, DateTime lastWriteTimeUtc)
        {
            Name = name;
            FullName = fullName;
            LastWriteTimeUtc = lastWriteTimeUtc;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Name and Info are not data members, so they are rebuilt from the stored path here.
            Name = Path.GetFileName(FullName);
            Info = new FileInfo(FullName);
        }

        #endregion

        /// <summary>
        ///     Retest whether the file exists.
        /// </summary>
        public void Refresh()
        {
            Info.Refresh();
        }

        public void Delete()
        {
            Info.Delete();
        }

        public override string ToString()
        {
            return FullName;
        }

        public string GetSha1Hash()
        {
            return Info.GetSha1Hash();
        }

        public string GetCacheName(string extension = ".cache")
        {
            // The ticks are followed directly by the name, with spaces and dots replaced; for
            // example ticks 123 and "My song.wav" give "123My-song-wav.cache".
            return LastWriteTimeUtc.Ticks + Name.Replace(' ', '-').Replace('.', '-') +
                   extension;
        }

        #region Equality

        protected bool Equals(FileRef other)
        {
            return string.Equals(Name, other.Name) && LastWriteTimeUtc.Equals(other.LastWriteTimeUtc);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Comparing exact runtime types means a subclass instance never equals a plain
            // FileRef.
            return obj.GetType() == GetType() && Equals((FileRef) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same two fields as Equals, so equal refs get equal hash codes.
                return ((Name != null ? Name.GetHashCode() : 0) * 397) ^ LastWriteTimeUtc.GetHashCode();
            }
        }

        #endregion
    }
}
