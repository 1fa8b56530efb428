/*
 * Sends one checklist to the field service. The constructor copies the checklist's IDs, its closed
 * flag and its location, plus the type, planned and project IDs, onto the action. Process uploads
 * the checklist's attachment items first and then commits the checklist itself. The result is
 * reported through the succeeded or failed event.
 */
using Common.Caching.Synchronization;
using Common.Models;
using Field.Models;
using Field.Service;
using Field.Services;
using Field.Utilities;
using System;
using System.Linq;

namespace Field.Caching.Synchronization
{
    public class ChecklistAction : FieldSyncAction<PostChecklist>
    {
        // Serializable properties

        public int TypeID { get; set; }
        public bool Closed { get; set; }
        public string Detail { get; set; }
        public string IdentificationField { get; set; }
        public int? PlannedID { get; set; }
        public bool IsHoldPointsChecklist { get; set; }
        // Constructors

        public ChecklistAction()
        {
        }

        public ChecklistAction(PostChecklist checklist, int typeID, int? plannedID, int projectID, bool isHoldPointsChecklist = false)
        {
            // Parameters

            Data = checklist;

            ObjectID = checklist.ID;
            ObjectGuid = checklist.Guid;

            TypeID = typeID;
            Closed = checklist.Closed;
            PlannedID = plannedID;
            ProjectID = projectID;

            IsHoldPointsChecklist = isHoldPointsChecklist;

            // Location

            SetLocation(checklist.Location);
        }

        // Process

        public override async void Process()
        {
            try
            {
                var service = WS.GetFieldService(Auth, ProjectID, timeout: 180);

                // Only attachment-type items that are not deleted attachments and still carry
                // bytes are uploaded; items whose Data is null or empty are skipped.
                var attachments = Data.Items.Where(x => x.DataTypeEnum == ChecklistItemDataTypeEnum.Attachment && !x.IsDeletedChecklistAttachment() && x.Data?.Any() == true);

                // Commit attachments

                await TryCommitAttachments(service, attachments,

                    getData: item => item.Data,
                    getExtensionWithoutDot: item => item.Filetype,
                    onAttachmentCommitted: (item, binaryStoreGuid) =>
                    {
                        // Clearing Data after an item gets its guid keeps the uploaded bytes out
                        // of the checklist commit; items whose upload failed keep their bytes and
                        // have no guid.
                        item.BinaryStoreGuid = binaryStoreGuid;
                        item.Data = null;
                    }
                );

                // Commit checklist

                await service.CommitChecklist4Async(Data, IsHoldPointsChecklist);

                DispatchProcessSucceededEvent();
            }
            catch (Exception e)
            {
                DispatchProcessFailedEvent(e);
            }
        }
    }
}
