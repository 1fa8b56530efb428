/*
 * Displays a single safety tip: the constructor loads the XAML layout, then puts the given text
 * into its label.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivitySafetyTip : ContentView
    {
        public ActivitySafetyTip(string safetyTip)
        {
            InitializeComponent();
            SafetyTipLabel.Text = safetyTip;
        }
    }
}
