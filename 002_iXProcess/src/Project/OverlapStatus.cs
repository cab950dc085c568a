namespace iXProcess.Project
{
    /// <summary>Result of the overlap check against the required overlap. Stored by name.</summary>
    public enum OverlapStatus
    {
        Undefined,
        NoOverlap,
        BelowTolerance,
        AboveTolerance,
        Approved,
    }
}
