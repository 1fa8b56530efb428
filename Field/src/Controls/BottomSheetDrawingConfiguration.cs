using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;
using Common.Controls;
using Xamarin.Essentials;
using Field.Models;
using Field.Utilities;
using Field.ViewModels;

namespace Field.Controls
{
    /// <summary>
    /// Configuration for the drawing bottom sheet.
    /// </summary>
    public class BottomSheetDrawingConfiguration : BottomSheetConfiguration
    {
        /// <summary>
        /// Set alongside the lists below; BottomSheetIsEmpty does not read it, so a selection alone
        /// never keeps the sheet from counting as empty.
        /// </summary>
        public BimSelection Selection;

        /// <summary>
        /// The current mode.
        /// </summary>
        public Mode Mode;

        /// <summary>
        /// The items to be listed in the registration section.
        /// </summary>
        public List<DrawingCalloutItem> RegistrationItems;

        /// <summary>
        /// The items to be listed in the bim section.
        /// </summary>
        public List<DrawingCalloutItem> ZoneAndRoomItems;

        /// <summary>
        /// The items to be listed in the drawing link section.
        /// </summary>
        public List<DrawingLinkDrawingCalloutItem> DrawingLinkItems;

        /// <summary>
        /// The items to be listed in the planned section.
        /// </summary>
        public List<DrawingCalloutItem> PlannedItems;

        /// <summary>
        /// The selection mode for registrations.
        /// </summary>
        public RegistrationMode RegistrationMode;

        /// <summary>
        /// Whether the 3D-button is shown.
        /// </summary>
        public bool Show3DButton;

        /// <summary>
        /// Whether registrations can be created.
        /// </summary>
        public bool CanCreateRegistrations;

        /// <summary>
        /// The action behind the 3D button.
        /// </summary>
        public ICommand Open3DCommand;

        /// <summary>
        /// The action to confirm the location selection.
        /// </summary>
        public ICommand SelectLocationCommand;

        /// <summary>
        /// Whether the bottom sheet is empty. The bottom sheet is considered empty
        /// if there are no registrations, no zones and no rooms close to the drawing view, it is
        /// NOT in select location mode and it is NOT possible to open 3D data.
        /// </summary>
        public bool BottomSheetIsEmpty =>
            !(RegistrationItems?.Any() ?? false) &&
            !(ZoneAndRoomItems?.Any() ?? false) &&
            !(DrawingLinkItems?.Any() ?? false) &&
            !(PlannedItems?.Any() ?? false) &&
            Mode != Mode.SelectLocation &&
            !CanCreateRegistrations &&
            !Show3DButton;
    }
}
