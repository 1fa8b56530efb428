/*
 * Three element kinds, implicitly numbered 0 to 2, with Room as the default value.
 */
namespace Field.Views.Popups
{
    public enum ElementInfoType
    {
        Room,
        Element3D,
        Drawing
    }
}
