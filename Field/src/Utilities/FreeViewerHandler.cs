/*
 * Gets a BIM model ready for the free viewer. Start asks the loader whether the selected
 * building's model is available, raises ModelReady if it is, and otherwise shows a download prompt
 * or a no-connection alert. Confirming a download or an offered update opens an activity popup
 * that downloads the model. The popup's Closed and Succeeded handlers detach themselves, pop all
 * popups and raise DownloadClosed or DownloadSucceeded. Selection and Page must be set before
 * Start, and the owner learns outcomes through the public event fields.
 */
using Xamarin.Forms;
using Field.Services;
using System;
using Field.Models;
using Common.DependencyServices;
using Common.Extensions;
using Common.Utilities;
using Common.Views;
using Common.ViewModels;
using Field.ViewModels.Popups;

using WS = Field.Services.WS;
using Common.Models;
using Common.BimEngine;

namespace Field.Utilities
{
    class FreeViewerHandler
    {
        public BimSelection Selection { get; set; }
        public Page Page { get; set; }

        /// <summary>
        /// DownloadClosed follows the user closing the download popup and DownloadSucceeded follows
        /// a finished download. The declined events follow dismissing a prompt, and WillUpdateModel
        /// comes just before the popup opens.
        /// </summary>
        public System.EventHandler DownloadClosed;
        public System.EventHandler DownloadSucceeded;
        public System.EventHandler DownloadDeclined;
        public System.EventHandler UpdateDeclined;
        public System.EventHandler ModelReady;
        public System.EventHandler WillUpdateModel;

        public void Start()
        {
            // Loader.IsReady receives this callback to invoke when an update is available. The
            // callback moves to the main thread before prompting, and "Later" raises
            // UpdateDeclined.
            var freeViewerDataReady = FreeViewerDataReady(() => //Update available
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyServiceFactory.AppUtils.DisplayAlert(
                        L.T("Update available"),
                        L.T("Do you want to download the updated model?"),
                        new[] {
                            new AlertButton(
                                text: L.T("Later"), 
                                type: AlertButton.Type.Cancel, 
                                action: () => UpdateDeclined?.Invoke(this, EventArgs.Empty)),
                            new AlertButton(
                                text: L.T("Update"), 
                                type: AlertButton.Type.Confirm, 
                                action: UpdateFreeViewerModel)
                        }
                    );
                });
            });

            // When ready, ModelReady fires at once on the calling thread, and the update prompt
            // from the callback may also appear.
            if (freeViewerDataReady)
            {
                ModelReady?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Connectivity is checked before offering a download. When offline, the only
                    // button raises DownloadDeclined.
                    if (DependencyServiceFactory.AppUtils.IsInternetAvailable())
                    {
                        DependencyServiceFactory.AppUtils.DisplayAlert(
                            L.T("Download model"),
                            L.T("offline_mode_warning", "Large amounts of data will be downloaded, and it is recommended to use Wi-Fi during the data transfer."),
                            new[] {
                                new AlertButton(
                                    text: L.T("Cancel"), 
                                    type: AlertButton.Type.Cancel, 
                                    action: () => DownloadDeclined?.Invoke(this, EventArgs.Empty)),
                                new AlertButton(
                                    text: L.T("Download"), 
                                    type: AlertButton.Type.Confirm, 
                                    action: UpdateFreeViewerModel)
                            }
                        );
                    }
                    else
                    {
                        DependencyServiceFactory.AppUtils.DisplayAlert(
                            L.T("No connection"),
                            L.T("You must be online to download the model."),
                            new[] {
                                new AlertButton(
                                    text: L.T("OK"), 
                                    type: AlertButton.Type.Confirm, 
                                    action: () => DownloadDeclined?.Invoke(this, EventArgs.Empty))
                            }
                        );
                    }
                });
            }
        }

        /// <summary>
        /// Without a Selection there is no building to check, so the model counts as not ready and
        /// Start shows a download prompt.
        /// </summary>
        private bool FreeViewerDataReady(System.Action updateAvailable = null)
        {
            if (Selection == null)
            {
                return false;
            }

            return Loader.IsReady(WS.Bim, Selection.BuildingBaseID, updateAvailable);
        }

        /// <summary>
        /// Shared by the Download and Update buttons. It raises WillUpdateModel on the main thread
        /// just before pushing the download popup.
        /// </summary>
        private void UpdateFreeViewerModel()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                WillUpdateModel?.Invoke(this, EventArgs.Empty);

                var page = new ActivityPopupPage(new ModelDownloadViewModel(Selection), true);
                page.Closed += ModelDownload_Closed;
                page.Succeeded += ModelDownload_Succeeded;

                Page.Navigation.PushPopupAsyncFixed(page, true);
            });
        }

        /// <summary>
        /// Detaches both handlers so neither runs again for this page, then pops every popup, not
        /// just this one.
        /// </summary>
        private void CloseModelDownload(ActivityPopupPage page)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                page.Closed -= ModelDownload_Closed;
                page.Succeeded -= ModelDownload_Succeeded;
                Page.Navigation.PopAllPopupAsyncFixed(true);
            });
        }

        private void ModelDownload_Closed(object sender, ActivityPopupViewModelBase.ClosedEvent args)
        {
            // Closing before success asks the loader to abort loading for this building before the
            // popup is removed.
            Loader.RequestAbort(this.Selection.BuildingBaseID);
            CloseModelDownload(sender as ActivityPopupPage);
            // CloseModelDownload only queues the popup removal on the main thread, so this event
            // can fire before the popups are gone.
            DownloadClosed?.Invoke(this, EventArgs.Empty);
        }

        private void ModelDownload_Succeeded(object sender, System.EventArgs e)
        {
            CloseModelDownload(sender as ActivityPopupPage);
            DownloadSucceeded?.Invoke(this, EventArgs.Empty);
        }
    }
}
