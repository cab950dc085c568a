/*
 * Holds one named chart value and whether it is selected.
 */
namespace iXProcess.UiInfo.UiLineInfo.Charts
{
    internal class CapturePoint
    {
        public double Value { get; set; }
        public bool IsSelected { get; set; }
        public string Name { get; set; }
    }
}
