namespace P1WindowsFoundation.Utils
{
    /// <summary>The kind of review that PDFReportCreator writes a report for.</summary>
    public enum MissionDebriefTypes
    {
        PostFlight
    }
}
