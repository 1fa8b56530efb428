/*
 * Shows a timestamp string in a chat list cell. The bindable Timestamp value is pushed into
 * timestampLabel from OnPropertyChanged whenever it changes.
 */
using System.Diagnostics.CodeAnalysis;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Controls.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class ChatTimeStampCell : ViewCell
    {
        public static readonly BindableProperty TimeStampProperty = BindableProperty.Create("Timestamp", typeof(string), typeof(ChatTimeStampCell), default(string), BindingMode.OneWay);

        public string Timestamp
        {
            get { return (string)GetValue(TimeStampProperty); }
            set { SetValue(TimeStampProperty, value); }
        }

        public ChatTimeStampCell()
        {
            InitializeComponent();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // This matches the registered name "Timestamp", not the field name TimeStampProperty;
            // renaming one without the other stops the label from updating.
            if (propertyName == nameof(Timestamp))
            {
                timestampLabel.Text = Timestamp;
            }
        }
    }
}
