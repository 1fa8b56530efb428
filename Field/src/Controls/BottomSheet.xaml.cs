/*
 * Provides a base sheet that slides up from the bottom of a container and rests at set heights.
 * Its position is a negative vertical translation: drags go through TranslateY, while Open, Close
 * and snaps go through AnimateTo, which runs one named animation and mirrors each frame into
 * TotalYTranslation, so both paths share that state. With AllowFullscreen set, the inner
 * WrappingScrollView scrolls only near MaxHeight, so a drag moves the sheet below it. Open
 * attaches the scroll listener that Close detaches.
 */
using Common;
using Common.Animations;
using Common.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public abstract partial class BottomSheet : MR.Gestures.Frame
    {
        #region Properties

        public static readonly BindableProperty AllowFullscreenProperty =
            BindableProperty.Create(nameof(AllowFullscreen), typeof(bool), typeof(BottomSheet), false, BindingMode.OneWay);

        public bool AllowFullscreen
        {
            get => (bool)GetValue(AllowFullscreenProperty);
            set => SetValue(AllowFullscreenProperty, value);
        }

        public static readonly BindableProperty CloseOnBackgroundClickedProperty =
            BindableProperty.Create(nameof(CloseOnBackgroundClicked), typeof(bool), typeof(BottomSheet), true, BindingMode.OneWay);

        public bool CloseOnBackgroundClicked
        {
            get => (bool)GetValue(CloseOnBackgroundClickedProperty);
            set => SetValue(CloseOnBackgroundClickedProperty, value);
        }

        public double SwipeThreshold = 0.05;

        public static readonly BindableProperty BottomSheetContentProperty =
            BindableProperty.Create(nameof(BottomSheetContent), typeof(View), typeof(BottomSheet), null, BindingMode.OneWay);

        public View BottomSheetContent
        {
            get => (View)GetValue(BottomSheetContentProperty);
            set => SetValue(BottomSheetContentProperty, value);
        }

        /// <summary>
        /// Cached list of MinHeight, MedHeight and MaxHeight; OnPropertyChanged clears it so the
        /// next read rebuilds it.
        /// </summary>
        private List<double> _StepHeights;
        public List<double> StepHeights
        {
            get
            {
                if (_StepHeights == null)
                {
                    _StepHeights = new List<double> { MinHeight, MedHeight, MaxHeight };
                }

                // Drops heights that BottomSheetUtilities.Equals matches to 0 with the 0.01
                // argument, then caps each at ContainerHeight; ContainerHeight 800, MinHeight 0
                // and no fullscreen give 320, 320.
                return _StepHeights.Where(height => !BottomSheetUtilities.Equals(height, 0, 0.01))
                                   .Select(height => height < ContainerHeight ? height : ContainerHeight)
                                   .ToList();
            }
        }

        public virtual double MinHeight
        {
            set;
            get;
        }

        public virtual double MedHeight => ContainerHeight / 2.5;
        public virtual uint AnimationDuration => 250;

        public virtual uint ClosingAnimationDuration => 250;

        private static double TopInset => Common.DependencyServices.DependencyServiceFactory.AppUtils.GetSafeAreaInset(false).Top;

        /// <summary>
        /// Gap kept above a fullscreen sheet, e.g. a top inset of 44 gives 64.
        /// </summary>
        public static double TopOffset => TopInset + 20;

        public double MaxHeight
        {
            get
            {
                // With ContainerHeight 800 and TopOffset 64 this gives 736; without fullscreen the
                // sheet rises only to MedHeight.
                if (AllowFullscreen)
                {
                    return ContainerHeight - TopOffset;
                }

                return MedHeight;
            }
        }

        public virtual double OpeningHeight => MedHeight;

        /// <summary>
        /// Negative as the sheet rises: a sheet opened to 320 holds -320.
        /// </summary>
        public double TotalYTranslation;
        public double ContainerHeight;
        public bool IsScrolled;

        public bool IsAnimating
        {
            get
            {
                return this.AnimationIsRunning(AnimationName);
            }
        }

        #endregion Properties

        #region Events

        public event EventHandler Appeared;

        public event EventHandler Disappearing;

        public event EventHandler Disappeared;

        #endregion Events

        #region Setup

        private const string AnimationName = "HeightAnimation";

        protected BottomSheet()
        {
            InitializeComponent();
        }

        protected BottomSheet(BottomSheetConfiguration configuration)
        {
            InitializeComponent();
            ContainerHeight = configuration.ContainerHeight;
            AllowFullscreen = configuration.AllowFullscreen;
            CloseOnBackgroundClicked = configuration.CloseOnBackgroundClicked;
            // The sheet is CornerRadius taller than fullscreen height, e.g. 800 - 64 + 20 = 756,
            // and the bottom margin keeps the content out of that extra strip.
            this.HeightRequest = ContainerHeight - TopOffset + CornerRadius;
            WrappingScrollView.Margin = new Thickness(0, 0, 0, this.CornerRadius);
        }

        #endregion Setup

        #region Actions

        public void TranslateY(double translateYChange)
        {
            var total = TotalYTranslation + translateYChange;

            // A drag cancels a running height animation, whose AnimateTo then returns false.
            this.AbortAnimation(AnimationName);

            // Movement to or below the closed position, or reaching MaxHeight, is not applied;
            // only overshoot past MaxHeight pins the sheet at -MaxHeight.
            if (total >= 0 || Math.Abs(total) >= MaxHeight)
            {
                if (Math.Abs(total) > MaxHeight)
                {
                    TranslationY = -MaxHeight;
                    TotalYTranslation = -MaxHeight;

                    if (AllowFullscreen && !WrappingScrollView.ScrollingEnabled)
                    {
                        WrappingScrollView.ScrollingEnabled = true;
                    }
                }

                return;
            }

            // Scrolling stops once the sheet leaves MaxHeight and resumes when
            // BottomSheetUtilities.Equals matches it to MaxHeight with the 5 argument.
            if (AllowFullscreen)
            {
                if (WrappingScrollView.ScrollingEnabled && total > -MaxHeight)
                {
                    WrappingScrollView.ScrollingEnabled = false;
                }
                else if (!WrappingScrollView.ScrollingEnabled && BottomSheetUtilities.Equals(Math.Abs(total), MaxHeight, 5))
                {
                    WrappingScrollView.ScrollingEnabled = true;
                }
            }

            // E.g. TotalYTranslation -300 and a change of -50 give -350, raising the sheet by 50.
            this.TranslationY += translateYChange;
            TotalYTranslation = total;
        }

        public virtual async Task<bool> AnimateTo(double height, bool closing = false)
        {
            // Reads as (!closing && height < 0) || height > MaxHeight, so only closing may target
            // a negative height.
            if (!closing && height < 0 || height > MaxHeight)
            {
                return false;
            }

            if (AllowFullscreen && !BottomSheetUtilities.Equals(height, MaxHeight, 0.01))
            {
                WrappingScrollView.ScrollingEnabled = false;
            }

            var tcs = new TaskCompletionSource<bool>();
            // Eases TranslationY to -height, copying each frame into TotalYTranslation so a drag
            // started mid-animation continues from the shown position.
            var animation = new ExtendedAnimation((d) =>
            {
                bottomSheet.TranslationY = d;
                TotalYTranslation = bottomSheet.TranslationY;
            }, bottomSheet.TranslationY, -height, Easing.CubicOut);

            // Completes false when cancelled; in fullscreen, scrolling is enabled only after
            // reaching MaxHeight.
            animation.Commit(this, AnimationName, 16, closing ? ClosingAnimationDuration : AnimationDuration, null, (finalVal, Cancelled) =>
            {
                if (Cancelled)
                {
                    tcs.SetResult(false);
                    return;
                }

                tcs.SetResult(true);

                if (AllowFullscreen)
                {
                    if (BottomSheetUtilities.Equals(height, MaxHeight, 0.01))
                    {
                        WrappingScrollView.ScrollingEnabled = true;
                    }
                }
            });

            return await tcs.Task;
        }

        public virtual async Task Open()
        {
            this.WrappingScrollView.Scrolled += WrappingScrollView_Scrolled;
            // The result is ignored, so Appeared fires even if the animation was cancelled.
            await AnimateTo(OpeningHeight);
            Appeared?.Invoke(this, EventArgs.Empty);
        }

        private void WrappingScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            IsScrolled = e.ScrollY >= 0.01;
        }

        public virtual async Task Close()
        {
            Disappearing?.Invoke(this, EventArgs.Empty);
            // Puts the sheet 20 below its resting position, allowed only because closing skips the
            // negative-height check.
            await AnimateTo(-20, true);
            Disappeared?.Invoke(this, EventArgs.Empty);
            this.WrappingScrollView.Scrolled -= WrappingScrollView_Scrolled;
        }

        #endregion Actions

        #region Gestures

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            //needed so that the stepheights are recaculated
            if (propertyName == nameof(AllowFullscreen) || propertyName == nameof(MinHeight) || propertyName == nameof(MedHeight))
            {
                _StepHeights = null;
            }
        }

        #endregion Gestures
    }

    public class BottomSheetConfiguration
    {
        public double ContainerHeight;
        public bool AllowFullscreen;
        public bool CloseOnBackgroundClicked;
    }
}
