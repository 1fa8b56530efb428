/*
 * Pairs a comment type ID with the view settings to start from, and InitialViewSettings stays null
 * until it is assigned.
 */
using System.Reflection;

namespace Field.Service {
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class FieldInsight {


        public int CommentTypeID { get; set; }

        public ViewSettings InitialViewSettings { get; set; }
    }
}
