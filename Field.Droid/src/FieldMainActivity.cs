/*
 * Android launcher activity that starts the Xamarin.Forms app and passes incoming intents (links,
 * opened or shared files) to login handling and to the app-link URL. InCreate sets things up in a
 * fixed order: common init, layouts, connection limit, base creation, Forms init and the gesture
 * licence. It then handles the launch intent and loads App. Later intents go through the same
 * HandleIntent, and pause and resume are forwarded to the AR page and the login authenticator.
 */
using System.Net;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Common.Droid.DependencyServices;
using Common.Droid.Utilities;
using Common.Droid.Controls;
using Common.Views;
using Field.Models;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Net;

namespace Field.Droid
{
    [Activity(Label = "Constructypedia", Icon = "@drawable/AppIcon", Theme = "@style/MainTheme.Launcher",
            MainLauncher = true, LaunchMode = LaunchMode.SingleTask, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
            ScreenOrientation = ScreenOrientation.Portrait, HardwareAccelerated = true, WindowSoftInputMode = SoftInput.AdjustResize)]
    [IntentFilter(new[] { Intent.ActionMain, Intent.ActionEdit, Intent.ActionView, Intent.ActionDefault, Intent.ActionAppTip, Intent.ActionSend, Intent.ActionSendMultiple },
                  Categories = new[] { Intent.CategoryLauncher, Intent.CategoryDefault, Intent.CategoryOpenable },
                  DataHost = "*",
                  DataMimeType = "*/*")]
    public class FieldMainActivity : ExtentedFormsAppCompatActivity
    {
        // Runs activity creation itself, including base.OnCreate, after the toolbar and tab
        // layouts are assigned, because the Forms activity reads them during creation.
        protected void InCreate(Bundle bundle, string mrgestureskey, bool freebim)
        {
            Utils.CommonInit(this, bundle); // called earliest

            ToolbarResource = Resource.Layout.toolbar;
            TabLayoutResource = Resource.Layout.tabs;

            // Raises the per-host concurrent connection limit used by ServicePointManager-based
            // HTTP requests.
            ServicePointManager.DefaultConnectionLimit = 10;
            base.OnCreate(bundle);

            global::Xamarin.Forms.Forms.Init(this, bundle);

            MR.Gestures.Android.Settings.LicenseKey = mrgestureskey;

            // Sets App.AppLinkURL before LoadApplication, so the new App already holds a launch
            // link.
            HandleIntent(Intent);

            // freebim selects the AR measure product variant.
            LoadApplication(new App(freebim ? Product.Constructypedia_Field_ARMeasure : Product.Constructypedia_Field));
        }

        // With SingleTask launch mode, relaunching the running activity delivers the new intent
        // here.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            HandleIntent(intent);
        }

        protected override void OnPause()
        {
            base.OnPause();
            ARPageBase.OnSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
            ARPageBase.OnResume();
            LoginAuthenticator_Android.OnResume();
        }

        private void HandleIntent(Intent intent)
        {
            LoginAuthenticator_Android.HandleIntent(intent);

            App.AppLinkURL = ExtractAppLinkUrlFromIntent(intent);

            // Only a foreground app handles the link at once; otherwise only the stored URL
            // changes.
            if (Xamarin.Forms.Application.Current is App app && app.IsAppInForeground)
            {
                // handle app link when user is clicking on an app link while app is in foreground.
                app.AppLinkHandler(null);
            }
        }

        private static string ExtractAppLinkUrlFromIntent(Intent intent)
        {
            string url = intent.DataString;

            Android.Net.Uri uri = intent.ClipData?.GetItemAt(0)?.Uri;
            // ClipData's first item is used only when DataString is null or empty.
            if (string.IsNullOrEmpty(url) && uri != null)
            {
                // Need to save file from uri (content://) and pass this to app link instead
                url = Utils.CopyFileFromUri(uri);
            }
            // Null when neither source supplied a value.
            return url;
        }
    }
}
