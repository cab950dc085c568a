namespace iXProcess.UiInfo.UiImageInfo
{
    /// <summary>Where the shown ground sample distance comes from.</summary>
    public enum GsdCalculationSource
    {
        Camera,
        Footprint,
    }

    /// <summary>Edge of an image footprint, named as the footprint's edge lengths A to D.</summary>
    public enum FootprintEdge
    {
        A,
        B,
        C,
        D,
    }
}
