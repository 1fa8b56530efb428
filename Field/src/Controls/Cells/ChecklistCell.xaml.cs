using System;
using Xamarin.Forms;

namespace Field.Controls.Cells
{
    /// <summary>
    /// A checklist row: its title and detail, with a more button that hands the row's item to
    /// MoreButtonClicked.
    /// </summary>
    public partial class ChecklistCell : ViewCell
    {
        public event EventHandler<object> MoreButtonClicked;

        public ChecklistCell()
        {
            InitializeComponent();
        }

        private void More_Clicked(object sender, EventArgs e)
        {
            MoreButtonClicked?.Invoke(this, BindingContext);
        }
    }
}
