// Stand-in for the native map engine's licence check: it accepts no licence, whatever is given.
namespace InterMAPhics
{
    public static class Licence
    {
        /// <summary>Always refuses: the stand-in holds no licence.</summary>
        public static bool setLicenseStrings(string[] licenseLines)
        {
            EngineLog.post(EngineLog.InternalErrorHigh, "No licence is accepted by the map engine stand-in.");
            return false;
        }
    }
}
