/*
 * Shows a PDF that a PDFViewerViewModel fetches. The first OnAppearing calls Update, and the view
 * model later raises FileChanged. ShowFile then runs on the main thread, loads the local file into
 * the Syncfusion viewer and shows its page count. In download-only mode the file isn't loaded, and
 * the page only reports it as downloaded; either way an Open file button hands the local path to
 * the system launcher. DisposePage detaches from the view model and unloads the viewer.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Common.Controls;
using Common.Extensions;
using Common.Utilities;
using Common.ViewModels;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Common.Views
{
    /// <summary>
    /// Shows a PDF document, found by a PDFViewerViewModel when the page first appears. A page
    /// for downloading only offers to open the file instead of showing it. A modal page has a
    /// close button.
    /// </summary>
    public class PDFViewerPage : ExtendedContentPage
    {
        private readonly PDFViewerViewModel viewModel;
        private readonly bool downloadOnly;
        private readonly SfPdfViewer viewer;
        private readonly Label pages;
        private readonly Button open;
        /// <summary>
        /// Set on the first appearance, so returning to the page doesn't fetch the document again.
        /// </summary>
        private bool updated;

        /// <summary>
        /// Public construction always gets the viewing mode; download-only is reachable only
        /// through the second GetPage.
        /// </summary>
        public PDFViewerPage(PDFViewerViewModel viewModel, bool modal, params ExtendedToolbarItem[] toolbarItems) : this(viewModel, modal, false, toolbarItems)
        {
        }

        private PDFViewerPage(PDFViewerViewModel viewModel, bool modal, bool downloadOnly, ExtendedToolbarItem[] toolbarItems)
        {
            this.viewModel = viewModel;
            this.downloadOnly = downloadOnly;
            SetViewModel(viewModel);
            // The subscription is undone in DisposePage; without that, the view model would keep a
            // reference to this page.
            viewModel.FileChanged += ViewModel_FileChanged;

            if (modal)
            {
                // Modal pages get a close button that pops the modal stack.
                ToolbarItems.Add(ToolbarExtensions.CreateCloseButton(new ClickCommand(() => Navigation.PopModalAsyncFixed()), true));
            }

            // A null item array adds nothing.
            foreach (var item in toolbarItems ?? new ExtendedToolbarItem[0])
            {
                ToolbarItems.Add(item);
            }

            var name = new Label { Text = viewModel.FileName, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
            pages = new Label { HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Gray, IsVisible = false };
            open = new Button { Text = L.T("Open file"), IsVisible = false, Command = new ClickCommand(OpenFile) };
            var suggestion = new Label
            {
                Text = L.T("Make the file available offline to open it without a connection."),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Gray,
                HorizontalTextAlignment = TextAlignment.Center
            };
            suggestion.SetBinding(IsVisibleProperty, nameof(PDFViewerViewModel.ShowOfflineDownloadSuggestion));
            viewer = new SfPdfViewer { VerticalOptions = LayoutOptions.FillAndExpand, IsVisible = false };

            var status = new PageStatusIndicator { VerticalOptions = LayoutOptions.FillAndExpand };
            status.SetBinding(PageStatusIndicator.ShowActivityIndicatorProperty, nameof(PDFViewerViewModel.ShowActivityIndicator));
            status.SetBinding(PageStatusIndicator.ShowTextProperty, nameof(PDFViewerViewModel.ShowNoData));
            status.SetBinding(PageStatusIndicator.TitleProperty, nameof(PDFViewerViewModel.NoDataText));
            status.SetBinding(PageStatusIndicator.DetailProperty, nameof(PDFViewerViewModel.NoDataDetail));
            // The status indicator's button calls Update again.
            status.ButtonCommand = new ClickCommand(viewModel.Update);
            status.ButtonVisible = true;

            Content = new StackLayout
            {
                Padding = new Thickness(0, 10),
                Children = { name, pages, open, suggestion, status, viewer }
            };
        }

        /// <summary>
        /// A viewer of the document at the URL (or local file).
        /// </summary>
        public static Page GetPage(string url, string fileName, bool modal = false)
        {
            return new PDFViewerPage(new PDFViewerViewModel(url, fileName), modal);
        }

        /// <summary>
        /// A viewer of the document whose URL getUrl gives, such as a report being made.
        /// </summary>
        public static Page GetPage(Func<Task<string>> getUrl, string title, bool modal = false, bool downloadOnly = false)
        {
            return new PDFViewerPage(new PDFViewerViewModel(getUrl, title), modal, downloadOnly, null);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!updated)
            {
                updated = true;
                viewModel.Update();
            }
        }

        public override void DisposePage()
        {
            viewModel.FileChanged -= ViewModel_FileChanged;
            viewer.Unload();
            base.DisposePage();
        }

        private void ViewModel_FileChanged(object sender, EventArgs e)
        {
            // FileChanged may arrive off the main thread, so the views are touched only through a
            // main-thread call.
            Device.BeginInvokeOnMainThread(ShowFile);
        }

        private void ShowFile()
        {
            var path = viewModel.FilePath;
            // A null path means no file is ready yet, and nothing changes.
            if (path == null)
            {
                return;
            }

            open.IsVisible = true;
            if (downloadOnly)
            {
                pages.Text = L.T("Downloaded");
                pages.IsVisible = true;
                return;
            }

            try
            {
                // The stream is disposed as soon as LoadDocument returns.
                using (var stream = File.OpenRead(path))
                {
                    viewer.LoadDocument(stream);
                }

                pages.Text = string.Format(L.T("{0} pages"), viewer.PageCount);
                pages.IsVisible = true;
                viewer.IsVisible = true;
            }
            catch (Exception e)
            {
                // A failed load is reported and shown as text; the viewer stays hidden, but Open
                // file is still offered.
                pages.Text = L.T("The file could not be shown.");
                pages.IsVisible = true;
                CalbedexUtil.ReportError(e);
            }
        }

        private async void OpenFile()
        {
            if (viewModel.FilePath != null)
            {
                // Builds a file URI from the absolute path so the system launcher can open it.
                await Launcher.OpenAsync(new Uri(Path.GetFullPath(viewModel.FilePath)));
            }
        }
    }
}
