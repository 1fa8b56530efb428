/*
 * Describes one checklist in a send-checklist report and picks its status color. An existing
 * instance supplies the ID, the closed flag and the identification; an outline supplies only the
 * instance GUID. The constructor does not set Color, so UpdateColor must be called to choose one
 * from the checklist action outbox.
 */
using Common.Caching;
using Common.Caching.Synchronization;
using Common.Models;
using Field.Caching.Synchronization;
using Field.Service;
using Field.Utilities;
using Field.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Common.Utilities;
using Common.Controls;
using Field.ViewModels;
using Field.Caching;

namespace Field.ViewModels
{
    public class SendChecklistItem : IReportGroupItem
	{
		public string IdentificationNumber { get; set; }
		public bool Closed { get; set; }
		public string Name { get; set; }
		public int? ChecklistID { get; set; }

		public int? TypeID { get; set; }

		public string InstanceGuid { get; set; }
		public uint Color { get; set; }
		public SendChecklistItem(SendChecklistTaskChecklist checklist, int typeID, string typeName)
		{
			TypeID = typeID;
			Name = typeName;

			if (checklist.Instance != null)
			{
				var instance = checklist.Instance;
				ChecklistID = instance.ID;
				Closed = instance.Closed;
				IdentificationNumber = instance.Identification;
			}
			else if (checklist.Outline != null)
			{
				var outline = checklist.Outline;
				InstanceGuid = outline.InstanceGuid;
			}
		}
		public void UpdateColor()
		{
			// A saved checklist with pending outbox actions is unsent; otherwise a closed one is
			// completed and an open one is started. A draft known only by GUID is unsent or draft,
			// and with neither ID nor GUID the color stays unchanged.
			if (ChecklistID != null)
                Color = Outbox<ChecklistAction>.Instance.ContainsAction((int)ChecklistID) ? FieldUtilities.UnsentColor : Closed ? FieldUtilities.CompletedChecklistColor : FieldUtilities.StartedChecklistColor;
			else if (!string.IsNullOrEmpty(InstanceGuid))
				Color = Outbox<ChecklistAction>.Instance.ContainsAction(InstanceGuid) ? FieldUtilities.UnsentColor : FieldUtilities.DraftColor;
		}
	}
}
