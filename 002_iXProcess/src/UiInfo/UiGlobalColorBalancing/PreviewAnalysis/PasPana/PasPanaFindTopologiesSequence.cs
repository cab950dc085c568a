/*
 * Runs a three-step pre-check for a set of images as a chain of queued jobs: optional preview
 * generation, overlap calculation, then topology building. The resulting topology, preview,
 * connection and overlap data are exposed through the properties at the end. Start refuses to run
 * when a job is already in progress or there are no images, and otherwise hands over to the base
 * class. OnNextJob is set as the completion callback of every job this class queues, so each
 * finished job drives the next step, and _jobNo records which step comes next. Cancellation, a
 * failed job, an empty overlap result, an unexpected job type or any exception ends the sequence
 * as failed. In that case the overlap, topology, preview and connection properties stay null
 * unless their step had already completed.
 */
using iXProcess.ColorBalancing;
using iXProcess.EventGroups;
using iXProcess.Project;
using DalveRix.Logging;
using P1WindowsFoundation.UiMessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using iXProcess.MapManagement.Overlaps;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.PasPana
{
    internal class PasPanaFindTopologiesSequence : Sequence
    {
        /// <summary>
        /// Empty until the TopologyJob completes in step 3, when its Info text is copied here.
        /// </summary>
        public string Info { get; set; } = "";
        /// <summary>
        /// Taken from the CalculateOverlapJob result in step 2; the topology step is only queued
        /// when it holds at least one entry.
        /// </summary>
        private Dictionary<string, IOverlapInfo> _overlapInfoList;
        /// <summary>
        /// Filled from the TopologyJob in step 3, together with _previewList and _connectionList.
        /// </summary>
        private List<Dictionary<string, IImageNode>> _topologyList;
        /// <summary>
        /// The constructor replaces this initial dictionary with the caller's, so the jobs and
        /// AllImagesDictionary work on the dictionary that was passed in.
        /// </summary>
        private readonly Dictionary<string, ImageData> _imagesToAnalyzeDictionary = new Dictionary<string, ImageData>();
        /// <summary>
        /// Together with _overwriteIIQPreviews this decides whether step 0 queues preview
        /// generation, and it is also handed to the TopologyJob.
        /// </summary>
        private bool _automaticallyCreatePreviews = true;

        private Dictionary<string, Preview> _previewList;
        private List<Connection> _connectionList;

        /// <summary>
        /// Passed to GeneratePreviewJob; when true, step 0 generates previews even if automatic
        /// creation is off.
        /// </summary>
        bool _overwriteIIQPreviews;

        public PasPanaFindTopologiesSequence(
            PreviewAnalysisManager analysisManager, 
            ColorBalanceJobManager jobManager, 
            ProjectManager projectManager, 
            ProjectEventGroup projectEventGroup, 
            OverlapEventGroup overlapEventGroup, 
            ColorBalancingEventGroup colorBalancingEventGroup,
            Dictionary<string,ImageData> imagesToAnalyzeDictionary, 
            bool automaticallyCreatePreviews,
            bool overwriteIIQPreviews
            ) 
            : base(analysisManager, projectManager, jobManager, projectEventGroup, overlapEventGroup, colorBalancingEventGroup)
        {
            _imagesToAnalyzeDictionary = imagesToAnalyzeDictionary;
            _automaticallyCreatePreviews = automaticallyCreatePreviews;
            _overwriteIIQPreviews = overwriteIIQPreviews;
            _jobGroupName = "Pre Check";
        }

        public override void Start()
        {
            // Both guards show a message and return without calling base.Start, so no job is
            // queued.
            if (_inProgress)
            {
                PopupMessage.Show(15, _messageTitle, "Job already in progress");
                return;
            }

            if (_imagesToAnalyzeDictionary.Count == 0)
            {
                PopupMessage.Show(15, _messageTitle, "No images to analyze");
                return;
            }

            base.Start();
        }

        protected override void OnNextJob(IColorBalanceJob job, bool success)
        {
            // The property pattern does not match a null job, so a null job falls through to the
            // success check.
            if (job is { CancellationToken: { IsCancellationRequested: true } })
            {
                Logger.LogDebug("Color balancing is cancelled");
                FinishSequence(false, true);
                return;
            }

            if (!success)
            {
                FinishSequence(false, false);

                return;
            }

            bool failed = false;

            try
            {
                // Each case queues the job for its step with OnNextJob as completion and advances
                // _jobNo, so the next callback lands in the following case.
                switch (_jobNo)
                {
                    case 0:

                        // When no preview generation is requested, the step is advanced and the
                        // overlap step runs directly.
                        if (_overwriteIIQPreviews == true || _automaticallyCreatePreviews == true)
                        {
                            // Advanced before queuing, so when GeneratePreviewJob completes the
                            // callback runs case 1.
                            _jobNo++;
                            job = new GeneratePreviewJob(_projectManager, null, _imagesToAnalyzeDictionary, _overwriteIIQPreviews)
                            {
                                OnCompletion = OnNextJob
                            };

                            _jobManager.AddJob(job, _progressBarJobGroup);
                        }
                        else
                        {
                            _jobNo++;
                            // With _jobNo already at 1, this recursive call runs case 1 at once
                            // and queues the overlap calculation within the same call.
                            OnNextJob(job, true);
                        }
                        break;

                    case 1:

                        job = new CalculateOverlapJob(_projectManager, _projectEventGroup, _overlapEventGroup, _imagesToAnalyzeDictionary)
                        {
                            OnCompletion = OnNextJob
                        };

                        _jobManager.AddJob(job, _progressBarJobGroup);

                        _jobNo++;

                        break;

                    case 2:
                        // The job handed in must be the overlap job queued in case 1; any other
                        // type marks the sequence as failed.
                        if (job is CalculateOverlapJob calculateOverlapJob)
                        {
                            _overlapInfoList = calculateOverlapJob.OverlapInfoList;

                            if (_overlapInfoList == null || _overlapInfoList.Count == 0)
                            {
                                PopupMessage.Show(15, _messageTitle, "No Overlaps - have they been calculated?");
                                failed = true;
                            }
                            else
                            {
                                _jobNo++;

                                // The mid-tone and scale options are read from the event group at
                                // this moment, so later changes do not reach this TopologyJob.
                                Preview.Options options = new Preview.Options()
                                {
                                    UseMidToneLuminosity = _colorBalancingEventGroup.EnableMidTonesDataEvent.Data,
                                    MidToneLowerLimit = _colorBalancingEventGroup.MidToneLowerLimitDataEvent.Data,
                                    MidToneUpperLimit = _colorBalancingEventGroup.MidToneUpperLimitDataEvent.Data,
                                    ReduceSize = _colorBalancingEventGroup.PreviewScaleEvent.Data
                                };

                                // The topology job receives the image list in dictionary
                                // enumeration order and the project's new IIQ preview set id.
                                job = new TopologyJob(_projectManager, _imagesToAnalyzeDictionary.Values.ToList(), _overlapInfoList, _projectManager.NewIIQPreviewSetId, options, _automaticallyCreatePreviews)
                                {
                                    OnCompletion = OnNextJob
                                };

                                _jobManager.AddJob(job, _progressBarJobGroup);
                            }
                        }
                        else
                        {
                            failed = true;
                        }
                        break;

                    case 3:
                        if (job is TopologyJob finishJob)
                        {
                            _topologyList = finishJob.TopologyList;
                            _previewList = finishJob.PreviewList;
                            _connectionList = finishJob.ConnectionList;

                            Info = finishJob.Info;

                            // The sequence is reported as successful before Close is called, and
                            // _jobNo is not advanced, so this is the last step.
                            FinishSequence(true, false);
                            Close();
                        }
                        else
                        {
                            failed = true;
                        }
                        break;

                }
            }
            catch (Exception ex)
            {
                // An exception is logged and the sequence is finished as failed.
                Logger.LogWarning("Exception in color balancing sequencer: " + ex.Message);
                failed = true;
            }

            // A single place to end the sequence for the empty-overlap, wrong-type and exception
            // paths.
            if (failed == true)
            {
                FinishSequence(false, false);
            }
        }

        /// <summary>
        /// These stay null until the step that sets them has completed.
        /// </summary>
        public Dictionary<string, IOverlapInfo> OverlapInfoList => _overlapInfoList;
        public List<Dictionary<string, IImageNode>> TopologyList => _topologyList;
        public Dictionary<string, ImageData> AllImagesDictionary => _imagesToAnalyzeDictionary;
        public Dictionary<string, Preview> PreviewList => _previewList;
        public List<Connection> ConnectionList => _connectionList;
        public ColorBalanceJobManager JobManager => _jobManager;
    }
}
