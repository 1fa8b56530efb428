using Xamarin.Forms;

namespace Field.Controls
{
    /// <summary>
    /// An editor with limited height and scrolling.
    /// </summary>
    public class ChatEditor : Editor
    {
        /// <summary>
        /// The default of 0.0 caps measurement at zero height until a value is set, and the setter
        /// is private, so only a binding or style can change it.
        /// </summary>
        public static readonly BindableProperty MaxHeightProperty =
            BindableProperty.Create(nameof(MaxHeight), typeof(double),
            typeof(ChatEditor), 0.0);

        /// <summary>
        /// The maximum height of the editor.
        /// </summary>
        public double MaxHeight
        {
            get { return (double) GetValue(MaxHeightProperty); }
            private set { SetValue(MaxHeightProperty, value); }
        }

        public ChatEditor()
        {
            TextChanged += Editor_TextChanged;
        }

        /// <summary>
        /// Every change sets a new SizeRequest.
        /// </summary>
        /// <param name="sender">The editor.</param>
        /// <param name="e">Sender args.</param>
        private void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Re-measures on every change so the editor grows with its text until the cap in
            // OnMeasure stops it.
            InvalidateMeasure();
        }

        /// <summary>
        /// Sets the maximum height.
        /// </summary>
        /// <param name="widthConstraint">Width contraint.</param>
        /// <param name="heightConstraint">Height constraint.</param>
        /// <returns>The size request limited to the maximum height.</returns>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // Only the height offered to the base measurement is capped; the size the base returns
            // is passed on unchanged.
            if (heightConstraint > MaxHeight)
            {
                heightConstraint = MaxHeight;
            }

            return base.OnMeasure(widthConstraint, heightConstraint);
        }
    }
}
