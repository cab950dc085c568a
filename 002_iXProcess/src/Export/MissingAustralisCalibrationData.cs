/*
 * Exception thrown when Australis calibration C or H cannot be obtained.
 */
using System;

namespace iXProcess.Export
{
    public class MissingAustralisCalibrationData : InvalidOperationException
    {
        public MissingAustralisCalibrationData(string message)
            : base(message)
        {
        }
    }
}
