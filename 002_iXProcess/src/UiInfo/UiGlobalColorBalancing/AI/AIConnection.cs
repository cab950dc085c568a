using System;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.AI;

/// <summary>
/// This class represents the connections the optimizer deals with - each overlap has them twice -> one per image
/// </summary>
internal class AIConnection
{
    // private:
    // the gain, that the optimizer changes
    private double _gain = 1;

    // because luminosity can be 0 it's bad to multiply it, so we store the original value
    private double _originalValue = 1;
    
    // public:
    public AIConnection(double value)
    {
        Value = value;
    }

    /// <summary>
    /// The value the optimizer sees is the stored original times the gain; setting it replaces only
    /// the original.
    /// </summary>
    public double Value
    {
        get => _originalValue * _gain;
        set => _originalValue = value;
    }

    public double Gain
    {
        get => _gain;
        // Caps the gain so Value never exceeds 255; e.g. original 100 allows gains from 0 to 2.55.
        // An original of 0 gives an infinite upper bound.
        set => _gain = Math.Clamp(value, 0, byte.MaxValue / _originalValue);
    }

    public double OriginalValue => _originalValue;
}
