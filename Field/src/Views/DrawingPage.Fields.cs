/*
 * Each field is null until InitializeComponent runs and assigns it, so any code that reads these
 * fields must run after that call. Together they describe the drawing view: a 2D grid and a 3D
 * grid, each with corner button groups, plus the 3D measuring controls, a status bar stack and the
 * floating drawing button. All of these sit inside a bottom sheet layout.
 */
using Common.Controls;
using Field.Controls;
using Xamarin.Forms;

namespace Field.Views
{
	/// <summary>
	/// The named elements of the page, which InitializeComponent (DrawingPage.Layout.cs) builds in code.
	/// </summary>
	public partial class DrawingPage : ExtendedContentPage
	{
		private Grid PageGrid;
		private Grid MainGrid;
		private Grid Grid2D;
		private Grid Grid3D;
		private FrameButtonGroup Frame2DTopRightButtons;
		private StackLayout Stack2DTopCenterButtons;
		private StackLayout Stack2DTopLeftButtons;
		private StackLayout Stack3DTopRightButtons;
		private FrameButtonGroup Frame3DBottomRightButtons;
		private DrawingFrameButtonWhite RemoveCutGizmoButton;
		private DrawingFrameButtonWhite Filter3DButton;
		private FrameButtonGroup Frame3DBottomLeftButtons;
		private StackLayout Stack3DScreenShotButtons;
		private Grid Stack3DMeasureButtons;
		private Slider MeasureAxisCuttingSlider;
		private ScrollableButtonGroup MeasureButtonGroup;
		private FrameButton Expand3DButton;
		private StackLayout PageStatusStackLayout;
		private ContentView StatusBarOverlay;
		private PageStatusBar StatusBar;
		private StackLayout DrawingButton;
		private BottomSheetLayout DrawingBottomSheetLayout;
	}
}
