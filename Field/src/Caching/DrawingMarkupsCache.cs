/*
 * Fetches the markups of the drawing in the selection given at construction from the Field web
 * service into Markups. Nothing is persisted: SaveToCache does nothing and LoadFromCache returns
 * true without reading, so Markups stays null until a remote load.
 */
using Common.Caching;
using Field.Models;
using Field.Service;
using static Field.Services.WS;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Field.Caching
{
    class DrawingMarkupsCache : AsyncProgramCacheBase
    {
        BimSelection Selection;

        public List<APP_DrawingMarkup> Markups;
        public DrawingMarkupsCache(BimSelection selection, ExtendedSQLiteConnection database) : base(database) {
            Selection = selection;
        }

        protected override async Task LoadRemoteData()
        {
            var firstResult = await Services.WS.Field.GetDrawingMarkupsAsync(Selection.BimDrawing.ID);
            Markups = firstResult.Value;
        }

        protected override Task SaveToCache()
        {
            return Task.CompletedTask;
        }

        protected override Task<bool> LoadFromCache()
        {
            return Database.Execute(async db =>
            {
                return true;
            });
        }
    }
}
