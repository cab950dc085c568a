namespace iXProcess.ImageAdjustment
{
    /// <summary>
    /// What an ImageConverter job hands back: the rendered bitmap, the histogram, or both.
    /// </summary>
    internal enum ConvertFlag
    {
        BitmapOnly,
        Histogram,
        BitmapAndHistogram,
        Bitmap = BitmapOnly
    }
}
