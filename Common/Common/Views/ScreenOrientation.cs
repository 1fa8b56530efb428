/*
 * Lists screen orientations; a default value is Unknown, which is 0.
 */
namespace Common.Views
{
    public enum ScreenOrientation
    {
        Unknown,
        Portrait,
        Landscape
    }
}
