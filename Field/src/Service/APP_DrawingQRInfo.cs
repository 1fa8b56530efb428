/*
 * Information on a drawing upload: whether IsLatest holds, the file name, latest upload ID,
 * drawing ID and date, the project ID and whether there is project access.
 */
using System;

namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_DrawingQRInfo
    {
        public bool IsLatest { get; set; }

        public string FileName { get; set; }

        public int LatestUploadID { get; set; }

        /// <summary>
        /// LatestDrawingID is null when unset, while LatestUploadID is a plain int.
        /// </summary>
        public int? LatestDrawingID { get; set; }

        public DateTime LatestUploadDate { get; set; }

        public int ProjectID { get; set; }

        public bool HasProjectAccess { get; set; }

        public APP_DrawingQRInfo()
        {
        }
    }
}
