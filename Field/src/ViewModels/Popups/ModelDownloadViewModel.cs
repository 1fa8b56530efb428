/*
 * Drives a popup that downloads the 3D model of the selected building. Start first checks that the
 * project and site are cached. For projects with HasTango and buildings that are not BIMOriginal,
 * it then fetches and caches the rooms. Only after that does it start Loader.Download with
 * success, failure and progress callbacks. A failure at any step, and Stop, both go through Abort,
 * which clears the busy and progress flags and asks the loader to cancel the download for the
 * building base ID.
 */
using static Common.BimEngine.Loader;
using Common.Utilities;
using Common.ViewModels;
using Field.Caching;
using Field.Models;
using static Field.Services.WS;
using System;

namespace Field.ViewModels.Popups
{
    internal class ModelDownloadViewModel : ActivityPopupViewModelBase
    {
        public BimSelection Selection { get; set; }

        public ModelDownloadViewModel(BimSelection selection)
        {
            this.Selection = selection;
            HeaderLabel = Selection.Building.Name;
            ShowProgress = false;
        }

        public async override void Start()
        {
            if (ProjectCache.Instance.ProjectConfiguration.Project == null || ProjectCache.Instance.Bim.Site == null)
            {
                ShowErrorMessage();
                Abort();
                // The report records which of the two cached values was missing.
                CalbedexUtil.ReportError(new NullReferenceException("Null exception in ModelDownloadViewModel."), "ProjectConfiguration.Project == null: " + (ProjectCache.Instance.ProjectConfiguration.Project == null), "Bim.Site == null: " + (ProjectCache.Instance.Bim.Site == null));
                return;
            }
            ButtonLabel = L.T("Cancel");
            Label = L.T("Downloading") + "...";
            IsBusy = true;

            if (ProjectCache.Instance.ProjectConfiguration.Project.HasTango && Selection.Building.ConstructionType != BIMProxy.BuildingConstructionTypeEnum.BIMOriginal)
            {
                try
                {
                    Models.BuildingData buildingData = ProjectCache.Instance.Bim.GetBuildingData(Selection.BuildingBaseID);
                    await buildingData.GetRooms();
                    ProjectCache.Instance.Bim.SaveBuildingsToCache();
                }
                catch (Exception)
                {
                    ShowErrorMessage(L.T("Rooms could not be downloaded."));
                    Abort();
                    return;
                }
            }

            // Progress<T> posts each report to the synchronization context captured here in Start,
            // so label updates do not run on the download thread.
            Progress<BimDownloadProgress> progress = new Progress<BimDownloadProgress>(report =>
            {
                int done = report.Done3D;
                int total = report.Total3D;
                bool finalized = report.PropertiesDone;

                // Shows the megabyte in progress: with 3 of 10 done the label reads "4 of 10 MB".
                // Once done reaches 9, count equals total and the properties labels take over.
                int count = Math.Min(total, done + 1);
                if (count < total)
                {
                    Label = L.T("Downloading") + "... " + String.Format(L.T("{0} of {1}") + " MB", count, total);
                }
                else if (!finalized)
                {
                    Label = L.T("Downloading properties") + "... ";
                }
                else
                {
                    Label = L.T("Preparing properties") + "... ";
                }
                ShowProgress = true;
                // Fraction done, e.g. 3 / 10 gives 0.3.
                SetProgress(done / (double)total);
            });

            Download(Services.WS.Bim, ProjectCache.Instance.Bim.Site.ID, Selection.BuildingBaseID, false, true, () =>
            {
                IsBusy = false;
                DispatchSucceededEvent();
            }, message =>
            {
                ShowErrorMessage(message);
                Abort();
            }, progress, BimSlowCall);
        }

        public override void Stop()
        {
            Abort();
        }

        private void Abort()
        {
            IsBusy = false;
            ShowProgress = false;
            RequestAbort(Selection.BuildingBaseID);
        }
    }
}
