using System;
using System.Threading.Tasks;
using Common.Controls;
using Common.DependencyServices;
using Common.Utilities;
using Xamarin.Forms;

namespace Common.Views
{
    /// <summary>
    /// Scans a QR code and hands what it says to the parser given; a code the parser knows raises
    /// QRScanned with the parser's result. The scanner here is the code typed into the code field.
    /// The close button raises Closed; the caller takes the page away.
    /// </summary>
    public class ScanQRPage : ExtendedContentPage
    {
        private readonly Func<string, object> parseQR;
        private readonly Entry code;
        private readonly Label message;

        /// <summary>
        /// Raised with the parsed code.
        /// </summary>
        public event EventHandler<object> QRScanned;

        /// <summary>
        /// Raised when the user closes the scanner.
        /// </summary>
        public event EventHandler Closed;

        public ScanQRPage(Func<string, object> parseQR)
        {
            this.parseQR = parseQR;
            Title = L.T("Scan QR code");
            ToolbarItems.Add(new ExtendedToolbarItem { Text = L.T("Close"), Priority = -1, Order = ToolbarItemOrder.Primary, Command = new ClickCommand(() => Closed?.Invoke(this, EventArgs.Empty)) });

            code = new Entry { Placeholder = L.T("QR code"), AutomationId = "QRCode", Keyboard = Keyboard.Url };
            code.Completed += (sender, e) => Scan();
            message = new Label { TextColor = Color.Gray, HorizontalTextAlignment = TextAlignment.Center, IsVisible = false };
            Content = new StackLayout
            {
                Padding = new Thickness(20),
                Spacing = 15,
                Children =
                {
                    new Label { Text = L.T("Point the camera at a QR code."), HorizontalTextAlignment = TextAlignment.Center },
                    code,
                    new Button { Text = L.T("Scan"), Command = new ClickCommand(Scan) },
                    message
                }
            };
        }

        /// <summary>
        /// Whether the camera may be used; asks the user when needed, and says so when refused.
        /// </summary>
        public static async Task<bool> HasCameraPermission()
        {
            if (await PermissionUtil.RequestPermission(Permission.Camera))
            {
                return true;
            }

            PermissionUtil.ShowPermissionDeniedAlert(Permission.Camera);
            return false;
        }

        protected override bool OnBackButtonPressed()
        {
            Closed?.Invoke(this, EventArgs.Empty);
            return true;
        }

        private void Scan()
        {
            var text = code.Text?.Trim();
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            object result = null;
            try
            {
                result = parseQR?.Invoke(text);
            }
            catch (Exception e)
            {
                CalbedexUtil.ReportError(e);
            }

            if (result == null)
            {
                message.Text = L.T("This QR code is not recognized.");
                message.IsVisible = true;
                return;
            }

            message.IsVisible = false;
            QRScanned?.Invoke(this, result);
        }
    }
}
