/*
 * Static facade over the imaging SDK and this engine's image types. It reports the SDK version and
 * build, installs the shared logger and the sensor profile location, and builds image objects from
 * paths. A path can encode a master/slave pair: CreateImage and ImageExists split such paths with
 * CompoundImage and handle each half by recursion. Any other path maps to one native RawImage
 * wrapped in the engine's RawImage.
 */
using P1.ImageSdk;
using EngineUtils;
using System;
using System.IO;

namespace ImageEngine.Contract
{
    public static class EntryPoint
    {
        public static Version GetSdkVersion()
        {
            return Sdk.GetVersion();
        }

        public static string GetSdkBuild()
        {
            return Sdk.GetBuildHash();
        }

        public static void SetLogger(ILogger logger)
        {
            // Writes the field that Logger reads; passing null turns every Logger call into a
            // no-op.
            Logger._logger = logger;
        }

        public static void SetSensorProfilesLocation(string path)
        {
            Sdk.SetSensorProfilesLocation(path);
        }

        public static IRawImage CreateImage(string path)
        {
            try
            {
                // For a compound path each half is opened separately; if either native open
                // throws, the whole call falls into the catch and yields null.
                if (CompoundImage.IsCompoundImagePath(path, out string master, out string slave))
                {
                    return new CompoundImage(CreateImage(new P1.ImageSdk.RawImage(master)), CreateImage(new P1.ImageSdk.RawImage(slave)));
                }
                else
                {
                    return CreateImage(new P1.ImageSdk.RawImage(path));
                }
            }
            catch (Exception e)
            {
                // Failures are logged at debug level only and reach the caller as null, so callers
                // must check the result.
                Logger.LogDebug("Unable to create image: " + e.Message);
                return null;
            }
        }

        public static bool ImageExists(string path)
        {
            // A compound path exists only when both halves exist, and each half goes through this
            // same check.
            if (CompoundImage.IsCompoundImagePath(path, out string master, out string slave))
                return ImageExists(master) && ImageExists(slave);
            else
                return File.Exists(path);
        }

        public static IRawImage CreateImage(P1.ImageSdk.RawImage nativeImage)
        {
            return new RawImage(nativeImage);
        }

        public static IRawImage CreateCompoundImage(IHaveAuxAndMetaDataOfImage masterImage,
            IHaveAuxAndMetaDataOfImage slaveImage)
        {
            return new CompoundImage(masterImage, slaveImage);
        }

        public static string CreateCompoundImagePath(string masterPath, string slavePath)
        {
            return CompoundImage.CreateCompoundImagePath(masterPath, slavePath);
        }

        public static bool IsCompoundImagePath(string path, out string masterPath, out string slavePath)
        {
            return CompoundImage.IsCompoundImagePath(path, out masterPath, out slavePath);
        }
    }

}
