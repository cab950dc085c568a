namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    /// <summary>
    /// Ordered list of the steps need to do a color balance.
    /// </summary>
    internal class ColorBalanceSequence
    {

    }
}
