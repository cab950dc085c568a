/*
 * Runs the pre-check as a chain of jobs: optional preview generation, then overlap calculation,
 * then topology building, after which the topology, preview, connection and info results are kept
 * for callers. Each job is queued on the job manager with OnNextJob as its completion callback,
 * and _jobNo records which step the next callback handles, so the steps run one after another.
 * Cancellation, a failed job, an unexpected job type, missing overlaps or an exception each end
 * the sequence as failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using iXProcess.ColorBalancing;
using iXProcess.EventGroups;
using iXProcess.MapManagement.Overlaps;
using iXProcess.Project;
using DalveRix.Logging;
using PreviewAnalysisManager = iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.PreviewAnalysisManager;
using P1WindowsFoundation.UiMessageBox;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    class FindTopologiesSequence : Sequence
    {
        private Dictionary<string, IOverlapInfo> _overlapInfoList;
        private List<Dictionary<string, IImageNode>> _topologyList;
        private Dictionary<string, Preview> _previewList;
        private List<Connection> _connectionList;
        private bool _overwriteIIQPreviews;
        public string Info { get; set; }  = "";

        /// <summary>
        /// Every job in the chain works on this same set of images, replaced by the constructor's
        /// argument.
        /// </summary>
        private readonly Dictionary<string, ImageData> _imagesToAnalyzeDictionary = new Dictionary<string, ImageData>();

        // When doing B&H Repair from Measurement Tab in B&H, then we disable this functionality, because the thumbnails are already generated
        private bool _automaticallyCreatePreviews = true;

        public FindTopologiesSequence(PreviewAnalysisManager analysisManager, ColorBalanceJobManager jobManager,
            ProjectManager projectManager, ProjectEventGroup projectEventGroup, OverlapEventGroup overlapEventGroup, ColorBalancingEventGroup colorBalancingEventGroup, Dictionary<string, ImageData> imagesToAnalyzeDictionary,
            bool automaticallyCreatePreviews, bool overwriteIIQPreviews)
            : base(analysisManager, projectManager, jobManager, projectEventGroup, overlapEventGroup, colorBalancingEventGroup)
        {
            _imagesToAnalyzeDictionary = imagesToAnalyzeDictionary;
            _automaticallyCreatePreviews = automaticallyCreatePreviews;
            _overwriteIIQPreviews = overwriteIIQPreviews;
            _jobGroupName = "Pre Check";
        }

        /// <summary>
        /// Refuses to start while a run is in progress or when there is nothing to analyze, showing
        /// a popup instead of calling the base start.
        /// </summary>
        public override void Start()
        {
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

        /// <summary>
        /// Runs as each queued job's completion, receiving the finished job; steps 2 and 3 read
        /// their inputs from it before the variable is reused for the next job.
        /// </summary>
        protected override void OnNextJob(IColorBalanceJob job, bool success)
        {
            bool abort = false;

            // Cancellation is checked before success, so a cancelled job is reported as cancelled
            // rather than as a plain failure.
            if (job != null && job.CancellationToken.IsCancellationRequested)
            {
                Logger.LogDebug("Color balancing is cancelled");
                FinishSequence(success: false, isCancelled: true);
                return;
            }

            if (!success)
            {
                FinishSequence(success: false);
                return;
            }

            try
            {
                switch (_jobNo)
                {
                    // Generate preview
                    case 0:
                        {
                            // When neither flag is set, preview generation is skipped and the
                            // sequence moves straight on to computing overlaps.
                            if (_overwriteIIQPreviews || _automaticallyCreatePreviews)
                            {
                                // The step counter advances before queuing so the job's completion
                                // callback lands in the next case.
                                _jobNo++;

                                job = new GeneratePreviewJob(_projectManager, null, _imagesToAnalyzeDictionary, _overwriteIIQPreviews) { OnCompletion = OnNextJob };
                                _jobManager.AddJob(job, _progressBarJobGroup);
                            }
                            else
                            {
                                _jobNo++;
                                // Skipping recurses at once with success true, so step 1 runs
                                // within this same call; it ignores the job argument.
                                OnNextJob(job, true);
                            }
                        }
                        break;

                    // Compute overlaps
                    case 1:
                        {
                            job = new CalculateOverlapJob(_projectManager, _projectEventGroup, _overlapEventGroup, _imagesToAnalyzeDictionary) { OnCompletion = OnNextJob };
                            _jobManager.AddJob(job, _progressBarJobGroup);
                            _jobNo++;
                        }
                        break;

                    case 2:
                        {
                            // Step 2 needs the overlap job's result; a null or empty overlap set
                            // shows a message and aborts instead of building topologies.
                            if (job is CalculateOverlapJob myJob)
                            {
                                _overlapInfoList = myJob.OverlapInfoList;

                                if (_overlapInfoList == null || _overlapInfoList.Count == 0)
                                {
                                    PopupMessage.Show(15, _messageTitle, "No Overlaps - have they been calculated?");
                                    abort = true;
                                }
                                else
                                {
                                    _jobNo++;

                                    // Preview analysis settings are read from the event group when
                                    // this step runs, not when the sequence starts.
                                    var previewAnalysisOptions = new Preview.Options()
                                    {
                                        UseMidToneLuminosity = _colorBalancingEventGroup.EnableMidTonesDataEvent.Data,
                                        MidToneLowerLimit = _colorBalancingEventGroup.MidToneLowerLimitDataEvent.Data,
                                        MidToneUpperLimit = _colorBalancingEventGroup.MidToneUpperLimitDataEvent.Data,
                                        ReduceSize = _colorBalancingEventGroup.PreviewScaleEvent.Data
                                    };

                                    // The topology job writes into the project's new IIQ preview
                                    // set and is told whether previews are created automatically.
                                    job = new TopologyJob(_projectManager, _imagesToAnalyzeDictionary.Values.ToList(), _overlapInfoList, _projectManager.NewIIQPreviewSetId, previewAnalysisOptions, _automaticallyCreatePreviews)
                                    {
                                        OnCompletion = OnNextJob
                                    };
                                    _jobManager.AddJob(job, _progressBarJobGroup);
                                }
                            }
                            else
                            {
                                abort = true;
                            }
                        }
                        break;

                    case 3:
                        {
                            if (job is TopologyJob topologyJob)
                            {
                                _topologyList = topologyJob.TopologyList;
                                _previewList = topologyJob.PreviewList;
                                _connectionList = topologyJob.ConnectionList;
                                Info = topologyJob.Info;
                                // The last step copies the topology results before finishing and
                                // closing; until then the result properties below hold no
                                // topology, preview or connection data.
                                FinishSequence();
                                Close();
                            }
                            else
                            {
                                abort = true;
                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // An exception is logged and the sequence is finished as failed.
                Logger.LogWarning($"Exception in color balancing sequencer: {e.Message}");
                abort = true;
            }

            // All abort paths end here in a single failed finish; paths that returned early have
            // already finished the sequence themselves.
            if (abort)
            {
                FinishSequence(success: false);
            }
        }

        /// <summary>
        /// Set in step 2; stays null if the overlap step never completes.
        /// </summary>
        public Dictionary<string, IOverlapInfo> OverlapInfoList => _overlapInfoList;

        public List<Dictionary<string, IImageNode>> TopologyList => _topologyList;

        public Dictionary<string, Preview> PreviewList => _previewList;

        public List<Connection> ConnectionList => _connectionList;

        /// <summary>
        /// Exposes the same manager every step's job was queued on.
        /// </summary>
        public ColorBalanceJobManager JobManager => _jobManager;
    }
}
