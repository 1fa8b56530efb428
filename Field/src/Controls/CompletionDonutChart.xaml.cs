/*
 * Draws a circular progress ring: a colored arc covering Fraction of the circle, clockwise from
 * the top, and a thinner gray arc covering the rest. Each time a size or fraction property
 * changes, UpdateView computes the shared start and end points and rebuilds both Path shapes. It
 * then swaps them into MainGrid, which also holds the percentage label. The view sizes itself from
 * the radius and stroke width.
 */
using System;
using Common.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
namespace Field.Controls
{
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompletionDonutChart : ContentView
    {
        /// <summary>
        /// Radius of the arc centerline, default 20. It is combined with StrokeThickness to set the
        /// view's width and height.
        /// </summary>
        public static readonly BindableProperty ChartRadiusProperty =
                               BindableProperty.Create("ChartRadius", typeof(int), typeof(CompletionDonutChart), 20);

        /// <summary>
        /// Width of the main arc's stroke, default 5. Half of it is added on each side so the
        /// stroke is not clipped.
        /// </summary>
        public static readonly BindableProperty StrokeThicknessProperty =
                               BindableProperty.Create("StrokeThickness", typeof(double), typeof(CompletionDonutChart), 5.0);

        /// <summary>
        /// Width of the gray remainder arc, default 3. It does not affect the view's size.
        /// </summary>
        public static readonly BindableProperty FillerStrokeThicknessProperty =
                               BindableProperty.Create("FillerStrokeThickness", typeof(double), typeof(CompletionDonutChart), 3.0);

        /// <summary>
        /// Completed share, read as 0 to 1. For example, 0.25 gives a quarter ring.
        /// </summary>
        public static readonly BindableProperty FractionProperty =
                               BindableProperty.Create("Fraction", typeof(double), typeof(CompletionDonutChart), 0.0);
        /// <summary>
        /// Only toggles the label's visibility. The label text is refreshed on every UpdateView.
        /// </summary>
        public static readonly BindableProperty ShowLabelProperty =
            BindableProperty.Create("ShowLabel", typeof(bool), typeof(CompletionDonutChart), false);

        /// <summary>
        /// The current arcs are kept so the next UpdateView can remove them before adding
        /// replacements.
        /// </summary>
        private Path MainPath;
        private Path FillerPath;

        public int ChartRadius
        {
            get { return (int)GetValue(ChartRadiusProperty); }
            set { SetValue(ChartRadiusProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public double FillerStrokeThickness
        {
            get { return (double)GetValue(FillerStrokeThicknessProperty); }
            set { SetValue(FillerStrokeThicknessProperty, value); }
        }

        public double Fraction
        {
            get { return (double)GetValue(FractionProperty); }
            set { SetValue(FractionProperty, value); }
        }

        public bool ShowLabel
        {
            get { return (bool)GetValue(ShowLabelProperty); }
            set { SetValue(ShowLabelProperty, value); }
        }

        public CompletionDonutChart()
        {
            // Must run before UpdateView, which uses MainGrid and PercentageLabel created by the
            // XAML.
            InitializeComponent();
            UpdateView();
        }

        private void UpdateView()
        {
            // Radius 20 and stroke 5 give 45 by 45, leaving 2.5 of margin for half the stroke on
            // each side.
            HeightRequest = WidthRequest = ChartRadius * 2 + StrokeThickness;
            Size xyRadius = new Size(ChartRadius, ChartRadius);
            // Shifts the angle so 0 points to the top. Fraction 0.25 gives 0.5π minus 0.5π, which
            // is 0, pointing right.
            double radians = (Fraction * 2.0 * Math.PI) - (Math.PI / 2.0);

            // At 0 or 1 the end point would equal the start point. The small nudge keeps the two
            // apart so an arc can still be drawn.
            if (Fraction < 0.001)
            {
                radians += 0.001;
            }
            else if (Fraction > 0.999)
            {
                radians -= 0.001;
            }

            // The main arc takes the long way round only past half. The filler gets the opposite
            // flag.
            bool isLargeArc = (Fraction > 0.5);

            // Top center of the ring, inset by half the stroke.
            Point startPoint = new Point(WidthRequest / 2.0, StrokeThickness / 2.0);

            //get new plotting point
            int r = ChartRadius;
            // The center sits at the radius plus half the stroke from each edge. With radius 20
            // and stroke 5 this is (22.5, 22.5).
            double offset = r + StrokeThickness / 2.0;
            double ax = offset;
            double ay = offset;
            double bx = ax + r * Math.Cos(radians);
            double by = ay + r * Math.Sin(radians);
            Point finalPoint = new Point(bx, by);

            PercentageLabel.Margin = new Thickness(StrokeThickness / 2, 0, 0, 0);
            // Rounds to a whole percent, so 0.456 shows as "46%".
            PercentageLabel.Text = $"{(int)Math.Round(Fraction * 100.0)}%";

            // Old arcs are removed so the grid holds only one pair at a time.
            if (MainPath != null || FillerPath != null)
            {
                MainGrid.Children.Remove(MainPath);
                MainGrid.Children.Remove(FillerPath);
            }

            MainPath = CreateNewMainPath(startPoint, finalPoint, xyRadius, isLargeArc);
            // Uses the same endpoints with the opposite large-arc flag, so the two arcs together
            // cover the full circle.
            FillerPath = CreateNewFillerPath(startPoint, finalPoint, xyRadius, !isLargeArc);

            MainGrid.Children.Add(MainPath, 0, 0);
            MainGrid.Children.Add(FillerPath, 0, 0);
        }

        /// <summary>
        /// Any property that changes geometry or the label text rebuilds both arcs. ShowLabel only
        /// flips visibility.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                case "ChartRadius":
                case "StrokeThickness":
                case "FillerStrokeThickness":
                case "Fraction":
                case "WidthRequest":
                    UpdateView();
                    break;
                case "ShowLabel":
                    PercentageLabel.IsVisible = ShowLabel;
                    break;
            }
        }

        private Path CreateNewMainPath(Point startPoint, Point finalPoint, Size xyRadius, bool isLargeArc)
        {
            return new Path()
            {
                StrokeThickness = this.StrokeThickness,
                Stroke = Color.FromHex(("#Approved").T().Replace("0x", "#")),
                BackgroundColor = Color.Transparent,
                Data = new PathGeometry()
                {
                    Figures = new PathFigureCollection()
                    {
                        new PathFigure()
                        {
                            StartPoint = startPoint,
                            Segments = new PathSegmentCollection()
                            {
                                new ArcSegment(finalPoint, xyRadius, 0, SweepDirection.Clockwise, isLargeArc)
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Drawn counterclockwise from the same start, so it traces the part of the circle the main
        /// arc leaves out.
        /// </summary>
        private Path CreateNewFillerPath(Point startPoint, Point finalPoint, Size xyRadius, bool isLargeArc)
        {
            return new Path()
            {
                StrokeThickness = this.FillerStrokeThickness,
                Stroke = CalbedexUtil.LightGray,
                BackgroundColor = Color.Transparent,
                Data = new PathGeometry()
                {
                    Figures = new PathFigureCollection()
                    {
                        new PathFigure()
                        {
                            StartPoint = startPoint,
                            Segments = new PathSegmentCollection()
                            {
                                new ArcSegment(finalPoint, xyRadius, 0, SweepDirection.CounterClockwise, isLargeArc)
                            }
                        }
                    }
                }
            };
        }
    }
}
