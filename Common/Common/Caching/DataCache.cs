using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Common.DependencyServices;

namespace Common.Caching
{
	/// <summary>
	/// Downloaded files (photos, PDFs, file store documents) kept on disk, one file per URL. A URL
	/// is keyed without its auth parameter, so the same file is found whoever is signed in.
	/// </summary>
	public class DataCache
	{
		static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };
		static readonly Lazy<DataCache> instance = new Lazy<DataCache>(() => new DataCache());

		public static DataCache Instance => instance.Value;

		string Folder => Path.Combine(DependencyServiceFactory.FileSystem.PersistentCacheFolderPath, "DataCache");

		/// <summary>
		/// Drops the auth query parameter, e.g. "a.jpg?id=1&amp;auth=x" gives "a.jpg?id=1".
		/// </summary>
		public string RemoveAuthFromUrl(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				return url;
			}
			var queryStart = url.IndexOf('?');
			if (queryStart < 0)
			{
				return url;
			}
			var parts = url.Substring(queryStart + 1).Split('&')
				.Where(p => p.Length > 0 && !p.StartsWith("auth=", StringComparison.OrdinalIgnoreCase) && !p.Equals("auth", StringComparison.OrdinalIgnoreCase))
				.ToList();
			var path = url.Substring(0, queryStart);
			return parts.Any() ? path + "?" + string.Join("&", parts) : path;
		}

		/// <summary>
		/// Where the file for the URL is (or would be) kept.
		/// </summary>
		public string GetLocalFilePath(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				return null;
			}
			var key = RemoveAuthFromUrl(url);
			string name;
			using (var sha = SHA1.Create())
			{
				name = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(key)).Select(b => b.ToString("x2")));
			}
			var queryStart = key.IndexOf('?');
			var extension = Path.GetExtension(queryStart < 0 ? key : key.Substring(0, queryStart));
			if (extension.Length > 6 || extension.Any(c => !char.IsLetterOrDigit(c) && c != '.'))
			{
				extension = "";
			}
			return Path.Combine(Folder, name + extension);
		}

		public bool Contains(string url)
		{
			var path = GetLocalFilePath(url);
			return path != null && File.Exists(path);
		}

		/// <summary>
		/// The stored bytes, or null when the file has not been downloaded.
		/// </summary>
		public byte[] Get(string url)
		{
			return Contains(url) ? File.ReadAllBytes(GetLocalFilePath(url)) : null;
		}

		/// <summary>
		/// The stored file, downloaded first when missing. Throws when the download fails.
		/// </summary>
		public async Task<CacheEntry> GetOrDownload(string url)
		{
			if (!Contains(url))
			{
				await DownloadAndAddAsync(url);
			}
			return new CacheEntry(url, GetLocalFilePath(url));
		}

		/// <summary>
		/// One entry per URL, in order; a file that could not be downloaded has no bytes.
		/// </summary>
		public async Task<List<CacheEntry>> GetOrDownload(List<string> urls)
		{
			var entries = new List<CacheEntry>();
			foreach (var url in urls ?? new List<string>())
			{
				try
				{
					entries.Add(await GetOrDownload(url));
				}
				catch (Exception)
				{
					entries.Add(new CacheEntry(url, null));
				}
			}
			return entries;
		}

		/// <summary>
		/// Callback form: error gets the first failure, otherwise success gets the entries.
		/// </summary>
		public void GetOrDownload(List<string> urls, Action<Exception> error, Action<List<CacheEntry>> success)
		{
			Run(async () =>
			{
				var entries = new List<CacheEntry>();
				foreach (var url in urls ?? new List<string>())
				{
					entries.Add(await GetOrDownload(url));
				}
				return entries;
			}, error, success);
		}

		/// <summary>
		/// Downloads the file again and stores it, replacing an older copy.
		/// </summary>
		public async Task DownloadAndAddAsync(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				throw new ArgumentException("No URL to download");
			}
			var bytes = await Http.GetByteArrayAsync(url).ConfigureAwait(false);
			Add(url, bytes);
		}

		public async Task DownloadAndAddAsync(List<string> urls)
		{
			foreach (var url in urls ?? new List<string>())
			{
				await DownloadAndAddAsync(url);
			}
		}

		/// <summary>
		/// Callback form of DownloadAndAddAsync: error gets the first failure, otherwise success
		/// gets the URLs.
		/// </summary>
		public void DownloadAndAdd(List<string> urls, Action<Exception> error, Action<List<string>> success)
		{
			Run(async () =>
			{
				await DownloadAndAddAsync(urls);
				return urls;
			}, error, success);
		}

		/// <summary>
		/// Stores bytes under the URL; the file is written beside and then moved, so a reader never
		/// sees half a file.
		/// </summary>
		public void Add(string url, byte[] bytes)
		{
			var path = GetLocalFilePath(url);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			var temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
			File.WriteAllBytes(temp, bytes ?? new byte[0]);
			File.Move(temp, path, true);
		}

		public void Remove(string url)
		{
			var path = GetLocalFilePath(url);
			if (path != null && File.Exists(path))
			{
				File.Delete(path);
			}
		}

		public void RemoveAll()
		{
			if (Directory.Exists(Folder))
			{
				Directory.Delete(Folder, true);
			}
		}

		static void Run<T>(Func<Task<T>> work, Action<Exception> error, Action<T> success)
		{
			Task.Run(async () =>
			{
				T result;
				try
				{
					result = await work();
				}
				catch (Exception e)
				{
					error?.Invoke(e);
					return;
				}
				success?.Invoke(result);
			});
		}
	}
}
