/*
 * Lists the report header fields and the approval state as read-write strings and a flag, for the
 * PDF and JSON summary exports to fill and print.
 */
namespace iXProcess.SummaryExport
{
    /// <summary>The report fields the PDF and JSON summaries print.</summary>
    internal interface IReportDataHolder
    {
        string CompanyName { get; set; }
        string Location { get; set; }
        string Aircraft { get; set; }
        string Customer { get; set; }
        string Date { get; set; }
        string Operator { get; set; }
        bool Approved { get; set; }
        string Notes { get; set; }
        string ReviewdBy { get; set; }
    }
}
