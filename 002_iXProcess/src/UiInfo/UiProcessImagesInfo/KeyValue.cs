namespace iXProcess.UiInfo.UiProcessImagesInfo
{
    /// <summary>
    /// Columns of the token grid (FileNameBuildingViewModel's itemsColumns) for each kind of name a
    /// recipe builds: file name tokens in rows of five, as the building blocks lay themselves out;
    /// folder name tokens in one column, as the disk management destination has them.
    /// </summary>
    internal static class KeyValue
    {
        internal static class ItemType
        {
            public const int FileName = 5;
            public const int FolderName = 1;
        }
    }
}
