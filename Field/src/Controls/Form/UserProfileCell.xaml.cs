/*
 * Cell showing a user's name, email and an optional badge, kept in step with a UserProfileEntry by
 * handling its ValueChanged event.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Field.Controls.Form.UserProfileEntry;

namespace Field.Controls.Form
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserProfileCell : MR.Gestures.ViewCell
	{
		public UserProfileCell (UserProfileEntry entry)
		{
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Cell.SetDefaultBackgroundColor(this, Color.White);

            InitializeComponent();
            entry.ValueChanged += Entry_ValueChanged;
            SetData(entry.Value);
        }

        private void Entry_ValueChanged(object sender, Data e)
        {
            SetData(e);
        }

        /// <summary>
        /// A null Data clears both labels and hides the badge, because ShowBadge compared with true
        /// is false when data is null.
        /// </summary>
        private void SetData(Data data)
        {
            NameLabel.Text = data?.Name;
            EmailLabel.Text = data?.Email;
            BadgeIcon.IsVisible = data?.ShowBadge == true;
        }
    }
}
