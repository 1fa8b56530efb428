/*
 * One folder in the file store: type, ID, name, detail, parent, read and write rights, file count,
 * size and whether it contains files.
 */
namespace Field.Service
{
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class APP_FileStoreFolder
    {
        public APP_FileStoreFolderTypeEnum FolderType { get; set; }
        public int ID { get; set; }

        public string Name { get; set; }

        public string Detail { get; set; }

        /// <summary>
        /// Null when no parent is set; through this ID, folders can form a tree.
        /// </summary>
        public int? ParentID { get; set; }

        public bool CanReadFiles { get; set; }
        public bool CanWriteFiles { get; set; }

        public int FileCount { get; set; }

        public double Size { get; set; }

        public bool ContainsFiles { get; set; }
    }
}
