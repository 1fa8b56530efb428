/*
 * Cell for a list of activities that shows a stage number, a title and a status colour. Each value
 * is a bindable property, so it can be bound from outside or set in code. When any of them
 * changes, OnPropertyChanged copies the new value into the matching label or frame, so the visuals
 * follow the properties without bindings inside the template.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Controls.Cells
{
    public partial class ActivitiesOverviewCell : ViewCell
    {
        public static readonly BindableProperty StageNumberProperty = BindableProperty.Create(nameof(StageNumber), typeof(int), typeof(ActivitiesOverviewCell), null);
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ActivitiesOverviewCell), default(string));
        public static readonly BindableProperty StatusColourProperty = BindableProperty.Create(nameof(StatusColour), typeof(Color), typeof(ActivitiesOverviewCell), Color.White);

        public int StageNumber
        {
            get => (int)GetValue(StageNumberProperty);
            set => SetValue(StageNumberProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public Color StatusColour
        {
            get => (Color)GetValue(StatusColourProperty);
            set => SetValue(StatusColourProperty, value);
        }

        public ActivitiesOverviewCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindable properties report changes under their registered names, which equal nameof of
        /// the CLR properties, so the switch matches them; any other name is handled by the base
        /// call alone. For example, setting StageNumber to 3 makes the label read "Stage: 3".
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(StageNumber):
                    StageNumberLabel.Text = $"Stage: {StageNumber.ToString()}";
                    break;
                case nameof(Title):
                    TitleLabel.Text = Title;
                    break;
                case nameof(StatusColour):
                    StatusColorFrame.BackgroundColor = StatusColour;
                    break;
            }
        }
    }
}
