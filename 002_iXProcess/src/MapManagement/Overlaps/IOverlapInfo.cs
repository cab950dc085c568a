using iXProcess.Project;

namespace iXProcess.MapManagement.Overlaps
{
    /// <summary>
    /// The forward and backward overlaps and the right and left sidelaps of one image or capture
    /// point; each may be null.
    /// </summary>
    internal interface IOverlapInfo
    {
        Overlap ForwardOverlap { get; set; }
        Overlap BackwardOverlap { get; set; }
        Sidelap RightSidelap { get; set; }
        Sidelap LeftSidelap { get; set; }
    }
}
