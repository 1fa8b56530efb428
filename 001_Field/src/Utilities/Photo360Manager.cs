using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Common.Models;
using Common.Utilities;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Field.Utilities
{
    /// <summary>
    /// Takes a photo with a connected 360 camera through the Open Spherical Camera commands
    /// (camera.takePicture, polled through commands/status) and stores it as a temporary file.
    /// Problems are told to the user on the page given.
    /// </summary>
    public class Photo360Manager
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        private readonly Page Page;

        public Photo360Manager(Page page)
        {
            Page = page;
        }

        /// <summary>
        /// Null when no camera answered or the picture failed; the user has been told why.
        /// </summary>
        public async Task<Photo360> TakePicture()
        {
            foreach (var baseUrl in SupportedCamera360.GetSupportedCameras().Select(c => c.BaseUrl).Distinct())
            {
                try
                {
                    using (var client = new HttpClient { Timeout = Timeout })
                    {
                        var fileUrl = await TakePicture(client, baseUrl);
                        var bytes = await client.GetByteArrayAsync(fileUrl);
                        return new Photo360
                        {
                            ImageFilePath = Photo360.CreateTemporary360PhotoFile(bytes),
                            CreatedUTC = DateTime.UtcNow
                        };
                    }
                }
                catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
                {
                    // This camera address did not answer; the next one is tried.
                }
                catch (Exception e)
                {
                    CalbedexUtil.ReportError(e);
                    await Page.DisplayAlert(L.T("The photo could not be taken"), e.Message, L.T("OK"));
                    return null;
                }
            }

            await Page.DisplayAlert(L.T("No 360 camera found"), L.T("Connect to the camera's Wi-Fi and try again."), L.T("OK"));
            return null;
        }

        private static async Task<string> TakePicture(HttpClient client, string baseUrl)
        {
            var result = await Execute(client, baseUrl + "/osc/commands/execute", new JObject { ["name"] = "camera.takePicture" });
            var started = DateTime.UtcNow;

            while ((string)result["state"] == "inProgress")
            {
                if (DateTime.UtcNow - started > Timeout)
                    throw new TimeoutException(L.T("The camera did not finish the photo in time."));

                await Task.Delay(500);
                result = await Execute(client, baseUrl + "/osc/commands/status", new JObject { ["id"] = result["id"] });
            }

            if ((string)result["state"] != "done")
                throw new InvalidOperationException((string)result["error"]?["message"] ?? L.T("The camera refused to take the photo."));

            return (string)result["results"]?["fileUrl"] ?? throw new InvalidOperationException(L.T("The camera sent no photo."));
        }

        private static async Task<JObject> Execute(HttpClient client, string url, JObject body)
        {
            var content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
            using (var response = await client.PostAsync(url, content))
            {
                return JObject.Parse(await response.Content.ReadAsStringAsync());
            }
        }
    }
}
