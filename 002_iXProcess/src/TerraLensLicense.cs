using System.Collections.Generic;

namespace iXProcess
{
    /// <summary>
    /// The map engine's licence lines, which the program hands to the engine at start-up
    /// (IXProcessConfigurator.InstallLicense). The encoded lines are not part of these sources:
    /// the list is empty, so no licence reaches the engine and its stand-in refuses.
    /// </summary>
    internal static class TerraLensLicense
    {
        public static readonly IReadOnlyList<string> licenseLines = new List<string>();
    }

    /// <summary>
    /// Decoding of the map engine's licence lines. No decoder is part of these sources: decoding
    /// is refused.
    /// </summary>
    internal static class Encrypt
    {
        public static string Decode(string encoded, string key)
        {
            throw new NotSupportedException("Licence lines cannot be decoded in this build.");
        }
    }
}
