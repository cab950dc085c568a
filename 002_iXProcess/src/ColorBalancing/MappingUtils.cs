namespace iXProcess.ColorBalancing;

/// <summary>
/// Mapping between overlap areas and image space for colour balancing. NormalizedPoint is a corner
/// of an overlap in the image's own coordinates scaled to 0..1, as overlaps store it.
/// </summary>
internal class MappingUtils
{
    public class NormalizedPoint
    {
        public NormalizedPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }
}
