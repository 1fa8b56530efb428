// Stand-in for the tile engine's tile cache (keeps downloaded tiles and drawing files for the
// engine; not rebuilt here): the app's data cache, with the engine's lookups added — whether a remote
// file can be reached, and a download that hands back the stored entry.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Common.Caching;

namespace TileEngine.TileProvider
{
    public class TileCache : DataCache
    {
        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        static readonly Lazy<TileCache> instance = new Lazy<TileCache>(() => new TileCache());

        public static new TileCache Instance => instance.Value;

        /// <summary>
        /// Whether the file at the URL can be downloaded now.
        /// </summary>
        public async Task<bool> CanAccessRemoteFile(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Head, url))
                using (var response = await Http.SendAsync(request).ConfigureAwait(false))
                {
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Downloads the file again, stores it, and returns its entry.
        /// </summary>
        public new async Task<CacheEntry> DownloadAndAddAsync(string url)
        {
            await base.DownloadAndAddAsync(url).ConfigureAwait(false);
            return new CacheEntry(url, GetLocalFilePath(url));
        }
    }
}
