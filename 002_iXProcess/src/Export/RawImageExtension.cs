/*
 * Reads the Australis calibration values C and H from a raw image's XMP packet and parses each as
 * a double. Missing tags or unparsable numbers raise MissingAustralisCalibrationData, and a
 * missing tag also logs a warning along with the full XMP.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using P1.ImageSdk;
using DalveRix.Logging;

namespace iXProcess.Export
{
    public static class RawImageExtension
    {
        /// <summary>
        /// The group captures greedily up to the last closing tag on the same line, since '.' does
        /// not match a newline.
        /// </summary>
        private static readonly Regex cRegex = new Regex(@"<metriccalibration:C>(.+)<\/metriccalibration:C>", RegexOptions.Compiled);
        private static readonly Regex hRegex = new Regex(@"<metriccalibration:H>(.+)<\/metriccalibration:H>", RegexOptions.Compiled);

        public static (double c, double h) GetAustralisCAndH(this RawImage self)
        {
            string xmpContent = self.GetXmpPacket();
            Match cMatch = cRegex.Match(xmpContent);
            Match hMatch = hRegex.Match(xmpContent);

            // Both tags must match; the two flags in the warning show which one failed.
            if (!cMatch.Success || !hMatch.Success)
            {
                Logger.LogWarning($"Regex to extract australis cal. from XMP, failed: C: {cMatch.Success}, H: {hMatch.Success}");
                Logger.LogDebug("XMP content:\n" + xmpContent + "\n");
                throw new MissingAustralisCalibrationData("Failed to extract australis calibration (C or H) from XMP data");
            }

            string cStr = cMatch.Groups[1].Value;
            string hStr = hMatch.Groups[1].Value;

            try
            {
                // Invariant culture reads '.' as the decimal point on every machine, so "35.12"
                // parses as 35.12 whatever the local culture.
                if (!double.TryParse(cStr, NumberStyles.Any, CultureInfo.InvariantCulture, out double c))
                {
                    throw new MissingAustralisCalibrationData("Failed to convert australis calibration C from XMP into double values");
                }
                if (!double.TryParse(hStr, NumberStyles.Any, CultureInfo.InvariantCulture, out double h))
                {
                    throw new MissingAustralisCalibrationData("Failed to convert australis calibration H from XMP into double values");
                }
                return (c, h);
            }
            catch (Exception ex)
            {
                // The two throws inside the try land here as well, so callers always get this
                // wrapper message with the inner text appended.
                throw new MissingAustralisCalibrationData("Failed to convert australis calibration C or H from XMP into double values: " + ex.Message);
            }
        }
    }
}
