namespace DalveRix.Utils
{
    /// <summary>
    /// Version of a program as its start-up fills it from SemanticVersion and shows it (splash
    /// screen, About window, log).
    /// </summary>
    public struct ApplicationVersion
    {
        public int major;
        public int minor;
        public int build;
        public string copyright;
        public string releaseType;
    }
}
