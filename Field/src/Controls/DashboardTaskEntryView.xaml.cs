/*
 * Displays one dashboard task row. Five bindable properties feed two labels, a modified label, a
 * tinted circle image and a right-side content slot, and gestures on the row are re-raised as two
 * public events. Values reach the visuals only through the OnPropertyChanged override, which
 * copies each changed property onto its XAML-named element. A press tints the root view with the
 * list selection color, and release sets it back to white. A tap or a more-button click is passed
 * on to subscribers with the original sender and arguments.
 */
using System;
using System.Runtime.CompilerServices;
using Common.Extensions;
using Common.Utilities;
using MR.Gestures;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace Field.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardTaskEntryView : Xamarin.Forms.ContentView
    {
        /// <summary>
        /// Each property defaults to null, or to the default Color for TaskColor, and is one-way.
        /// The visuals are updated by the switch in OnPropertyChanged, not by XAML bindings.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(DashboardEntryView), null, BindingMode.OneWay);
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(DashboardEntryView), null, BindingMode.OneWay);
        public static readonly BindableProperty TaskColorProperty = BindableProperty.Create(nameof(TaskColor), typeof(Color), typeof(DashboardEntryView), default(Color), BindingMode.OneWay);
        public static readonly BindableProperty RightAccessoryViewProperty = BindableProperty.Create(nameof(RightAccessoryView), typeof(View), typeof(DashboardEntryView), null, BindingMode.OneWay);
        public static readonly BindableProperty ModifiedStringProperty = BindableProperty.Create(nameof(ModifiedString), typeof(string), typeof(DashboardEntryView), null, BindingMode.OneWay);


        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Detail
        {
            get => (string)GetValue(DetailProperty);
            set => SetValue(DetailProperty, value);
        }

        public Color TaskColor
        {
            get => (Color)GetValue(TaskColorProperty);
            set => SetValue(TaskColorProperty, value);
        }
        
        public View RightAccessoryView
        {
            get => (View) GetValue(RightAccessoryViewProperty);
            set => SetValue(RightAccessoryViewProperty, value);
        }

        public string ModifiedString
        {
            get => (string)GetValue(ModifiedStringProperty);
            set => SetValue(ModifiedStringProperty, value);
        }

        public event EventHandler DashboardEntryTapped;

        public event EventHandler MoreButtonTapped;

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // The case labels must match the property names exactly, and changes to any other
            // property fall through untouched. SetValue raises a change only when the value
            // differs, so a property left at its default never reaches its element, which keeps
            // whatever the XAML gave it.
            switch (propertyName)
            {
                case "Title":
                    TitleLabel.Text = Title;
                    break;
                case "Detail":
                    DetailLabel.Text = Detail;
                    break;
                case "RightAccessoryView":
                    RightContentContainer.Content = RightAccessoryView;
                    break;
                case "TaskColor":
                    TaskCircleImage.SetTintColor(TaskColor);
                    break;
                case "ModifiedString":
                    ModifiedLabel.Text = ModifiedString;
                    break;
            }
        }

        public DashboardTaskEntryView()
        {
            // Builds the named elements used by OnPropertyChanged and the handlers below.
            InitializeComponent();
        }

        void MainEntryView_OnDown(object sender, DownUpEventArgs e)
        {
            // Down and Up together make a press highlight. Up always restores white, whatever
            // color the root started with.
            RootEntryView.BackgroundColor = CalbedexUtil.ListSelectionBackgroundColor;
        }

        void MainEntryView_OnUp(object sender, DownUpEventArgs e)
        {
            RootEntryView.BackgroundColor = Color.White;
        }

        void MainEntryView_OnTapped(object sender, TapEventArgs e)
        {
            // Subscribers get the sender from the gesture handler, which need not be this control,
            // and the TapEventArgs typed as plain EventArgs.
            DashboardEntryTapped?.Invoke(sender, e);
        }

        void TaskMoreButton_OnClicked(object sender, EventArgs e)
        {
            MoreButtonTapped?.Invoke(sender, e);
        }
    }
}
