/*
 * Adds nothing to its base navigation page; folder search pages are pushed modally inside it.
 */
using Common.Controls;
using Field.Service;
using Xamarin.Forms;

namespace Field.ModuleFileStore.Views
{
    public class FileSearchNavigationPage : ExtendedNavigationPage
    {
        public FileSearchNavigationPage(Page root) : base(root)
        {
        }
    }
}
