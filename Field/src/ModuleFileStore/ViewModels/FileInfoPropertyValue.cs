/*
 * Holds one name/value row for the file information page, with an optional icon and busy flag; the
 * second constructor copies a service property's name and display value.
 */
using Xamarin.Forms;

namespace Field.ModuleFileStore.ViewModels
{
    public class FileInfoPropertyValue
    {
        public string Name;
        public string Value;
        public ImageSource ValueIcon;
        public bool IsBusy;

        public FileInfoPropertyValue()
        {
        }

        public FileInfoPropertyValue(Service.PropertyValue v, ImageSource valueIcon = null)
        {
            Name = v.Name;
            Value = v.DisplayValue;
            ValueIcon = valueIcon;
        }
    }
}
