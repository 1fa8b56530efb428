/*
 * Single, SingleLeaf and MultiLeaf take implicit values 0, 1 and 2, so Single is the default.
 */
using Field.Services;
using Xamarin.Forms;

namespace Field.Views
{
    public enum TreeSelectionMode
    {
        Single,
        SingleLeaf,
        MultiLeaf,
    }

}
