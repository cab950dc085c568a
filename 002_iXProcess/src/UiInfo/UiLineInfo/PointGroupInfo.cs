/*
 * Describes a named group of points by three integer indices (start, end and a representative one)
 * plus a selection flag, which is the only value that can change after construction.
 */
namespace iXProcess.UiInfo.UiLineInfo
{
    internal class PointGroupInfo
    {

        public int RepresentativeIndex { get; }
        public int StartIndex { get; }
        public int EndIndex { get; }
        public string Name { get; }

        public bool IsSelected { get; set; }

        public PointGroupInfo(int repIdx, int startIdx, int endIdx, string name)
        {
            RepresentativeIndex = repIdx;
            StartIndex = startIdx;
            EndIndex = endIdx;
            Name = name;
        }
    }
}
