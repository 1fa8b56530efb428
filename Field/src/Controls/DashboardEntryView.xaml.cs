/*
 * A reusable dashboard row whose bindable properties (title, detail text, left and right accessory
 * views, arrow visibility and a modified-text string) only store values, while OnPropertyChanged
 * copies each change into the matching named XAML element. Title and Detail changes both run
 * UpdateLabels, which derives the detail label's visibility, the title padding and the modified
 * label's alignment from whether Detail has text. A property never moved off its default raises no
 * change, so its element keeps its markup state. Taps on MainEntryView raise DashboardEntryTapped.
 */
using System;
using System.Runtime.CompilerServices;
using Common.Extensions;
using Common.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardEntryView : ContentView
    {
        /// <summary>
        /// Raised by the gesture wired in the constructor, with the tapped view as sender rather
        /// than this control.
        /// </summary>
        public event EventHandler DashboardEntryTapped;

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(DashboardEntryView), default(string), BindingMode.TwoWay);
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(DashboardEntryView), default(string), BindingMode.TwoWay);
        public string Detail
        {
            get { return (string)GetValue(DetailProperty); }
            set { SetValue(DetailProperty, value); }
        }

        public static readonly BindableProperty LeftAccessoryViewProperty = BindableProperty.Create(nameof(LeftAccessoryView), typeof(View), typeof(DashboardEntryView), default(View), BindingMode.TwoWay);
        public View LeftAccessoryView
        {
            get { return (View)GetValue(LeftAccessoryViewProperty); }
            set { SetValue(LeftAccessoryViewProperty, value); }
        }

        public static readonly BindableProperty RightAccessoryViewProperty = BindableProperty.Create(nameof(RightAccessoryView), typeof(View), typeof(DashboardEntryView), default(View), BindingMode.TwoWay);
        public View RightAccessoryView
        {
            get { return (View)GetValue(RightAccessoryViewProperty); }
            set { SetValue(RightAccessoryViewProperty, value); }
        }

        public static readonly BindableProperty HideNavigationArrowProperty = BindableProperty.Create(nameof(HideNavigationArrow), typeof(bool), typeof(DashboardEntryView), false, BindingMode.TwoWay);
        public bool HideNavigationArrow
        {
            get { return (bool)GetValue(HideNavigationArrowProperty); }
            set { SetValue(HideNavigationArrowProperty, value); }
        }

        public static readonly BindableProperty ModifiedStringProperty = BindableProperty.Create(nameof(ModifiedString), typeof(string), typeof(DashboardEntryView), default(string), BindingMode.TwoWay);
        public string ModifiedString
        {
            get { return (string)GetValue(ModifiedStringProperty); }
            set { SetValue(ModifiedStringProperty, value); }
        }

        /// <summary>
        /// The base call runs first so bound listeners see the change, then the switch routes the
        /// property name to the one element it drives; unrelated names fall through to default.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                case nameof(Title):
                    TitleLabel.Text = Title;
                    // Title also reruns the layout so padding and alignment get applied even when
                    // Detail was never set.
                    UpdateLabels();
                    break;
                case nameof(Detail):
                    UpdateLabels();
                    break;
                case nameof(LeftAccessoryView):
                    LeftContentContainer.Content = LeftAccessoryView;
                    break;
                case nameof(RightAccessoryView):
                    RightContentContainer.Content = RightAccessoryView;
                    break;
                case nameof(HideNavigationArrow):
                    // Inverted: true hides the arrow, and the default false leaves it as the
                    // markup sets it until the property changes.
                    DisclosureArrowImage.IsVisible = !HideNavigationArrow;
                    break;
                case nameof(ModifiedString):
                    ModifiedLabel.Text = ModifiedString;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Example: Detail null or "  " hides the label, gives the title 7 units of top and bottom
        /// padding and centres ModifiedLabel; Detail "Due" shows the label, removes the padding and
        /// pins ModifiedLabel to the top.
        /// </summary>
        void UpdateLabels()
        {
            DetailLabel.Text = Detail;
            DetailLabel.IsVisible = !string.IsNullOrWhiteSpace(Detail);
            TitleLabel.Padding = new Thickness(0, !DetailLabel.IsVisible ? 7 : 0);
            ModifiedLabel.VerticalOptions = DetailLabel.IsVisible ? LayoutOptions.Start : LayoutOptions.CenterAndExpand;
        }

        public DashboardEntryView()
        {
            InitializeComponent();
            // InitializeComponent must run first so MainEntryView exists before the gesture is
            // attached.
            MainEntryView.AddClickGesture(view =>
            {
                DashboardEntryTapped?.Invoke(view, EventArgs.Empty);
            }, backgroundColor: CalbedexUtil.ListSelectionBackgroundColor);
        }
    }
}
