/*
 * Draws a small badge for a task: a tinted icon followed by the task's identifier, over an
 * outlined background. Both constructors run Init to build the layout and store the task. Only the
 * constructor that takes a full TaskAttachmentData makes the badge clickable; a click then passes
 * that stored task to Tapped.
 */
using Android.Content;
using Android.Widget;
using Common.Controls;
using Common.Droid.Utilities;
using Field.Controls.Form;
using System;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

namespace Field.Droid.Controls
{
    public sealed class TaskThumbnailView : LinearLayout
    {
        /// <summary>
        /// Gets the task stored by Init. It is raised only by badges built from a
        /// TaskAttachmentData, since the other constructor never hooks up Click.
        /// </summary>
        public Action<TaskAttachmentData> Tapped;
        TaskAttachmentData Task;

        /// <summary>
        /// Wraps the task number in new data that sets only the identification field, for a badge
        /// that shows the number but takes no taps.
        /// </summary>
        public TaskThumbnailView(Context context, string taskNo) : base(context)
        {
            Init(new TaskAttachmentData()
            {
                IdentificationField = taskNo,
            }, context);
        }

        public TaskThumbnailView(Context context, TaskAttachmentData task) : base(context)
        {
            Init(task, context);

            this.Clickable = true;
            this.Click += OnClick;
        }

        void Init(TaskAttachmentData task, Context context)
        {
            Task = task;

            // The 8 dp right margin keeps a row of badges apart, and centre gravity lines each one
            // up vertically in its parent.
            LayoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent)
            {
                RightMargin = Utils.PixelsFromDp(8),
                Gravity = Android.Views.GravityFlags.CenterVertical,
            };

            var shapeDrawable = Resources.GetDrawable(Resource.Drawable.shape).Mutate() as Android.Graphics.Drawables.GradientDrawable;
            // The stroke colour comes from the task, drawn one dp wide around this badge's own copy of the shape.
            shapeDrawable.SetStroke(Utils.PixelsFromDp(1), task.StrokeColor.ToAndroid());
            SetBackgroundDrawable(shapeDrawable);

            var titleView = new TextView(context);
            titleView.SetTextSize(Android.Util.ComplexUnitType.Sp, 18f);
            titleView.SetTextColor(Color.Black);
            titleView.Text = task.IdentificationField;

            var iconView = new ImageView(context);
            iconView.SetImageResource(Xamarin.Forms.Platform.Android.ResourceManager.GetDrawableByName("TaskDrafts.png"));
            // IconColor is a colour string handed to Color.ParseColor, so it must be in a format
            // Android can parse or the call throws.
            iconView.SetColorFilter(Color.ParseColor(task.IconColor));
            // These limits and the padding below are raw pixels, unlike the dp-converted margin
            // and stroke, so they look smaller on dense screens.
            iconView.SetMaxWidth(16);
            iconView.SetMaxHeight(16);
            iconView.SetScaleType(ImageView.ScaleType.FitCenter);
            iconView.SetPadding(0, 8, 8, 0);

            // Views added to a LinearLayout appear in the order they are added, so the icon comes
            // before the title.
            this.AddView(iconView);
            this.AddView(titleView);
        }

        void OnClick(object sender, System.EventArgs eventArgs)
        {
            Tapped?.Invoke(Task);
        }
    }
}
