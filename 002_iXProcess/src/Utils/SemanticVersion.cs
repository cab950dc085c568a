using System.Diagnostics;
using System.Reflection;

namespace iXProcess.Utils
{
    /// <summary>
    /// Version numbers of the assembly holding this type, each computed once and cached.
    /// </summary>
    public static class SemanticVersion
    {
        private static Version? cachedVersion;
        private static Version? cachedFileVersion;

        // prune all non-semantic information from the version string
        public static Version Version
        {
            get
            {
                if (cachedVersion != null)
                {
                    return cachedVersion; // don't need to calculate this more than once.
                }

                cachedVersion = PrunedNonSemanticVersion(ThisAssembly.GetName().Version ?? new Version("0.0.0"));
                return cachedVersion;
            }
        }


        public static Version FileVersion
        {
            get
            {
                if (cachedFileVersion != null)
                {
                    return cachedFileVersion;
                }

                // Keeps all four parts of the file version. A null or non-numeric FileVersion
                // makes the Version constructor throw, and nothing is cached then.
                cachedFileVersion = new Version(FileVersionInfo.GetVersionInfo(ThisAssembly.Location).FileVersion);

                return cachedFileVersion;
            }
        }

        // get the executing assembly
        private static Assembly ThisAssembly
        {
            get
            {
                return typeof(SemanticVersion).Assembly;
            }
        }

        // filter out all non-sematic information from the version string.
        private static Version PrunedNonSemanticVersion(Version version)
        {
            return new Version(version.Major, version.Minor, version.Build);
        }
    }
}
