using System;

namespace ObvoNo.Model.Line
{
    /// <summary>
    /// Records which kinds of break ended a line as LineBreakFlags bits. LineBreakFlags has no
    /// speed bit, so a speed break leaves no mark.
    /// </summary>
    public static class LineBreakConverter
    {
        public static LineBreakFlags ConvertToLineBreakFlags(bool angle, bool time, bool speed, bool distance, bool captureCount)
        {
            LineBreakFlags flags = LineBreakFlags.Complete;
            if (angle) flags |= LineBreakFlags.Angle;
            if (time) flags |= LineBreakFlags.Timestamp;
            if (distance) flags |= LineBreakFlags.Distance;
            if (captureCount) flags |= LineBreakFlags.CaptureCount;
            return flags;
        }
    }
}
