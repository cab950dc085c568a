/*
 * Collects sidelap and luminosity figures between two flight lines as running sums and a sample
 * count, which CalculateAverages then turns into averages.
 */
using P1.ImageSdk;
using DalveRix.Logging;
using System;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    class LineSidelapInfo
    {
        /// <summary>
        /// Number of samples added to the sums; each average is its sum divided by this.
        /// </summary>
        public int Count;

        public LineSidelapInfo(int thisLineNo, int otherLineNo)
        {
            // The lower line number always comes first: (3, 5) is accepted, while (5, 3) and (3,
            // 3) throw.
            if (otherLineNo <= thisLineNo) throw new ArgumentException("Other lineNo must by convention be higher");

            ThisLineNo = thisLineNo;
            OtherLineNo = otherLineNo;
        }

        /// <summary>
        /// Divides the sums in place, so it must run only once, after every sample has been added.
        /// With no samples the sums are left unchanged and only a debug line is logged.
        /// </summary>
        public void CalculateAverages()
        {
            if (Count > 0)
            {
                SidelapDifferenceFactor /= Count;
                ThisSidelap /= Count;
                OtherSidelap /= Count;
                ThisLuminosity /= Count;
                OtherLuminosity /= Count;
            }
            else
            {
                Logger.LogDebug($"Sidelap count = {Count}");
            }
        }

        public int ThisLineNo { get; set; }
        public int OtherLineNo { get; set; }

        public double SidelapDifferenceFactor { get; set; }

        public double ThisSidelap { get; set; }

        public double OtherSidelap { get; set; }

        public double ThisLuminosity { get; set; }

        public double OtherLuminosity { get; set; }
    }
}
