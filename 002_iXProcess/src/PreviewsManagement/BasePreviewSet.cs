namespace iXProcess.PreviewsManagement
{
    /// <summary>
    /// Preview Set in memory
    /// </summary>
    /// <typeparam name="T">Preview Set object to save in the database</typeparam>
    internal class BasePreviewSet<T> : IPreviewSet
    {
        /// <summary>
        /// Id and folder are fixed at creation; only Name can change later.
        /// </summary>
        public BasePreviewSet(string setId, string folderPath)
        {
            this.SetId = setId;
            this.FolderPath = folderPath;
        }

        /// <summary>
        /// Id of the preview set
        /// </summary>
        public string SetId { get; }

        /// <summary>
        /// Name of the preview set
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Path to a set of preview
        /// </summary>
        public string FolderPath { get; }
    }

    /// <summary>
    /// Persistent preview set that is stored in the database
    /// </summary>
    internal class PersistentPreviewSet : BasePreviewSet<Database.ImagePreview>
    {
        /// <summary>
        /// Ties the preview set to the database preview record type.
        /// </summary>
        public PersistentPreviewSet(string setId, string folderPath) : base(setId, folderPath) { }
    }
}
