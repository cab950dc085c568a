using System;

namespace ObvoNo.Model.Line
{
    /// <summary>
    /// Each set bit turns off one kind of line break. Complete (0) sets none.
    /// </summary>
    [Flags]
    public enum LineBreakFlags
    {
        Complete = 0, // load it all
        Angle = 1 << 0,  // if true, do not break on angle change
        ID = 1 << 1, // if true, do not break on capture event id change
        Timestamp = 1 << 2, // if true, do not break on time change
        Distance = 1 << 3, // if true, do not break on a 50ish kilometer distance (recalibration for drift due to wind)
        CaptureCount = 1 << 4, // if true, will create smaller lines (if total exceeds 700 or so).
    }
}
