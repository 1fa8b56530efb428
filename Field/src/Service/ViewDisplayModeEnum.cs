/*
 * Two display modes with explicit values 0 and 1, so List is the default value.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Field.Service
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true)]
    public enum ViewDisplayModeEnum
    {
        List = 0,
        Chart = 1,
    }
}
