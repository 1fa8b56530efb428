/*
 * Builds the page's 2D and 3D panes, data-bound overlay buttons and status bar in code.
 */
using Common;
using Common.Controls;
using Common.Converters;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Field.Controls;
using Field.Services;
using Field.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Views
{
	public partial class DrawingPage : ExtendedContentPage
	{
		/// <summary>
		/// The 3D column and second grid row start at zero size.
		/// </summary>
		private void InitializeComponent()
		{
			var languageConverter = new LanguageConverter();
			Resources = new ResourceDictionary
			{
				{ "LanguageConverter", languageConverter },
				{ "Inverter", new NegateBooleanConverter() }
			};
			SetBinding(Page.TitleProperty, new Binding("PageTitle"));
			SetValue(ContentPageExtensions.IOSSwipeBackEnabledProperty, false);
			SetValue(NavigationPage.HasNavigationBarProperty, false);

			PageGrid = new Grid { RowSpacing = 0 };
			AbsoluteLayout.SetLayoutBounds(PageGrid, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(PageGrid, AbsoluteLayoutFlags.All);
			PageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			MainGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
			MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });
			MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0) });

			// 2D view
			Grid2D = new Grid();
			Grid.SetColumn(Grid2D, 0);
			Grid.SetRow(Grid2D, 0);

			Frame2DTopRightButtons = new FrameButtonGroup
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.End
			};
			var topRightStack = new StackLayout { Spacing = 0 };

			var open3DButton = new DrawingFrameButtonWhite();
			open3DButton.SetBinding(VisualElement.IsVisibleProperty, "Show3DButton");
			open3DButton.SetValue(FrameButton.ImageProperty, ImageSource.FromFile("ThreeD.png"));
			open3DButton.SetBinding(FrameButton.ButtonCommandProperty, "Open3DCommand");
			topRightStack.Children.Add(open3DButton);

			var locationButton = new DrawingFrameButtonWhite();
			locationButton.SetBinding(VisualElement.IsVisibleProperty, "ShowLocationButton");
			locationButton.SetBinding(VisualElement.IsEnabledProperty, "EnableLocationButton");
			locationButton.SetBinding(FrameButton.ButtonCommandProperty, "LocationCommand");
			locationButton.SetValue(FrameButton.ImageProperty, ImageSource.FromFile(Device.RuntimePlatform == Device.iOS ? "LocationSelected.png" : "Location.png"));
			topRightStack.Children.Add(locationButton);

			var removeMeasureButton = new DrawingFrameButtonWhite();
			removeMeasureButton.SetBinding(VisualElement.IsVisibleProperty, "ShowRemoveMeasure2DButton");
			removeMeasureButton.SetValue(FrameButton.ImageProperty, ImageSource.FromFile("RemoveRuler.png"));
			removeMeasureButton.SetBinding(FrameButton.ButtonCommandProperty, "RemoveMeasuringCommand");
			topRightStack.Children.Add(removeMeasureButton);

			var moreButton = new DrawingFrameButtonWhite();
			moreButton.SetValue(FrameButton.ImageProperty, ImageSource.FromFile("More.png"));
			moreButton.ButtonClicked += MoreButton_OnButtonClicked;
			moreButton.VerticalOptions = LayoutOptions.Start;
			moreButton.SetBinding(VisualElement.IsVisibleProperty, "ShowMoreButton");
			topRightStack.Children.Add(moreButton);

			Frame2DTopRightButtons.Content = topRightStack;
			Grid2D.Children.Add(Frame2DTopRightButtons);

			Stack2DTopCenterButtons = new StackLayout
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.Start
			};

			var screenshot2DButton = new DrawingFrameButtonWhite();
			screenshot2DButton.SetBinding(FrameButton.TitleProperty, new Binding(".", converter: languageConverter, converterParameter: "Take screenshot"));
			screenshot2DButton.SetValue(FrameButton.ImageProperty, ImageSource.FromFile("Screenshot.png"));
			screenshot2DButton.SetValue(FrameButton.OrientationProperty, StackOrientation.Horizontal);
			screenshot2DButton.ButtonClicked += TakeScreenShot_Clicked;
			screenshot2DButton.WidthRequest = -1;
			screenshot2DButton.HorizontalOptions = LayoutOptions.Center;
			screenshot2DButton.SetValue(FrameButton.LineBreakModeProperty, LineBreakMode.TailTruncation);
			screenshot2DButton.SetBinding(VisualElement.IsVisibleProperty, "ShowScreenshotButton");
			screenshot2DButton.HasShadow = true;
			Stack2DTopCenterButtons.Children.Add(screenshot2DButton);

			var filterButton = new DrawingFrameButtonWhite();
			filterButton.SetBinding(FrameButton.TitleProperty, "RegistrationModeName");
			filterButton.SetValue(FrameButton.ImageProperty, ImageSource.FromFile("FilterSelected.png"));
			filterButton.SetValue(FrameButton.OrientationProperty, StackOrientation.Horizontal);
			filterButton.ButtonClicked += FilterButton_OnButtonClicked;
			filterButton.WidthRequest = -1;
			filterButton.HorizontalOptions = LayoutOptions.Center;
			filterButton.SetBinding(VisualElement.IsVisibleProperty, "ShowFilterButton");
			filterButton.Padding = new Thickness(5, 0);
			filterButton.SetValue(FrameButton.LineBreakModeProperty, LineBreakMode.TailTruncation);
			filterButton.HasShadow = true;
			Stack2DTopCenterButtons.Children.Add(filterButton);

			var drawingNameFrame = new Frame
			{
				BackgroundColor = Color.FromHex("#DDFFFFFF"),
				BorderColor = Color.Transparent,
				CornerRadius = 8,
				HasShadow = false,
				Padding = new Thickness(10, 6, 10, 6),
				HorizontalOptions = LayoutOptions.Center
			};
			drawingNameFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowDrawingName");
			var drawingNameLabel = new Label
			{
				TextColor = Color.FromHex("#888888"),
				HorizontalTextAlignment = TextAlignment.Center
			};
			drawingNameLabel.SetBinding(Label.TextProperty, "DrawingName");
			drawingNameFrame.Content = drawingNameLabel;
			Stack2DTopCenterButtons.Children.Add(drawingNameFrame);
			Grid2D.Children.Add(Stack2DTopCenterButtons);

			var statusIndicator = new PageStatusIndicator();
			statusIndicator.SetBinding(PageStatusIndicator.TitleProperty, "StatusLabel");
			statusIndicator.SetBinding(PageStatusIndicator.DetailProperty, "StatusDetail");
			statusIndicator.SetBinding(PageStatusIndicator.ButtonVisibleProperty, "ShowRetryButton");
			statusIndicator.SetBinding(PageStatusIndicator.ShowTextProperty, "ShowStatusLabel");
			statusIndicator.SetBinding(PageStatusIndicator.ButtonTitleProperty, new Binding(".", converter: languageConverter, converterParameter: "Try again"));
			statusIndicator.SetBinding(VisualElement.BackgroundColorProperty, "PageStatusBackgroundColor");
			statusIndicator.SetBinding(PageStatusIndicator.ButtonCommandProperty, "RetryCommand");
			statusIndicator.SetBinding(PageStatusIndicator.ShowActivityIndicatorProperty, "IsBusy");
			Grid2D.Children.Add(statusIndicator);

			Stack2DTopLeftButtons = new StackLayout
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Start
			};

			var backButton = new FrameButton
			{
				BackgroundColor = Color.Transparent,
				HeightRequest = 40,
				WidthRequest = 40
			};
			backButton.SetValue(FrameButton.ImageProperty, ImageSource.FromFile("BackBlack.png"));
			backButton.ButtonClicked += BackButton_OnButtonClicked;
			backButton.SetBinding(VisualElement.IsVisibleProperty, "ShowBackButton");
			Stack2DTopLeftButtons.Children.Add(backButton);

			var closeButton = new FrameButton
			{
				BackgroundColor = Color.Transparent,
				HeightRequest = 40,
				WidthRequest = 40
			};
			closeButton.SetValue(FrameButton.ImageProperty, ImageSource.FromFile("CloseBlack.png"));
			closeButton.ButtonClicked += CloseButton_OnButtonClicked;
			closeButton.SetBinding(VisualElement.IsVisibleProperty, "ShowClose2DButton");
			Stack2DTopLeftButtons.Children.Add(closeButton);

			var loadingStack = new StackLayout
			{
				Padding = new Thickness(8),
				HorizontalOptions = LayoutOptions.Start
			};
			var loadingIndicator = new ActivityIndicator
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 20,
				HeightRequest = 20
			};
			loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoadingRegistrations");
			loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "DrawingSelected");
			loadingStack.Children.Add(loadingIndicator);
			Stack2DTopLeftButtons.Children.Add(loadingStack);
			Grid2D.Children.Add(Stack2DTopLeftButtons);
			MainGrid.Children.Add(Grid2D);

			// 3D view
			Grid3D = new Grid();
			Grid.SetColumn(Grid3D, 1);
			Grid.SetRow(Grid3D, 0);

			var status3DIndicator = new PageStatusIndicator { BackgroundColor = Color.White };
			status3DIndicator.SetBinding(PageStatusIndicator.TitleProperty, "Status3DLabel");
			status3DIndicator.SetBinding(PageStatusIndicator.DetailProperty, "Status3DDetail");
			status3DIndicator.SetBinding(PageStatusIndicator.ShowTextProperty, "ShowStatus3DLabel");
			Grid3D.Children.Add(status3DIndicator);

			Stack3DTopRightButtons = new StackLayout
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.End
			};
			var close3DButton = new FrameButton
			{
				BackgroundColor = Color.Transparent,
				WidthRequest = 40,
				HeightRequest = 40
			};
			close3DButton.SetBinding(VisualElement.IsVisibleProperty, "ShowCloseButton");
			close3DButton.SetValue(FrameButton.ImageProperty, ImageSource.FromFile("CloseWhite.png"));
			close3DButton.SetBinding(FrameButton.ButtonCommandProperty, "Close3DCommand");
			Stack3DTopRightButtons.Children.Add(close3DButton);
			Grid3D.Children.Add(Stack3DTopRightButtons);

			Frame3DBottomRightButtons = new FrameButtonGroup
			{
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.End
			};
			var bottomRightStack = new StackLayout { Spacing = 0 };

			RemoveCutGizmoButton = new DrawingFrameButtonWhite();
			RemoveCutGizmoButton.SetBinding(VisualElement.IsVisibleProperty, "ShowRemoveCutButton");
			RemoveCutGizmoButton.SetValue(FrameButton.ImageProperty, ImageSource.FromFile("ScissorsOff.png"));
			RemoveCutGizmoButton.SetBinding(FrameButton.ButtonCommandProperty, "RemoveCutGizmoCommand");
			bottomRightStack.Children.Add(RemoveCutGizmoButton);

			Filter3DButton = new DrawingFrameButtonWhite();
			Filter3DButton.SetBinding(VisualElement.IsVisibleProperty, "Show3DFilterButton");
			Filter3DButton.SetValue(FrameButton.ImageProperty, ImageSource.FromFile("FilterSelected.png"));
			Filter3DButton.ButtonClicked += Filter3DButton_OnButtonClicked;
			bottomRightStack.Children.Add(Filter3DButton);

			Frame3DBottomRightButtons.Content = bottomRightStack;
			Grid3D.Children.Add(Frame3DBottomRightButtons);

			Frame3DBottomLeftButtons = new FrameButtonGroup
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.End
			};
			Frame3DBottomLeftButtons.SetBinding(VisualElement.IsVisibleProperty, "ShowAugmentedRealityButton");
			var augmentedRealityButton = new DrawingFrameButtonWhite();
			augmentedRealityButton.SetBinding(VisualElement.IsVisibleProperty, "ShowAugmentedRealityButton");
			augmentedRealityButton.SetBinding(VisualElement.IsEnabledProperty, "EnableAugmentedRealityButton");
			augmentedRealityButton.SetValue(FrameButton.ImageProperty, ImageSource.FromFile("AugmentedReality.png"));
			augmentedRealityButton.ButtonClicked += AugmentedRealityButton_OnButtonClicked;
			Frame3DBottomLeftButtons.Content = augmentedRealityButton;
			Grid3D.Children.Add(Frame3DBottomLeftButtons);

			Stack3DScreenShotButtons = new StackLayout
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.End
			};
			var screenshot3DButton = new DrawingFrameButtonWhite();
			screenshot3DButton.SetBinding(FrameButton.TitleProperty, new Binding(".", converter: languageConverter, converterParameter: "Take screenshot"));
			screenshot3DButton.SetValue(FrameButton.ImageProperty, ImageSource.FromFile("Screenshot.png"));
			screenshot3DButton.ButtonClicked += TakeScreenShot_Clicked;
			screenshot3DButton.SetValue(FrameButton.LineBreakModeProperty, LineBreakMode.TailTruncation);
			screenshot3DButton.WidthRequest = -1;
			screenshot3DButton.SetBinding(VisualElement.IsVisibleProperty, "Show3DScreenshotButton");
			screenshot3DButton.SetValue(FrameButton.OrientationProperty, StackOrientation.Horizontal);
			screenshot3DButton.HorizontalOptions = LayoutOptions.Center;
			screenshot3DButton.HasShadow = true;
			Stack3DScreenShotButtons.Children.Add(screenshot3DButton);
			Grid3D.Children.Add(Stack3DScreenShotButtons);

			Stack3DMeasureButtons = new Grid
			{
				ColumnSpacing = 0,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.Start,
				InputTransparent = true,
				CascadeInputTransparent = false
			};
			Stack3DMeasureButtons.SetBinding(VisualElementExtensions.IsVisibleAnimatedProperty, "IsMeasuring3D");
			Stack3DMeasureButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			Stack3DMeasureButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			Stack3DMeasureButtons.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			Stack3DMeasureButtons.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			Stack3DMeasureButtons.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var axisCutButton = new ThreeDFrameButton();
			Grid.SetRow(axisCutButton, 1);
			Grid.SetColumn(axisCutButton, 0);
			axisCutButton.SetValue(FrameButton.ImageProperty, ImageSource.FromFile("Scissors.png"));
			axisCutButton.SetBinding(VisualElementExtensions.IsVisibleAnimatedProperty, "IsAxisCutting");
			axisCutButton.SetBinding(FrameButton.ButtonCommandProperty, "ShowMeasureAxisCutSliderCommand");
			Stack3DMeasureButtons.Children.Add(axisCutButton);

			var removeMeasure3DButton = new ThreeDFrameButton();
			Grid.SetRow(removeMeasure3DButton, 2);
			Grid.SetColumn(removeMeasure3DButton, 0);
			removeMeasure3DButton.SetValue(FrameButton.ImageProperty, ImageSource.FromFile("Close.png"));
			removeMeasure3DButton.SetBinding(FrameButton.ButtonCommandProperty, "RemoveMeasuringCommand");
			Stack3DMeasureButtons.Children.Add(removeMeasure3DButton);

			MeasureAxisCuttingSlider = new Slider
			{
				ThumbColor = Color.White,
				MaximumTrackColor = Color.White,
				Value = DefaultSliderValue
			};
			Grid.SetRow(MeasureAxisCuttingSlider, 1);
			Grid.SetColumn(MeasureAxisCuttingSlider, 1);
			MeasureAxisCuttingSlider.SetBinding(VisualElementExtensions.IsVisibleAnimatedProperty, "ShowMeasureAxisCutSlider");
			MeasureAxisCuttingSlider.DragCompleted += AxisMeasureCutSlider_OnDragCompleted;
			MeasureAxisCuttingSlider.ValueChanged += AxisMeasureCutSlider_OnValueChanged;
			MeasureAxisCuttingSlider.MinimumTrackColor = Device.RuntimePlatform == Device.iOS ? Color.White : Color.Transparent;
			MeasureAxisCuttingSlider.Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(5, 0) : new Thickness(-5, 0);
			Stack3DMeasureButtons.Children.Add(MeasureAxisCuttingSlider);

			MeasureButtonGroup = new ScrollableButtonGroup
			{
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = Color.Transparent
			};
			Grid.SetRow(MeasureButtonGroup, 2);
			Grid.SetColumn(MeasureButtonGroup, 1);
			MeasureButtonGroup.SetValue(ScrollableButtonGroup.TintColorProperty, Color.White);
			MeasureButtonGroup.SetValue(ScrollableButtonGroup.InnerPaddingProperty, new Thickness(5, 0));
			MeasureButtonGroup.ValueChanged += MeasureButtonGroup_ValueChanged;
			Stack3DMeasureButtons.Children.Add(MeasureButtonGroup);
			Grid3D.Children.Add(Stack3DMeasureButtons);

			Expand3DButton = new FrameButton
			{
				Padding = new Thickness(0),
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Start,
				WidthRequest = 40,
				HeightRequest = 40,
				AutomationId = "Expand3DButton",
				TranslationY = -18
			};
			Expand3DButton.SetValue(FrameButton.ImageProperty, ImageSource.FromFile("ExpandThreeD.png"));
			Expand3DButton.SetBinding(VisualElement.IsVisibleProperty, "ShowFullScreenButton");
			Expand3DButton.SetBinding(FrameButton.ButtonCommandProperty, "ToggleFullScreenCommand");
			Grid3D.Children.Add(Expand3DButton);
			MainGrid.Children.Add(Grid3D);
			PageGrid.Children.Add(MainGrid);

			// Status bar
			PageStatusStackLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Spacing = 0
			};
			PageStatusStackLayout.SizeChanged += StatusBar_OnSizeChanged;

			StatusBarOverlay = new ContentView
			{
				BackgroundColor = CalbedexUtil.CalbedexGreenColor,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 20,
				IsVisible = Device.RuntimePlatform == Device.iOS
			};
			PageStatusStackLayout.Children.Add(StatusBarOverlay);

			StatusBar = new PageStatusBar();
			StatusBar.SetBinding(VisualElement.IsEnabledProperty, "EnableStatusBar");
			PageStatusStackLayout.Children.Add(StatusBar);
			PageGrid.Children.Add(PageStatusStackLayout);

			var pageLayout = new AbsoluteLayout();
			pageLayout.Children.Add(PageGrid);

			// Drawing selection button
			DrawingButton = new StackLayout();
			AbsoluteLayout.SetLayoutBounds(DrawingButton, new Rectangle(0.5, 1, 1, 60));
			AbsoluteLayout.SetLayoutFlags(DrawingButton, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
			DrawingButton.SetBinding(VisualElement.IsVisibleProperty, "ShowDrawingButton");
			var drawingSelectionButton = new FloatingButton();
			drawingSelectionButton.SetBinding(FloatingButton.TapCommandProperty, "DrawingSelectionTappedCommand");
			drawingSelectionButton.SetBinding(FloatingButton.FormattedTextProperty, "DrawingBreadcrumb");
			DrawingButton.Children.Add(drawingSelectionButton);
			pageLayout.Children.Add(DrawingButton);

			DrawingBottomSheetLayout = new BottomSheetLayout();
			DrawingBottomSheetLayout.SetValue(BottomSheetLayout.PageContentProperty, pageLayout);
			Content = DrawingBottomSheetLayout;
		}
	}
}
