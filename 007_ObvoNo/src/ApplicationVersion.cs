namespace ObvoNo;

/// <summary>
/// Version and release text of the running program, filled at start from SemanticVersion and
/// shown by the window and the log. A struct, so a field of this type can be filled in place.
/// </summary>
public struct ApplicationVersion
{
    public int major;
    public int minor;
    public int build;
    public string copyright;
    public string releaseType;
}
