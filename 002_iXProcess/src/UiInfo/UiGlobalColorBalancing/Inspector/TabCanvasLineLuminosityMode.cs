namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector
{
    /// <summary>
    /// The luminosities the line tab's canvas shows per image: the topology's original values,
    /// the preview's average, or its mid-tones.
    /// </summary>
    internal static class TabCanvasLineLuminosityMode
    {
        public const int ShowOriginal = 0;
        public const int ShowAverage = 1;
        public const int ShowMidTones = 2;
    }
}
