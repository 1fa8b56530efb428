/*
 * Three colour levels rising from Green 1 to Red 3, with None as 0 and thus the default.
 */
namespace Field.Utilities
{
    public enum ColorRGY
    {   
        None = 0,
        Green = 1,
        Yellow = 2,
        Red = 3

    }
}
