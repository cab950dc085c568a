using System;
using System.Collections.Generic;
using DalveRix.Logging;
using iXProcess.ImageChecks;
using static iXProcess.ImageChecks.ImageCheck;
using System.Linq;

namespace iXProcess.DiskManagement
{
    /// <summary>
    /// Defines the <see cref="FileCopyJob" />
    /// </summary>
    public class FileCopyJob
    {
        /// <summary>
        /// The lock guards the lazy creation of TestsResults and the adds into it, since results
        /// for one job may be reported from several threads.
        /// </summary>
        private readonly object _testsResultsLock = new();

        /// <summary>
        /// Defines the CopyResult
        /// </summary>
        public enum CopyResult
        {
            /// <summary>
            /// Defines the kFileCopyPending
            /// </summary>
            kFileCopyPending,

            /// <summary>
            /// Defines the kFileCopied
            /// </summary>
            kFileCopied,

            /// <summary>
            /// Defines the kFileCopyFailed
            /// </summary>
            kFileCopyFailed,

            /// <summary>
            /// Defines the kFileCopyNotNeeded
            /// </summary>
            kFileCopyNotNeeded
        }

        /// <summary>
        /// Defines the Type
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// Defines the Image
            /// </summary>
            Image,

            /// <summary>
            /// Defines the Other
            /// </summary>
            Other
        }

        /// <summary>
        /// Gets the FileType
        /// </summary>
        public Type FileType { get; }

        /// <summary>
        /// Gets or sets the From
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// Gets or sets the To
        /// </summary>
        public string To { get; set; }

        /// <summary>
        /// Gets or sets the Result
        /// </summary>
        public CopyResult Result { get; set; }

        /// <summary>
        /// This stays null until the first result is added; the property setter does not take the
        /// lock.
        /// </summary>
        public Dictionary<string, ImageCheckResult> TestsResults { get; set; }

        public bool FailedTest
        {
            get
            {
                // Reads without the lock; a job with no results, either null or empty, never
                // counts as failed.
                if (TestsResults != null) return TestsResults.Values.Any(result => !result.Succeed);
                return false;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="FileCopyJob"/> class.
        /// </summary>
        /// <param name="type">The type<see cref="Type"/></param>
        /// <param name="from">The from<see cref="string"/></param>
        /// <param name="to">The to<see cref="string"/></param>
        public FileCopyJob(Type type, string from, string to)
        {
            From = from;
            To = to;
            FileType = type;
            // Each job starts out pending; the outcome is set later through Result.
            Result = CopyResult.kFileCopyPending;
        }

        /// <summary>
        /// Results are keyed by title; for a duplicate title the first result is kept, and the
        /// second is only logged at debug level, never thrown.
        /// </summary>
        public void AddTestResult(string title, ImageCheckResult result)
        {
            lock (_testsResultsLock)
            {
                // The dictionary is created here, under the lock, so two first results arriving at
                // once cannot each make a separate dictionary.
                TestsResults ??= new Dictionary<string, ImageCheckResult>();
                if (!TestsResults.TryAdd(title, result))
                {
                    Logger.LogDebug("FileCopyJob: failed adding test result. test:" + title + ". image: " + To);
                }
            }
        }
    }
}
