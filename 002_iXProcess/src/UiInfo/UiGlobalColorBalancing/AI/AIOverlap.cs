using System;
using System.Collections.Generic;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.AI;

/// <summary>
/// This class represent an individual overlap for the optimizer
/// </summary>
internal class AIOverlap
{
    // this private variable is updated every time the function CalculateError is called -> this needs to be done after every gain update
    private double _maxDifference;
    // every overlap knows the two other images it overlaps
    public AIImage Left { get; }

    public AIImage Right { get; }

    // true if the two images belong to different lines
    public bool IsSideLap { get; }
    
    //the current error of this overlap
    public double Error { get; private set; }
    
    // the actual gains
    public Dictionary<AIImage, AIConnection> Connections { get; } = new();

    // different options how to calculate the "sharpness" or error of this overlap - means the same overlap has different error based on what you use
    public static int Algorithm = 3;

    public static int SideLapFactor = 1;

    /// <summary>
    /// The constructor computes the first Error, so Error is valid as soon as the overlap exists.
    /// </summary>
    public AIOverlap(AIImage left, double leftValue, AIImage right, double rightValue)
    {
        Left = left;
        Right = right;
        IsSideLap = left.ImageNode.ImageData.LineNo != right.ImageNode.ImageData.LineNo;
        Connections.Add(left, new AIConnection(leftValue));
        Connections.Add(right, new AIConnection(rightValue));

        CalculateError();
    }

    public void SetGain(AIImage source, double gain)
    {
        Connections[source].Gain = gain;
    }

    /// <summary>
    /// Returns the squared change divided by four; e.g. a shift of 20 gives 25. Shifts above 25
    /// also raise _maxDifference.
    /// </summary>
    private double GetErrorFromTooMuchGain(double value, double originalValue)
    {
        var gain = Math.Abs(value - originalValue);
        if (gain > 25 && gain > _maxDifference)
        {
            _maxDifference = gain;
        }
        // this is just a shortcut to emphasize a small error on the alignment -> a too big gain change - that would becomes noticeable while flying
        return Math.Pow(gain / 4, 2);
    }

    /// <summary>
    /// Must be rerun after any gain change on either image; AIImage does this through
    /// UpdateOverlaps.
    /// </summary>
    public void CalculateError()
    {
        // the original difference
        double originalDifference = Math.Pow(Left.Value - Right.Value, 2);
        // the current difference
        double gainedDifference = Math.Pow(Connections[Left].Value - Connections[Right].Value, 2);
        // the too much gain of both images
        var tooMuchGainError = (GetErrorFromTooMuchGain(Connections[Right].Value, Connections[Right].OriginalValue) + GetErrorFromTooMuchGain(Connections[Left].Value, Connections[Left].OriginalValue))/2;
        Error = BalanceError(originalDifference, gainedDifference, tooMuchGainError);
    }

    // calculates the error if one gain changes
    public double CalculateDeltaError(double delta, AIImage rect)
    {
        double originalDifference;
        double gainedDifference;
        double tooMuchGainError;

        // if we change the left image
        if (rect == Left)
        {
            tooMuchGainError = (GetErrorFromTooMuchGain(Connections[Left].Value * (1 + delta), Connections[Left].OriginalValue) + 
                          GetErrorFromTooMuchGain(Connections[Right].Value, Connections[Right].OriginalValue))/2;

            gainedDifference = Math.Pow(Connections[Left].Value * (1 + delta) - Connections[Right].Value, 2);
            originalDifference = Math.Pow(Left.Value * (1 + delta) - Right.Value, 2);
        }
        // if we change the right image
        else
        {
            tooMuchGainError = (GetErrorFromTooMuchGain(Connections[Right].Value * (1 + delta), Connections[Right].OriginalValue) +
                          GetErrorFromTooMuchGain(Connections[Left].Value, Connections[Left].OriginalValue))/2;

            gainedDifference = Math.Pow(Connections[Left].Value - Connections[Right].Value * (1 + delta), 2);
            originalDifference = Math.Pow(Left.Value - Right.Value * (1 + delta), 2);
        }

        return BalanceError(originalDifference, gainedDifference, tooMuchGainError);
    }
    
    // a function where you can change the type of calculating the error
    private double BalanceError(double error0, double error1, double error2)
    {
        double result = 0;

        switch (Algorithm % 10)
        {
            case 0:
                result = error0;
                break;
            case 1:
                result = error1;
                break;
            case 2:
                result = (error0 + error1) / 2;
                break;
            case 3:
                result = (error1 + error2) / 2;
                break;
        }

        if (Algorithm / 10 == 1 && this.IsSideLap)
        {
            result = 0;
        }

        if (Algorithm / 20 == 1 && !this.IsSideLap)
        {
            result = 0;
        }

        // Sidelap errors are divided by the integer SideLapFactor, so 0 would yield infinity or
        // NaN.
        if (this.IsSideLap)
        {
            result /= SideLapFactor;
        }

        return result;
    }
}
