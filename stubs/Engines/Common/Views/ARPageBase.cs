// Stand-in for the AR page (the camera view with the building model laid over it; not rebuilt here):
// a plain page that keeps the AR state — session, camera placed above the floor picked in 3D, the
// element picked — shows where the camera is, and drives the element drawer. TapElement stands in
// for a user's tap on an element in the camera view.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BIMProxy;
using Calbedex.Shared.Geometry3D;
using Common.Ar.Model;
using Common.Controls;
using Common.ViewModels;
using Xamarin.Forms;

namespace Common.Views
{
    public abstract class ARPageBase : ExtendedContentPage
    {
        /// <summary>
        /// Height of the eye above the floor in metres.
        /// </summary>
        const double EyeHeight = 1.6;

        /// <summary>
        /// The AR page on screen, which the app pauses and resumes.
        /// </summary>
        static ARPageBase current;

        readonly Label cameraLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };
        readonly Double3 startEye;
        int pickedElement;

        protected readonly Grid MainGrid;
        protected Drawer Callout3D;
        protected ARSession AR;
        protected ARCamera arCam;

        /// <summary>
        /// The floor the AR view stands on, in render space.
        /// </summary>
        protected PickInfo pickInfo;

        public ARViewModelBase ViewModel { get; }

        /// <summary>
        /// The levels and rooms of the building, read when the page shows.
        /// </summary>
        public List<ViewLevel> Levels { get; private set; }
        public List<ResponseRoom> Rooms { get; private set; }

        /// <summary>
        /// Whether the camera moved away from where the AR view started.
        /// </summary>
        public bool IsPositionChanged => !SamePlace(arCam.EyePos, startEye);

        protected ARPageBase(ARViewModelBase viewModel)
        {
            ViewModel = viewModel;
            BindingContext = viewModel;
            Title = "TwinBIM";

            pickInfo = viewModel.PickInfo ?? new PickInfo();
            var floor = pickInfo.Position;
            startEye = new Double3(floor.X, floor.Y + EyeHeight + viewModel.FloorOffset, floor.Z);
            arCam = new ARCamera { EyePos = startEye };
            if (viewModel.Selection?.CameraDirection is Double3 direction)
                arCam.ViewDirection = direction;
            AR = new ARSession();

            MainGrid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions = { new RowDefinition { Height = GridLength.Star }, new RowDefinition { Height = GridLength.Auto } }
            };
            MainGrid.Children.Add(cameraLabel, 0, 0);
            Content = MainGrid;
            UpdateCameraLabel();

            viewModel.CloseRequested += ViewModel_CloseRequested;
            CreateCallout3D();
        }

        public static void OnSleep()
        {
            current?.AR?.OnPause();
        }

        public static void OnResume()
        {
            current?.AR?.Start();
        }

        protected virtual void CreateCallout3D()
        {
        }

        /// <summary>
        /// The drawer's primary action.
        /// </summary>
        public virtual void CreateRegistration()
        {
        }

        /// <summary>
        /// Called when the building has no rooms to place the model by.
        /// </summary>
        protected abstract void ReportErrorOnBuilding();

        /// <summary>
        /// The picked element's name, noted on the selection.
        /// </summary>
        protected abstract string GetElementName(int elementID);

        /// <summary>
        /// Reads the picked element's properties into the selection.
        /// </summary>
        protected abstract void UpdateElementProperties();

        protected abstract Task<List<ViewLevel>> GetBimLevels();
        protected abstract Task<List<ResponseRoom>> GetBimRooms();

        /// <summary>
        /// A user's tap on an element in the camera view: it is marked and the drawer shows it.
        /// </summary>
        public void TapElement(int elementID)
        {
            pickedElement = elementID;
            var name = GetElementName(elementID);
            ViewModel.ElementFilter?.SetMarked(elementID);
            Callout3D?.Show(name ?? "");
            UpdateElementProperties();
        }

        /// <summary>
        /// Hides the picked element and closes the drawer.
        /// </summary>
        protected void Peel()
        {
            if (pickedElement > 0)
                ViewModel.ElementFilter?.AddHidden(pickedElement);
            CloseCallout3D(true);
        }

        /// <summary>
        /// Clears the picked element from the view and the selection.
        /// </summary>
        protected void DeselectElement()
        {
            pickedElement = 0;
            ViewModel.ElementFilter?.SetMarked(0);
            if (ViewModel.Selection != null)
            {
                ViewModel.Selection.ElementID = 0;
                ViewModel.Selection.ElementName = null;
                ViewModel.Selection.ElementUniqueID = null;
            }
        }

        /// <summary>
        /// Hides the drawer, which deselects the element.
        /// </summary>
        /// <param name="refresh">Whether the view redraws; the stand-in draws nothing.</param>
        protected void CloseCallout3D(bool refresh)
        {
            if (Callout3D != null && Callout3D.IsVisible)
                Callout3D.Hide();
            else
                DeselectElement();
        }

        /// <summary>
        /// The camera view with the model over it, as JPEG bytes; the stand-in's is a plain picture.
        /// </summary>
        protected void TakeScreenshot(Action<byte[]> done)
        {
            done?.Invoke(new BimServer.Rendering.PlainRenderer(null).BackbufferToJpeg());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            current = this;
            AR.Start();
            UpdateCameraLabel();
            ReadBuilding();
        }

        protected override void OnDisappearing()
        {
            AR.OnPause();
            if (current == this)
                current = null;
            base.OnDisappearing();
        }

        async void ReadBuilding()
        {
            Levels = await GetBimLevels();
            Rooms = await GetBimRooms();
            if (Rooms == null || !Rooms.Any(r => r.Rooms?.Any() == true))
                ReportErrorOnBuilding();
        }

        async void ViewModel_CloseRequested(object sender, EventArgs e)
        {
            ViewModel.CloseRequested -= ViewModel_CloseRequested;
            AR.Stop();
            if (current == this)
                current = null;
            await Navigation.PopModalAsync();
        }

        void UpdateCameraLabel()
        {
            var eye = arCam.EyePos;
            cameraLabel.Text = string.Format(CultureInfo.InvariantCulture, "AR camera at {0:F2}, {1:F2}, {2:F2}", eye.X, eye.Y, eye.Z);
        }

        static bool SamePlace(Double3 a, Double3 b)
        {
            return Math.Abs(a.X - b.X) < 1e-6 && Math.Abs(a.Y - b.Y) < 1e-6 && Math.Abs(a.Z - b.Z) < 1e-6;
        }
    }
}
