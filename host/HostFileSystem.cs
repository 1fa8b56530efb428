/*
 * Gives the app's storage on the host's disk through IFileSystem: every member passes straight to
 * System.IO, and the root and both cache folders lie under PhoneStorage.DataFolder. The cache
 * folder properties and the write methods create missing folders themselves, so callers need not
 * prepare a path first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.DependencyServices;
using Stubs.Phone;

namespace FieldHost
{
	/// <summary>
	/// The app's files, in the host's data folder as the phone keeps them in the app's storage.
	/// </summary>
	public class HostFileSystem : IFileSystem
	{
		public string RootFolderPath => PhoneStorage.DataFolder;
		public string CacheFolderPath => Folder("Cache");
		public string PersistentCacheFolderPath => Folder("PersistentCache");

		/// <summary>
		/// Directory.CreateDirectory leaves an existing folder as it is, so each read of a cache
		/// property also makes sure the folder exists, then returns its full path.
		/// </summary>
		static string Folder(string name) => Directory.CreateDirectory(Path.Combine(PhoneStorage.DataFolder, name)).FullName;

		public bool FileExists(string path) => File.Exists(path);
		public bool DirectoryExists(string path) => Directory.Exists(path);
		public void CreateDirectory(string path) => Directory.CreateDirectory(path);
		public void DeleteDirectory(string path, bool recursive) => Directory.Delete(path, recursive);
		public void DeleteFile(string path) => File.Delete(path);
		public void CopyFile(string sourcePath, string destinationPath, bool overwrite) => File.Copy(sourcePath, destinationPath, overwrite);
		public IEnumerable<string> GetDirectoryFiles(string path, bool recursive) => Directory.GetFiles(path, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
		public IEnumerable<string> GetDirectories(string path) => Directory.GetDirectories(path);
		public DateTime FileWriteTime(string path) => File.GetLastWriteTime(path);
		public byte[] ReadAllBytes(string path) => File.ReadAllBytes(path);
		public string ReadAllText(string path) => File.ReadAllText(path);
		public Stream OpenStreamRead(string path) => File.OpenRead(path);

		public void WriteAllBytes(string path, byte[] bytes)
		{
			// Makes the parent folder first. A bare file name has no folder part, and
			// CreateDirectory then throws.
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, bytes);
		}

		public void WriteAllText(string path, string text)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
		}

		public void WriteStream(string path, Stream stream)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// File.Create replaces an existing file. The copy starts at the stream's current
			// position and leaves the stream open.
			using (var file = File.Create(path))
				stream.CopyTo(file);
		}
	}
}
