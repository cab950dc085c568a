namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    using P1WindowsFoundation.UiProgressBar;
    using DalveRix.Logging;
    using System.Threading;
    using System;
    using iXProcess.ColorBalancing;
    using iXProcess.Project;
    using System.Collections.Generic;
    using iXProcess.Utils;

    //=============================================================================
    // Base Class for our individual jobs.
    //=============================================================================

    /// <summary>
    /// Base class for jobs used in the ColorBalancer.
    /// </summary>
    internal class AnalysisJob : IColorBalanceJob
    {
        /// <summary>
        /// Create an AnalysisJob.
        /// </summary>
        /// <param name="imageList">The images in the preview.</param>
        public AnalysisJob (List<ImageData> imageList)
        {
            // The list reference is kept as given, so later changes by the caller are seen by the
            // job.
            this._imageList = imageList;
        }

        /// <inheritdoc />
        public String StepProgressText { get; set; } = String.Empty;

        /// <inheritdoc />
        public String ErrorMessage { get; set; } = String.Empty;

        /// <inheritdoc />
        public String WarningMessage { get; set; } = String.Empty;

        /// <inheritdoc />
        public List<ImageData> ImageProblemsList { get; set; } = new List<ImageData>();

        /// <inheritdoc />
        public String Info { get; set; } = String.Empty;

        /// <inheritdoc />
        public virtual void Run()
        {
            // The activity is disposed in the finally block whether OnRun returns, is cancelled or
            // throws.
            ScopedActivity activity = new ($"Color Balance job: {this.Name}...");
            try
            {
                // Every job waits 800 ms before its work starts, so each run takes at least that
                // long.
                Thread.Sleep(800);
                this.OnRun();
            }
            catch (OperationCanceledException)
            {
                Logger.LogInformation($"{this.Name} job was cancelled");
                // Cancellation is logged at information level and rethrown unchanged, so callers
                // can still tell a cancel from a failure.
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is logged as a warning and also rethrown; this method never
                // swallows an error.
                Logger.LogWarning($"{this.Name} job exception: {ex.Message}");
                throw;
            }
            finally
            {
                activity?.Dispose();
            }
        }

        /// <summary>
        /// This is where each job (sub-class) implements it's run.
        /// </summary>
        protected virtual void OnRun()
        {
        }

        /// <summary>
        /// The list of the images in the Preview.
        /// </summary>
        protected List <ImageData> _imageList;

        /// <inheritdoc />
        public string Name { get; set; }

        /// <inheritdoc />
        public CancellationToken CancellationToken { get; set; }

        /// <inheritdoc />
        public IProgressBar Progress { get; set; }

        /// <inheritdoc />
        public Action<IColorBalanceJob, Boolean> OnCompletion { get; set; }

        /// <inheritdoc />
        public IProgressBarJobGroup JobGroup { get; set; }

        /// <inheritdoc />
        public ColorBalancingError ColorBalancingError { get; set; }
    }
}
