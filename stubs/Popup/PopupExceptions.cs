// Stand-in for the Rg.Plugins.Popup package (not served here): what the popup stack throws when it
// is used wrongly.
using System;

namespace Rg.Plugins.Popup.Exceptions
{
    /// <summary>
    /// Popping from an empty popup stack.
    /// </summary>
    public class RGPopupStackInvalidException : Exception
    {
        public RGPopupStackInvalidException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Pushing a popup that is already shown, or removing one that is not.
    /// </summary>
    public class RGPageInvalidException : Exception
    {
        public RGPageInvalidException(string message) : base(message)
        {
        }
    }
}
