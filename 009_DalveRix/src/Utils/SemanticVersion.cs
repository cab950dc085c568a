/*
 * Provides the application version cut to major.minor.build, taken from this assembly unless set
 * by InitVersion, and the file version in full. Each value is computed on first use and then
 * cached.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace DalveRix.Utils
{
    public static class SemanticVersion
    {        
        private static Version cachedVersion; //To avoid unnessary calculations
        private static Version cachedFileVersion; //To avoid unnessary calculations

        /// <summary>
        /// Replaces any cached value, whether or not Version was read before; null becomes 0.0.0.
        /// </summary>
        public static void InitVersion(Version version) { cachedVersion = PrunedNonSemanticVersion(version ?? new Version("0.0.0")); }

        public static Version Version
        {
            get
            {
                if (cachedVersion != null) return cachedVersion;

                cachedVersion = PrunedNonSemanticVersion(ThisAssembly.GetName().Version ?? new Version("0.0.0"));
                return cachedVersion;
            }
        }

        public static Version FileVersion
        {
            get
            {
                if (cachedFileVersion != null) return cachedFileVersion;

                var fvi = FileVersionInfo.GetVersionInfo(ThisAssembly.Location);
                // Parses the file version string as is, so it keeps all of its parts, unlike
                // Version.
                cachedFileVersion = new Version(fvi.FileVersion);
                return cachedFileVersion;
            }
        }

        private static Assembly ThisAssembly => typeof(SemanticVersion).Assembly;
        /// <summary>
        /// Drops the revision, so 2.5.1.4321 becomes 2.5.1.
        /// </summary>
        private static Version PrunedNonSemanticVersion(Version version)
        {
            return new Version(version.Major, version.Minor, version.Build);
        }
    }
}
