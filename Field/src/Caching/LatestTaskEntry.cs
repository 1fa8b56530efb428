/*
 * Stores a snapshot of a task as a Realm-persisted object, along with when it was added, when it
 * was last used and whether it is pinned; Create builds a new, unpinned entry from a PostTask.
 */
using System;

using Realms;

using Field.Service;

namespace Field.Caching
{
    public class LatestTaskEntry : RealmObject
    {
        [Preserve]
        [WovenProperty]
        public DateTimeOffset Added { get; set; }

        [Preserve]
        [WovenProperty]
        public DateTimeOffset LastUsed { get; set; }

        [Preserve]
        [WovenProperty]
        public bool Pinned { get; set; }

        [Preserve]
        [WovenProperty]
        public int TypeID { get; set; }

        [Preserve]
        [WovenProperty]
        public string Title { get; set; }

        [Preserve]
        [WovenProperty]
        public int ResponsibleRoleID { get; set; }

        [WovenProperty]
        [Preserve]
        public string Description { get; set; }

        [Preserve]
        [WovenProperty]
        public int InspectionPlanTypeID { get; set; }

        [Preserve]
        [WovenProperty]
        public string InspectionPlanItemKey { get; set; }

        [Preserve]
        [WovenProperty]
        public int InspectionPlanItemID { get; set; }

        /// <summary>
        /// Both timestamps come from separate reads of the local clock, converted to DateTimeOffset
        /// with the local offset. InspectionPlanTypeID and InspectionPlanItemKey are not copied
        /// here, so they keep their defaults (0 and null).
        /// </summary>
        public static LatestTaskEntry Create(PostTask task)
        {
            return new LatestTaskEntry
            {
                Added = DateTime.Now,
                LastUsed = DateTime.Now,
                Pinned = false,
                TypeID = task.TypeID,
                Description = task.Description,
                ResponsibleRoleID = task.ResponsibleRoleID,
                Title = task.Title,
                InspectionPlanItemID = task.InspectionPlanItemID
            };
        }
    }
}
