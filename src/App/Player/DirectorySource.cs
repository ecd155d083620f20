/*
 * Exposes one directory as an always-editable playlist source, reading files, path and existence
 * from its DirectoryInfo; Contains requires an existing file whose parent directory has the same
 * full path.
 */
using System.IO;

namespace PelreLia.App.Player
{
	internal class DirectorySource : IPlaylistSource
	{
		public DirectoryInfo Dir { get; }

		public DirectorySource(DirectoryInfo dir) => this.Dir = dir;

		public FileInfo[] GetFiles() => Dir.GetFiles();
		public string FullName => Dir.FullName;
		public bool Exists => Dir.Exists;
		public bool Editable => true;

		public bool Contains(FileInfo file) =>
			file?.Directory != null
			&& file.Exists
			&& file.Directory.FullName == Dir.FullName;
	}
}
