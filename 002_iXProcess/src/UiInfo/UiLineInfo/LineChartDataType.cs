namespace iXProcess.UiInfo.UiLineInfo
{
    /// <summary>Value a line chart plots for each capture point.</summary>
    public enum LineChartDataType
    {
        Pitch,
        Roll,
        Yaw,
        Altitude,
        SunAngle,
        Speed,
        FootprintGsd,
    }
}
