namespace iXProcess.PreviewsManagement
{
    /// <summary>A set of previews: its id and its shown name.</summary>
    internal interface IPreviewSet
    {
        string SetId { get; }
        string Name { get; set; }
    }
}
