namespace iXProcess.ColorBalancing
{
    /// <summary>Why a colour balancing job could not run.</summary>
    public enum ColorBalancingError
    {
        None,
        MissingIIQ,
    }
}
