/*
 * Holds the totals of one export run, which the caller fills in through public fields, and turns
 * them into per-stage MB/s throughput figures and a tab-aligned text summary. Each speed divides a
 * byte total by a combined stage time, and a near-zero time gives 0 instead of a division. The
 * helper class supplies that zero check and the plural suffix used in the summary.
 */
using System;

namespace iXProcess.Export
{
    static class TimeSpanExtensions
    {
        /// <summary>
        /// Treats any span under 0.001 ms in either direction as zero; the speed properties use
        /// this to avoid dividing by a zero time.
        /// </summary>
        public static bool IsZero(this TimeSpan span)
        {
            return Math.Abs(span.TotalMilliseconds) < 0.001;
        }
        /// <summary>
        /// Returns the empty string only for exactly 1, so both 0 and 2 get the ending.
        /// </summary>
        public static string PluEnd(this uint number, string ending = "s")
        {
            if (number == 1)
                return "";
            return ending;
        }
    }

    public class ExportStatistics
    {
        public TimeSpan TotalTime;
        public uint TotalImageInputCount = 0;
        public uint TotalCompoundImageOutputCount = 0;
        public uint TotalWrittenFiles => TotalSingleImageOutputCount + TotalCompoundImageOutputCount;
        public uint TotalSingleImageOutputCount = 0;
        public ulong TotalInputBytes;
        /// <summary>
        /// Overall throughput is measured on the input bytes alone, not on input plus output.
        /// </summary>
        public ulong TotalProcessedBytes => TotalInputBytes;
        public ulong TotalOutputBytes;
        public ulong TotalStitchingInputBytes;



        public TimeSpan CombinedImageReadTime = TimeSpan.Zero;
        public TimeSpan CombinedImageConvertTime = TimeSpan.Zero;
        public TimeSpan CombinedImageWriteTime = TimeSpan.Zero;
        public TimeSpan CombinedImageStitchingTime = TimeSpan.Zero;

        /// <summary>
        /// Example: 524,288,000 input bytes read in 10 s is 52,428,800 bytes/s, which divided by
        /// 1,048,576 gives 50.0 MB/sec.
        /// </summary>
        public double ImageReadSpeedMBPerSec
        {
            get
            {
                const double mb = 1024 * 1024;
                return CombinedImageReadTime.IsZero() ? 0 : (TotalInputBytes * 1.0) / CombinedImageReadTime.TotalSeconds / mb;
            }
        }

        public double ImageConvertSpeedMBPerSec
        {
            get
            {
                const double mb = 1024 * 1024;
                return CombinedImageConvertTime.IsZero() ? 0 : (TotalInputBytes * 1.0) / CombinedImageConvertTime.TotalSeconds / mb;
            }
        }

        public double ImageWriteSpeedMBPerSec
        {
            get
            {
                const double mb = 1024 * 1024;
                return CombinedImageWriteTime.IsZero() ? 0 : (TotalOutputBytes * 1.0) / CombinedImageWriteTime.TotalSeconds / mb;
            }
        }

        public double ImageStitchingSpeedMBPerSec
        {
            get
            {
                const double mb = 1024 * 1024;
                return CombinedImageStitchingTime.IsZero() ? 0 : (TotalStitchingInputBytes * 1.0) / CombinedImageStitchingTime.TotalSeconds / mb;
            }
        }

        public double ImageProcessingSpeedMBPerSec
        {
            get
            {
                const double mb = 1024 * 1024;
                return TotalTime.IsZero() ? 0 : (TotalProcessedBytes * 1.0) / TotalTime.TotalSeconds / mb;
            }
        }

        /// <summary>
        /// Each stage line shows its speed to one decimal place and, where one applies, a file or
        /// image count with a plural suffix. TotalTime uses the general short format.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new();
            sb.Append($"Export Time:\t{TotalTime:g}\n");
            sb.Append($" - IIQ Read:\t{ImageReadSpeedMBPerSec:F1} MB/sec.\t{TotalImageInputCount} file{TotalImageInputCount.PluEnd()}\n");
            sb.Append($" - Convert:\t{ImageConvertSpeedMBPerSec:F1} MB/sec.\n");
            sb.Append($" - Stitching:\t{ImageStitchingSpeedMBPerSec:F1} MB/sec.\t{TotalCompoundImageOutputCount} stitched image{TotalCompoundImageOutputCount.PluEnd()}\n");
            sb.Append($" - Tiff Write:\t{ImageWriteSpeedMBPerSec:F1} MB/sec.\t{TotalWrittenFiles} file{TotalWrittenFiles.PluEnd()}\n");
            sb.Append($"Overall:\t\t{ImageProcessingSpeedMBPerSec:F1} MB/sec.");
            return sb.ToString();
        }
    }
}
