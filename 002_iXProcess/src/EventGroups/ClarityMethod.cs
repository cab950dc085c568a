namespace iXProcess.EventGroups
{
    /// <summary>
    /// The clarity method of the image inspector; its number is handed to ConvertConfig.SetClarity.
    /// </summary>
    public enum ClarityMethod
    {
        Neutral
    }
}
