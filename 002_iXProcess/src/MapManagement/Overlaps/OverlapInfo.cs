/*
 * Holds four overlap records for an image: forward and backward overlaps and right and left
 * sidelaps. All four start null.
 */
using iXProcess.Project;

namespace iXProcess.MapManagement.Overlaps
{
    class OverlapInfo : IOverlapInfo
    {
        public OverlapInfo()
        {

        }


        public Overlap ForwardOverlap
        {
            get;
            set;
        }

        public Overlap BackwardOverlap
        {
            get;
            set;
        }

        public Sidelap RightSidelap
        {
            get;
            set;
        }

        public Sidelap LeftSidelap
        {
            get;
            set;
        }
    }
}
