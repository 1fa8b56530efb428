/*
 * Builds a drawing callout for a control plan registration, either from a cached checklist item or
 * from an outbox action. Both forms keep the control plan ID and its item IDs alongside the base
 * callout fields. Only the cached form sets a tint, the planned flag and a location.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Controls;
using Common.Utilities;
using Field.Caching.Synchronization;
using Field.Service;

namespace Field.Utilities
{
	public class ControlPlanRegistrationDrawingCalloutItem : DrawingCalloutItem
	{
        public int ControlPlanID { get; set; }
        public bool IsPlanned { get; set; }
        public List<int> ControlPlanItemIDs { get; set; }
        public LocationCompactItem Location { get; set; }

		public ControlPlanRegistrationDrawingCalloutItem(ChecklistCompactItem registration)
		{
			ID = registration.ID;
			Text = registration.Title;
			Detail = registration.Detail;
			Icon = "RegistrationDot.png";
			TintColor = registration.GetUIColor();
            ControlPlanID = registration.ControlPlanID;
            IsPlanned = registration.Status == ChecklistStatusEnum.Planned;
		    ControlPlanItemIDs = registration.ControlPlanItemIDs;
            // Only the first location is kept; the value is null when Locations is null or empty.
            Location = registration.Locations?.FirstOrDefault();
        }

        public ControlPlanRegistrationDrawingCalloutItem(ControlPlanRegistrationAction action)
        {
            ID = action.ObjectID;
            Text = action.Name;
            Detail = action.Detail;
            Icon = "RegistrationUnsent.png";
			Guid = action.ObjectGuid;
            ControlPlanID = action.ControlPlanID;
            ControlPlanItemIDs = action.GetItemsIDs();
			// Only an action whose ObjectID is still 0 gets the "(new)" suffix, unlike the
			// checklist callout, which adds it to every outbox action.
			if (action.ObjectID == 0)
            {
                Text += " (" + L.T("new") + ")";
			}
        }
	}
}
