using Field.Objects;
using Field.Services;
using Field.Services.Repositories;
using Xamarin.Forms;

namespace Field.Views
{
    /// <summary>
    /// Single is the implicit zero and therefore the default selection mode.
    /// </summary>
    public enum TreeSelectionMode
    {
        Single,
        SingleLeaf,
        MultiLeaf,
    }

}
