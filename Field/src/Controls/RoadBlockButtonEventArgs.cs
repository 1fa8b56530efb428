/*
 * Event data reporting whether the roadblock button is now toggled on.
 */
using System;
namespace Field.Controls
{
    public class RoadBlockButtonEventArgs:EventArgs
    {
        public bool RoadBlockButtonToggled { get; set; }
    }
}
