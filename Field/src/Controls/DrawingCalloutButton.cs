using System;
using System.Windows.Input;

namespace Field.Controls
{
    /// <summary>
    /// A small image button beside the primary button of a drawing's bottom sheet. Command wins
    /// over Click when both are set.
    /// </summary>
    public class DrawingCalloutButton
    {
        public string Image { get; set; }
        public ICommand Command { get; set; }
        public Action Click { get; set; }
    }
}
