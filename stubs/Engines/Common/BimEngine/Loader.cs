// Stand-in for the 3D model loader (downloads a building's model files and loads them into the
// engine; not rebuilt here). A building's model is what the BIM server serves at
// bim/models/<building base ID>/model.json: its elements (with their properties) and view filters.
// Download fetches it into the app's cache folder; IsReady and Load read it from there.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using BimServer.Rendering;
using BimServer.Shared.Lucene;
using BIMProxy;
using Calbedex.Shared.Geometry3D;
using Common.DependencyServices;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Common.BimEngine
{
    public static class Loader
    {
        /// <summary>
        /// A building's model as loaded into the engine.
        /// </summary>
        public class LoadedModelData
        {
            /// <summary>
            /// The building elements, one node each.
            /// </summary>
            public List<SlimNode> Nodes { get; set; } = new List<SlimNode>();

            public List<ViewElementFilter> Filters { get; set; } = new List<ViewElementFilter>();

            /// <summary>
            /// Folder of the model's element index.
            /// </summary>
            public string ElementsDirName { get; set; }

            /// <summary>
            /// The highest element ID in the model.
            /// </summary>
            public int MaxID { get; set; }

            /// <summary>
            /// Model position of the render-space origin.
            /// </summary>
            public Double3 RenderOffset { get; set; }
        }

        /// <summary>
        /// How far a download is; sizes in MB.
        /// </summary>
        public class BimDownloadProgress
        {
            public int Done3D { get; set; }
            public int Total3D { get; set; }
            public bool PropertiesDone { get; set; }
        }

        /// <summary>
        /// The model as the server serves it.
        /// </summary>
        class ServedModel
        {
            public List<ViewElementUI> Elements { get; set; }
            public List<ViewElementFilter> Filters { get; set; }
        }

        /// <summary>
        /// What a download writes besides the element index.
        /// </summary>
        class ModelFile
        {
            public List<ViewElementFilter> Filters { get; set; }
            public double[] RenderOffset { get; set; }
            public string Source { get; set; }
        }

        const string ModelFileName = "model.json";

        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        static readonly ConcurrentDictionary<int, bool> abortRequested = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Raised with the building base ID when a building's model was downloaded anew.
        /// </summary>
        public static event EventHandler<int> BuildingUpdated;

        /// <summary>
        /// Whether the building's model is downloaded; when it is but the server's model has
        /// changed since, updateAvailable is called afterwards, off the calling thread.
        /// </summary>
        public static bool IsReady(ProxyClient bim, int buildingBaseID, Action updateAvailable)
        {
            var file = ReadModelFile(buildingBaseID);
            if (file == null)
                return false;
            Task.Run(async () =>
            {
                try
                {
                    if (await Source(bim, buildingBaseID) != file.Source)
                        updateAvailable?.Invoke();
                }
                catch (Exception)
                {
                    // Offline or the server is away: the downloaded model stays.
                }
            });
            return true;
        }

        /// <summary>
        /// Downloads the building's model into the cache, off the calling thread; success or error
        /// is called from there. An abort requested meanwhile ends it without either.
        /// </summary>
        /// <param name="forceDownload">Download even when the cached model is up to date.</param>
        /// <param name="withProperties">Include the element index.</param>
        /// <param name="cacheEnabled">The client for slow calls.</param>
        public static void Download(ProxyClient bim, int siteID, int buildingBaseID, bool forceDownload, bool withProperties,
            Action success, Action<string> error, IProgress<BimDownloadProgress> progress, SlowProxyClient cacheEnabled)
        {
            abortRequested.TryRemove(buildingBaseID, out _);
            Task.Run(async () =>
            {
                try
                {
                    progress?.Report(new BimDownloadProgress { Done3D = 0, Total3D = 1 });
                    string source = await Source(bim, buildingBaseID);
                    if (!forceDownload && ReadModelFile(buildingBaseID)?.Source == source)
                    {
                        progress?.Report(new BimDownloadProgress { Done3D = 1, Total3D = 1, PropertiesDone = true });
                        success?.Invoke();
                        return;
                    }

                    var model = JsonConvert.DeserializeObject<ServedModel>(source);
                    var elements = model?.Elements ?? new List<ViewElementUI>();
                    var filters = model?.Filters ?? new List<ViewElementFilter>();
                    // The 3D view draws each element in its element ID.
                    elements.ForEach(e => e.RenderColor = e.ElementID);
                    if (abortRequested.TryRemove(buildingBaseID, out _))
                        return;

                    var folder = ModelFolder(buildingBaseID);
                    if (Directory.Exists(folder))
                        Directory.Delete(folder, true);
                    Directory.CreateDirectory(folder);
                    progress?.Report(new BimDownloadProgress { Done3D = 1, Total3D = 1 });
                    if (withProperties)
                        LuceneAccess.WriteAll(ElementsFolder(buildingBaseID), elements);
                    if (abortRequested.TryRemove(buildingBaseID, out _))
                    {
                        Directory.Delete(folder, true);
                        return;
                    }
                    var file = new ModelFile { Filters = filters, RenderOffset = new double[] { 0, 0, 0 }, Source = source };
                    File.WriteAllText(Path.Combine(folder, ModelFileName), JsonConvert.SerializeObject(file));
                    progress?.Report(new BimDownloadProgress { Done3D = 1, Total3D = 1, PropertiesDone = true });

                    BuildingUpdated?.Invoke(null, buildingBaseID);
                    success?.Invoke();
                }
                catch (Exception e)
                {
                    error?.Invoke(e.Message);
                }
            });
        }

        /// <summary>
        /// Loads the downloaded model; loaded or failed is called on the main thread.
        /// </summary>
        public static void Load(int buildingBaseID, Action<LoadedModelData> loaded, Action<string> failed)
        {
            Task.Run(() =>
            {
                try
                {
                    var file = ReadModelFile(buildingBaseID);
                    if (file == null)
                    {
                        Device.BeginInvokeOnMainThread(() => failed?.Invoke("The model of building " + buildingBaseID + " is not downloaded"));
                        return;
                    }
                    var elementsDir = ElementsFolder(buildingBaseID);
                    var elements = LuceneAccess.ReadAll(elementsDir) ?? new List<ViewElementUI>();
                    var offset = file.RenderOffset ?? new double[] { 0, 0, 0 };
                    var data = new LoadedModelData
                    {
                        Nodes = elements.Select(e => new SlimNode { ElementID = e.ElementID, UniqueID = e.UniqueID, Name = e.Name }).ToList(),
                        Filters = file.Filters ?? new List<ViewElementFilter>(),
                        ElementsDirName = elementsDir,
                        MaxID = elements.Select(e => e.ElementID).DefaultIfEmpty(0).Max(),
                        RenderOffset = new Double3(offset[0], offset[1], offset[2])
                    };
                    Device.BeginInvokeOnMainThread(() => loaded?.Invoke(data));
                }
                catch (Exception e)
                {
                    Device.BeginInvokeOnMainThread(() => failed?.Invoke(e.Message));
                }
            });
        }

        /// <summary>
        /// Stops a running download of the building.
        /// </summary>
        public static void RequestAbort(int buildingBaseID)
        {
            abortRequested[buildingBaseID] = true;
        }

        /// <summary>
        /// Removes every downloaded model.
        /// </summary>
        public static void DeleteAllCache()
        {
            var folder = ModelsFolder();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        static string ModelsFolder()
        {
            return Path.Combine(DependencyServiceFactory.FileSystem.CacheFolderPath, "BimModels");
        }

        static string ModelFolder(int buildingBaseID)
        {
            return Path.Combine(ModelsFolder(), buildingBaseID.ToString());
        }

        static string ElementsFolder(int buildingBaseID)
        {
            return Path.Combine(ModelFolder(buildingBaseID), "Elements");
        }

        static ModelFile ReadModelFile(int buildingBaseID)
        {
            var path = Path.Combine(ModelFolder(buildingBaseID), ModelFileName);
            return File.Exists(path) ? JsonConvert.DeserializeObject<ModelFile>(File.ReadAllText(path)) : null;
        }

        /// <summary>
        /// The building's model as the server serves it; kept with the download, so a changed one
        /// shows as an update.
        /// </summary>
        static async Task<string> Source(ProxyClient bim, int buildingBaseID)
        {
            var server = new Uri(bim.URL).GetLeftPart(UriPartial.Authority);
            using (var response = await Http.GetAsync(server + "/bim/models/" + buildingBaseID + "/model.json").ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                    throw new Exception("The model of building " + buildingBaseID + " could not be downloaded");
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }
    }
}
