/*
 * Applies the same checks to the stitcher: the same nine results are errors and the same two are
 * warnings. ResultString maps each of these to a message and defaults to "Stitching Ok". Unlike
 * the stacking version, ResultString reads the last result once and reuses it for both the switch
 * and the message text.
 */
using P1.ImageSdk;

namespace iXProcess.Export
{
    public static class StitchingExtension
    {
        public static bool HasError(this Stitching self)
        {
            StitcherResult lastResult = self.GetLastResult();
            // Check if Stitcher had error   
            if (lastResult == StitcherResult.ERROR 
                || lastResult == StitcherResult.FAILED 
                || lastResult == StitcherResult.I_CHECK_FAILED 
                || lastResult == StitcherResult.INCONSISTENT_RESULTS 
                || lastResult == StitcherResult.INSUFFICIENT_TIE_POINTS
                || lastResult == StitcherResult.NO_ACCURACY
                || lastResult == StitcherResult.INVALID_FINE_DEVICE_MODE 
                || lastResult == StitcherResult.NOT_ENOUGH_FINE_POINTS
                || lastResult == StitcherResult.NO_OUTLIER_DETECTION
                )
            {
                // Stitching had error   
                return true; 
            }
            // Any other value, including the two warning values, means no error.
            return false;
        }

        public static bool HasWarning(this Stitching self)
        {
            StitcherResult lastResult = self.GetLastResult();
            // Neither value appears in the error list above, so a single result is never reported
            // as both error and warning.
            if (lastResult == StitcherResult.REDUCED_ACCURACY || lastResult == StitcherResult.REUSED_LAST_FINE_CALIBRATION)
            {
                // Stitching maybe not accurate  
                return true;
            }
            // Error values and unlisted values both end here.
            return false;
        }

        public static string ResultString(this Stitching self)
        {
            StitcherResult lastResult = self.GetLastResult();

            // Returned unchanged for any result not named in the switch, through the empty default
            // branch.
            string stitchingResult = "Stitching Ok";
            switch (lastResult)
            {
                // indicating stitching failes
                case StitcherResult.ERROR:
                case StitcherResult.FAILED:
                case StitcherResult.I_CHECK_FAILED:
                case StitcherResult.INCONSISTENT_RESULTS:
                case StitcherResult.INVALID_FINE_DEVICE_MODE:
                    // Interpolates the enum name, e.g. "Stitching error: I_CHECK_FAILED".
                    stitchingResult = $"Stitching error: {lastResult}";
                    break;
                // indicating stitching might be not accurate
                case StitcherResult.INSUFFICIENT_TIE_POINTS:
                    // HasError still counts this value and the next three as errors, even though
                    // their messages are worded as shortfalls rather than errors.
                    stitchingResult = $"Stitching does not have enough tie points";
                    break;
                case StitcherResult.NO_ACCURACY:
                    stitchingResult = "Stitching has not reached accuracy";
                    break;
                case StitcherResult.NOT_ENOUGH_FINE_POINTS:
                    stitchingResult = "Stitching does not have enough fine points";
                    break;
                case StitcherResult.NO_OUTLIER_DETECTION:
                    stitchingResult = "Stitching has no accuracy";
                    break;
                case StitcherResult.REDUCED_ACCURACY:
                    stitchingResult = "Stitching has reduced accuracy";
                    break;
                case StitcherResult.REUSED_LAST_FINE_CALIBRATION:
                    stitchingResult = "Stitching used last 'fine calibration'";
                    break;
                default:
                    break;
            }

            return stitchingResult;
        }
    }
}
