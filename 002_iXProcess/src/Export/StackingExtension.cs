/*
 * Classifies the stacker's last result as error, warning or neither, and turns it into a readable
 * message. Each method calls GetLastResult itself, so each answer reflects the stacker's state
 * when that method is called. Nine result values count as errors and two as warnings; every other
 * value is treated as success by all three methods.
 */
using P1.ImageSdk;

namespace iXProcess.Export
{
    public static class StackingExtension
    {

        /// <summary>
        /// Check if Stacking had major error, see StackerResult enum values
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        public static bool HasError(this Stacking self)
        {
            // Read once and compared against the full error set below.
            StackerResult lastStackerResult = self.GetLastResult();

            // Only the first five of these nine produce the generic "Stacking error" text in
            // ResultString; the other four get their own wording there but still count as errors
            // here.
            if (lastStackerResult == StackerResult.ERROR || lastStackerResult == StackerResult.FAILED ||
                lastStackerResult == StackerResult.I_CHECK_FAILED || lastStackerResult == StackerResult.INCONSISTENT_RESULTS ||
                lastStackerResult == StackerResult.INSUFFICIENT_TIE_POINTS || lastStackerResult == StackerResult.NO_ACCURACY ||
                lastStackerResult == StackerResult.INVALID_FINE_DEVICE_MODE || lastStackerResult == StackerResult.NOT_ENOUGH_FINE_POINTS ||
                lastStackerResult == StackerResult.NO_OUTLIER_DETECTION)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if Stacking has warning, see StackerResult enum values
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        public static bool HasWarning(this Stacking self)
        {
            StackerResult lastStackerResult = self.GetLastResult();

            // These two values are disjoint from the error set, so HasError and HasWarning never
            // both return true for the same result.
            if (lastStackerResult == StackerResult.REDUCED_ACCURACY || lastStackerResult == StackerResult.REUSED_LAST_FINE_CALIBRATION)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get Stacking result as a string
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        public static string ResultString(this Stacking self)
        {
            // Kept when the result matches no case below, which covers every value outside the
            // error and warning sets.
            string stackingResult = "Stacking Ok";
            switch(self.GetLastResult())
            {
                case StackerResult.ERROR:
                case StackerResult.FAILED:
                case StackerResult.I_CHECK_FAILED:
                case StackerResult.INCONSISTENT_RESULTS:
                case StackerResult.INVALID_FINE_DEVICE_MODE:
                    // GetLastResult is queried again for the text, so the message carries the enum
                    // name, e.g. "Stacking error: FAILED".
                    stackingResult = $"Stacking error: {self.GetLastResult()}";
                    break;
                case StackerResult.INSUFFICIENT_TIE_POINTS:
                    stackingResult = $"Stacking does not have enough tie points";
                    break;
                case StackerResult.NO_ACCURACY:
                    stackingResult = "Stacking has not reached accuracy";
                    break;
                case StackerResult.NOT_ENOUGH_FINE_POINTS:
                    stackingResult = "Stacking does not have enough fine points";
                    break;
                case StackerResult.NO_OUTLIER_DETECTION:
                    stackingResult = "Stacking has no accuracy";
                    break;
                case StackerResult.REDUCED_ACCURACY:
                    stackingResult = "Stacking has reduced accuracy";
                    break;
                case StackerResult.REUSED_LAST_FINE_CALIBRATION:
                    stackingResult = "Stacking reused last fine calibration";
                    break;
            }
            return stackingResult;
        }
    }
}
