using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Common.Models;
using Common.Utilities;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Views;
using Field.Models;
using Field.Views.Popups;
using static CalbedexShared.RPC.BaseClient;
using Field.Caching;
using Microsoft.AppCenter.Crashes;
using Common.Converters;

namespace Field.Utilities
{
    public static class FieldUtilities
    {
        public enum PhotoFormActionType
        {
            AnnotateDrawing,
            ChooseFromFileStore
        }

        public static string GetHelpVideosURL()
        {
            switch (ProductSettings.Product)
            {
                case Product.Field:
                    return L.T("url:helpvideos");
                case Product.FreeBim:
                    return L.T("url:freebimsupport");
                default:
                    return null;
            }
        }

        public const Single MinFloatValue = -2.1474836E+09F;
        public const Single MaxFloatValue = +2.1474836E+09F;

        //Version of realm database. Everytime a property is changed in a RealmObject this should be incremented.
        public static ulong RealmVersion = 4;

        // Color used to highlight logged hours and daily and weekly limits AND show unsent registrations.
        public static uint UnsentColor = 0x0055D4;

        //Checklist status colors
        public static uint CompletedChecklistColor = 0x24A05B;
        public static Color CompletedChecklistUIColor = ColorConverter.UIntToColor(CompletedChecklistColor);
        public static uint StartedChecklistColor = 0xEF8235;
        public static Color StartedChecklistUIColor = ColorConverter.UIntToColor(StartedChecklistColor);
        public static uint MultipleLinkedChecklistColor = 0xE83438;
        //Draft
        public static uint DraftColor = 0xCCCCCC;
        public static Color DraftUIColor = ColorConverter.UIntToColor(DraftColor);

        public static uint CaptureSignColor = 0x24A05B;

        public static double FakeNavigationBarHeight = CalbedexUtil.OnPlatform(44, 60, 50);

        public static double SegmentedControlHeaderWidth
        {
            get
            {
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    return SegmentedControlHeaderMaxWidth;
                }

                double horizontalPadding = SegmentedControlHeaderSidePadding * 2;
                Size deviceSize = DependencyServiceFactory.AppUtils.GetDeviceDimensions();
                return Math.Min(deviceSize.Width, deviceSize.Height) - horizontalPadding;
            }
        }

        const int SegmentedControlHeaderMaxWidth = 350;

        public static double SegmentedControlHeaderSidePadding => CalbedexUtil.OnPlatform(8, 14, 10);

        public static Thickness SegmentedControlHeaderPadding =>
            new Thickness(0, 0, 0, SegmentedControlHeaderSidePadding / 2);

        public static string GetListLabel<T>(this List<T> list, Func<T, string> label, bool? all = null)
        {
            if (all == null)
            {
                if (list == null)
                {
                    return L.T("All");
                }

                if (!list.Any())
                {
                    return L.T("None");
                }
            }
            else
            {
                if (all.Value)
                {
                    return L.T("All");
                }

                if (list == null || !list.Any())
                {
                    return L.T("None");
                }
            }

            return string.Join(", ", list.Select(label));
        }

        public static bool ShowPhoneRequired
        {
            get
            {
                bool hasUserPhoneNo = !String.IsNullOrWhiteSpace(Common.Models.UserData.PhoneNumber);
                if (hasUserPhoneNo)
                {
                    return false;
                }

                ProjectConfigurationCache configurationPacket = ProjectCache.Instance.ProjectConfiguration;
                return configurationPacket?.Project?.PhoneRequired == true;
            }
        }

        public static void ReportException(Exception e, string message)
        {
            ReportException(e, (string.Empty, message));
        }

        public static void ReportException(Exception e, params (string Key, string Value)[] additionalInfo)
        {
            try
            {
                if (e is NetworkException || e is ProtocolException || e is ServerException)
                {
                    // We don't want to report these errors
                    return;
                }
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties.Add("Additional info", "Go to 'Attachments' for additional info...");

                Crashes.TrackError(e, properties, CrashReporting.GetErrorAttachments(additionalInfo));
            }
            catch
            {
            }
        }

        public static string GetAppStoreURL(Product product)
        {
            switch (product)
            {
                case Product.Field:
                    switch (Device.RuntimePlatform)
                    {
                        case Device.Android:
                            return "https://play.google.com/store/apps/details?id=<FIELD_ANDROID_APP_ID>";
                        case Device.iOS:
                            return "itms-apps://itunes.apple.com/dk/app/fieldapp/id<FIELD_IOS_APP_ID>?mt=8&uo=4";
                        case Device.UWP:
                            return "http://www.vendor.example";
                    }
                    break;

                case Product.FreeBim:
                    switch (Device.RuntimePlatform)
                    {
                        case Device.Android:
                            return "https://play.google.com/store/apps/details?id=<FREEBIM_ANDROID_APP_ID>";
                        case Device.iOS:
                            return "itms-apps://itunes.apple.com/dk/app/fieldapp/id<FREEBIM_IOS_APP_ID>?mt=8&uo=4";
                        case Device.UWP:
                            return "http://www.vendor.example";
                    }
                    break;
            }

            throw new ArgumentOutOfRangeException("product");
        }


        public static string GetVersionURL => ProductSettings.Product == Product.Field
            ? "http://field.vendor.example/mobileversions.xml"
            : "http://field.vendor.example/mobileversionsfreebim.xml";


        public static DataTemplate GetTitleHeaderTemplate(string title)
        {
            var titleLabel = new Label
            {
                Text = title,
                TextColor = Color.FromHex("#9B9B9B"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
            };

            var titleContainer = new ContentView
            {
                Padding = new Thickness(10, 20, 10, CalbedexUtil.OnPlatform(20, 10, 20)),
                Content = titleLabel
            };

            return new DataTemplate(() => titleContainer);
        }

        public static bool CanShowSegmentedControl(this List<SegmentedControlOption> options)
        {
            var fontSize = Device.GetNamedSize(CalbedexUtil.OnPlatform(NamedSize.Micro, NamedSize.Small, NamedSize.Default), typeof(Label));
            var textArray = options.Select(x => string.IsNullOrEmpty(x.Icon) ? x.Text : "").ToArray();
            var measurementSize = DependencyServiceFactory.AppUtils.MeasureTextSize(string.Join(" ", textArray), fontSize, FontAttributes.None);
            var deviceSize = DependencyServiceFactory.AppUtils.GetDeviceDimensions();
            return CalbedexUtil.OnPlatform(28 + 26 * textArray.Length, 32 + 20 * textArray.Length, 28 + 16 * textArray.Length) + measurementSize.Width < deviceSize.Width;
        }

        public static void ShowHelpTextAndDocumentPage(Page senderPage, Field.Service.RemoteDescriptionFile descriptionFile, string description)
        {
            HelpTextPopupPage.HelpDocument helpDocument = descriptionFile != null ? new HelpTextPopupPage.HelpDocument(descriptionFile.FileName, descriptionFile.GetFileUrl()) : null;
            string helpText = description;
            if (helpDocument != null && string.IsNullOrWhiteSpace(helpText))
            {
                // If no text, but the asset is a PDF, jump straight to that.
                ShowHelpDocument();
                return;
            }

            var page = new HelpTextPopupPage(helpText, helpDocument, ShowHelpDocument);
            senderPage.Navigation.PushPopupAsyncFixed(page, true);

            void ShowHelpDocument()
            {
                var pdfViewer = PDFViewerPage.GetPage(helpDocument.FileUrl, helpDocument.FileName, true);
                senderPage.Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(pdfViewer), true, false);
            }
        }

        public static string ReplaceLocalhostInUrlWithIPOnlyOnDebug(string url)
        {
#if DEBUG
            return ChecklistExtensions.ReplaceLocalhostInUrlWithIP(url);
#else
            return url;
#endif
        }

        public static ActionSheetItem[] GetPhotoFormActions()
        {
            ActionSheetItem annotateDrawingAction = new ActionSheetItem(L.T("Annotate drawing"), Device.RuntimePlatform == Device.Android ? "DrawingSelected.png" : "Drawing.png", false, default(Color), false, PhotoFormActionType.AnnotateDrawing);
            ActionSheetItem chooseFromFileStoreAction = new ActionSheetItem(L.T("Choose from Box"), Device.RuntimePlatform == Device.Android ? "TabFileStoreSelected.png" : "TabFileStore.png", false, default(Color), true, PhotoFormActionType.ChooseFromFileStore);

            return new ActionSheetItem[] { annotateDrawingAction, chooseFromFileStoreAction };
        }

        public static bool IsFileStoreFile(this DocumentFile d)
        {
            return d.Data is int;
        }
    }
}
