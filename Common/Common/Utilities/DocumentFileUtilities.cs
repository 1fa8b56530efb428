using System;
using System.IO;
using Common.Models;

namespace Common.Utilities
{
	public static class DocumentFileUtilities
	{
		static readonly TimeSpan KeepFor = TimeSpan.FromDays(1);

		/// <summary>
		/// Deletes the temporary document files (DocumentFile.DocumentFileTempDirectoryPath) not
		/// written for a day; what is in use now stays.
		/// </summary>
		public static void CleanUpDocumentFileTempDirectory()
		{
			try
			{
				var folder = DocumentFile.DocumentFileTempDirectoryPath;
				foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
				{
					if (DateTime.UtcNow - File.GetLastWriteTimeUtc(file) > KeepFor)
						File.Delete(file);
				}
			}
			catch (Exception e)
			{
				e.ReportError("Cleaning up the temporary document files");
			}
		}
	}
}
