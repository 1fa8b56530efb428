/*
 * Five modes numbered 0 to 4 explicitly, with ViewRegistrations as the default value.
 */
using Field.Views;
using Field.Services;

namespace Field.ViewModels
{
    public enum Mode
    {
        ViewRegistrations = 0,
        ViewLocation = 1,
        SelectLocation = 2,
        FreeBim = 3,
        ScreenCapture = 4
    };

}
