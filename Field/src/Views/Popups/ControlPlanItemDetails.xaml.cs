/*
 * Shows one control plan item read-only: it looks up the item and its plan, type and group in the
 * project cache by ID, adds a plan title and a type/group subtitle, then appends a captioned block
 * for each text field in a fixed order.
 */
using Common.Controls;
using Common.Utilities;
using Field.Caching;
using Field.Utilities;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ControlPlanItemDetails : PopupPage
    {
        public ControlPlanItemDetails(int controlPlanItemID)
        {
            // Must run first, because MainStack comes from the XAML and is filled below.
            InitializeComponent();

            // None of the four results is null-checked before use, so the ID has to resolve in the
            // cached configuration.
            var (controlPlan, controlPlanType, controlPlanGroup, controlPlanItem) = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanInformationFromItem(controlPlanItemID);

            MainStack.Children.Add(new Label
            {
                Text = controlPlan.Name,
                TextColor = Color.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Margin = new Thickness(10, 10, 10, 0)
            });
            // The subtitle is the type and group names joined with " · ".
            MainStack.Children.Add(new Label
            {
                Text = CalbedexUtil.Join(" · ", controlPlanType.Name, controlPlanGroup.Name),
                TextColor = Color.DarkGray,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Margin = new Thickness(10, 0, 10, 0)
            });

            // The order of these calls is the order the fields appear on screen.
            AddItem(L.T("Subject"), controlPlanItem.GetSubjectWithNumber());
            AddItem(L.T("Method"), controlPlanItem.Method);
            AddItem(L.T("Extent"), controlPlanItem.Extent);
            AddItem(L.T("Time"), controlPlanItem.Time);
            AddItem(L.T("Acceptance criteria"), controlPlanItem.AcceptCriterion);
            AddItem(L.T("Documentation"), controlPlanItem.Documentation);
        }

        /// <summary>
        /// Each call appends two children to MainStack, the uppercase caption first and then the
        /// white box holding the value.
        /// </summary>
        private void AddItem(string title, string text)
        {
            var stack = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = 10
            };

            // Null, empty or whitespace text shows the translated "None" in light gray, so every
            // field keeps a visible row.
            var hasText = !string.IsNullOrWhiteSpace(text);
            stack.Children.Add(new Label
            {
                TextColor = hasText ? Color.Black : Color.LightGray,
                Text = hasText ? text : L.T("None")
            });

            MainStack.Children.Add(new Label
            {
                Text = title?.ToUpper(),
                TextColor = Color.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Margin = new Thickness(10, 20, 10, 0)
            });
            MainStack.Children.Add(stack);
        }
    }
}
