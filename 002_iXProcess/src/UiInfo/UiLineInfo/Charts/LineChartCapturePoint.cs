/*
 * A plain mutable record for one chart point: auto-properties only, with no validation, events or
 * logic.
 */
using System.Windows;
using System.Windows.Shapes;

namespace iXProcess.UiInfo.UiLineInfo.Charts
{
    class LineChartCapturePoint
    {
        public double X { get; set; }
        /// <summary>
        /// Nothing ties this to OriginalEndIndex, so a start after the end is accepted.
        /// </summary>
        public int OriginalStartIndex { get; set; }
        public int OriginalEndIndex { get; set; }
        public double Y { get; set; }
        public double ValueMin { get; set; }
        public double ValueMax { get; set; }
        public bool IsSelected { get; set; }
        public string Name { get; set; }
        public LineChartDataType DataType { get; set; }

        public Rect PixelBounds { get; set; }
        /// <summary>
        /// Nothing here keeps this WPF shape in step with PixelBounds or IsSelected.
        /// </summary>
        public Shape VisualShape { get; set; }
    }
}
