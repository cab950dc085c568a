namespace iXProcess.UiImageInspector
{
    /// <summary>Channel tab of the levels and curves tools.</summary>
    public enum TabGroup
    {
        Rgb,
        Red,
        Green,
        Blue,
        Luma,
    }
}
