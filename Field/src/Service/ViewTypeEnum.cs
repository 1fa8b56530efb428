/*
 * Explicit values 0, 1, 5 and 6, so Personal is the default and a cast such as 2 gives an unnamed
 * value.
 */
using System.Reflection;

namespace Field.Service
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public enum ViewTypeEnum
    {
        Personal = 0,
        Common = 1,
        Temporary = 5,
        Header = 6
    }
}
