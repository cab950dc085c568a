using System.Collections.Generic;
using iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.AI;

/// <summary>
/// This represents an individual image for use with the optimizer.
/// </summary>
internal class AIImage
{
    // the overlaps as list
    public List<AIOverlap> Overlaps { get; set; } = new();

    // the reference to the original image
    public IImageNode ImageNode { get; }

    // the gain that the optimizer changes 
    private double _gain = 1;
    
    // same as in AIConnection, we need to store the original value
    private double _originalValue = 1;

    /// <summary>
    /// Setting Value runs UpdateOverlaps, which does nothing yet because the list is still empty.
    /// </summary>
    public AIImage(IImageNode imageNode)
    {
        ImageNode = imageNode;
        Value = imageNode.Luminosity;
    }

    // function to create the overlaps later
    public AIOverlap? AddOverlap(AIImage image, double thisValue, double otherValue)
    {
        // the order of the images shouldn't matter -> we need to know if these two images already have an overlap
        foreach (AIOverlap overlap in Overlaps)
        {
            if (overlap.Left == this)
            {
                if (overlap.Right == image)
                {
                    return null;
                }
            }
            else if (overlap.Left == image)
            {
                return null;
            }
        }
        // The new overlap is registered on both images so gain changes on either side reach it.
        AIOverlap newOverlap = new AIOverlap(this, thisValue, image, otherValue);
        Overlaps.Add(newOverlap);
        image.Overlaps.Add(newOverlap);
        return newOverlap;
    }
    
    /// <summary>
    /// All gains are pushed before any error is recomputed, so each error sees this image's current
    /// gain.
    /// </summary>
    private void UpdateOverlaps()
    {
        foreach (AIOverlap overlap in Overlaps)
        {
            overlap.SetGain(this, _gain);
        }
        foreach (AIOverlap overlap2 in Overlaps)
        {
            overlap2.CalculateError();
        }
    }

    public double Value
    {
        get => _originalValue * _gain;
        set
        {
            _originalValue = value;
            UpdateOverlaps();
        }
    }
    
    public double Gain
    {
        get => _gain;
        set
        {
            _gain = value;
            UpdateOverlaps();
        }
    }
}
