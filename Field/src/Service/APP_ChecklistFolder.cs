/*
 * A node in a checklist folder tree; Children holds more APP_ChecklistFolder nodes, so the tree
 * can nest to any depth.
 */
using System;
using System.Collections.Generic;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_ChecklistFolder
    {
        public string Name { get; set; }

        /// <summary>
        /// Nullable links to a checklist type, a work package and a workflow; null means the link
        /// is absent.
        /// </summary>
        public int? ChecklistTypeID { get; set; }

        public int? WorkPackageID { get; set; }
        public int? WorkflowID { get; set; }

        /// <summary>
        /// Count and Completed are separate ints, and nothing here keeps Completed within Count.
        /// </summary>
        public int Count { get; set; }
        public int Completed { get; set; }
        public APP_ChecklistFolderTypeEnum Type { get; set; }
        public List<APP_ChecklistFolder> Children { get; set; }

        public APP_ChecklistFolder()
        {

        }

    }
}
