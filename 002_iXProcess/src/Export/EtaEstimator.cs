/*
 * Estimates the time left in a batch whose jobs are either compound or single, and reports it to
 * subscribers as a TimeSpan plus a short text. The constructor counts the jobs of each kind.
 * Callers then call JobStarted and NewJobEnded for each job, and each ending records the time
 * since the last stamp of that kind, both in a five-sample sliding window and in a full history.
 * After every ending, and under jobMutex, the average of each window times that kind's remaining
 * count gives the estimate, which OnNewEstimate receives once any sample exists. A kind with no
 * samples borrows the other kind's average, scaled by five.
 */
using DalveRix.Logging;
using P1WindowsFoundation.UiMessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace iXProcess.Export
{
    public class EtaEstimator
    {
        /// <summary>
        /// Number of most recent durations per kind that feed the averages; older samples drop out
        /// in AddCompound and AddSingle.
        /// </summary>
        readonly int slidingWindowSize = 5;        
        readonly Queue<TimeSpan> latestCompoundTimespans = new Queue<TimeSpan>();
        readonly Queue<TimeSpan> latestSingleTimespans = new Queue<TimeSpan>();
        /// <summary>
        /// Full history of every recorded duration per kind, in whole seconds; it is never trimmed
        /// and is read only by DumpStats.
        /// </summary>
        readonly Queue<int> compoundStats = new Queue<int>();
        readonly Queue<int> singleStats = new Queue<int>();
        readonly IEnumerable<IProcessItem> Jobs;
        /// <summary>
        /// Jobs of each kind not yet ended, set by AnalyzeJobs from the job list and decremented by
        /// NewJobEnded.
        /// </summary>
        private int compoundImagesLeft = 0;
        private int singleImagesLeft = 0;
        readonly object jobMutex = new object();
        public event Action<TimeSpan, string> OnNewEstimate;


        /// <summary>
        /// Time of the last JobStarted or NewJobEnded call for each kind. It stays null until the
        /// first such call, so a first ending with no prior start records no duration.
        /// </summary>
        private DateTime? latestSingleJobEnded;
        private DateTime? latestCompoundJobEnded;


        public EtaEstimator(IEnumerable<IProcessItem> jobs)
        {
            Jobs = jobs;
            AnalyzeJobs();
        }

        /// <summary>
        /// Stamps the start of a job of the given kind, so the next NewJobEnded of that kind
        /// measures from here rather than from the previous ending. It takes no lock.
        /// </summary>
        public void JobStarted(bool isCompound)
        {
            if (isCompound)
            { 
                latestCompoundJobEnded = DateTime.Now;
            }
            else
            {
                latestSingleJobEnded = DateTime.Now;
            }
        }

        /// <summary>
        /// Records the elapsed time for the kind, lowers its remaining count and, once any sample
        /// exists, computes an estimate and raises OnNewEstimate. The estimate and its text are
        /// taken inside the lock so both reflect the same state. The event is raised after leaving
        /// the lock, so handlers do not run while jobMutex is held.
        /// </summary>
        public void NewJobEnded(bool isCompound)
        { 

            bool valid;
            TimeSpan estimate = TimeSpan.MaxValue;
            string estimateText = null;
            lock (jobMutex)
            {
                if (isCompound)
                {
                    if (latestCompoundJobEnded != null)
                    {
                        TimeSpan newSpan = DateTime.Now - (DateTime)latestCompoundJobEnded;
                        AddCompound(newSpan);
                    }
                     latestCompoundJobEnded = DateTime.Now;
                    // The count drops even when no duration was recorded, so the first job still
                    // counts as done.
                    compoundImagesLeft--;
                }
                else
                {
                    if (latestSingleJobEnded != null)
                    {
                        TimeSpan newSpan = DateTime.Now - (DateTime)latestSingleJobEnded;
                        AddSingle(newSpan);
                    }
                    latestSingleJobEnded = DateTime.Now;
                    singleImagesLeft--;
                }

                valid = IsValid;
                if (valid)
                {
                    estimate = EstimateTimeLeft();
                    estimateText = HumanReadableEstimatedTimeLeft();
                }
            }

            if (valid && OnNewEstimate != null)
            {
                OnNewEstimate(estimate, estimateText);
            }
        }

        /// <summary>
        /// True once either window has a sample. IsGood requires both, meaning neither average is
        /// borrowed from the other kind.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return latestCompoundTimespans.Count > 0 || latestSingleTimespans.Count > 0;
            }
        }

        public bool IsGood
        {
            get
            {
                return latestCompoundTimespans.Count > 0 && latestSingleTimespans.Count > 0;
            }
        }

        public bool HasCompounds
        {
            get
            {
                return compoundImagesLeft > 0;
            }
        }

        public bool HasSingles
        {
            get
            {
                return singleImagesLeft > 0;
            }
        }


        /// <summary>
        /// Average per kind times the jobs left of that kind. Example: averages of 20 s compound
        /// and 4 s single, with 3 and 10 left, give 60 s + 40 s = 100 s.
        /// </summary>
        public TimeSpan EstimateTimeLeft()
        {
            if (!IsValid)
                return TimeSpan.MaxValue;

            var compoundWork = AverageCompoundTime * compoundImagesLeft;
            var singleWork = AverageSingleTime * singleImagesLeft;

            return compoundWork + singleWork;

        }


        /// <summary>
        /// Buckets the estimate into coarse text. With no samples the MaxValue estimate falls
        /// through to the days branch. Example: 100 s is over 60, so 1.67 minutes rounds to "2
        /// minutes".
        /// </summary>
        public string HumanReadableEstimatedTimeLeft()
        {
            TimeSpan estimateLeft = EstimateTimeLeft();
           
            if (estimateLeft.TotalSeconds <= 10)
                return "less than 10 seconds...";
            
            if (estimateLeft.TotalSeconds <= 30)
                return "less than 30 seconds...";
            
            if (estimateLeft.TotalSeconds <= 60)
                return "less than a minute...";
            
            // Rounding happens after the bucket test, so 59.6 minutes reads "60 minutes" and 23.6
            // hours reads "24 hours".
            if (estimateLeft.TotalMinutes < 60)
            {
                var amt = Math.Round(estimateLeft.TotalMinutes);
                var pl = amt == 1 ? "" : "s";
                return $"{amt:0} minute{pl}";
            }
            else if (estimateLeft.TotalHours < 24)
            {
                var amt = Math.Round(estimateLeft.TotalHours);
                var pl = amt == 1 ? "" : "s";
                return $"{amt} hour{pl}";
            }
            else
            {
                // Shows only whole days and the leftover whole hours, with minutes cut off; 1 day
                // 3 h 40 min reads "1 day, 3 hours".
                int days = estimateLeft.Days;
                int hours = estimateLeft.Hours;
                string pl = days == 1 ? "" : "s";
                string pl2 = hours == 1 ? "" : "s";
                return $"{estimateLeft:%d} day{pl}, {estimateLeft:%h} hour{pl2}";
            }
        }

        /// <summary>
        /// Writes each kind's full duration history as one comma-separated line of seconds to two
        /// files on the desktop, overwriting them. Any failure is only logged as a warning.
        /// </summary>
        public void DumpStats()
        {
            try
            {
                var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                var compoundCsv = string.Join(", ", compoundStats);
                File.WriteAllText(Path.Join(desktop, "ixProcess_compound.csv"), compoundCsv);
                var singleCsv = string.Join(", ", singleStats);
                File.WriteAllText(Path.Join(desktop, "ixProcess_single.csv"), singleCsv);
            }
            catch (Exception e)
            {
                Logger.LogWarning("Could not dump stats. " + e.Message);
            }
        }

        private void AnalyzeJobs()
        {
            foreach (var job in Jobs)
            {
                if (job.IsCompound)
                {
                    compoundImagesLeft++;
                }
                else
                {
                    singleImagesLeft++;
                }
            }
        }


        /// <summary>
        /// Adds the sample to the five-entry window, dropping the oldest once a sixth arrives, and
        /// appends its rounded seconds to the unbounded history.
        /// </summary>
        private void AddCompound(TimeSpan span)
        {
            latestCompoundTimespans.Enqueue(span);
            if (latestCompoundTimespans.Count > slidingWindowSize)
            {
                latestCompoundTimespans.Dequeue();
            }
            compoundStats.Enqueue((int) Math.Round(span.TotalSeconds));
        }

        private void AddSingle(TimeSpan span)
        {
            latestSingleTimespans.Enqueue(span);
            if (latestSingleTimespans.Count > slidingWindowSize)
            {
                latestSingleTimespans.Dequeue();
            }
            singleStats.Enqueue((int)Math.Round(span.TotalSeconds));
        }

        /// <summary>
        /// Mean of the compound window. With no compound sample but some single ones, a compound
        /// job is assumed to take five times the single average. The two average properties call
        /// each other at most one hop deep, because the fallback branch is only taken when the
        /// other kind has samples of its own.
        /// </summary>
        TimeSpan AverageCompoundTime
        {
            get
            {
                if (latestCompoundTimespans.Count == 0 && latestSingleTimespans.Count > 0)
                {
                    return AverageSingleTime * 5;
                }
                else if (latestCompoundTimespans.Count > 0)
                {
                    return TimeSpan.FromSeconds(latestCompoundTimespans.Sum(t => t.TotalSeconds) / latestCompoundTimespans.Count);
                }
                else
                {
                    return TimeSpan.Zero;
                }
            }
        }

        /// <summary>
        /// Mirror of AverageCompoundTime: with only compound samples, a single job is taken as a
        /// fifth of the compound average, so 20 s gives 4 s.
        /// </summary>
        TimeSpan AverageSingleTime
        {
            get
            {
                if (latestSingleTimespans.Count == 0 && latestCompoundTimespans.Count > 0)
                {
                    return AverageCompoundTime / 5;
                }
                else if (latestSingleTimespans.Count > 0)
                {
                    return TimeSpan.FromSeconds(latestSingleTimespans.Sum(t => t.TotalSeconds) / latestSingleTimespans.Count);
                }
                else
                {
                    return TimeSpan.Zero;
                }
            }
        }



    }
}
