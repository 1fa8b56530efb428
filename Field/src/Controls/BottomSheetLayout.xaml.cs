/*
 * Keeps a stack of bottom sheets over the page content and drives them with pan and tap gestures
 * on mainRelativeLayout. Push adds a sheet to the stack and the layout, and the ChildAdded handler
 * then opens it. OnPanning moves the topmost sheet while a finger drags it. OnPanned then closes
 * it or snaps it to one of its StepHeights. Pop closes the top sheet, removes it, and on phones
 * sets the fading background and page interactivity from the sheet now on top. The gesture start
 * values and a static Stopwatch carry state from OnPanning to OnPanned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using MR.Gestures;
using Xamarin.Forms;

namespace Field.Controls
{
    /// <summary>
    /// Layout that hosts a stack of bottom sheets above the page content.
    /// </summary>
    public partial class BottomSheetLayout : MR.Gestures.ContentView
    {
        /// <summary>
        /// Opacity the fading background reaches while a fullscreen sheet is at MaxHeight on a
        /// phone.
        /// </summary>
        private static readonly double FadingBackgroundMaxOpacity = 0.3;
        /// <summary>
        /// Static, so one timer is shared by every instance; it measures one drag from its first
        /// OnPanning call to OnPanned.
        /// </summary>
        private static readonly Stopwatch Stopwatch = new Stopwatch();

        public static readonly BindableProperty PageContentProperty =
            BindableProperty.Create("PageContent", typeof(View), typeof(BottomSheetLayout));

        /// <summary>
        /// Topmost entry is the sheet that gestures, taps and Pop act on.
        /// </summary>
        private readonly Stack<BottomSheet> BottomSheetStack;
        /// <summary>
        /// Touch start values captured on the first OnPanning of a drag; zero in any of them means
        /// no drag is being tracked.
        /// </summary>
        private int InitialTouchY;
        private int InitialTouchX;
        /// <summary>
        /// Visible height of the sheet at drag start, |TranslationY| plus top padding, so a start
        /// touch higher than this lies above the sheet.
        /// </summary>
        private int InitialTranslationY;

        /// <summary>
        /// The background content which is underneath the bottom sheet.
        /// </summary>
        public View PageContent
        {
            get => (View) GetValue(PageContentProperty);
            set => SetValue(PageContentProperty, value);
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public BottomSheetLayout()
        {
            InitializeComponent();

            BottomSheetStack = new Stack<BottomSheet>();
        }

        /// <summary>
        /// Pops the topmost bottom sheet.
        /// </summary>
        /// <returns>Whether any bottom sheet was popped.</returns>
        public bool PopTopmostBottomSheet()
        {
            // Pop is started without being awaited, so true is returned before the closing
            // animation ends.
            if (!BottomSheetStack.Any())
            {
                return false;
            }

            Pop();
            return true;
        }

        /// <summary>
        /// Pushes a bottom sheet layout.
        /// </summary>
        /// <param name="bottomSheet">The bottom sheet.</param>
        public void Push(BottomSheet bottomSheet)
        {
            BottomSheetStack.Push(bottomSheet);
            // Subscribed on every push and removed by OnChildAdded itself, so it fires once for
            // the sheet added just below.
            mainRelativeLayout.ChildAdded += OnChildAdded;

            // Y is set to the sheet's HeightRequest. On tablets the width is a fixed 400 and the
            // height is this layout's current Height. On phones SizeProportional makes width 1 and
            // height 1 mean the full size of the parent.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(bottomSheet, AbsoluteLayoutFlags.None);
                Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(bottomSheet,
                    new Rectangle(0, bottomSheet.HeightRequest, 400, Height));
            }
            else
            {
                Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(bottomSheet, AbsoluteLayoutFlags.SizeProportional);
                Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(bottomSheet,
                    new Rectangle(0, bottomSheet.HeightRequest, 1, 1));
            }

            mainRelativeLayout.Children.Add(bottomSheet);

            // Pan handlers are attached only for the first sheet and detached in Pop when the
            // stack empties; any earlier subscription is removed first, so they are never
            // subscribed twice.
            if (BottomSheetStack.Count == 1)
            {
                mainRelativeLayout.Panning -= OnPanning;
                mainRelativeLayout.Panned -= OnPanned;
                mainRelativeLayout.Panning += OnPanning;
                mainRelativeLayout.Panned += OnPanned;
            }
        }

        /// <summary>
        /// Animates the bottom sheet upwards, once it has been added.
        /// </summary>
        private async void OnChildAdded(object sender, ElementEventArgs args)
        {
            // Unsubscribes first so later child additions don't reopen a sheet; Peek is the sheet
            // just pushed.
            mainRelativeLayout.ChildAdded -= OnChildAdded;
            await BottomSheetStack.Peek().Open();
        }

        /// <summary>
        /// Pops the topmost bottom sheet.
        /// </summary>
        public async Task Pop()
        {
            if (BottomSheetStack.Count == 0)
            {
                return;
            }

            // The sheet is awaited closed before removal so its close animation stays visible.
            BottomSheet poppedBottomSheet = BottomSheetStack.Pop();
            await poppedBottomSheet.Close();
            // Child removal and opacity changes are posted to the main thread; the pan detach
            // after this block can run before the posted work does.
            Device.BeginInvokeOnMainThread(() =>
            {
                mainRelativeLayout.Children.Remove(poppedBottomSheet);

                // On tablets the background fade and page interactivity are left as they are.
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    return;
                }

                if (BottomSheetStack.Any())
                {
                    BottomSheet topmostBottomSheet = BottomSheetStack.Peek();
                    // If the revealed sheet is fullscreen-capable and fully raised, within the
                    // default 0.01 tolerance, the page stays blocked and the background fades in
                    // when it is clear. Otherwise the page is re-enabled and any fade is removed.
                    if (topmostBottomSheet.AllowFullscreen &&
                        BottomSheetUtilities.Equals(Math.Abs(topmostBottomSheet.TotalYTranslation), topmostBottomSheet.MaxHeight))
                    {
                        PageContentView.IsEnabled = false;
                        if (BottomSheetUtilities.Equals(FadingBackground.Opacity, 0))
                        {
                            AnimateBackgroundOpacity(FadingBackground.Opacity, FadingBackgroundMaxOpacity, poppedBottomSheet.ClosingAnimationDuration);
                        }
                    }
                    else
                    {
                        PageContentView.IsEnabled = true;
                        if (!BottomSheetUtilities.Equals(FadingBackground.Opacity, 0))
                        {
                            AnimateBackgroundOpacity(FadingBackground.Opacity, 0, poppedBottomSheet.ClosingAnimationDuration);
                        }
                    }
                }
                else
                {
                    if (FadingBackground.Opacity > 0)
                    {
                        AnimateBackgroundOpacity(FadingBackground.Opacity, 0, poppedBottomSheet.ClosingAnimationDuration);
                    }

                    PageContentView.IsEnabled = true;
                }
            });

            // Once no sheet remains, pan handlers are removed; Push adds them again for the next
            // first sheet.
            if (BottomSheetStack.Count == 0)
            {
                mainRelativeLayout.Panning -= OnPanning;
                mainRelativeLayout.Panned -= OnPanned;
            }
        }

        /// <summary>
        /// Changes the vertical translation of the bottom sheet.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The pan args.</param>
        protected void OnPanning(object sender, PanEventArgs e)
        {
            if (BottomSheetStack.Count == 0 || e.Cancelled || e.NumberOfTouches < 1)
            {
                return;
            }

            BottomSheet bottomSheet = BottomSheetStack.Peek();
            // Converts the touch to a distance from the bottom of the view, the same axis as the
            // sheet's |TranslationY|.
            double bottomSheetTouchY = e.ViewPosition.Height - e.Touches[0].Y;

            // While the sheet's own content is scrolled, the drag belongs to that content and the
            // sheet does not move.
            if (bottomSheet.IsScrolled)
            {
                return;
            }

            // Zero in any start value means a new drag, so all three are captured and timing
            // starts.
            if (InitialTouchY == 0 || InitialTouchX == 0 || InitialTranslationY == 0)
            {
                InitialTouchX = (int) e.Touches[0].X;
                InitialTouchY = (int) (bottomSheetTouchY);
                InitialTranslationY = (int) Math.Abs(bottomSheet.TranslationY) + (int) bottomSheet.Padding.Top;

                Stopwatch.Start();
            }

            // A drag that began above the sheet's top edge or right of its width does not move it.
            if (InitialTouchY > InitialTranslationY || InitialTouchX > bottomSheet.Width)
            {
                return;
            }

            bottomSheet.TranslateY(e.DeltaDistance.Y);
        }

        /// <summary>
        /// Snaps the bottom sheet into one of its snappoints.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event args of the event.</param>
        protected async void OnPanned(object sender, PanEventArgs e)
        {
            if (BottomSheetStack.Count == 0 ||
                InitialTouchY == 0 || InitialTranslationY == 0 || InitialTouchX == 0 ||
                e.Cancelled)
            {
                return;
            }

            BottomSheet topmostBottomSheet = BottomSheetStack.Peek();

            // A drag that began outside the sheet is discarded and all state is reset. The width
            // check applies only on tablets here, unlike in OnPanning.
            if (InitialTouchY > InitialTranslationY ||
                Device.Idiom == TargetIdiom.Tablet && InitialTouchX > topmostBottomSheet.Width)
            {
                InitialTouchX = 0;
                InitialTouchY = 0;
                InitialTranslationY = 0;
                Stopwatch.Reset();
                return;
            }

            double touchPositionY = e.ViewPosition.Height - e.Touches[0].Y;
            // This is more accurate than the Velocity parameter in the args of the touch-gesture
            Stopwatch.Stop();
            // Time in stopwatch ticks divided by 1000, so velocity and SwipeThreshold share this
            // unit. Example: a 200-unit rise over 50000 ticks gives 200 / 50 = 4, positive because
            // Y grows upward.
            double threadTimeElapsed = Stopwatch.ElapsedTicks / 1000.0;
            Stopwatch.Reset();
            double velocity = (touchPositionY - InitialTouchY) / threadTimeElapsed;
            // Zeroing InitialTouchY alone is enough, since OnPanning recaptures all start values
            // when any one is zero.
            InitialTouchY = 0;

            // A downward release while the sheet is below MinHeight closes it.
            if (velocity < 0 && Math.Abs(topmostBottomSheet.TranslationY) < topmostBottomSheet.MinHeight)
            {
                await Pop();
            }
            else if (
                Math.Abs(velocity) > topmostBottomSheet.SwipeThreshold ||
                BottomSheetUtilities.Equals(Math.Abs(topmostBottomSheet.TranslationY), topmostBottomSheet.MinHeight, 50))
            {
                // A fast swipe, or a release within 50 of MinHeight, snaps to the next step in the
                // swipe direction, measured from the translation plus the last delta.
                double swipeEnd = topmostBottomSheet.TranslationY + e.DeltaDistance.Y;
                // Upward swipes on a sheet already at MaxHeight do nothing.
                if (velocity > 0 && BottomSheetUtilities.Equals(Math.Abs(topmostBottomSheet.TranslationY), topmostBottomSheet.MaxHeight))
                {
                    return;
                }

                // For ascending StepHeights [100, 300, 600] and |swipeEnd| 350, down gives 300 and
                // up gives 600. With no step in that direction the default 0 is used.
                double nextHeight =
                    velocity < 0
                        ? topmostBottomSheet.StepHeights
                            .TakeWhile(height => height < Math.Abs(swipeEnd))
                            .LastOrDefault()
                        : topmostBottomSheet.StepHeights
                            .SkipWhile(height => height <= Math.Abs(swipeEnd))
                            .FirstOrDefault();
                
                if (Device.Idiom != TargetIdiom.Tablet)
                {
                    // On phones the target step decides the background. A fullscreen sheet going
                    // to MaxHeight blocks the page and fades in. Any other target clears the fade
                    // and re-enables the page.
                    if (topmostBottomSheet.AllowFullscreen && BottomSheetUtilities.Equals(nextHeight, topmostBottomSheet.MaxHeight))
                    {
                        PageContentView.IsEnabled = false;
                        AnimateBackgroundOpacity(FadingBackground.Opacity, FadingBackgroundMaxOpacity, topmostBottomSheet.AnimationDuration);
                    }
                    else if (FadingBackground.Opacity > 0 && !BottomSheetUtilities.Equals(nextHeight, topmostBottomSheet.MaxHeight))
                    {
                        AnimateBackgroundOpacity(FadingBackground.Opacity, 0, topmostBottomSheet.AnimationDuration);
                        PageContentView.IsEnabled = true;
                    }
                    else
                    {
                        PageContentView.IsEnabled = true;
                    }
                }
                
                await topmostBottomSheet.AnimateTo(nextHeight, false);
            }
            else
            {
                // A slow release snaps to the step nearest the current |TranslationY|, and ties go
                // to the later step. With [100, 300, 600] and 220, the distances are 120 and 80,
                // so 300 wins. Aggregate without a seed throws on an empty StepHeights.
                double closestHeight = topmostBottomSheet.StepHeights.Aggregate((x, y) =>
                    Math.Abs(x - Math.Abs(topmostBottomSheet.TranslationY)) <
                    Math.Abs(y - Math.Abs(topmostBottomSheet.TranslationY))
                        ? x
                        : y);
                
                if (Device.Idiom != TargetIdiom.Tablet)
                {
                    if (topmostBottomSheet.AllowFullscreen && BottomSheetUtilities.Equals(closestHeight, topmostBottomSheet.MaxHeight))
                    {
                        AnimateBackgroundOpacity(FadingBackground.Opacity, FadingBackgroundMaxOpacity, topmostBottomSheet.AnimationDuration);
                        PageContentView.IsEnabled = false;
                    }
                    else if (FadingBackground.Opacity > 0 && !BottomSheetUtilities.Equals(closestHeight, topmostBottomSheet.MaxHeight))
                    {
                        AnimateBackgroundOpacity(FadingBackground.Opacity, 0, topmostBottomSheet.AnimationDuration);
                        PageContentView.IsEnabled = true;
                    }
                    else
                    {
                        PageContentView.IsEnabled = true;
                    }
                }
                
                await topmostBottomSheet.AnimateTo(closestHeight, false);
            }
        }

        /// <summary>
        /// Closes the topmost bottom sheet if the background is clicked.
        /// </summary>
        protected virtual async void Background_Clicked(object sender, TapEventArgs e)
        {
            if (BottomSheetStack.Count == 0 || e.Cancelled)
            {
                return;
            }

            BottomSheet bottomSheet = BottomSheetStack.Peek();
            // The Y-from-bottom conversion matches the pan handlers, so it compares directly with
            // the sheet's visible height.
            double touchPositionY = e.ViewPosition.Height - e.Touches[0].Y;
            // A single-touch tap inside the sheet's visible area is not a background tap.
            if (e.NumberOfTouches == 1 &&
                touchPositionY < Math.Abs(bottomSheet.TranslationY) + bottomSheet.Padding.Top)
            {
                return;
            }

            if (bottomSheet.CloseOnBackgroundClicked)
            {
                await Pop();
            }
        }

        /// <summary>
        /// All fades use one animation name on this layout, so each fade is started under the same
        /// handle as earlier ones.
        /// </summary>
        private void AnimateBackgroundOpacity(double startValue, double endValue, uint duration)
        {
            // Use usual Easing as this isn't affected by the swiping-motion
            new Common.Animations.ExtendedAnimation(d =>
            {
                FadingBackground.Opacity = d;
            }, startValue, endValue, Easing.CubicOut).Commit(this, "BackgroundOpacityAnimation", length: duration, easing: Easing.CubicOut);
        }

        /// <summary>
        /// Whether the bottom sheet is on the stack.
        /// </summary>
        /// <param name="bottomSheet">The bottom sheet to check.</param>
        /// <returns>Whether the bottom sheet is on the stack.</returns>
        public bool Contains(BottomSheet bottomSheet)
        {
            return BottomSheetStack.Contains(bottomSheet);
        }
    }
}
