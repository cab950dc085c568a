namespace iXProcess.UiWizard
{
    /// <summary>Actions the wizard steps ask of the main window (tabs, tools and windows to open).</summary>
    public enum ActionId
    {
        kActionOpenRequirementsTool,
        kActionOpenRoiTab,
        kActionExcludeOutsideROI,
        kActionOpenDuplicateTool,
        kActionOpenOverlapTool,
        kActionOpenPositionTool,
        kActionOpenCheckImagesTool,
        kActionOpenColorBalancingTool,
        kActionOpenAdjustmentsTool,
        kActionOpenProcessingTool,
        kActionOpenReportTool,
        kActionOpenReflyTab,
        kActionOpenLineInfoTool,
        kActionOpenImageInfoTool,
        kActionOpenFlightItemTool,
        kActionOpenDiskManagementWindow,
    }
}
