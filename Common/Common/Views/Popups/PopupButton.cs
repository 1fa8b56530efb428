using System.Windows.Input;

namespace Common.Views.Popups
{
    /// <summary>
    /// A button along the bottom of a CalbedexPopup; the primary one is drawn in the app's color.
    /// </summary>
    public class PopupButton
    {
        public string Title { get; set; }

        public ICommand ClickedCommand { get; set; }

        public bool IsPrimary { get; set; }
    }
}
