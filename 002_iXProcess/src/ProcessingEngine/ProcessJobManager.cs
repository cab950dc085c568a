/*
 * Builds image processing and export jobs for the loaded project and runs them one at a time. The
 * Create methods turn image ids into ImageJob entries on a background task, then pair RGB entries
 * with NIR entries and move the matched NIRs into TempStoredNIRImages. StartAsync pre-checks a job
 * (paths, calibrations, pressure, disk space), picks a converter, feeds its progress and
 * statistics into the manager event group, classifies the outcome and appends the job to the
 * project's job list. mCurrentJob, the counters and the cancellation source are set by StartAsync
 * and read by Stop and the progress handlers. Loading or unloading a project moves jobs left
 * Running to Interrupted.
 */
using DalveRix.DataEvents;
using iXProcess.Calibrations;
using iXProcess.EventGroups;
using iXProcess.Export;
using iXProcess.Project;
using iXProcess.Utils;

using DalveRix.Logging;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using P1WindowsFoundation;
using UiMessageBox = P1WindowsFoundation.UiMessageBox;
using System.Windows;

namespace iXProcess.ProcessingEngine
{
    /// <summary>
    /// Receives IsProjectLoaded changes through HandleDataEvent as an IDataEventHandler and holds
    /// the run state of one job at a time; a second StartAsync while IsJobRunning is set throws
    /// instead of queueing.
    /// </summary>
    internal class ProcessJobManager : DalveRix.DataEvents.IDataEventHandler
    {
        /// <summary>
        /// Local ids for data event subscriptions. The value is cast to int when subscribing and
        /// compared again in HandleDataEvent, so each subscription needs its own member.
        /// </summary>
        private enum EventId
        {
            IsProjectLoaded
        }

        /// <summary>
        /// Published run state (running flag, current job id, status text, speeds, ETA, image
        /// counts) that StartAsync and the progress handlers write and the EventGroup property
        /// exposes.
        /// </summary>
        private readonly EventGroups.ProcessJobManagerEventGroup ManagerEventGroup;

        /// <summary>
        /// Source of the IsProjectLoaded flag that triggers the load and unload sanity checks.
        /// </summary>
        private readonly EventGroups.ProjectEventGroup ProjectEventGroup;

        /// <summary>
        /// Gives access to the project's image set, path analyzer, job list and project type;
        /// entries are linked against FullSet.Images and finished jobs are appended to ProcessJobs.
        /// </summary>
        private readonly Project.ProjectManager ProjectManager;

        /// <summary>
        /// Holds calibrations keyed by camera serial number, used by SingleCalibrationCheck when a
        /// raw file has no embedded metric calibration or overwriting is requested.
        /// </summary>
        private readonly GeometricCalibrationManager geometricCalibrationManager;
        /// <summary>
        /// Given this handler, the Dispatcher of the constructing thread and Normal priority; the
        /// IsProjectLoaded subscription is registered on it.
        /// </summary>
        private readonly DalveRix.DataEvents.DataEventDispatcher dispatcher;

        /// <summary>
        /// Replaced with a fresh source at each StartAsync and cancelled by Stop; its token goes to
        /// both the pre-check and the converter. It is not cleared when a run ends, so a later Stop
        /// cancels the old source, and with mCurrentJob null by then no job state changes.
        /// </summary>
        private CancellationTokenSource CurrentCancellationSource;

        /// <summary>
        /// Raised with an image unique id and bitmap each time the running converter reports a
        /// thumbnail, forwarded through CreateNewThumbnail.
        /// </summary>
        public event Action<String, BitmapSource> OnCreateThumbnail;

        /// <summary>
        /// Stores the collaborators and subscribes to IsProjectLoaded so that loading or closing a
        /// project runs a sanity check on the saved job states.
        /// </summary>
        public ProcessJobManager(EventGroups.ProcessJobManagerEventGroup eventGroup,
                EventGroups.ProjectEventGroup projectEventGroup, Project.ProjectManager projectManager,
                GeometricCalibrationManager calibrationManager)
        {
            this.ManagerEventGroup = eventGroup;
            this.ProjectEventGroup = projectEventGroup;
            this.ProjectManager = projectManager;
            this.geometricCalibrationManager = calibrationManager;

            this.dispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            this.ProjectEventGroup.IsProjectLoaded.Subscribe(this.dispatcher, (int)EventId.IsProjectLoaded);
        }

        /// <summary>
        /// Reacts only to the IsProjectLoaded id. It reads the flag's current Data rather than
        /// anything in dataEvent: true means a project was loaded, false that it was unloaded.
        /// </summary>
        public void HandleDataEvent(int eventId, DalveRix.DataEvents.DataEventBase dataEvent)
        {
            if (eventId == (int)EventId.IsProjectLoaded)
            {
                if (this.ProjectEventGroup.IsProjectLoaded.Data)
                {
                    this.OnProjectLoadedSanityCheck();
                }
                else
                {
                    this.OnProjectUnloadSanityCheck();
                }
            }
        }

        /// <summary>
        /// A job whose stored state is Running when a project loads did not finish in a previous
        /// session. One error popup is shown for all such jobs, then each is moved to Interrupted
        /// with a reason.
        /// </summary>
        protected void OnProjectLoadedSanityCheck()
        {
            // Lazy query: it is evaluated once by Any and again by the foreach, each time reading
            // the current State of every job.
            var interruptedJobs = ProjectManager.ProcessJobs.Where(p => p.State == ProcessJob.JobState.Running);

            if (interruptedJobs.Any())
            {
                UiMessageBox.PopupMessage.Show(UiMessageBox.PopupMessage.DialogIcon.Error, "Interrupted jobs", "This project has interrupted image processing jobs", null, true);

                foreach (var job in interruptedJobs)
                {
                    job.SetErrorState("Interrupted while running", "Job was interrupted while running. Likely from a crash or force quit!", ProcessJob.JobState.Interrupted);
                }
            }            
        }

        /// <summary>
        /// On unload, jobs still marked Running are reported in a single popup and each is moved to
        /// Interrupted with a reason naming the project close.
        /// </summary>
        protected void OnProjectUnloadSanityCheck()
        {
            var interruptedJobs = ProjectManager.ProcessJobs.Where(p => p.State == ProcessJob.JobState.Running);

            if (interruptedJobs.Any())
            {
                UiMessageBox.PopupMessage.Show(UiMessageBox.PopupMessage.DialogIcon.Error, "Interrupted jobs", "This project has running image processing jobs", null, true);

                foreach (var job in interruptedJobs)
                {
                    job.SetErrorState("Interrupted by project being closed", "Job was interrupted while running. Likely from a crash or force quit!", ProcessJob.JobState.Interrupted);
                }
            }
        }

        /// <summary>
        /// Public view of ManagerEventGroup, the same object the progress handlers write to.
        /// </summary>
        public EventGroups.ProcessJobManagerEventGroup EventGroup { get { return ManagerEventGroup; } }

        /// <summary>
        /// Images finished in the current run; reset to zero by StartAsync and incremented by
        /// Converter_OnImageEndProcessing.
        /// </summary>
        private int mFinishedCount;
        /// <summary>
        /// StoredImages count taken when the run starts; used for the status text and the remaining
        /// count.
        /// </summary>
        private int mTotalCount;

        /// <summary>
        /// Job being run, so Stop can mark it Cancelling. StartAsync clears it on its setup
        /// failure, start failure and normal end paths, and DisplayJobErrorState clears it after a
        /// pre-check failure.
        /// </summary>
        private Project.ProcessJob mCurrentJob;

        /// <summary>
        /// Builds a processing job that is neither started nor added to the project. The recipe is
        /// deep-copied, so later edits to the caller's recipe leave the job unchanged. Entries are
        /// created and linked on a background task, then RGB and NIR entries are paired silently,
        /// without touching the status text.
        /// </summary>
        public async Task<Project.ProcessJob> CreateJob(string name, ProcessRecipe recipe, IEnumerable<string> uniqueImageIds, bool overwriteCalibration)
        {
            var job = new Project.ProcessJob
            {
                Name = name,
                Recipe = recipe.DeepCopy(),
                StoredImages = new List<Project.ImageJob>(),
                OverwriteCalibration = overwriteCalibration
            };

            // Runs on a thread-pool task and is awaited before CIR matching, which reads the
            // StoredImages this loop fills.
            await Task.Factory.StartNew(() =>
            {
                foreach (var id in uniqueImageIds)
                {
                    var imageJob = new ImageJob
                    {
                        ImageUniqueId = id,
                        OnlyJpegs = recipe.OnlyJpegs,
                        IsPanaSystem = recipe.IsPanaSystem,
                        OutputType = recipe.OutputFileType,
                        SplitStitchedImage = recipe.SplitStitchedImage,
                    };
                    // Linking comes before DetermineConfigType, the same order all three Create
                    // methods use.
                    imageJob.LinkUpWithData(ProjectManager.FullSet.Images, job);
                    imageJob.DetermineConfigType(ProjectManager.PathAnalyzer);
                    job.StoredImages.Add(imageJob);
                }
            });

            // The second condition is the negation of the first, so exactly one pairing routine
            // runs: the standard one gives each RGB entry one NIR, the Pana one pairs by camera
            // position. Passing true keeps the status text untouched.
            if (!job.Recipe.IsPanaSystem)
            {
                await Task.Factory.StartNew(() =>
                {
                    MatchUpCirImageTasks(job, true);
                });
            }
            else if (job.Recipe.IsPanaSystem)
            {
                await Task.Factory.StartNew(() =>
                {
                    MatchUpPanaCirImageTasks(job, true);
                });
            }   

            return job;
        }

        /// <summary>
        /// Builds an export job. Each entry's destination is the recipe's export file, and
        /// OverwriteCalibration keeps its default. After pairing, the NIR entries moved out during
        /// matching are appended back, so the returned job lists them as entries of their own.
        /// </summary>
        public async Task<Project.ProcessJob> CreateExportJob(string name, ProcessRecipe recipe, IEnumerable<string> uniqueImageIds)
        {
            var job = new Project.ProcessJob
            {
                Name = name,
                Recipe = recipe.DeepCopy(),
                StoredImages = new List<Project.ImageJob>()
            };

            await Task.Factory.StartNew(() =>
            {
                foreach (var id in uniqueImageIds)
                {
                    var imageJob = new ImageJob
                    {
                        ImageUniqueId = id,
                        ImageDestinationPath = recipe.ExportDestinationFile,
                        OnlyJpegs = recipe.OnlyJpegs,
                        IsPanaSystem = recipe.IsPanaSystem,
                        OutputType = recipe.OutputFileType,
                        SplitStitchedImage = recipe.SplitStitchedImage
                    };
                    imageJob.LinkUpWithData(ProjectManager.FullSet.Images, job);
                    imageJob.DetermineConfigType(ProjectManager.PathAnalyzer);
                    job.StoredImages.Add(imageJob);
                }
            });

            if (!job.Recipe.IsPanaSystem)
            {
                await System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    MatchUpCirImageTasks(job, true);
                });
            }
            else if (job.Recipe.IsPanaSystem)
            {
                await System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    MatchUpPanaCirImageTasks(job, true);
                });
            }

            // Pairing moved each matched NIR from StoredImages into TempStoredNIRImages; this puts
            // them back at the end of the list. CreateJob and CreateRestartedJob do not do this
            // step.
            job.StoredImages.AddRange(job.TempStoredNIRImages);

            return job;
        }

        /// <summary>
        /// Creates a copy of an already processed job with new settings.
        /// </summary>
        public async Task<Project.ProcessJob> CreateRestartedJob(string name, ProcessRecipe recipe, IEnumerable<string> uniqueImageIds, ProcessJob oldJob)
        {
            // Entries are rebuilt one per entry of oldJob.StoredImages; each keeps its id and Pana
            // flag from the old entry and takes its output type from the new recipe.
            var job = new Project.ProcessJob
            {
                Name = name,
                Recipe = recipe.DeepCopy(),
                StoredImages = new List<Project.ImageJob>()
            };

            await Task.Factory.StartNew(() =>
            {
                foreach (var oldImage in oldJob.StoredImages)
                {
                    var imageJob = new ImageJob
                    {
                        ImageUniqueId = oldImage.ImageUniqueId,
                        IsPanaSystem = oldImage.IsPanaSystem,
                        OutputType = recipe.OutputFileType
                    };
                    // Linked against oldJob rather than the new job, and LinkUpWithOldData reads
                    // from oldJob too; the new job only receives the entry through StoredImages.
                    imageJob.LinkUpWithData(ProjectManager.FullSet.Images, oldJob);
                    imageJob.DetermineConfigType(ProjectManager.PathAnalyzer);
                    imageJob.LinkUpWithOldData(oldJob);
                    job.StoredImages.Add(imageJob);
                }
            });

            // Pairing runs over the rebuilt entries using the new recipe's CIR options, silently.
            if (!job.Recipe.IsPanaSystem)
            {
                await Task.Factory.StartNew(() =>
                {
                    MatchUpCirImageTasks(job, true);
                });
            }
            else if (job.Recipe.IsPanaSystem)
            {
                await Task.Factory.StartNew(() =>
                {
                    MatchUpPanaCirImageTasks(job, true);
                });
            }

            return job;
        }

        /// <summary>
        /// Runs one job end to end. Pre-check, setup and start failures return early and the job is
        /// not added to the project; only runs that reach the converter's end or the exception
        /// catch are appended to ProjectManager.ProcessJobs, after the running state is cleared.
        /// </summary>
        public async Task StartAsync(Project.ProcessJob job)
        {
            // A job that is not runnable is rejected before anything is published; the exception
            // goes to the caller.
            if (!job.IsRunnable())
            {
                ActivityMonitor.Status("Cannot start processing of an incomplete job '" + job.Name + "'!");
                throw new Exception("job cannot be started, since it is not runnable!");
            }

            // Only one job runs at a time; IsJobRunning stays true until one of the reset paths
            // below clears it.
            if (ManagerEventGroup.IsJobRunning.Data)
            {
                ActivityMonitor.Status("Cannot start processing '" + job.Name + "', when there is already a job running!");
                throw new Exception("There is already a running job");
            }

            // The job is marked as processing and published as current before the pre-check, so
            // observers of the event group see it running during the analysis as well.
            job.BeginProcessing();

            EventGroup.CurrentJobId.Data = job.Id;
            EventGroup.IsJobRunning.Data = true;

            mCurrentJob = job;
            mFinishedCount = 0;
            mTotalCount = job.StoredImages.Count;
            // A new source per run; Stop cancels it, and its token reaches both the pre-check and
            // the converter.
            CurrentCancellationSource = new CancellationTokenSource();

            // ProcessIIQ selects the full pre-check (path analysis, calibrations, pressure, CIR
            // pairing, disk space); otherwise the export pre-check runs, which forces the
            // calibration lookup and skips the target-file and disk checks.
            if (job.Recipe.ProcessIIQ)
            {
                using (new ScopedActivity("Preparing (pre-check) processing of '" + job.Name + "'"))
                {
                    bool proceed = await PreCheckImages(job, CurrentCancellationSource.Token);

                    //Exit if we could not prepare or there is not enough space
                    if (!proceed)
                    {
                        // The job is not added to the project job list.
                        DisplayJobErrorState(job);         
                        
                        return;
                    }
                }
            }
            else
            {
                using (new ScopedActivity("Preparing (pre-check) processing of '" + job.Name + "'"))
                {
                    bool proceed = await PreCheckImagesForExport(job, CurrentCancellationSource.Token);

                    //Exit if we could not prepare or there is not enough space
                    if (!proceed)
                    {
                        // Same handling as the IIQ branch: the job is shown in its error state and
                        // is not added to the project's job list.
                        DisplayJobErrorState(job);

                        return;
                    }
                }
            }

            // Assigned on every branch that does not throw, so it is set whenever the catch below
            // is skipped.
            ITiffConverter converter;

            try
            {
                using (new ScopedActivity("Initializing processing of '" + job.Name + "'"))
                {
                    EventGroup.CurrentProcessStatus.Data = "Initializing processing steps";

                    // Without IIQ processing the job exports a list through IIQListExport to the
                    // recipe's export file. Only the LocalSequential option has a converter; any
                    // other option throws into the catch below and ends the job as failed to
                    // initialize.
                    if (!job.Recipe.ProcessIIQ)
                    {
                        //If we are not processing iiq
                        //We are exporting IIQ List
                        converter = new IIQListExport(ProjectManager, job.StoredImages, job.Recipe.ExportDestinationFile, CurrentCancellationSource.Token)
                        {
                            OptionIncludeUniqueId = job.Recipe.IncludeUniqueId,
                            OptionPerformLeveling = job.Recipe.UseLevelling
                        };
                    }
                    else if (job.Recipe.ExecutionOption == ProcessRecipe.ProcessExecutionOption.LocalSequential)
                    {
                        converter = new TiffConversionSequential(job.StoredImages, CurrentCancellationSource.Token, job.Recipe.IsPanaSystem, false);
                    }
                    else
                    {
                        throw new NotImplementedException("The execution option is not yet supported");
                    }
                }
            }
            catch (Exception e)
            {
                // A setup failure ends the job with the error message and clears the running
                // state; the job is not added to the project's job list.
                job.EndProcessingWithError("Failed to initialize job", "Execution engine creation failed with error: " + e.Message);
                EventGroup.CurrentProcessStatus.Data = "Failed to initialize job";
                EventGroup.IsJobRunning.Data = false;
                EventGroup.CurrentJobId.Data = null;
                mCurrentJob = null;
                EventGroup.ResetStats();

                return;
            }

            // Handlers are attached before Start: thumbnails are forwarded, ETA updates and
            // per-image statistics go to the event group, and each finished image advances the
            // counters.
            converter.OnCreateThumbnail += CreateNewThumbnail;
            converter.OverwriteDestinationFiles = job.Recipe.OverwriteExistingOutputFiles;
            converter.ContinueOnError = job.Recipe.ContinueOnError;
            converter.Estimator.OnNewEstimate += OnEtaUpdate;
            converter.OnImageEndProcessing += Converter_OnImageEndProcessing;
            // Statistics are refreshed as each image begins, reading the converter's current
            // Statistics through the captured local.
            converter.OnImageBeginProcessing += processItem =>
            {
                UpdateExportStats(converter.Statistics);
            };

            try
            {
                EventGroup.CurrentProcessStatus.Data = "Running...";
                // A false return means the converter did not start; the job ends with an error
                // and, like a setup failure, is not added to the project.
                bool hasStarted = converter.Start();
                if (!hasStarted)
                {
                    job.EndProcessingWithError("Failed to start job", "Job initialization failed, some image states might be invalid.");
                    EventGroup.CurrentProcessStatus.Data = "Failed to start job";
                    // This return skips the reset below, so the running state is cleared here.
                    EventGroup.IsJobRunning.Data = false;
                    EventGroup.CurrentJobId.Data = null;
                    mCurrentJob = null;
                    EventGroup.ResetStats();
                    return;
                }

                // Suspends until the converter finishes. Any exception from Start or from this
                // await skips CheckForProcessingIssues and goes to the catch.
                await converter.Ended;

                //Do this immediately after processing
                CheckForProcessingIssues(job);
            }
            catch (Exception e)
            {
                // Every exception here is treated as cancellation: it is logged, the job is marked
                // cancelled, and the run still goes on to the log file and reset steps.
                Logger.LogInformation("Processing process was cancelled, with message: " + e.Message);
                job.CancelledProcessing();
                EventGroup.CurrentProcessStatus.Data = "Processing Cancelled";
            }

            // The processed-image log is written only for full IIQ processing that is not
            // JPEG-only; it lists every path value from every stored entry's Paths.
            if (!job.Recipe.OnlyJpegs && job.Recipe.ProcessIIQ)
            {
                var analyzer = ProjectManager.PathAnalyzer;

                List<string> locatedImagePaths = new();

                foreach (var storedImage in job.StoredImages)
                {
                    foreach (var item in storedImage.Paths)
                    {
                        locatedImagePaths.Add(item.Value);
                    }
                }

                // Only image projects get the log; ProjectManager.MoveIIQFiles writes it from the
                // job and the collected paths.
                if(ProjectManager.ProjectType == ProjectType.ImageProject)
                {
                    // The log name follows the output type: Tiff gives TiffImageIdLog, every other
                    // type gives JpegImageIdLog.
                    if (job.Recipe.OutputFileType == ProcessRecipe.FileType.Tiff)
                    {
                        ProjectManager.MoveIIQFiles.CreateProcessedImageIdLogFile(job, locatedImagePaths, "TiffImageIdLog");
                    }
                    else
                    {
                        ProjectManager.MoveIIQFiles.CreateProcessedImageIdLogFile(job, locatedImagePaths, "JpegImageIdLog");
                    }
                }
            }

            //Reset if reusing instance
            EventGroup.IsJobRunning.Data = false;
            EventGroup.CurrentJobId.Data = null;
            mCurrentJob = null;
            EventGroup.ResetStats();

            // Matched NIRs go back into StoredImages before the job is stored, so the saved job
            // lists them as entries again.
            foreach (var nir in job.TempStoredNIRImages)
            {
                job.StoredImages.Add(nir);
            }

            // A new list holding the existing jobs plus this one is assigned, instead of adding to
            // the existing list in place.
            var newJobList = new List<ProcessJob>(ProjectManager.ProcessJobs);
            newJobList.Add(job);
            ProjectManager.ProcessJobs = newJobList;
        }

        /// <summary>
        /// Sets the final state after the converter ends. A Cancelling state, set by Stop, takes
        /// priority, so a cancelled run is reported as cancelled even if some images failed.
        /// Otherwise any Failed entry ends the job with an error whose count comes from ErrorCount,
        /// and only a run without failed entries ends as a success.
        /// </summary>
        private void CheckForProcessingIssues(Project.ProcessJob job)
        {
            //Job was cancelled
            if (job.State == Project.ProcessJob.JobState.Cancelling)
            {
                job.CancelledProcessing();
                EventGroup.CurrentProcessStatus.Data = "Processing Cancelled";
                return;
            }

            if (job.StoredImages.Any(i => i.State == ImageJob.ProcessState.Failed))
            {
                int errorCount = job.ErrorCount();

                // The same count drives both the short reason on the job and the published status
                // text.
                string endReason = $"Processing finished with {errorCount} issue{errorCount.PluEnd("s")}";

                job.EndProcessingWithError($"{errorCount} error{errorCount.PluEnd("s")}", endReason);

                EventGroup.CurrentProcessStatus.Data = endReason;
            }
            else
            {
                job.EndProcessingWithSuccess();
                EventGroup.CurrentProcessStatus.Data = "Processing Done";
            }
        }

        /// <summary>
        /// Requests cancellation of the running job. It does nothing when no run has started or
        /// cancellation was already requested, so repeated calls have no further effect.
        /// </summary>
        public void Stop()
        {
            if (this.CurrentCancellationSource != null)
            {
                if(!this.CurrentCancellationSource.IsCancellationRequested)
                {
                    if (this.mCurrentJob != null)
                    {
                        // The job is set to Cancelling before Cancel, so the state is already in
                        // place when the token fires; CheckForProcessingIssues then reports the
                        // run as cancelled.
                        this.mCurrentJob.State = ProcessJob.JobState.Cancelling;
                    }
                    this.CurrentCancellationSource.Cancel();
                }
            }
        }

        /// <summary>
        /// Full pre-check for IIQ processing. Path analysis runs first if needed; then, on a
        /// thread-pool task, each entry is analyzed through LinkImagesWithData and the RGB and NIR
        /// entries are paired with status updates. Cancellation marks the job Cancelled, any other
        /// failure Interrupted, each with a reason. The disk space check runs only after a
        /// successful analysis.
        /// </summary>
        public async Task<bool> PreCheckImages(ProcessJob job, CancellationToken cancelToken)
        {
            await EnsurePathsAreAnalyzed();

            bool success = true;

            await Task.Run(() =>
            {
                try
                {
                    EventGroup.CurrentProcessStatus.Data = "Analyzing image processing tasks";

                    // The callback runs once per entry; a false from AnalyzeImageJob throws to
                    // stop the whole analysis. Each false path in AnalyzeImageJob records an error
                    // on the entry first, so the detailed reason stays on the entry while the job
                    // gets the Pre-check failed reason.
                    job.LinkImagesWithData(ProjectManager.FullSet.Images, cancelToken, imageJob =>
                    {
                        if (!AnalyzeImageJob(imageJob, job))
                        {
                            throw new Exception("");
                        }
                    });

                    // Pairing runs after every entry is analyzed, on the same task, and updates
                    // the status text because it is not silent.
                    if (!job.Recipe.IsPanaSystem)
                    {
                        MatchUpCirImageTasks(job);
                    }
                    else if (job.Recipe.IsPanaSystem)
                    {
                        MatchUpPanaCirImageTasks(job);
                    }
                }
                catch (OperationCanceledException e)
                {
                    // Cancellation is caught ahead of the general handler, which would also match
                    // it, and marks the job Cancelled instead of Interrupted; a non-empty
                    // exception message is appended to the reason.
                    success = false;
                    string endReason = "Pre-check was cancelled";

                    if (!String.IsNullOrEmpty(e.Message))
                        endReason += ": " + e.Message;

                    job.SetErrorState(endReason, null, ProcessJob.JobState.Cancelled);
                }
                catch (Exception e)
                {
                    success = false;
                    string endReason = "Pre-check failed";

                    if (!String.IsNullOrEmpty(e.Message))
                        endReason += ": " + e.Message;

                    job.SetErrorState(endReason, null, ProcessJob.JobState.Interrupted);
                }
            });

            // Either false case from CheckAvailableDiskSpace, a shortfall or a failed query
            // without ContinueOnError, shows the same not-enough-space popup and returns false.
            if (success && !CheckAvailableDiskSpace(job))
            {
                _ = await UiMessageBox.PopupMessage.Show(UiMessageBox.PopupMessage.DialogIcon.Error, "Not enough disk space", "There is not enough disk space for processing", null, true);
                return false;
            }

            return success;
        }

        /// <summary>
        /// Lighter pre-check for export jobs: no path analysis, no CIR pairing and no disk space
        /// check. Each entry goes through AnalyzeImageJobForExport, and the error handling matches
        /// PreCheckImages.
        /// </summary>
        public async Task<bool> PreCheckImagesForExport(ProcessJob job, CancellationToken cancelToken)
        {
            bool success = true;

            await Task.Run(() =>
            {
                try
                {
                    EventGroup.CurrentProcessStatus.Data = "Analyzing image export tasks";

                    // Same per-entry abort mechanism as PreCheckImages, driven by the export
                    // analysis.
                    job.LinkImagesWithData(ProjectManager.FullSet.Images, cancelToken, imageJob =>
                    {
                        if (!AnalyzeImageJobForExport(imageJob, job))
                        {
                            throw new Exception("");
                        }
                    });
                }
                catch (OperationCanceledException e)
                {
                    success = false;
                    string endReason = "Pre-check was cancelled";

                    if (!String.IsNullOrEmpty(e.Message))
                        endReason += ": " + e.Message;

                    job.SetErrorState(endReason, null, ProcessJob.JobState.Cancelled);
                }
                catch (Exception e)
                {
                    success = false;
                    string endReason = "Pre-check failed";

                    if (!String.IsNullOrEmpty(e.Message))
                        endReason += ": " + e.Message;

                    job.SetErrorState(endReason, null, ProcessJob.JobState.Interrupted);
                }
            });

            return success;
        }

        /// <summary>
        /// Returns false when the job must not run for lack of space. Both values are in megabytes
        /// despite the variable name. Example: 512,000 MB needed against 536,870,912,000 free
        /// bytes, which is 512,000 MB, fails, because equality counts as not enough. If the
        /// estimate or the drive query throws, the check passes when ContinueOnError is set and
        /// fails otherwise.
        /// </summary>
        public bool CheckAvailableDiskSpace(ProcessJob job)
        {
            // Name-based bypass: a job whose name contains IIQList skips the estimate and passes
            // at once.
            if (job.Name.Contains("IIQList"))
            {
                ActivityMonitor.Start("Bypass disk space check, since we export meta-data rather than process");

                return true;
            }

            try
            {
                long totalBytesNeeded;
                long freeSpaceAtDestination;

                using (new ScopedActivity("Calculating the disk space requirements"))
                {
                    //Just always do the destination image size thing, but use jpg size when only outputting jpgs
                    if (!job.Recipe.OnlyJpegs)
                    {
                        totalBytesNeeded = job.EstimateTotalDestinationImagesMegaByteSize();
                    }
                    else
                    {
                        totalBytesNeeded = job.EstimateTotalJpegMegaByteSize();
                    }

                    var driveInfo = new DriveInfo(job.Recipe.DestinationRootDirectory);
                    // Integer division by 1024 twice turns free bytes into whole megabytes,
                    // dropping any remainder.
                    freeSpaceAtDestination = driveInfo.TotalFreeSpace / 1024 / 1024;
                }

                if (totalBytesNeeded >= freeSpaceAtDestination)
                {
                    // On a shortfall both figures go into the job's error text and the job is
                    // marked Interrupted.
                    ActivityMonitor.Status($"Not enough disk space at destination: {freeSpaceAtDestination} MB free, {totalBytesNeeded} MB needed!");
                    job.SetErrorState("Not enough disk space", $"Estimated disk space is {totalBytesNeeded} MB, only {freeSpaceAtDestination} MB free at destination location!", ProcessJob.JobState.Interrupted);

                    return false;
                }
                else
                {
                    ActivityMonitor.Status($"Destination disk space: {freeSpaceAtDestination} MB free, {totalBytesNeeded} MB needed!");
                }
            }
            catch (Exception e)
            {
                ActivityMonitor.Status("Could not get available disk space on the destination location! (Err: " + e.Message + ")");

                // With ContinueOnError a failed query is only logged and the check passes;
                // otherwise the job is marked Interrupted and the check fails.
                if (!job.Recipe.ContinueOnError)
                {
                    job.SetErrorState("Failed to get free disk space", "Failed to get the amount of available disk space on destination location. Error: " + e.Message, ProcessJob.JobState.Interrupted);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Copies the converter's current speeds and elapsed time into the event group; called as
        /// each image begins processing.
        /// </summary>
        private void UpdateExportStats(ExportStatistics stats)
        {
            EventGroup.ProcessSpeedMBPerSec.Data = stats.ImageProcessingSpeedMBPerSec;
            EventGroup.ImageReadSpeedMBPerSec.Data = stats.ImageReadSpeedMBPerSec;
            EventGroup.ImageConvertSpeedMBPerSec.Data = stats.ImageConvertSpeedMBPerSec;
            EventGroup.ImageWriteSpeedMBPerSec.Data = stats.ImageWriteSpeedMBPerSec;
            EventGroup.ImageStitchingSpeedMBPerSec.Data = stats.ImageStitchingSpeedMBPerSec;
            EventGroup.ElapsedExportTime.Data = stats.TotalTime;
        }

        /// <summary>
        /// Publishes each new estimate from the converter's estimator both as a TimeSpan and as
        /// display text.
        /// </summary>
        private void OnEtaUpdate(TimeSpan newEta, string humanReadable)
        {
            EventGroup.CalculatedEta.Data = newEta;
            EventGroup.HumanReadableCalculatedEta.Data = humanReadable;
        }

        /// <summary>
        /// Runs the path analyzer only when it has not analyzed yet, so later pre-checks reuse the
        /// earlier result; the status text changes only when analysis runs.
        /// </summary>
        protected async Task EnsurePathsAreAnalyzed()
        {
            if (!ProjectManager.PathAnalyzer.IsAnalyzed)
            {
                EventGroup.CurrentProcessStatus.Data = "Locating IIQ files";
                await ProjectManager.PathAnalyzer.StartAnalysisAsync();
            }
        }

        /// <summary>
        /// Pre-checks one entry for processing: true lets the pre-check go on, false aborts it.
        /// Paths are resolved and backing files consolidated; unless output is JPEG-only or
        /// overwriting is allowed, an existing target fails the entry, or skips it under
        /// ContinueOnError. Calibration and pressure matching follow; a value from either is
        /// returned before SetPreCheckDone, so an entry that failed under ContinueOnError keeps its
        /// error state while the others continue.
        /// </summary>
        protected bool AnalyzeImageJob(ImageJob imageJob, ProcessJob parentJob)
        {
            // Entries not ready for processing are left as they are and pass as true.
            if (!imageJob.IsReadyForProcessing)
                return true;

            try
            {
                imageJob.ResolveImageJobPaths(ProjectManager.PathAnalyzer);
                imageJob.ConsolidateImageBackingFiles(false);

                if (!imageJob.OnlyJpegs)
                {
                    if (!parentJob.Recipe.OverwriteExistingOutputFiles)
                    {
                        if (!imageJob.PreCheckTargetPathNotExist())
                        {
                            string errMsg = "Image (" + imageJob.ImageUniqueId + ") already exists, at output path: " + imageJob.ImageDestinationPath;

                            // ContinueOnError turns an existing target into a skipped entry and
                            // keeps the pre-check going.
                            if (parentJob.Recipe.ContinueOnError)
                            {
                                imageJob.SkipProcessing();
                                return true;
                            }

                            ActivityMonitor.Status(errMsg);
                            imageJob.EndProcessingWithError("File already exists", "Image target file already exists at: " + imageJob.ImageDestinationPath);
                            return false;
                        }
                    }
                }
            }
            catch (FileNotFoundException fileNotFoundException)
            {
                // A missing file ends this entry with an error; ContinueOnError decides whether
                // the pre-check goes on.
                ActivityMonitor.Status(fileNotFoundException.Message);
                imageJob.EndProcessingWithError("File not found", fileNotFoundException.Message);
                return parentJob.Recipe.ContinueOnError;
            }
            catch (NotImplementedException notImplementedException)
            {
                // NotImplementedException aborts the pre-check whatever ContinueOnError says.
                ActivityMonitor.Status(notImplementedException.Message);
                imageJob.EndProcessingWithError("Not implemented", notImplementedException.Message);
                return false;
            }

            // Null from the matchers means nothing failed; a value means an error was recorded on
            // the entry, true to continue and false to abort.
            var calibrationResult = MatchUpCalibrationsForImageJob(imageJob, parentJob);
            if (calibrationResult != null)
                return calibrationResult.Value;

            var pressureResult = MatchUpPressureCompensationForImageJob(imageJob, parentJob);
            if (pressureResult != null)
                return pressureResult.Value;

            // Only entries that passed every step are marked pre-check done.
            imageJob.SetPreCheckDone();

            return true;
        }

        /// <summary>
        /// Applies the recipe's pressure value when pressure compensation is on or the entry is
        /// forced for export. Returns null on success and a value only when the pressure is
        /// missing. A zero pressure fails the entry unless it is forced for export, in which case
        /// zero is applied as given.
        /// </summary>
        private bool? MatchUpPressureCompensationForImageJob(ImageJob imageJob, ProcessJob parentJob)
        {
            if (parentJob.Recipe.PressureCompensation || imageJob.ForceCalibrationForExport)
            {
                // Exact comparison with 0.0f treats zero as not provided; any other value passes.
                if (parentJob.Recipe.PressureValue == 0.0f && !imageJob.ForceCalibrationForExport)
                {
                    imageJob.EndProcessingWithError("No pressure value", "A pressure value has not been provided.");
                    if (parentJob.Recipe.ContinueOnError)
                        return true;
                    return false;
                }

                // Pana triple-head entries hold a separate convert config per camera, so the
                // pressure goes onto each NIR config that has an image id and onto the RGB config.
                if (imageJob.Type == IProcessItem.ConversionType.TripleHeadPana )
                {
                    var panaconfig = imageJob.TypeConfig.Get<IProcessItem.TripleHeadPanaConfig>();

                    if (panaconfig.LeftNirImageUniqueId != null)
                    {
                        var leftComp = panaconfig.LeftNirImageConvertConfig;
                        leftComp.GeometricCompensationPressure = parentJob.Recipe.PressureValue;
                    }

                    if (panaconfig.RightNirImageUniqueId != null)
                    { 
                        var rightComp = panaconfig.RightNirImageConvertConfig;
                        rightComp.GeometricCompensationPressure = parentJob.Recipe.PressureValue;
                    }

                    var rgbconfig = panaconfig.RgbImageConvertConfig;
                    rgbconfig.GeometricCompensationPressure = parentJob.Recipe.PressureValue;
                }
                else
                {
                    // Every other type keeps the pressure on the entry itself.
                    imageJob.PressureCompensation = parentJob.Recipe.PressureValue;
                }    
            }

            return null;
        }

        /// <summary>
        /// Finds the geometric calibration for each camera head and stores it on the entry and, for
        /// multi-head types, in the type config. Returns null when every checked head passed, true
        /// when a head failed under ContinueOnError, false when a head failed without it. For
        /// multi-head types a head that already holds a calibration is not looked up again; the
        /// held one is copied into the config. Unlisted types return null.
        /// </summary>
        private bool? MatchUpCalibrationsForImageJob(ImageJob imageJob, ProcessJob parentJob)
        {
            if (imageJob.Type == IProcessItem.ConversionType.SingleHead)
            {
                // Single-head entries are checked only when corrected RGB output is requested or
                // the entry is forced for export; otherwise null is returned without a lookup.
                if (parentJob.Recipe.SingleHeadConfig.CorrectedRGB || imageJob.ForceCalibrationForExport)
                {
                    if (imageJob.SingleHeadCalibration == null)
                    {
                        var singleHeadTypeConfig = imageJob.TypeConfig.Get<IProcessItem.SingleHeadConfig>();

                        (bool? result, GeometricCalibration geoCal) = SingleCalibrationCheck(
                            singleHeadTypeConfig.InputImagePath, imageJob.ImageData.CameraSerialNo, parentJob.OverwriteCalibration,
                            ref imageJob, parentJob);
                        if (result != null)
                            return result.Value;

                        // Reaching here means the check passed: either the lookup gave a
                        // calibration, or the raw file carries its own, which is recorded as
                        // CalibrationInCamera.
                        if (geoCal != null)
                            imageJob.SingleHeadCalibration = geoCal;
                        else
                            imageJob.CalibrationInCamera = true;
                    }
                }
            }
            else if (imageJob.Type == IProcessItem.ConversionType.DualHead)
            {
                // Dual-head entries are checked on both heads regardless of the corrected RGB
                // option.
                var dualHeadTypeConfig = imageJob.TypeConfig.Get<IProcessItem.DualHeadConfig>();

                bool? result = null;

                // A failure of either head is kept in result; a later passing head does not
                // clear it. The error state is recorded on the image job.
                if (imageJob.LeftRGBCalibration == null)
                {
                    (bool? resultLeft, GeometricCalibration geoCalLeft) = SingleCalibrationCheck(
                        dualHeadTypeConfig.LeftInputImagePath, imageJob.ImageData.LeftCameraSerialNo, parentJob.OverwriteCalibration,
                        ref imageJob, parentJob);

                    // A pass with no calibration means the raw file carries its own; nothing is
                    // stored, and unlike single-head entries CalibrationInCamera is not set.
                    if (resultLeft == null && geoCalLeft != null)
                    {
                        imageJob.LeftRGBCalibration = geoCalLeft;
                        dualHeadTypeConfig.LeftRGBAustralisCalibration = geoCalLeft;
                    }
                    result = resultLeft;
                }
                else
                {
                    dualHeadTypeConfig.LeftRGBAustralisCalibration = imageJob.LeftRGBCalibration;
                }

                if (imageJob.RightRGBCalibration == null)
                {
                    (bool? resultRight, GeometricCalibration geoCalRight) = SingleCalibrationCheck(
                        dualHeadTypeConfig.RightInputImagePath, imageJob.ImageData.RightCameraSerialNo, parentJob.OverwriteCalibration,
                        ref imageJob, parentJob);

                    if (resultRight == null && geoCalRight != null)
                    {
                        imageJob.RightRGBCalibration = geoCalRight;
                        dualHeadTypeConfig.RightRGBAustralisCalibration = geoCalRight;
                    }
                    // Example: left true and right false gives true; left null and right false
                    // gives false.
                    result = result ?? resultRight;
                }
                else
                {
                    dualHeadTypeConfig.RightRGBAustralisCalibration = imageJob.RightRGBCalibration;
                }

                return result;
            }
            else if (imageJob.Type == IProcessItem.ConversionType.TripleHead)
            {
                var tripleHeadTypeConfig = imageJob.TypeConfig.Get<IProcessItem.TripleHeadConfig>();

                bool? result = null;

                // When no right image is expected the entry is treated as a single RGB camera: the
                // left input path is checked with the main camera serial and the result kept as
                // SingleHeadCalibration.
                if (tripleHeadTypeConfig.ShouldRightImageExist == false)
                {
                    if (imageJob.SingleHeadCalibration == null)
                    {
                        (bool? resultMid, GeometricCalibration geoCalMid) = SingleCalibrationCheck(
                            tripleHeadTypeConfig.LeftInputImagePath, imageJob.ImageData.CameraSerialNo, parentJob.OverwriteCalibration,
                            ref imageJob, parentJob);

                        // A pass with an embedded calibration is recorded as CalibrationInCamera;
                        // a failure leaves both unset.
                        if (resultMid == null && geoCalMid != null)
                            imageJob.SingleHeadCalibration = geoCalMid;
                        else if (resultMid == null && geoCalMid == null)
                            imageJob.CalibrationInCamera = true;

                        result = resultMid;
                    }
                }
                else
                {
                    // Otherwise the left and right RGB heads are checked as for dual-head entries.
                    if (imageJob.LeftRGBCalibration == null)
                    {
                        (bool? resultLeft, GeometricCalibration geoCalLeft) = SingleCalibrationCheck(
                            tripleHeadTypeConfig.LeftInputImagePath, imageJob.ImageData.LeftCameraSerialNo, parentJob.OverwriteCalibration,
                            ref imageJob, parentJob);

                        if (resultLeft == null && geoCalLeft != null)
                        {
                            imageJob.LeftRGBCalibration = geoCalLeft;
                            tripleHeadTypeConfig.LeftRGBAustralisCalibration = geoCalLeft;
                        }
                        result = resultLeft;
                    }
                    else
                    {
                        tripleHeadTypeConfig.LeftRGBAustralisCalibration = imageJob.LeftRGBCalibration;
                    }

                    if (imageJob.RightRGBCalibration == null)
                    {
                        (bool? resultRight, GeometricCalibration geoCalRight) = SingleCalibrationCheck(
                            tripleHeadTypeConfig.RightInputImagePath, imageJob.ImageData.RightCameraSerialNo, parentJob.OverwriteCalibration,
                            ref imageJob, parentJob);

                        if (resultRight == null && geoCalRight != null)
                        {
                            imageJob.RightRGBCalibration = geoCalRight;
                            tripleHeadTypeConfig.RightRGBAustralisCalibration = geoCalRight;
                        }
                        result = result ?? resultRight;
                    }
                    else
                    {
                        tripleHeadTypeConfig.RightRGBAustralisCalibration = imageJob.RightRGBCalibration;
                    }
                }

                // The NIR head is always checked; its result is used only when the RGB heads
                // passed.
                if (imageJob.NirCalibration == null)
                {
                    (bool? resultNir, GeometricCalibration geoCalNir) = SingleCalibrationCheck(
                        tripleHeadTypeConfig.NirInputImagePath, tripleHeadTypeConfig.NirCameraSerialNo, parentJob.OverwriteCalibration,
                        ref imageJob, parentJob);

                    // A pass with an embedded calibration stores nothing for the NIR head.
                    if (resultNir == null && geoCalNir != null)
                    {
                        imageJob.NirCalibration = geoCalNir;
                        tripleHeadTypeConfig.NirAustralisCalibration = geoCalNir;
                    }
                    result = result ?? resultNir;
                }
                else
                {
                    tripleHeadTypeConfig.NirAustralisCalibration = imageJob.NirCalibration;
                }

                return result;
            }
            else if (imageJob.Type == IProcessItem.ConversionType.TripleHeadPana)
            {
                // Pana entries check the left NIR, then the right NIR, then the RGB camera.
                var tripleHeadPanaTypeConfig = imageJob.TypeConfig.Get<IProcessItem.TripleHeadPanaConfig>();

                bool? result = null;

                // Each NIR head is checked only when the config holds an image id for that side; a
                // missing side is skipped entirely.
                if (tripleHeadPanaTypeConfig.LeftNirImageUniqueId != null)
                {
                    if (imageJob.NirCalibration == null)
                    {
                        (bool? resultLeft, GeometricCalibration geoCalLeft) = SingleCalibrationCheck(
                            tripleHeadPanaTypeConfig.LeftNirInputImagePath, tripleHeadPanaTypeConfig.LeftNirCameraSerialNo, parentJob.OverwriteCalibration,
                            ref imageJob, parentJob);

                        if (resultLeft == null && geoCalLeft != null)
                        {
                            imageJob.NirCalibration = geoCalLeft;
                            tripleHeadPanaTypeConfig.LeftNirImageConvertConfig.GeometricCorrection = geoCalLeft;
                        }

                        // Undistort correction with compensation is enabled whenever the head
                        // passed, including when no lookup calibration was assigned because the
                        // raw file carries its own; a failed head leaves the config unchanged.
                        if(resultLeft == null)
                        {
                            tripleHeadPanaTypeConfig.LeftNirImageConvertConfig.SetGeometricCorrectionEnabled(true);
                            tripleHeadPanaTypeConfig.LeftNirImageConvertConfig.GeometricCorrectionCompensationEnabled = true;
                            tripleHeadPanaTypeConfig.LeftNirImageConvertConfig.GeometricCorrectionMethod = P1.ImageSdk.GeometricCorrectionMethod.Undistort;
                        }

                        result = resultLeft;
                    }
                    else
                    {
                        // A calibration already held by the entry is reused without a lookup, and
                        // correction is enabled the same way.
                        tripleHeadPanaTypeConfig.LeftNirImageConvertConfig.GeometricCorrection = imageJob.NirCalibration;
                        tripleHeadPanaTypeConfig.LeftNirImageConvertConfig.SetGeometricCorrectionEnabled(true);
                        tripleHeadPanaTypeConfig.LeftNirImageConvertConfig.GeometricCorrectionCompensationEnabled = true;
                        tripleHeadPanaTypeConfig.LeftNirImageConvertConfig.GeometricCorrectionMethod = P1.ImageSdk.GeometricCorrectionMethod.Undistort;
                    }
                }


                if (tripleHeadPanaTypeConfig.RightNirImageUniqueId != null)
                {
                    if (imageJob.NirRightCalibration == null)
                    {
                        (bool? resultRight, GeometricCalibration geoCalRight) = SingleCalibrationCheck(
                            tripleHeadPanaTypeConfig.RightNirInputImagePath, tripleHeadPanaTypeConfig.RightNirCameraSerialNo, parentJob.OverwriteCalibration,
                            ref imageJob, parentJob);

                        if (resultRight == null && geoCalRight != null)
                        {
                            imageJob.NirRightCalibration = geoCalRight;
                            tripleHeadPanaTypeConfig.RightNirImageConvertConfig.GeometricCorrection = geoCalRight;
                        }

                        if (resultRight == null)
                        {
                            tripleHeadPanaTypeConfig.RightNirImageConvertConfig.SetGeometricCorrectionEnabled(true);
                            tripleHeadPanaTypeConfig.RightNirImageConvertConfig.GeometricCorrectionCompensationEnabled = true;
                            tripleHeadPanaTypeConfig.RightNirImageConvertConfig.GeometricCorrectionMethod = P1.ImageSdk.GeometricCorrectionMethod.Undistort;
                        }

                        // Keeps an earlier failure from the left NIR; the right NIR's result
                        // counts only when the left passed or was not checked.
                        result = result ?? resultRight;
                    }
                    else
                    {
                        tripleHeadPanaTypeConfig.RightNirImageConvertConfig.GeometricCorrection = imageJob.NirRightCalibration;
                        tripleHeadPanaTypeConfig.RightNirImageConvertConfig.SetGeometricCorrectionEnabled(true);
                        tripleHeadPanaTypeConfig.RightNirImageConvertConfig.GeometricCorrectionCompensationEnabled = true;
                        tripleHeadPanaTypeConfig.RightNirImageConvertConfig.GeometricCorrectionMethod = P1.ImageSdk.GeometricCorrectionMethod.Undistort;
                    }
                }

                // The RGB head is checked last; its result is used only when the NIR heads
                // passed.
                if (imageJob.SingleHeadCalibration == null)
                {
                    (bool? resultRgb, GeometricCalibration geoCalRgb) = SingleCalibrationCheck(
                        tripleHeadPanaTypeConfig.RgbInputImagePath, tripleHeadPanaTypeConfig.RgbCameraSerialNo, parentJob.OverwriteCalibration,
                        ref imageJob, parentJob);

                    // The RGB head follows the same pattern as the NIR heads and stores its
                    // calibration as SingleHeadCalibration.
                    if (resultRgb == null && geoCalRgb != null)
                    {
                        imageJob.SingleHeadCalibration = geoCalRgb;
                        tripleHeadPanaTypeConfig.RgbImageConvertConfig.GeometricCorrection = geoCalRgb;
                    }

                    if (resultRgb == null)
                    {
                        tripleHeadPanaTypeConfig.RgbImageConvertConfig.SetGeometricCorrectionEnabled(true);
                        tripleHeadPanaTypeConfig.RgbImageConvertConfig.GeometricCorrectionCompensationEnabled = true;
                        tripleHeadPanaTypeConfig.RgbImageConvertConfig.GeometricCorrectionMethod = P1.ImageSdk.GeometricCorrectionMethod.Undistort;
                    }

                    result = result ?? resultRgb;
                }
                else
                {
                    tripleHeadPanaTypeConfig.RgbImageConvertConfig.GeometricCorrection = imageJob.SingleHeadCalibration;
                    tripleHeadPanaTypeConfig.RgbImageConvertConfig.SetGeometricCorrectionEnabled(true);
                    tripleHeadPanaTypeConfig.RgbImageConvertConfig.GeometricCorrectionCompensationEnabled = true;
                    tripleHeadPanaTypeConfig.RgbImageConvertConfig.GeometricCorrectionMethod = P1.ImageSdk.GeometricCorrectionMethod.Undistort;
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Checks one camera head and reports (failedCheck, geoCal). (null, null): the raw file's
        /// XMP holds a metric calibration and overwriting is off. (null, calibration): a lookup by
        /// serial found a usable calibration. (true, null) or (false, null): an error was recorded
        /// on the entry, true when ContinueOnError lets the pre-check go on. Any exception,
        /// including one from reading the raw file, is reported as a missing calibration.
        /// </summary>
        private (bool? failedCheck, GeometricCalibration geoCal) SingleCalibrationCheck(string path, string serialNumber,
            bool overwriteCal, ref ImageJob imageJob, ProcessJob parentJob)  
        {
            try
            {
                int index = -1;

                // With no path the search is skipped and index stays -1, so the lookup below is
                // always used.
                if (path != null)
                {
                    var rawImage = new P1.ImageSdk.RawImage(path);
                    P1.ImageSdk.ImageTag tag = rawImage.GetTag(P1.ImageSdk.TagId.XmpPacket);
                    index = tag.StringValue.IndexOf("<metriccalibration:C>", StringComparison.InvariantCulture);
                }

                //See if the metric calibration exists
                if (index != -1 && !overwriteCal)
                {
                    // The embedded calibration is honoured only when the job does not ask to
                    // overwrite calibrations; with OverwriteCalibration set the lookup runs even
                    // when the tag is present.
                    return (null, null);
                }

                //Otherwise, fallback on a lookup of the calibration

                //If serial number of the camera is empty/not initialized, we can't do a lookup
                if (string.IsNullOrEmpty(serialNumber))
                {
                    // A null or empty serial cannot be looked up; the entry fails with a reason,
                    // and the pre-check goes on only under ContinueOnError.
                    imageJob.EndProcessingWithError("No serial number", "Project does not contain serial number for the camera, so we cannot lookup a calibration.");
                    if (parentJob.Recipe.ContinueOnError)
                        return (true, null);
                    return (false, null);
                }

                //See if we have the calibration available for the serial number
                if (!geometricCalibrationManager.CalibrationList.ContainsKey(serialNumber))
                {
                    // No calibration is registered under the serial; it fails like the
                    // empty-serial case, with its own reason.
                    imageJob.EndProcessingWithError("Missing calibration", "iXProcess does not have a calibration for camera with serial: " + serialNumber);
                    if (parentJob.Recipe.ContinueOnError)
                        return (true, null);
                    return (false, null);
                }

                GeometricCalibration calibration = geometricCalibrationManager.CalibrationList[serialNumber];

                // Both values must be nonzero; a calibration with either at zero fails the same
                // way as a missing one, with its own reason.
                if (calibration.PixelSize == 0 || calibration.FocalLength == 0)
                {
                    imageJob.EndProcessingWithError("Invalid calibration", "Calibration is not valid for camera with serial: " + serialNumber + ". Pixel size and focal length must not be zero.");
                    if (parentJob.Recipe.ContinueOnError)
                        return (true, null);
                    return (false, null);
                }

                // A calibration that passed every check is returned for the caller to store on the
                // entry and config.
                return (null, calibration);
            }
            catch (Exception e)
            {
                //Failed to do the lookup, failed
                imageJob.EndProcessingWithError("Missing calibration", e.Message ?? "");
                if (parentJob.Recipe.ContinueOnError)
                    return (true, null);
                return (false, null);
            }
        }

        /// <summary>
        /// Pairs each RGB entry with a NIR entry of the same parent and turns the RGB entry into a
        /// triple-head task. Runs only when three-band, four-band or NDVI output is requested.
        /// Matched NIRs move from StoredImages to TempStoredNIRImages, and leftover NIRs are
        /// ignored unless an RGB-only output is requested. Job creation passes silent as true; the
        /// pre-check uses the default.
        /// </summary>
        private void MatchUpCirImageTasks(ProcessJob job, bool silent = false, bool clearFailedImages = false)
        {
            //We only search for Nirs IF we have one or more CIR settings enabled
            if (!job.Recipe.TripleHeadConfig.ThreeBand && !job.Recipe.TripleHeadConfig.FourBand && !job.Recipe.TripleHeadConfig.NDVI)
                return;

            // Status text is set only when not silent and is cleared at the end under the same
            // condition.
            if (!silent)
                EventGroup.CurrentProcessStatus.Data = "Filtering CIR image tasks";

            // Candidates are dual-head entries and single-head center entries that are not NIR,
            // all ready for processing. Both queries are lazy and rescan StoredImages each time
            // they are enumerated.
            var centerJpegs = job.StoredImages.Where(i => (i.TypeConfig.Is<IProcessItem.DualHeadConfig>() ||
                                                            (i.TypeConfig.Is<IProcessItem.SingleHeadConfig>() &&
                                                                i.ImageData.Configuration.Position == VelvaTo.CameraSystem.CameraPosition.Center &&
                                                                !i.IsNirImage)) &&
                                                            i.IsReadyForProcessing);

            var nirs = job.StoredImages.Where(i => i.IsNirImage && i.IsReadyForProcessing);

            var matchedNirs = new List<ImageJob>();

            foreach (var centerImage in centerJpegs)
            {
                // Takes the first ready NIR whose parent equals the RGB entry's parent.
                var foundNir = nirs.FirstOrDefault(nir => nir.ImageData.Parent == centerImage.ImageData.Parent);

                //Could not find a nir for the RGB image
                if (foundNir == null)
                {
                    // With stitched RGB output an unpaired RGB entry is left as it is; otherwise
                    // it is ignored with a reason.
                    if (!job.Recipe.DualHeadConfig.StitchedRGB)
                        centerImage.Ignore("Missing NIR image", "Could not find any matching NIR image in current working set");
                    continue;
                }

                //Found a nir for the RGB image! Match them up!
                IProcessItem.TripleHeadConfig tripleConfig = null;

                // The candidate filter admits only dual-head and single-head configs, so one of
                // these branches sets tripleConfig.
                if (centerImage.TypeConfig.Is<IProcessItem.DualHeadConfig>())
                {
                    tripleConfig = new IProcessItem.TripleHeadConfig(centerImage.TypeConfig.Get<IProcessItem.DualHeadConfig>(), foundNir);
                }
                else if (centerImage.TypeConfig.Is<IProcessItem.SingleHeadConfig>())
                {
                    tripleConfig = new IProcessItem.TripleHeadConfig(centerImage.TypeConfig.Get<IProcessItem.SingleHeadConfig>(), foundNir);
                }

                // Output options are copied from the job's recipe into the new config, including
                // the stitched RGB flag from the dual-head settings.
                tripleConfig.OutputThreeBand = job.Recipe.TripleHeadConfig.ThreeBand;
                tripleConfig.OutputFourBand = job.Recipe.TripleHeadConfig.FourBand;
                tripleConfig.OutputNdvi = job.Recipe.TripleHeadConfig.NDVI;
                tripleConfig.OutputRGBStitch = job.Recipe.DualHeadConfig.StitchedRGB;
                tripleConfig.NirCameraSerialNo = foundNir.ImageData.CameraSerialNo;
                // Replacing TypeConfig makes this entry a triple-head task for the calibration
                // matching and processing that follow.
                centerImage.TypeConfig = tripleConfig;
                matchedNirs.Add(foundNir);
            }

            ActivityMonitor.Status($"Matched {matchedNirs.Count} CIR image{matchedNirs.Count.PluEnd("s")}");

            //Remove all matched nirs from the second sequence of working stored images

            foreach (var nir in matchedNirs)
            {
                // Matched NIRs leave StoredImages, so they are not entries of their own, and wait
                // in TempStoredNIRImages until StartAsync or CreateExportJob adds them back.
                job.StoredImages.Remove(nir);
                job.TempStoredNIRImages.Add(nir);
            }
            //The center images did not contain the matched nirs, so we do need to tell the UI that the stored images changed
            job.NotifyOfPropertyChange(nameof(job.StoredImages));

            //We need to guard for this case as well, when we are allowed processing of RGB only rgbs

            if (!job.Recipe.SingleHeadConfig.GenericRGB && !job.Recipe.SingleHeadConfig.CorrectedRGB)
            {
                //Any left over nirs are wrongly input, mark them for ignore
                var missingRgbTasks = nirs.Except(matchedNirs);

                // nirs is re-evaluated here against the updated StoredImages, so it yields only
                // the ready NIRs that were not removed above; those are ignored.
                foreach (var isolatedNir in missingRgbTasks)
                {
                    isolatedNir.Ignore("Missing NADIR image", "Could not find any matching NADIR image in current working set");
                }
            }

            if (clearFailedImages)
            {
                // With clearFailedImages, every entry no longer ready for processing is dropped
                // from the job.
                job.StoredImages.RemoveAll(i => !i.IsReadyForProcessing);
            }

            if (!silent)
                EventGroup.CurrentProcessStatus.Data = "";
        }

        /// <summary>
        /// Pana variant of the pairing. A center RGB entry needs at least two NIR entries of its
        /// parent; a side RGB entry needs at least one NIR of its parent logged at the same camera
        /// position. Left and right NIRs are picked by configured position and given Normal and
        /// Rotate180 orientation. Unpaired RGB entries are ignored whatever the stitching option.
        /// </summary>
        private void MatchUpPanaCirImageTasks(ProcessJob job, bool silent = false, bool clearFailedImages = false)
        {
            //We only search for Nirs IF we have one or more CIR settings enabled
            if (!job.Recipe.TripleHeadConfig.ThreeBand && !job.Recipe.TripleHeadConfig.FourBand && !job.Recipe.TripleHeadConfig.NDVI)
                return;

            if (!silent)
                EventGroup.CurrentProcessStatus.Data = "Filtering CIR image tasks";

            // Only non-NIR single-head entries are candidates; dual-head entries are not paired
            // here.
            var centerJpegs = job.StoredImages.Where(i => (!i.IsNirImage && i.TypeConfig.Is<IProcessItem.SingleHeadConfig>() && i.IsReadyForProcessing));

            var nirs = job.StoredImages.Where(i => i.IsNirImage && i.IsReadyForProcessing);

            var matchedNirs = new List<ImageJob>();

            foreach (var centerImage in centerJpegs)
            {
                var foundNirs = new List<ImageJob>();

                var centerImagePosition = centerImage.ImageData.LoggedImage.CameraConfiguration.Position;

                // Example: a center RGB gets every NIR under its parent, such as a left and a
                // right one; a left-position RGB gets only the NIRs logged at the left position.
                if (centerImagePosition == VelvaTo.CameraSystem.CameraPosition.Center)
                {
                    foundNirs = nirs.Where(nir => nir.ImageData.Parent == centerImage.ImageData.Parent).ToList();
                }
                else
                {
                    foundNirs = nirs.Where(nir => nir.ImageData.Parent == centerImage.ImageData.Parent
                                        && (nir.ImageData.LoggedImage.CameraConfiguration.Position == centerImagePosition)).ToList();
                }

                //Could not find a nir for the RGB image
                if (foundNirs.Count == 0 || (centerImagePosition == VelvaTo.CameraSystem.CameraPosition.Center && foundNirs.Count < 2))
                {
                    // Example: a center RGB whose parent has one NIR gives a count of 1, below 2,
                    // so it is ignored; a right-position RGB with one right NIR passes.
                    centerImage.Ignore("Missing NIR image", "Could not find any matching NIR image in current working set");
                    continue;
                }

                // Sides are picked by ImageData.Configuration.Position, while the filter above
                // used the logged camera configuration; a side not found stays null.
                ImageJob foundLeftNir = foundNirs.FirstOrDefault(i => i.ImageData.Configuration.Position == VelvaTo.CameraSystem.CameraPosition.Left);
                ImageJob foundRightNir = foundNirs.FirstOrDefault(i => i.ImageData.Configuration.Position == VelvaTo.CameraSystem.CameraPosition.Right);

                //Found a nir for the RGB image! Match them up!

                IProcessItem.TripleHeadPanaConfig tripleConfig = new IProcessItem.TripleHeadPanaConfig(centerImage.TypeConfig.Get<IProcessItem.SingleHeadConfig>(), foundLeftNir,
                                                                                                foundRightNir, centerImage);

                tripleConfig.OutputThreeBand = job.Recipe.TripleHeadConfig.ThreeBand;
                tripleConfig.OutputFourBand = job.Recipe.TripleHeadConfig.FourBand;
                tripleConfig.OutputNdvi = job.Recipe.TripleHeadConfig.NDVI;

                // The Pana config also carries the RGB outputs, taken from the single-head generic
                // and corrected settings.
                tripleConfig.OutputGeneric = job.Recipe.SingleHeadConfig.GenericRGB;
                tripleConfig.OutputCalibrated = job.Recipe.SingleHeadConfig.CorrectedRGB;

                if (foundLeftNir != null)
                {
                    tripleConfig.LeftNirCameraSerialNo = foundLeftNir.ImageData.CameraSerialNo;
                    tripleConfig.LeftNirImageConvertConfig.Orientation = P1.ImageSdk.OrientationMode.Normal;
                }
                else
                {
                    // A missing side gets an empty serial instead of null.
                    tripleConfig.LeftNirCameraSerialNo = "";
                }

                if (foundRightNir != null)
                {
                    tripleConfig.RightNirCameraSerialNo = foundRightNir.ImageData.CameraSerialNo;
                    tripleConfig.RightNirImageConvertConfig.Orientation = P1.ImageSdk.OrientationMode.Rotate180;
                }
                else
                {
                    tripleConfig.RightNirCameraSerialNo = "";
                }

                tripleConfig.RgbCameraSerialNo = centerImage.ImageData.CameraSerialNo;
                centerImage.TypeConfig = tripleConfig;
                foreach (var foundNir in foundNirs)
                {
                    matchedNirs.Add(foundNir);
                }
            }

            // The count includes repeats when one NIR was matched by more than one RGB entry.
            ActivityMonitor.Status($"Matched {matchedNirs.Count} CIR image{matchedNirs.Count.PluEnd("s")}");         

            //Remove all matched nirs from the second sequence of working stored images
            foreach (var nir in matchedNirs)
            {
                job.StoredImages.Remove(nir);

                // One NIR can appear in foundNirs of two RGB entries with the same parent, such as
                // a center and a side entry, so matchedNirs may repeat it; Remove returns false on
                // the repeat and the Contains check keeps TempStoredNIRImages free of duplicates.
                if(!job.TempStoredNIRImages.Contains(nir))
                    job.TempStoredNIRImages.Add(nir);
            }
            //The center images did not contain the matched nirs, so we do need to tell the UI that the stored images changed
            job.NotifyOfPropertyChange(nameof(job.StoredImages));

            //We need to guard for this case as well, when we are allowed processing of RGB only rgbs

            if (!job.Recipe.SingleHeadConfig.GenericRGB && !job.Recipe.SingleHeadConfig.CorrectedRGB)
            {
                //Any left over nirs are wrongly input, mark them for ignore
                var missingRgbTasks = nirs.Except(matchedNirs);

                foreach (var isolatedNir in missingRgbTasks)
                {
                    isolatedNir.Ignore("Missing NADIR image", "Could not find any matching NADIR image in current working set");
                }
            }

            if (clearFailedImages)
            {
                job.StoredImages.RemoveAll(i => !i.IsReadyForProcessing);
            }

            if (!silent)
                EventGroup.CurrentProcessStatus.Data = "";
        }

        /// <summary>
        /// Leaves the job reported as not running, with no current job, and zeros the counters so
        /// the UI shows only the error.
        /// </summary>
        protected void DisplayJobErrorState(ProcessJob job)
        {
            EventGroup.IsJobRunning.Data = false;
            EventGroup.CurrentJobId.Data = null;
            mCurrentJob = null;
            // The long error text set on the job during the pre-check becomes the status; unlike
            // the other reset paths, ResetStats is not called.
            EventGroup.CurrentProcessStatus.Data = job.ErrorStateMessageLong;

            EventGroup.TotalImagesToProcess.Data = 0;
            EventGroup.RemainingImagesToProcess.Data = 0;
        }

        /// <summary>
        /// Export variant of AnalyzeImageJob: paths are resolved and ForceCalibrationForExport is
        /// set, with no backing-file consolidation and no existing-target check. The forced flag
        /// makes single-head entries look up calibrations even without corrected RGB output and
        /// applies the pressure value even when it is zero.
        /// </summary>
        protected bool AnalyzeImageJobForExport(ImageJob imageJob, ProcessJob parentJob)
        {
            if (!imageJob.IsReadyForProcessing)
                return true;

            try
            {
                imageJob.ResolveImageJobPaths(ProjectManager.PathAnalyzer);
                // Set only after paths resolve, so an entry that throws here never reaches the
                // forced calibration and pressure path.
                imageJob.ForceCalibrationForExport = true;
            }
            catch (FileNotFoundException fileNotFoundException)
            {
                ActivityMonitor.Status(fileNotFoundException.Message);
                imageJob.EndProcessingWithError("File not found", fileNotFoundException.Message);
                // As in AnalyzeImageJob, ContinueOnError decides whether a missing file aborts the
                // pre-check.
                return parentJob.Recipe.ContinueOnError;
            }
            catch (NotImplementedException notImplementedException)
            {
                ActivityMonitor.Status(notImplementedException.Message);
                imageJob.EndProcessingWithError("Not implemented", notImplementedException.Message);
                return false;
            }

            var calibrationResult = MatchUpCalibrationsForImageJob(imageJob, parentJob);
            if (calibrationResult != null)
                return calibrationResult.Value;

            var pressureResult = MatchUpPressureCompensationForImageJob(imageJob, parentJob);
            if (pressureResult != null)
                return pressureResult.Value;

            imageJob.SetPreCheckDone();

            return true;
        }

        /// <summary>
        /// Advances the run counters once per finished image and publishes status, remaining and
        /// total. Example: with 10 images, after the 4th finishes the status reads Processed 4 of
        /// 10 images and remaining is 6; if more images finish than were counted, remaining is
        /// clamped to 0 instead of going negative.
        /// </summary>
        private void Converter_OnImageEndProcessing(IProcessItem processItem)
        {
            mFinishedCount += 1;

            EventGroup.CurrentProcessStatus.Data = $"Processed {mFinishedCount} of {mTotalCount} images";

            int newRemaining = mTotalCount - mFinishedCount < 0 ? 0 : mTotalCount - mFinishedCount;
            EventGroup.RemainingImagesToProcess.Data = newRemaining;
            EventGroup.TotalImagesToProcess.Data = mTotalCount;

            ActivityMonitor.Status($"Processed: {mFinishedCount} of {mTotalCount}");
        }

        /// <summary>
        /// Forwards each converter thumbnail to subscribers of OnCreateThumbnail with the same
        /// unique id and bitmap.
        /// </summary>
        private void CreateNewThumbnail(string uniqueId, BitmapSource bitmapSource)
        {
            this.OnCreateThumbnail(uniqueId, bitmapSource);
        }
    }
}
