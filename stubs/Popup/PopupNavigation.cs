// Stand-in for the Rg.Plugins.Popup package (not served here): the one popup stack of the app.

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();
    }
}
