/*
 * Holds the gain that exposure balancing computes for a single image.
 */
#pragma warning disable CS8618
namespace iXProcess.ColorBalancing;

internal class ColorBalanceImageData {
    public float Gain { get; set; }
}
