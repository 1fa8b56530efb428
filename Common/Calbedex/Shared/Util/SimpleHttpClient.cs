using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Calbedex.Shared.Util
{
	/// <summary>
	/// Downloads with retries, reporting to callbacks.
	/// </summary>
	public class SimpleHttpClient
	{
		static readonly HttpClient Http = new HttpClient();

		/// <summary>
		/// Opens the url, trying up to attempts times, and hands the response stream to callback
		/// (which must read it before returning). When every attempt fails, error gets the last
		/// failure; an exception thrown by callback is not passed to error.
		/// </summary>
		public async Task DownloadStreamAsync(string url, Action<Stream> callback, Action<Exception> error, int attempts)
		{
			Exception failure = null;
			for (int attempt = 0; attempt < Math.Max(1, attempts); attempt++)
			{
				if (attempt > 0)
					await Task.Delay(500 * attempt).ConfigureAwait(false);
				HttpResponseMessage response = null;
				Stream stream;
				try
				{
					response = await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
					response.EnsureSuccessStatusCode();
					stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
				}
				catch (Exception e)
				{
					response?.Dispose();
					failure = e;
					continue;
				}
				using (response)
				using (stream)
					callback?.Invoke(stream);
				return;
			}
			error?.Invoke(failure);
		}
	}
}
