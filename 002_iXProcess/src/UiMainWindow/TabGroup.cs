namespace iXProcess.UiMainWindow
{
    /// <summary>The main window's two tab rows: workflow tabs and common tabs.</summary>
    public enum TabGroup
    {
        WorkflowTabNo,
        CommonTabNo,
    }
}
