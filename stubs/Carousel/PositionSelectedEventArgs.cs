// Stand-in for the CarouselView.FormsPlugin package (not served here): the argument of
// CarouselViewControl.PositionSelected.
using System;

namespace CarouselView.FormsPlugin.Abstractions
{
    public class PositionSelectedEventArgs : EventArgs
    {
        /// <summary>
        /// The position now shown.
        /// </summary>
        public int NewValue { get; set; }
    }
}
