/*
 * Shows one status string in a chat list cell. StatusText is a one-way bindable property, and each
 * change arrives in OnPropertyChanged, which copies the value into the StatusLabel declared in
 * XAML.
 */
using System.Diagnostics.CodeAnalysis;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Controls.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class ChatActivityStatusCell : ViewCell
    {
        public static readonly BindableProperty StatusTextProperty = BindableProperty.Create("StatusText", typeof(string), typeof(ChatActivityStatusCell), default(string), BindingMode.OneWay);

        public string StatusText
        {
            get => (string)GetValue(StatusTextProperty);
            set => SetValue(StatusTextProperty, value);
        }

        public ChatActivityStatusCell()
        {
            InitializeComponent();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // The name checked here is the one registered in StatusTextProperty, so the two must
            // stay equal or the label stops updating.
            if (propertyName == nameof(StatusText))
            {
                StatusLabel.Text = StatusText;
            }
        }
    }
}
