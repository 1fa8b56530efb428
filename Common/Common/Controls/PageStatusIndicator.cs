/*
 * Covers a page with one of two states. While loading it shows a running spinner. When there is
 * nothing to show it shows a title, a detail and an optional action button. Each bindable
 * property's change callback calls Update, which works out every child's text and visibility from
 * the current values, so the order in which properties are set does not matter. When both states
 * are requested, the loading state suppresses the text state. A multi-trigger hides the whole
 * control when neither state is on, and BindToViewModelStatus wires all inputs to a view model at
 * once.
 */
using System.Windows.Input;
using Common.ViewModels;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// Covers a page's content while it loads (a spinner) or when there is nothing to show (a
    /// title, a detail and an optional button, e.g. "Try again"). It hides itself when it shows
    /// neither, unless IsVisible is set on it directly.
    /// </summary>
    public class PageStatusIndicator : ContentView
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(PageStatusIndicator), null, propertyChanged: OnChanged);

        public static readonly BindableProperty DetailProperty =
            BindableProperty.Create(nameof(Detail), typeof(string), typeof(PageStatusIndicator), null, propertyChanged: OnChanged);

        public static readonly BindableProperty ShowTextProperty =
            BindableProperty.Create(nameof(ShowText), typeof(bool), typeof(PageStatusIndicator), false, propertyChanged: OnChanged);

        public static readonly BindableProperty ShowActivityIndicatorProperty =
            BindableProperty.Create(nameof(ShowActivityIndicator), typeof(bool), typeof(PageStatusIndicator), false, propertyChanged: OnChanged);

        public static readonly BindableProperty ButtonVisibleProperty =
            BindableProperty.Create(nameof(ButtonVisible), typeof(bool), typeof(PageStatusIndicator), false, propertyChanged: OnChanged);

        public static readonly BindableProperty ButtonTitleProperty =
            BindableProperty.Create(nameof(ButtonTitle), typeof(string), typeof(PageStatusIndicator), null, propertyChanged: OnChanged);

        public static readonly BindableProperty ButtonCommandProperty =
            BindableProperty.Create(nameof(ButtonCommand), typeof(ICommand), typeof(PageStatusIndicator), null, propertyChanged: OnChanged);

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

        public bool ShowText
        {
            get => (bool)GetValue(ShowTextProperty);
            set => SetValue(ShowTextProperty, value);
        }

        public bool ShowActivityIndicator
        {
            get => (bool)GetValue(ShowActivityIndicatorProperty);
            set => SetValue(ShowActivityIndicatorProperty, value);
        }

        public bool ButtonVisible
        {
            get => (bool)GetValue(ButtonVisibleProperty);
            set => SetValue(ButtonVisibleProperty, value);
        }

        public string ButtonTitle
        {
            get => (string)GetValue(ButtonTitleProperty);
            set => SetValue(ButtonTitleProperty, value);
        }

        public ICommand ButtonCommand
        {
            get => (ICommand)GetValue(ButtonCommandProperty);
            set => SetValue(ButtonCommandProperty, value);
        }

        /// <summary>
        /// Assigned only in the constructor, and Update treats a null Spinner as a call made before
        /// these views exist.
        /// </summary>
        readonly ActivityIndicator Spinner;
        readonly Label TitleLabel;
        readonly Label DetailLabel;
        readonly Button ActionButton;

        public PageStatusIndicator()
        {
            Spinner = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center };
            TitleLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Gray, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
            DetailLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Gray, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
            ActionButton = new Button { HorizontalOptions = LayoutOptions.Center, BackgroundColor = Color.Transparent };
            // The child order fixes the stacking: the spinner sits above the title, detail and
            // button, and all are centred vertically.
            Content = new StackLayout
            {
                Padding = new Thickness(30),
                Spacing = 10,
                VerticalOptions = LayoutOptions.Center,
                Children = { Spinner, TitleLabel, DetailLabel, ActionButton }
            };

            // A style-level value: an IsVisible set or bound on the control itself wins.
            var hide = new MultiTrigger(typeof(PageStatusIndicator));
            // Both conditions must hold, so the control hides only when neither the text nor the
            // spinner is requested.
            hide.Conditions.Add(new PropertyCondition { Property = ShowTextProperty, Value = false });
            hide.Conditions.Add(new PropertyCondition { Property = ShowActivityIndicatorProperty, Value = false });
            hide.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
            Triggers.Add(hide);

            // Property callbacks do not run for default values, so this call applies the defaults
            // once: the spinner starts stopped and hidden, and the button gets its caption.
            Update();
        }

        /// <summary>
        /// Follows the binding context's status, a ViewModelBase's: the spinner while it loads, its
        /// no-data text and detail, and its refresh button.
        /// </summary>
        public void BindToViewModelStatus()
        {
            // The paths are resolved against whatever BindingContext is set, now or later, and
            // each call replaces any binding already on that property.
            this.SetBinding(ShowActivityIndicatorProperty, nameof(ViewModelBase.ShowActivityIndicator));
            this.SetBinding(ShowTextProperty, nameof(ViewModelBase.ShowNoData));
            this.SetBinding(TitleProperty, nameof(ViewModelBase.NoDataText));
            this.SetBinding(DetailProperty, nameof(ViewModelBase.NoDataDetail));
            this.SetBinding(ButtonCommandProperty, nameof(ViewModelBase.RefreshCommand));
            this.SetBinding(ButtonVisibleProperty, nameof(ViewModelBase.ShowRefreshButton));
        }

        static void OnChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((PageStatusIndicator)bindable).Update();
        }

        void Update()
        {
            // Property callbacks can run before the child views are assigned, and those calls
            // return early.
            if (Spinner == null)
                return;

            // Running and visible are tied together, so a hidden spinner never animates.
            Spinner.IsVisible = Spinner.IsRunning = ShowActivityIndicator;
            // The spinner wins: with ShowText and ShowActivityIndicator both true, only the
            // spinner shows.
            var showText = ShowText && !ShowActivityIndicator;
            TitleLabel.Text = Title;
            // A blank Title hides its label even in the text state, and Detail below follows the
            // same rule.
            TitleLabel.IsVisible = showText && !string.IsNullOrWhiteSpace(Title);
            DetailLabel.Text = Detail;
            DetailLabel.IsVisible = showText && !string.IsNullOrWhiteSpace(Detail);
            // A null ButtonTitle falls back to the localized "Try again", while an empty string is
            // kept as given.
            ActionButton.Text = ButtonTitle ?? Common.Utilities.L.T("Try again");
            ActionButton.Command = ButtonCommand;
            // The button needs the text state, ButtonVisible and a non-null command, and any one
            // missing hides it.
            ActionButton.IsVisible = showText && ButtonVisible && ButtonCommand != null;
        }
    }
}
