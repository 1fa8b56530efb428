/*
 * Pairs a registration mode with a display label, held in public mutable fields.
 */
using Field.Models;
using Xamarin.Forms;

namespace Field.Utilities
{
    public class RegistrationModeItem
    {
        public RegistrationMode Mode;
        public string Label;

        /// <summary>
        /// Stores both arguments unchecked, so a null label is kept.
        /// </summary>
        public RegistrationModeItem(RegistrationMode mode, string label)
        {
            this.Mode = mode;
            this.Label = label;
        }
    }
}
