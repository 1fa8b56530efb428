using System;
using System.Collections.Generic;
using System.IO;

namespace Common.DependencyServices
{
	/// <summary>
	/// The app's folders and file access on the platform.
	/// </summary>
	public interface IFileSystem
	{
		/// <summary>The app's own data folder.</summary>
		string RootFolderPath { get; }

		/// <summary>A cache the system may clear.</summary>
		string CacheFolderPath { get; }

		/// <summary>A cache kept until the app removes it.</summary>
		string PersistentCacheFolderPath { get; }

		bool FileExists(string path);

		bool DirectoryExists(string path);

		void CreateDirectory(string path);

		void DeleteDirectory(string path, bool recursive);

		void DeleteFile(string path);

		void CopyFile(string sourcePath, string destinationPath, bool overwrite);

		IEnumerable<string> GetDirectoryFiles(string path, bool recursive);

		IEnumerable<string> GetDirectories(string path);

		DateTime FileWriteTime(string path);

		byte[] ReadAllBytes(string path);

		string ReadAllText(string path);

		void WriteAllBytes(string path, byte[] bytes);

		void WriteAllText(string path, string text);

		void WriteStream(string path, Stream stream);

		Stream OpenStreamRead(string path);
	}
}
