// Stand-in for the vendor licence library (P1License). It always refuses: no feature, no licence,
// not demo. It makes and accepts no key; only the members that the programs call are here.
namespace P1License
{
    public static class LicenseManager
    {
        public enum ProductId { ixProcess }

        public enum Feature
        {
            TerraLensCollecting = 1,
            TerraLensTraining = 2,
            IxProcessProject = 3,
            kFeatureSample = 4,
            kFeatureBeyondNadir = 5,
            Slicer = 111,
            SlicerCameraControl = 112,
        }

        const string Refused = "No licence service on this system.";

        public static void Setup(ProductId product, bool demo = false)
        {
            Logger.Current?.LogInformation("Licence check for {0}: no licence service, every feature refused", product);
        }

        public static void ReInitialize() { }

        public static bool IsFeatureAvailable(Feature feature, bool log = true) => false;

        public static bool IsFeatureExpired(Feature feature) => false;

        public static string GetFeatureType(Feature feature) => "none";

        public static DateTime? GetFeatureExpirationDate(Feature feature) => null;

        public static bool IsDemoVendor() => false;

        public static bool IsLegacyLicenseAvailable() => false;

        public static bool IsLegacyLicenseWithRieglAvailable() => false;

        /// <summary>No fingerprint can be read without the licence service.</summary>
        public static string GetLicenseRequest() => null;

        public static string GetRecipientInfo() => null;

        public static bool InstallLicense(string licenseKey, ref string receipt)
        {
            receipt = Refused;
            return false;
        }

        public static bool TransferLicense(string request, ref string result)
        {
            result = Refused;
            return false;
        }
    }

    public interface ILogger
    {
        void LogError(Exception exception, string message, params object[] args);
        void LogError(string message, params object[] args);
        void LogInformation(string message, params object[] args);
        void LogDebug(string message, params object[] args);
        void LogWarning(string message, params object[] args);
        void LogDebug(Exception exception, string message, object[] args);
    }

    public static class Logger
    {
        internal static ILogger Current { get; private set; }

        public static void SetLogger(ILogger logger) => Current = logger;
    }
}
