/*
 * Holds an immutable pair of high- and low-resolution preview paths, with an Empty value whose
 * paths are both empty strings.
 */
namespace iXProcess.PreviewsManagement
{
    internal struct PreviewPath
    {
        public static PreviewPath Empty = new PreviewPath("", "");

        public PreviewPath(string highRes, string lowRes)
        {
            HighRes = highRes;
            LowRes = lowRes;
        }

        public string HighRes { get; }
        
        public string LowRes { get; }
    }
}
