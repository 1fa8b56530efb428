/*
 * Carries one flag telling handlers whether the roadblock update button is toggled.
 */
namespace Field.Controls
{
    public class RoadblockUpdateButtonEventArgs
    {
        public bool RoadblockUpdateButtonToggled { get; set; }
    }
}
