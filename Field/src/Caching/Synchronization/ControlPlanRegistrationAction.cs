/*
 * Sends one control plan registration to the field service. The constructor flattens the
 * registration's item IDs into a delimited string, so single IDs can be found with a substring
 * test. Process uploads the registration's photos that carry bytes and then commits the
 * registration. The outcome is reported through the succeeded or failed event.
 */
using Common.Caching.Synchronization;
using Common.Models;
using Field.Models;
using Field.Service;
using Field.Services;
using Field.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using File = System.IO.File;

namespace Field.Caching.Synchronization
{
    public class ControlPlanRegistrationAction : FieldSyncAction<APP_PostControlPlanRegistration>
    {
        /// <summary>
        /// Also wraps both ends of ItemIDs, so every stored ID sits between two separators.
        /// </summary>
        public const string ItemIDSeparator = "|";

        // Serializable properties

        public string ItemIDs { get; set; }
        public string Detail { get; set; }
        public string Name { get; set; }
        public int ControlPlanID { get; set; }
        public int? PlannedID { get; set; }

        // Constructors

        public ControlPlanRegistrationAction()
        {
        }

        public ControlPlanRegistrationAction(APP_PostControlPlanRegistration registration, int controlPlanID, int? plannedID, int projectID)
        {
            // Parameters

            Data = registration;

            ObjectID = registration.ID;
            ObjectGuid = registration.Guid;
            ProjectID = projectID;

            // Example: item IDs [4, 17] give "|4|17|", and an empty list gives "||".
            ItemIDs = ItemIDSeparator + string.Join(ItemIDSeparator, registration.ItemIDs.Select(item => item.ToString())) + ItemIDSeparator;
            ControlPlanID = controlPlanID;
            PlannedID = plannedID;

            // Location

            SetLocation(registration.Location);
        }

        // Object methods

        public bool HasItemID(int itemID)
        {
            // The surrounding separators make this a whole-ID match: HasItemID(7) searches for
            // "|7|", which "|17|" does not contain.
            return ItemIDs.Contains(ItemIDSeparator + itemID + ItemIDSeparator);
        }

        // Mapping methods

        public List<int> GetItemsIDs()
        {
            // Splitting "|4|17|" on '|' yields empty strings at both ends, which are filtered out,
            // leaving [4, 17]; int.Parse throws if ItemIDs holds any non-numeric segment.
            return ItemIDs.Split(ItemIDSeparator[0]).Where(s => !string.IsNullOrEmpty(s)).Select(int.Parse).ToList();
        }

        // Process

        public override async void Process()
        {
            try
            {
                var service = WS.GetFieldService(Auth, ProjectID, timeout: 180);

                var commitAttachmentsSuccess = await TryCommitAttachments(service, Data.Photos.Where(p => p.Data?.Any() == true),

                    getData: image => image.Data,
                    getExtensionWithoutDot: image => System.IO.Path.GetExtension(image.FileName),
                    onAttachmentCommitted: (image, binaryStoreGuid) =>
                    {
                        image.BinaryStoreGuid = binaryStoreGuid;
                        image.Data = null;
                    }
                );

                // Committed regardless of the upload result; photos that failed to upload keep
                // their Data and have no BinaryStoreGuid.
                await service.CommitControlPlanRegistrationAsync(Data);

                DispatchProcessSucceededEvent();
            }
            catch (Exception e)
            {
                DispatchProcessFailedEvent(e);
            }
        }
    }
}
