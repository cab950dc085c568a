namespace iXProcess.UiInfo.UiWorkflow
{
    /// <summary>
    /// The review fields of the report tab that the summary creators write into the PDF and JSON
    /// summaries.
    /// </summary>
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
