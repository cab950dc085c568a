using iXProcess.MapManagement.Overlaps;
using iXProcess.Project;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    /// <summary>
    /// One image of a colour balancing topology with its preview and its connections along the
    /// line and to the neighbouring lines (ImageNode, PasPanaImageNode).
    /// </summary>
    internal interface IImageNode
    {
        Preview Preview { get; }
        double Luminosity { get; }
        Connection? NextInLine { get; set; }
        Connection? PreviousInLine { get; set; }
        Connection? PreviousLine0 { get; set; }
        Connection? PreviousLine1 { get; set; }
        Connection? NextLine0 { get; set; }
        Connection? NextLine1 { get; set; }
        bool IsLineFlownBackwards { get; set; }
        bool IsLeftSideNext { get; set; }
        Connection? Front { get; }
        Connection? Back { get; }
        double NextInLineOverlapLuminosity { get; }
        double PreviousInLineOverlapLuminosity { get; }
        double PreviousLineLuminosity(bool getFromThis);
        double NextLineLuminosity(bool getFromThis);
        ImageData ImageData { get; }
        IOverlapInfo OverlapInfo { get; }
    }
}
