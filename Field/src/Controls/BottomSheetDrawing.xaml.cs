/*
 * Shows a bottom sheet for a selected drawing location, with sections for registrations, rooms and
 * zones, and drawing links, and a row of action buttons. The constructor copies a configuration
 * into bindable properties, and OnPropertyChanged turns each change into a rebuild of the matching
 * views or button. When the sheet appears, it lays out and fades in the sections, then asks a web
 * service for linked-item counts and writes them into the room and zone rows. Outbox handlers
 * rebuild the registration list from queued or cached data. Taps on rows and buttons are raised to
 * the owner through ItemSelected and CreateRegistration.
 */
using Common;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Utilities;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Field.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Field.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BottomSheetDrawing: BottomSheet
    {
        /// <summary>
        /// All bindable properties default to two-way binding; changes to several of them are
        /// handled in OnPropertyChanged, which rebuilds the matching part of the UI.
        /// </summary>
        public static readonly BindableProperty RoomDetailIconProperty = BindableProperty.Create(nameof(RoomDetailIcon), typeof(string), typeof(BottomSheetDrawing), null, BindingMode.TwoWay);
        public static readonly BindableProperty PrimaryButtonTextProperty = BindableProperty.Create(nameof(PrimaryButtonText), typeof(string), typeof(BottomSheetDrawing), null, BindingMode.TwoWay);
        public static readonly BindableProperty PrimaryButtonDetailTextProperty = BindableProperty.Create(nameof(PrimaryButtonDetailText), typeof(string), typeof(BottomSheetDrawing), null, BindingMode.TwoWay);
        public static readonly BindableProperty RegistrationItemsProperty = BindableProperty.Create(nameof(RegistrationItems), typeof(List<DrawingCalloutItem>), typeof(BottomSheetDrawing), null, BindingMode.TwoWay);
        public static readonly BindableProperty ZoneAndRoomItemsProperty = BindableProperty.Create(nameof(ZoneAndRoomItems), typeof(List<DrawingCalloutItem>), typeof(BottomSheetDrawing), null, BindingMode.TwoWay);
        public static readonly BindableProperty DrawingLinkItemsProperty = BindableProperty.Create(nameof(DrawingLinkItems), typeof(List<DrawingLinkDrawingCalloutItem>), typeof(BottomSheetDrawing), null, BindingMode.TwoWay);
        public static readonly BindableProperty ShowPrimaryButtonProperty = BindableProperty.Create(nameof(ShowPrimaryButton), typeof(bool), typeof(BottomSheetDrawing), false, BindingMode.TwoWay);
        public static readonly BindableProperty PrimaryButtonIconProperty = BindableProperty.Create(nameof(PrimaryButtonIcon), typeof(string), typeof(BottomSheetDrawing), null, BindingMode.TwoWay);
        public static readonly BindableProperty PrimaryButtonCommandProperty = BindableProperty.Create(nameof(PrimaryButtonCommand), typeof(ICommand), typeof(BottomSheetDrawing), null, BindingMode.TwoWay);
        public static readonly BindableProperty SecondaryButtonsProperty = BindableProperty.Create(nameof(SecondaryButtons), typeof(List<DrawingCalloutButton>), typeof(BottomSheetDrawing), null, BindingMode.TwoWay);

        /// <summary>
        /// Accessors over the bindable properties, so every assignment goes through SetValue and
        /// raises OnPropertyChanged with the property name.
        /// </summary>
        public string RoomDetailIcon { get { return (string)GetValue(RoomDetailIconProperty); } set { SetValue(RoomDetailIconProperty, value); } }
        public string PrimaryButtonText { get { return (string)GetValue(PrimaryButtonTextProperty); } set { SetValue(PrimaryButtonTextProperty, value); } }
        public string PrimaryButtonDetailText { get { return (string)GetValue(PrimaryButtonDetailTextProperty); } set { SetValue(PrimaryButtonDetailTextProperty, value); } }
        public List<DrawingCalloutItem> RegistrationItems { get { return (List<DrawingCalloutItem>)GetValue(RegistrationItemsProperty); } set { SetValue(RegistrationItemsProperty, value); } }
        public List<DrawingCalloutItem> ZoneAndRoomItems { get { return (List<DrawingCalloutItem>)GetValue(ZoneAndRoomItemsProperty); } set { SetValue(ZoneAndRoomItemsProperty, value); } }
        public List<DrawingLinkDrawingCalloutItem> DrawingLinkItems { get { return (List<DrawingLinkDrawingCalloutItem>)GetValue(DrawingLinkItemsProperty); } set { SetValue(DrawingLinkItemsProperty, value); } }
        public bool ShowPrimaryButton { get { return (bool)GetValue(ShowPrimaryButtonProperty); } set { SetValue(ShowPrimaryButtonProperty, value); } }
        public string PrimaryButtonIcon { get { return (string)GetValue(PrimaryButtonIconProperty); } set { SetValue(PrimaryButtonIconProperty, value); } }
        public ICommand PrimaryButtonCommand { get { return (ICommand)GetValue(PrimaryButtonCommandProperty); } set { SetValue(PrimaryButtonCommandProperty, value); } }
        public List<DrawingCalloutButton> SecondaryButtons { get { return (List<DrawingCalloutButton>)GetValue(SecondaryButtonsProperty); } set { SetValue(SecondaryButtonsProperty, value); } }

        /// <summary>
        /// With no items the sheet opens only as tall as the button row plus padding, instead of
        /// the base opening height.
        /// </summary>
        public override double OpeningHeight => HasNoItems ? MinHeight : base.OpeningHeight;

        /// <summary>
        /// Same test as in TranslateToFirstStep: there are buttons if the primary button is shown
        /// or at least one secondary button exists.
        /// </summary>
        public bool HasButtons => ShowPrimaryButton || (SecondaryButtons?.Any() ?? false);
        public bool HasNoItems => TotalItemsCount == 0;
        /// <summary>
        /// Null-propagating sum: if any of the three lists is null the total is null, and
        /// HasNoItems is then false because null does not equal 0.
        /// </summary>
        public int? TotalItemsCount => RegistrationItems?.Count + ZoneAndRoomItems?.Count + DrawingLinkItems?.Count;

        /// <summary>
        /// Reading this property also sets the button row height, so every caller (OpeningHeight,
        /// TranslateToFirstStep) keeps the grid row in step with HasButtons.
        /// </summary>
        public override double MinHeight {
            get {
                ButtonRow.Height = HasButtons ? ButtonHeight : 0;
                // Adds 20 of padding to the row height: with buttons and a ButtonHeight of 52 this
                // gives 72, and without buttons it gives 20.
                return ButtonRow.Height.Value + 20;
            }
        }

        private int ButtonHeight { get; } = CalbedexUtil.OnPlatform(52, 60);
        /// <summary>
        /// Kept as one instance for the sheet's lifetime; UpdatePrimaryButton re-adds it to
        /// ButtonGrid whenever the grid is cleared.
        /// </summary>
        private PrimaryFrameButton PrimaryButton;

        public event EventHandler<DrawingCalloutItem> ItemSelected;
        /// <summary>
        /// Carries the registration mode, the registration type and an ID;
        /// CreateNewRegistrationHandler sends None and 0 for the last two.
        /// </summary>
        public event EventHandler<(RegistrationMode registrationMode, RegistrationType registrationType, int idOfNewRegistration)> CreateRegistration;

        private BimSelection Selection;
        private Mode Mode;

        /// <summary>
        /// Zone row grids keyed by their title, so results from the zone details request can be
        /// matched back to rows by zone name.
        /// </summary>
        private Dictionary<string, DrawingBottomSheetItemGrid> ZoneItems = new Dictionary<string, DrawingBottomSheetItemGrid>();
        /// <summary>
        /// Recomputed on each access by filtering ZoneAndRoomItems to zone items.
        /// </summary>
        private List<ZoneDrawingCalloutItem> ZoneCalloutItems => ZoneAndRoomItems.OfType<ZoneDrawingCalloutItem>().ToList();
        /// <summary>
        /// The grid of the last room item laid out, which receives linked-item counts and the
        /// detail icon.
        /// </summary>
        private DrawingBottomSheetItemGrid RoomItem;

        private List<DrawingCalloutItem> PlannedItems;
        /// <summary>
        /// Set in SetupButtons from RegistrationUtilities and passed on when the primary button
        /// raises CreateRegistration.
        /// </summary>
        private RegistrationType NewRegistrationType;
        private int NewRegistrationID;
        private ICommand SelectLocationCommand;
        private Func<DrawingCalloutItem, ICommand> RegistrationItemMoreCommand;
        private RegistrationMode RegistrationMode;

        /// <summary>
        /// PrimaryButton is built after InitializeComponent and before SetupUI, because SetupUI
        /// sets bindable properties whose change handlers write to PrimaryButton and to ButtonGrid.
        /// </summary>
        public BottomSheetDrawing(BottomSheetDrawingConfiguration configuration) : base(configuration)
        {
            InitializeComponent();
            PrimaryButton = new PrimaryFrameButton()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            SetupUI(configuration);
        }

        /// <summary>
        /// Assigns SecondaryButtons, PrimaryButtonCommand, ShowPrimaryButton and RegistrationItems
        /// here, and each assignment immediately rebuilds its part of the UI through
        /// OnPropertyChanged.
        /// </summary>
        private void SetupUI(BottomSheetDrawingConfiguration configuration)
        {
            Selection = configuration.Selection;
            Mode = configuration.Mode;

            SecondaryButtons = new List<DrawingCalloutButton>();
            PrimaryButtonCommand = new ClickCommand(PrimaryButtonHandler);
            // The primary button shows when registrations may be created or when the sheet is
            // picking a location.
            ShowPrimaryButton = configuration.CanCreateRegistrations || configuration.Mode == Mode.SelectLocation;

            RegistrationItems = configuration.RegistrationItems;
            ZoneAndRoomItems = configuration.ZoneAndRoomItems;
            DrawingLinkItems = configuration.DrawingLinkItems;
            PlannedItems = configuration.PlannedItems;
            RegistrationMode = configuration.RegistrationMode;
            SelectLocationCommand = configuration.SelectLocationCommand;

            SetupButtons(configuration);
            // Layout and network loading wait for Appeared; Close removes this handler again.
            Appeared += OnAppeared;
        }

        /// <summary>
        /// Chooses the primary button's text, icon and detail line from the mode and the planned
        /// items, then builds the secondary buttons and assigns them once at the end, which
        /// triggers a single UpdateSecondaryButtons.
        /// </summary>
        private void SetupButtons(BottomSheetDrawingConfiguration configuration)
        {
            var newSecondaryButtons = new List<DrawingCalloutButton>();

            PrimaryButtonText = Mode == Mode.SelectLocation ? L.T("Choose") : L.T("New registration");
            PrimaryButtonIcon = Mode == Mode.SelectLocation ? "Checkmark.png" : "Plus.png";
            // Only in ViewRegistrations mode can the primary button act as a shortcut, either to
            // planned items or to a preselected registration type.
            if (Mode == Mode.ViewRegistrations)
            {
                bool hasShortcutItems = false;
                if (configuration.PlannedItems.Any())
                {
                    hasShortcutItems = true;
                    // One planned item shows its own text as the detail; three show the localized
                    // plural label followed by " (3)".
                    if (configuration.PlannedItems.Count == 1)
                    {
                        PrimaryButtonDetailText = configuration.PlannedItems.First().Text;
                    }
                    else
                    {
                        PrimaryButtonDetailText = L.T("Planned (pl)", "Planned") + " (" + configuration.PlannedItems.Count + ")";
                    }
                }
                else
                {
                    // Update NewRegistrationType etc..
                    string title;
                    (NewRegistrationType, NewRegistrationID, title) = RegistrationUtilities.GetNewRegistrationType(RegistrationMode);
                    // A None type means there is no preselected type, so there is no shortcut and
                    // the default primary text stays.
                    if (NewRegistrationType != RegistrationType.None)
                    {
                        PrimaryButtonDetailText = title;
                        hasShortcutItems = true;
                    }
                }
                // With a shortcut in place the primary button reads "Create", and a separate plus
                // button is added so the user can still start a registration of another type.
                if (hasShortcutItems && configuration.CanCreateRegistrations)
                {
                    PrimaryButtonText = L.T("Create");
                    PrimaryButtonIcon = null;
                    newSecondaryButtons.Add(new DrawingCalloutButton()
                    {
                        Image = "Plus.png",
                        Click = CreateNewRegistrationHandler
                    });
                }
            }
            // The 3D button runs the configured command directly and has no Click action.
            if (configuration.Show3DButton)
            {
                newSecondaryButtons.Add(new DrawingCalloutButton()
                {
                    Image = "ThreeD.png",
                    Command = configuration.Open3DCommand
                });
            }
            SecondaryButtons = newSecondaryButtons;
        }

        /// <summary>
        /// Precedence is planned items first, then location selection, then a new registration; any
        /// planned item wins even in SelectLocation mode.
        /// </summary>
        private async void PrimaryButtonHandler()
        {
            if (PlannedItems?.Any() ?? false)
            {
                DrawingCalloutItem selected;
                if (PlannedItems.Count > 1)
                {
                    // With several planned items the user picks one from an action sheet; the item
                    // itself travels as the entry's Data.
                    var selectedAction = await ActionSheet.Show(PlannedItems.Select(x => new ActionSheetItem(x.Text + " " + x.Detail, "RegistrationDot.png", tintColor: Color.Gray, data: x)).ToList());
                    // If the sheet is dismissed without a choice, selectedAction is null, selected
                    // stays null and no event is raised.
                    selected = (DrawingCalloutItem)selectedAction?.Data;
                }
                else
                {
                    selected = PlannedItems.First();
                }

                if (selected != null)
                {
                    ItemSelected?.Invoke(this, selected);
                }
            }
            else if (Mode == Mode.SelectLocation)
            {
                SelectLocationCommand?.Execute(null);
            }
            else
            {
                Analytics.TrackEvent("Registration", "New", "BottomSheetDrawing");
                // Sends the type and ID stored by SetupButtons; if SetupButtons never set them,
                // their default values are sent.
                CreateRegistration?.Invoke(this, (RegistrationMode, NewRegistrationType, NewRegistrationID));
            }
        }

        /// <summary>
        /// Raised by the plus secondary button; it sends None and 0 in place of the stored type and
        /// ID, so subscribers get no preselected type.
        /// </summary>
        private void CreateNewRegistrationHandler()
        {
            Analytics.TrackEvent("Registration", "Create another type", "BottomSheetDrawing");
            CreateRegistration?.Invoke(this, (RegistrationMode, RegistrationType.None, 0));
        }

        /// <summary>
        /// Builds the section layouts first so that RoomItem and ZoneItems exist before the counts
        /// arrive and are written into them.
        /// </summary>
        private async void OnAppeared(object sender, EventArgs args)
        {
            await UpdateItemLayouts();

            // Both detail requests run only when the device reports internet access; offline, the
            // rows keep no counts.
            if (DependencyServiceFactory.AppUtils.IsInternetAvailable())
            {
                if (Selection.Building != null)
                {
                    // The room request needs a building plus a non-empty room number and name;
                    // otherwise it is skipped and the zone request still runs.
                    if (!string.IsNullOrEmpty(Selection.Room?.RoomNumber))
                    {
                        if (!string.IsNullOrEmpty(Selection.Room?.Name))
                        {
                            try
                            {
                                APP_DrawingBottomSheetItemDetails registrationRoomDetails = (await Services.WS.Field.GetBottomSheetDetailsForRoomAsync(Selection.Building.ID, Selection.Room.ExternalID, Selection.BuildingBaseID, Selection.Room.DisplayName, Selection.Room.RoomNumber, Selection.Room.Name)).Value;

                                UpdateRoomLinkedItemsCount(registrationRoomDetails);
                            }
                            catch (Exception e)
                            {
                                // A failed room request is reported but not rethrown, so it does
                                // not stop the zone request below.
                                e.ReportError();
                            }
                        }
                    }
                }

                try
                {
                    // Zone names are the zone items' texts, which are also the titles used as
                    // ZoneItems keys, so the results can be matched back by name.
                    List<string> zoneNames = ZoneCalloutItems.Select(zoneItem => zoneItem.Text).ToList();
                    if (zoneNames.Count > 0)
                    {
                        List<APP_DrawingBottomSheetItemDetails> linkedItemsForZones = (await Services.WS.Field.GetBottomSheetDetailsForZonesAsync(zoneNames)).Value;
                        if (linkedItemsForZones != null)
                        {
                            foreach (APP_DrawingBottomSheetItemDetails zoneItemDetails in linkedItemsForZones)
                            {
                                UpdateZonesLinkedItemsCount(zoneItemDetails);
                            }
                            // Nothing follows in the method, so this return only ends it early
                            // once the zone counts are applied.
                            return;
                        }
                    }
                }
                catch (Exception e)
                {
                    e.ReportError();
                }
            }
        }

        /// <summary>
        /// Rebuilds the list instead of editing it in place; assigning a new list instance lets the
        /// bindable property see a change and rebuild the registration rows.
        /// </summary>
        private void TaskOutbox_Changed(object sender, TaskAction e)
        {
            // Every entry whose ID matches the queued task is replaced with an item built from the
            // outbox action.
            var index = RegistrationItems.ToList();
            for (int i = 0; i < index.Count; i++)
            {
                if (index[i].ID == e.ObjectID)
                {
                    index[i] = new TaskOutboxDrawingCalloutItem(e);
                }
            }
            // The assignment runs on the main thread because it rebuilds views through
            // OnPropertyChanged.
            MainThread.InvokeOnMainThreadAsync(() => RegistrationItems = index);
        }

        /// <summary>
        /// Once a queued task is sent, matching entries are rebuilt from the task list cache
        /// instead of from the outbox action.
        /// </summary>
        private void TaskOutbox_Sent(object sender, TaskAction e)
        {
            var index = RegistrationItems.ToList();
            for (int i = 0; i < index.Count; i++)
            {
                if (index[i].ID == e.ObjectID)
                {
                    TaskCompactItem item = ProjectCache.Instance.GetTaskListCache().GetItem(e.ObjectID);
                    // The more-button command is passed in so the rebuilt row keeps its extra
                    // actions.
                    index[i] = new TaskDrawingCalloutItem(item, RegistrationItemMoreCommand);
                }
            }
            MainThread.InvokeOnMainThreadAsync(() => RegistrationItems = index);
        }

        /// <summary>
        /// Same copy, replace by ID and reassign pattern, using the queued control plan
        /// registration.
        /// </summary>
        private void ControlPlanRegistrationOutbox_Changed(object sender, ControlPlanRegistrationAction e)
        {
            var index = RegistrationItems.ToList();
            for (int i = 0; i < index.Count; i++)
            {
                if (index[i].ID == e.ObjectID)
                {
                    index[i] = new ControlPlanRegistrationDrawingCalloutItem(e);
                }
            }
            MainThread.InvokeOnMainThreadAsync(() => RegistrationItems = index);
        }

        /// <summary>
        /// After sending, the replacement is built from the checklist list cache entry with the
        /// same ID.
        /// </summary>
        private void ControlPlanRegistrationOutbox_Sent(object sender, ControlPlanRegistrationAction e)
        {
            var index = RegistrationItems.ToList();
            for (int i = 0; i < index.Count; i++)
            {
                if (index[i].ID == e.ObjectID)
                {
                    var item = ProjectCache.Instance.GetChecklistListCache().Get(e.ObjectID);
                    index[i] = new ControlPlanRegistrationDrawingCalloutItem(item);
                }
            }
            MainThread.InvokeOnMainThreadAsync(() => RegistrationItems = index);
        }

        /// <summary>
        /// Same copy, replace by ID and reassign pattern for queued checklists.
        /// </summary>
        private void ChecklistOutbox_Changed(object sender, ChecklistAction e)
        {
            var index = RegistrationItems.ToList();
            for (int i = 0; i < index.Count; i++)
            {
                if (index[i].ID == e.ObjectID)
                {
                    index[i] = new ChecklistDrawingCalloutItem(e);
                }
            }
            MainThread.InvokeOnMainThreadAsync(() => RegistrationItems = index);
        }

        /// <summary>
        /// After a checklist is sent, matching rows are rebuilt from the checklist list cache.
        /// </summary>
        private void ChecklistOutbox_Sent(object sender, ChecklistAction e)
        {
            var index = RegistrationItems.ToList();
            for (int i = 0; i < index.Count; i++)
            {
                if (index[i].ID == e.ObjectID)
                {
                    var item = ProjectCache.Instance.GetChecklistListCache().Get(e.ObjectID);
                    index[i] = new ChecklistDrawingCalloutItem(item);
                }
            }
            MainThread.InvokeOnMainThreadAsync(() => RegistrationItems = index);
        }

        /// <summary>
        /// After a capture is sent, matching rows are rebuilt from the capture list cache with the
        /// more-button command.
        /// </summary>
        private void CaptureOutbox_Sent(object sender, CaptureAction e)
        {
            var index = RegistrationItems.ToList();
            for (int i = 0; i < index.Count; i++)
            {
                if (index[i].ID == e.ObjectID)
                {
                    var item = ProjectCache.Instance.GetCaptureListCache().Get(e.ObjectID);
                    index[i] = new CaptureDrawingCalloutItem(item, RegistrationItemMoreCommand);
                }
            }
            MainThread.InvokeOnMainThreadAsync(() => RegistrationItems = index);
        }

        /// <summary>
        /// Queued capture changes replace matching rows with items built from the outbox action.
        /// </summary>
        private void CaptureOutbox_Changed(object sender, CaptureAction e)
        {
            var index = RegistrationItems.ToList();
            for (int i = 0; i < index.Count; i++)
            {
                if (index[i].ID == e.ObjectID)
                {
                    index[i] = new CaptureDrawingCalloutItem(e, RegistrationItemMoreCommand);
                }
            }
            MainThread.InvokeOnMainThreadAsync(() => RegistrationItems = index);
        }

        /// <summary>
        /// Showing sets opacity to 0, makes the view visible and fades to 1; hiding sets opacity to
        /// 1 and hides at once without a fade.
        /// </summary>
        private async Task FadeToVisible(StackLayout view, bool isVisible)
        {
            int targetOpacity = isVisible ? 1 : 0;
            // A view already in the requested state is left alone, so it does not flicker on
            // repeated calls.
            if (view.IsVisible == isVisible)
            {
                return;
            }
            try
            {
                view.Opacity = 1 - targetOpacity;
                view.IsVisible = isVisible;
                if (isVisible)
                {
                    await view.FadeToFixed(targetOpacity);
                }
            }
            catch
            {
                // If the fade fails, the opacity is set straight to its target so the view is not
                // left transparent.
                view.Opacity = targetOpacity;
            }
        }

        /// <summary>
        /// A secondary button uses its Command if one is set, otherwise a command that calls its
        /// Click action.
        /// </summary>
        private void AddSecondaryButton(DrawingCalloutButton button)
        {
            var buttonView = new SecondaryFrameButton()
            {
                Image = button.Image,
                ButtonCommand = button.Command ?? new ClickCommand(() => { button.Click?.Invoke(); }),
                VerticalOptions = LayoutOptions.Center
            };
            // Each secondary button gets a new auto-width column and goes into it, so buttons line
            // up left to right after the primary button's column.
            ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            ButtonGrid.AddChild(buttonView, 0, ButtonGrid.ColumnDefinitions.Count - 1, 1, 1);
        }

        /// <summary>
        /// PrimaryButton.IsVisible doubles as the marker for whether the button is already in
        /// ButtonGrid, which stops it being added twice.
        /// </summary>
        private void UpdatePrimaryButton()
        {
            if (ShowPrimaryButton && !PrimaryButton.IsVisible)
            {
                ButtonGrid.Children.Add(PrimaryButton);
                // The primary button takes column 0 with star width, so it fills whatever space
                // the auto-width secondary columns leave.
                ButtonGrid.ColumnDefinitions.Insert(0, new ColumnDefinition() { Width = GridLength.Star });
            }
            PrimaryButton.VerticalOptions = LayoutOptions.Center;
            PrimaryButton.IsVisible = ShowPrimaryButton;
        }

        /// <summary>
        /// Clears the grid and marks the primary button hidden so UpdatePrimaryButton re-adds it
        /// before the secondaries; for example, primary plus two secondaries gives columns Star,
        /// Auto, Auto with the secondaries in columns 1 and 2.
        /// </summary>
        private void UpdateSecondaryButtons()
        {
            ButtonGrid.Children.Clear();
            ButtonGrid.ColumnDefinitions.Clear();
            PrimaryButton.IsVisible = false;
            UpdatePrimaryButton();
            SecondaryButtons?.ForEach(AddSecondaryButton);
        }

        private void OnItemSelected(DrawingCalloutItem item)
        {
            ItemSelected?.Invoke(this, item);
        }

        /// <summary>
        /// Routes bindable property changes to UI updates; ZoneAndRoomItems and DrawingLinkItems
        /// are not handled here and are laid out only in UpdateItemLayouts.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                case nameof(RoomDetailIcon):
                    UpdateRoomDetailIcon();
                    break;
                case nameof(PrimaryButtonText):
                    PrimaryButton.Title = PrimaryButtonText;
                    break;
                case nameof(PrimaryButtonDetailText):
                    PrimaryButton.Detail = PrimaryButtonDetailText;
                    // Setting a detail line also makes the title bold.
                    PrimaryButton.TitleFontAttributes = FontAttributes.Bold;
                    break;
                case nameof(ShowPrimaryButton):
                    UpdatePrimaryButton();
                    break;
                case nameof(PrimaryButtonIcon):
                    PrimaryButton.Image = PrimaryButtonIcon;
                    break;
                case nameof(PrimaryButtonCommand):
                    PrimaryButton.ButtonCommand = PrimaryButtonCommand;
                    break;
                case nameof(SecondaryButtons):
                    UpdateSecondaryButtons();
                    break;
                case nameof(RegistrationItems):
                    UpdateRegistrationItems();
                    break;
            }
        }

        private void UpdateRoomDetailIcon()
        {
            if (RoomItem != null)
            {
                RoomItem.DetailIcon = RoomDetailIcon;
            }
        }

        /// <summary>
        /// The rebuilds come first, then a 50 ms delay before the fades, which run in parallel;
        /// each section is shown only when its list has items.
        /// </summary>
        private async Task UpdateItemLayouts()
        {
            double uiScale = DependencyServiceFactory.AppUtils.GetUIScale();
            UpdateRegistrationItems();
            UpdateDrawingLinkItems(uiScale);
            UpdateZoneAndRoomItems(uiScale);
            await Task.Delay(50);
            await Task.WhenAll(
                FadeToVisible(RegistrationsStackLayout, RegistrationItems.Count > 0),
                FadeToVisible(ZonesStackLayout, ZoneAndRoomItems.Count > 0),
                FadeToVisible(DrawingLinksStackLayout, DrawingLinkItems.Count > 0)
            );
        }

        /// <summary>
        /// Builds a hairline before each registration row and one after the last; two items give
        /// hairline, item, hairline, item, hairline.
        /// </summary>
        private void UpdateRegistrationItems()
        {
            double uiScale = DependencyServiceFactory.AppUtils.GetUIScale();

            List<View> viewsToAdd = new List<View>();
            foreach (var registrationItem in RegistrationItems)
            {
                var regItem = new DrawingBottomSheetItemGrid()
                {
                    Title = registrationItem.Text,
                    Detail = registrationItem.Detail,
                    Icon = registrationItem.Icon,
                    MoreButtonIcon = registrationItem.MoreIcon,
                    MoreButtonIconTintColor = registrationItem.MoreIconTintColor,
                    TintColor = registrationItem.TintColor,
                    ItemClickCommand = new ClickCommand(() =>
                    {
                        OnItemSelected(registrationItem);
                    }),
                    MoreButtonCommand = registrationItem.MoreCommand
                };
                viewsToAdd.Add(new Hairline(uiScale)
                {
                    Margin = new Thickness(12, 0, 0, 0)
                });
                viewsToAdd.Add(regItem);
            }

            // The closing hairline is added only when there are items, so an empty section gets no
            // separator.
            if (RegistrationItems.Count > 0)
            {
                viewsToAdd.Add(new Hairline(uiScale)
                {
                    Margin = new Thickness(12, 0, 0, 0)
                });
            }

            // Batching groups the removals and additions into one layout update.
            RegistrationsStackLayout.BatchBegin();
            UpdateRegistrationsTitleLabel();
            RegistrationsTitleLabel.IsVisible = RegistrationItems.Count > 0;
            // Only row grids and hairlines are removed, so the title label and any other fixed
            // children of the stack stay in place.
            var steelOldViews = RegistrationsStackLayout.Children.Where(child => child is DrawingBottomSheetItemGrid || child is Hairline).ToList();
            foreach (var oldView in steelOldViews)
            {
                RegistrationsStackLayout.Children.Remove(oldView);
            }
            foreach (var newView in viewsToAdd)
            {
                RegistrationsStackLayout.Children.Add(newView);
            }
            RegistrationsStackLayout.BatchCommit();
        }

        /// <summary>
        /// The title follows the first item's type: tasks, photo albums or 360 photos; otherwise
        /// "Checklists" only when every item is a checklist, else "Registrations". With no items
        /// the text is left unchanged.
        /// </summary>
        private void UpdateRegistrationsTitleLabel()
        {
            var item = RegistrationItems.FirstOrDefault();
            if (item != null)
            {
                if (item is TaskDrawingCalloutItem || item is TaskOutboxDrawingCalloutItem)
                {
                    RegistrationsTitleLabel.Text = L.T("Tasks");
                    return;
                }

                if (item is CaptureDrawingCalloutItem captureItem)
                {
                    if (captureItem.CaptureType == CaptureTypeEnum.Photo)
                    {
                        RegistrationsTitleLabel.Text = L.T("Photo albums");
                        return;
                    }

                    if (captureItem.CaptureType == CaptureTypeEnum.Image360)
                    {
                        RegistrationsTitleLabel.Text = L.T("360 photos");
                        return;
                    }
                }

                bool areChecklists = RegistrationItems.All(registrationItem => registrationItem is ChecklistDrawingCalloutItem);
                if (areChecklists)
                {
                    RegistrationsTitleLabel.Text = L.T("Checklists");
                }
                else
                {
                    RegistrationsTitleLabel.Text = L.T("Registrations");
                }
            }
        }

        /// <summary>
        /// Unlike registrations, a closing hairline is always added, even when there are no zone or
        /// room items.
        /// </summary>
        private void UpdateZoneAndRoomItems(double uiScale)
        {
            List<View> viewsToAdd = new List<View>();
            foreach (var item in ZoneAndRoomItems)
            {

                var foundItem = new DrawingBottomSheetItemGrid()
                {
                    Title = item.Text,
                    Detail = item.Detail,
                    Icon = item.Icon,
                    TintColor = item.TintColor,
                    ItemClickCommand = new ClickCommand(() =>
                    {
                        OnItemSelected(item);
                    })
                };
                // With several room items, RoomItem ends up as the last one; zone rows are keyed
                // by title, and the first grid for a title is kept.
                if (item is RoomDrawingCalloutItem)
                {
                    RoomItem = foundItem;
                }
                else if (!ZoneItems.ContainsKey(foundItem.Title))
                {
                    ZoneItems.Add(foundItem.Title, foundItem);
                }

                viewsToAdd.Add(new Hairline(uiScale)
                {
                    Margin = new Thickness(12, 0, 0, 0)
                });
                viewsToAdd.Add(foundItem);
            }

            viewsToAdd.Add(new Hairline(uiScale)
            {
                Margin = new Thickness(12, 0, 0, 0)
            });

            ZonesStackLayout.BatchBegin();
            ZonesTitleLabel.Text = L.T("Rooms and zones");
            var steelOldViews = ZonesStackLayout.Children.Where(child => child is DrawingBottomSheetItemGrid || child is Hairline).ToList();
            foreach (var oldView in steelOldViews)
            {
                ZonesStackLayout.Children.Remove(oldView);
            }
            foreach (var newView in viewsToAdd)
            {
                ZonesStackLayout.Children.Add(newView);
            }
            ZonesStackLayout.BatchCommit();
        }

        /// <summary>
        /// Fills the room row's counters from the service result; a non-empty URL sets
        /// RoomDetailIcon, which through OnPropertyChanged puts the icon on RoomItem.
        /// </summary>
        public void UpdateRoomLinkedItemsCount(APP_DrawingBottomSheetItemDetails roomItemDetails)
        {
            if (RoomItem != null)
            {
                RoomItem.TasksCount = roomItemDetails.TasksCount;
                RoomItem.FormsCount = roomItemDetails.FormsCount;
                RoomItem.FilesCount = roomItemDetails.FileCount;
                RoomItem.RoomPropertiesCount = roomItemDetails.RoomPropertiesCount;
                if (!string.IsNullOrEmpty(roomItemDetails.DRofusURL))
                {
                    RoomDetailIcon = "dRofusSmall.png";
                }
            }
        }

        public void UpdateZonesLinkedItemsCount(APP_DrawingBottomSheetItemDetails zoneItemDetails)
        {
            // Results are applied only when zone rows exist and the result names a zone; a name
            // with no matching row is ignored.
            if (ZoneItems?.Count > 0 && ZoneCalloutItems.Count > 0 && !string.IsNullOrEmpty(zoneItemDetails.ZoneName))
            {
                DrawingBottomSheetItemGrid itemGrid;
                if (ZoneItems.TryGetValue(zoneItemDetails.ZoneName, out itemGrid))
                {
                    itemGrid.TasksCount = zoneItemDetails.TasksCount;
                    itemGrid.FormsCount = zoneItemDetails.FormsCount;
                    itemGrid.FilesCount = zoneItemDetails.FileCount;
                }
            }
        }

        /// <summary>
        /// Builds a hairline before each link row plus a closing hairline, then swaps them into the
        /// stack in one batch, keeping its title label.
        /// </summary>
        private void UpdateDrawingLinkItems(double uiScale)
        {
            List<View> viewsToAdd = new List<View>();
            foreach (var drawingLink in DrawingLinkItems)
            {
                var linkView = new DrawingBottomSheetItemGrid()
                {
                    Title = drawingLink.Text,
                    Detail = drawingLink.Detail,
                    Thumbnail = drawingLink.Thumbnail,
                    TintColor = drawingLink.TintColor,
                    ItemClickCommand = new ClickCommand(() =>
                    {
                        OnItemSelected(drawingLink);
                    })
                };
                viewsToAdd.Add(new Hairline(uiScale) { Margin = new Thickness(12, 0, 0, 0) });
                viewsToAdd.Add(linkView);
            }
            viewsToAdd.Add(new Hairline(uiScale) { Margin = new Thickness(12, 0, 0, 0) });

            DrawingLinksStackLayout.BatchBegin();
            DrawingLinksTitleLabel.Text = L.T("Drawing links");
            var steelOldViews = DrawingLinksStackLayout.Children.Where(child => child is DrawingBottomSheetItemGrid || child is Hairline).ToList();
            foreach (var oldView in steelOldViews)
            {
                DrawingLinksStackLayout.Children.Remove(oldView);
            }
            foreach (var newView in viewsToAdd)
            {
                DrawingLinksStackLayout.Children.Add(newView);
            }
            DrawingLinksStackLayout.BatchCommit();
        }

        /// <summary>
        /// Empties the item lists after the base close, frees the images tagged for callout rows,
        /// and detaches OnAppeared so the sheet does not reload if it appears again.
        /// </summary>
        public async override Task Close()
        {
            await base.Close();
            // Only this assignment rebuilds views at once; the zone and link lists are replaced
            // without their stacks being redrawn.
            RegistrationItems = new List<DrawingCalloutItem>();
            ZoneAndRoomItems = new List<DrawingCalloutItem>();
            DrawingLinkItems = new List<DrawingLinkDrawingCalloutItem>();
            CachedImage.DisposeImagesWithTag(DrawingBottomSheetItemGrid.DisposeCalloutImages);
            Appeared -= OnAppeared;
        }

        /// <summary>
        /// Moves the sheet down to the button row height when there are buttons, unless it is
        /// already animating or already within 0.01 of that height.
        /// </summary>
        public async Task TranslateToFirstStep()
        {
            if (ShowPrimaryButton || (SecondaryButtons?.Any() ?? false))
            {
                if (!IsAnimating && !BottomSheetUtilities.Equals(Math.Abs(TotalYTranslation), MinHeight, 0.01))
                {
                    await AnimateTo(MinHeight);
                }
            }
        }
    }
}
