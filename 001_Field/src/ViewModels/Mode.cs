using Field.Views;
using CalbedexFM.CalbedexBIM;
using Field.Objects;
using Field.Services;
using Field.Services.Events;
using Field.Services.Repositories;

namespace Field.ViewModels
{
    /// <summary>
    /// Values are explicit from zero, so the default is ViewRegistrations.
    /// </summary>
    public enum Mode
    {
        ViewRegistrations = 0,
        ViewLocation = 1,
        SelectLocation = 2,
        FreeBim = 3,
        ScreenCapture = 4
    };

}
