/*
 * Caches the links from the drawing in Selection to other drawings, storing them in SQLite under a
 * key of drawing ID, folder type and list ID taken from that selection. A remote load fetches the
 * links from the Field web service. It then fills each link with its target drawing's ID, name and
 * thumbnail path, and with the viewport rectangle read from that drawing's .vps geometry XML,
 * which is downloaded once and kept on disk. Selection must be set before any load or save,
 * because every query and the remote call read Selection.BimDrawing; Reset clears it together with
 * Links.
 */
using Common.Caching;
using Common.DependencyServices;
using Common.Utilities;
using Calbedex.Shared;
using Field.Models;
using Field.Service;
using static Field.Services.WS;
using Field.Utilities;
using SQLite;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Field.Caching
{
    class DrawingLinksCache : AsyncProgramCacheBase
    {
        public List<APP_DrawingLink> Links = new List<APP_DrawingLink>();
        public BimSelection Selection;
        /// <summary>
        /// Without a file store file the folder type falls back to PublishedFiles, and ListID is
        /// null.
        /// </summary>
        public APP_FileStoreFolderTypeEnum FolderType => Selection?.FileStoreFile?.FolderType ?? APP_FileStoreFolderTypeEnum.PublishedFiles;
        public int? ListID => Selection?.FileStoreFile?.ListID;

        public DrawingLinksCache(ExtendedSQLiteConnection database) : base(database)
        {
            CreateTableLocked<DrawingLinkEntry>();
        }

        protected override async Task LoadRemoteData()
        {
            // Selections that are not drawings skip the request and leave Links as it was.
            if (!Selection.BimDrawing.IsDrawing)
            {
                return;
            }

            var drawingLinksResult = await Services.WS.Field.GetDrawingLinks2Async(Selection.BimDrawing.ID, FolderType, ListID);
            var res = drawingLinksResult.Value;
            await SetViewports(res);
        }

        protected override Task SaveToCache()
        {
            return Database.ExecuteAsync(db =>
            {
                // A null ListID is stored and matched as 0, so null and 0 share the same rows.
                int listID = ListID.GetValueOrDefault();

                // Only the rows for the current drawing, folder type and list are replaced; cached
                // links of other drawings stay.
                db.Table<DrawingLinkEntry>().Delete(x => x.DrawingID == Selection.BimDrawing.ID 
                && x.FolderType == (int)FolderType 
                && x.ListID == listID);

                var data = Links.Select(l => new DrawingLinkEntry
                {
                    Data = l,
                    DrawingID = Selection.BimDrawing.ID,
                    FolderType = (int)FolderType,
                    ListID = ListID.GetValueOrDefault()
                });

                db.InsertAll(data, true);
            });
        }

        public override void Clear()
        {
            Database.Execute(db =>
            {
                db.Table<DrawingLinkEntry>().Delete(x => true);
            });

            Reset();
        }

        protected override Task<bool> LoadFromCache()
        {
            return Database.Execute(async db =>
            {
                int listID = ListID.GetValueOrDefault();

                // Filtered by the same key that SaveToCache writes, and Links is replaced even
                // when the result is empty.
                var drawingLinksCache = db.Table<DrawingLinkEntry>().Where(x => x.DrawingID == Selection.BimDrawing.ID
                && x.FolderType == (int)FolderType
                && x.ListID == listID)
                .ToList()
                .Select(x => x.Data)
                .ToList();

                Links = drawingLinksCache;

                // True only when at least one link was found for this key.
                return drawingLinksCache?.Any() == true;
            });
        }

        /// <summary>
        /// Links whose target drawing the Bim cache cannot supply are kept in the list unchanged;
        /// all others are updated in place before the whole list becomes Links.
        /// </summary>
        async Task SetViewports(List<APP_DrawingLink> drawingLinks)
        {
            foreach (var drawingLink in drawingLinks)
            {
                var drawing = await ProjectCache.Instance.Bim.GetDrawing(drawingLink.DrawingID, true);
                if (drawing == null)
                {
                    continue;
                }

                // When no viewport matches, the name and bounds become null while the drawing
                // fields are still filled.
                var vp = await GetViewport(drawing, drawingLink.LinkExternalID);
                drawingLink.Name = vp?.Name;
                drawingLink.DrawingExternalID = drawing.ExternalID;
                drawingLink.DrawingID = drawing.ID;
                drawingLink.DrawingName = drawing.Name;
                drawingLink.Thumbnail = drawing.Geometry.CachePath + "/TileGroup0/0-0-0.png";
                drawingLink.ViewportMinU = vp?.MinU;
                drawingLink.ViewportMinV = vp?.MinV;
                drawingLink.ViewportMaxU = vp?.MaxU;
                drawingLink.ViewportMaxV = vp?.MaxV;

            }

            Links = drawingLinks;
        }

        /// <summary>
        /// Reads Geometry-&lt;ID&gt;.vps from the drawing's local folder, or downloads it from the
        /// HTTPS form of the geometry cache path plus .vps and writes it there first. It then
        /// returns the first Viewport element whose externalid equals the link's. Any failure, such
        /// as a network error, malformed XML or a missing attribute, is caught and yields null.
        /// </summary>
        async Task<ViewportResult> GetViewport(BIMProxy.ViewDrawing drawing, string linkExternalID)
        {
            var localBuildingDrawings = DrawingUtilities.GetLocalDrawingPath(new BimDrawing(drawing));
            string localGeometry = Path.Combine(localBuildingDrawings, "Geometry-" + drawing.ID + ".vps");

            // The folder must exist before the downloaded file can be written into it.
            if (!DependencyServiceFactory.FileSystem.DirectoryExists(localBuildingDrawings))
            {
                DependencyServiceFactory.FileSystem.CreateDirectory(localBuildingDrawings);
            }

            string hyperlink = Common.Utilities.Utilities.HTTPSify(drawing.Geometry.CachePath + ".vps");

            try
            {
                XElement xroot;
                if (DependencyServiceFactory.FileSystem.FileExists(localGeometry))
                {
                    xroot = XElement.Load(
                        new MemoryStream(DependencyServiceFactory.FileSystem.ReadAllBytes(localGeometry)));
                }
                else
                {
                    var wc = new HttpClient();
                    var resultByteArray = await wc.GetByteArrayAsync(hyperlink);
                    // Written before parsing, so later calls for this drawing read the file
                    // instead of downloading.
                    DependencyServiceFactory.FileSystem.WriteAllBytes(localGeometry, resultByteArray);
                    xroot = XElement.Load(new MemoryStream(resultByteArray));
                }

                foreach (XElement xx in xroot.Elements("Viewport"))
                {
                    if (xx.Attribute("externalid")?.Value == linkExternalID)
                    {
                        // min and max each hold two space-separated numbers parsed with
                        // Globals.nfi; e.g. min="0.25 0.5" gives MinU 0.25 and MinV 0.5.
                        string[] mm = xx.Attribute("min").Value.Split(' ');
                        double minu = double.Parse(mm[0], Globals.nfi);
                        double minv = double.Parse(mm[1], Globals.nfi);
                        string[] MM = xx.Attribute("max").Value.Split(' ');
                        double maxu = double.Parse(MM[0], Globals.nfi);
                        double maxv = double.Parse(MM[1], Globals.nfi);
                        var name = xx.Attribute("name")?.Value;
                        
                        return new ViewportResult
                        {
                            Name = name,
                            MinU = minu,
                            MinV = minv,
                            MaxU = maxu,
                            MaxV = maxv
                        };
                    }
                }
            }
            catch (System.Exception)
            {
                //if something went wrong we still want to display the drawing
            }

            return null;
        }

        public override void Reset()
        {
            base.Reset();
            // Resetting also drops Selection, so a new selection must be assigned before the next
            // load.
            Links = new List<APP_DrawingLink>();
            Selection = null;
        }

        class ViewportResult
        {
            public string Name { get; set; }
            public double MaxU { get; internal set; }
            public double MaxV { get; internal set; }
            public double MinU { get; internal set; }
            public double MinV { get; internal set; }
        }
    }

    /// <summary>
    /// FolderType is stored as the enum's int value, matching the casts in the queries.
    /// </summary>
    public class DrawingLinkEntry : CacheEntry<APP_DrawingLink>
    {
        public int DrawingID { get; set; }
        public int FolderType { get; set; }
        public int ListID { get; set; }
    }
}
