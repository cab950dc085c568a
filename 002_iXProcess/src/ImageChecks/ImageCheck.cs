/*
 * Base for per-file image checks: each subclass supplies a title, a description and a Test for one
 * path. RunTest calls Test on the calling thread, and RunTestAsync calls it on a new task. Both
 * set IsRunning around the call and turn any exception into a failed result carrying the path and
 * message, logged at debug level.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace iXProcess.ImageChecks
{
    public abstract class ImageCheck
    {
        public ImageCheck(string title, string description)
        {
            Title = title;
            Description = description;
            IsSelected = false;
        }

        protected abstract ImageCheckResult Test(string imagePath, CancellationToken cancellationToken);

        public ImageCheckResult RunTest(string imagePath, CancellationTokenSource cancellation)
        {
            try
            {
                IsRunning = true;
                // Because every exception is caught, a cancellation exception from Test also comes
                // back as a failed result instead of leaving this method.
                return Test(imagePath, cancellation.Token);
            }
            catch (Exception e)
            {
                DalveRix.Logging.Logger.LogDebug($"ImageCheck test failed. {Title}({imagePath}). {e.Message}");
                return new ImageCheckResult(false, $"{imagePath} - {e.Message}");
            }
            finally
            {
                IsRunning = false;
            }
        }

        public Task<ImageCheckResult> RunTestAsync(string imagePath, CancellationToken cancellationToken)
        {
            // A token already cancelled before the task starts cancels the task, and Test is not
            // run.
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    IsRunning = true;
                    var result = Test(imagePath, cancellationToken);
                    IsRunning = false;
                    return result;
                }
                catch (Exception e)
                {
                    IsRunning = false;
                    DalveRix.Logging.Logger.LogDebug($"ImageCheck test failed. {Title}({imagePath}). {e.Message}");
                    return new ImageCheckResult(false, $"{imagePath} - {e.Message}");
                }
            }, cancellationToken);
        }

        public string Title { get; }
        public string Description { get; }
        /// <summary>
        /// One flag per instance; with overlapping calls, the first to finish clears it.
        /// </summary>
        public bool IsRunning { get; private set; }
        public bool IsSelected { get; set; }

        public class ImageCheckResult
        {
            /// <summary>
            /// Error defaults to an empty string, which the checks here use for a plain pass or
            /// fail.
            /// </summary>
            public ImageCheckResult(bool succeed, string error = "")
            {
                Succeed = succeed;
                Error = error;
            }
            public bool Succeed { get; }
            public string Error { get; }
        }
    }
}
