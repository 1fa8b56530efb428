/*
 * Carries a checklist to post: its identity, template and commit log, closed state, location, item
 * list and hold point action data. Members marked DataMember(IsRequired = false) are declared
 * optional in serialized form.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace Field.Service {

    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class PostChecklist {

        public int ID { get; set; }

        public string Guid { get; set; }

        [DataMember(IsRequired = false)]
        public int? ManagedByCommentID { get; set; }

        public int TemplateID { get; set; }

        public int CommitLogID { get; set; }

        /// <summary>
        /// This flag sits beside Closed, but nothing in this class links the two values.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool IgnoreClosed { get; set; }

        public bool Closed { get; set; }

        [DataMember(IsRequired = false)]
        public bool IgnoreLocation { get; set; }

        /// <summary>
        /// DeleteLocation, IgnoreLocation and Location are independent properties, so all of them
        /// can be set at the same time.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool DeleteLocation { get; set; }

        public PostLocation Location { get; set; }

        /// <summary>
        /// This list is null until set rather than empty, so check it before iterating.
        /// </summary>
        public List<PostChecklistItem> Items { get; set; }

        [DataMember(IsRequired = false)]
        public int? HoldPointCurrentRoleID { get; set; }

        [DataMember(IsRequired = false)]
        public HoldPointActionEnum HoldPointAction { get; set; }

        [DataMember(IsRequired = false)]
        public string HoldPointReturnDescription { get; set; }

        [DataMember(IsRequired = false)]
        public string HoldPointRevisionGuid { get; set; }
    }
}
