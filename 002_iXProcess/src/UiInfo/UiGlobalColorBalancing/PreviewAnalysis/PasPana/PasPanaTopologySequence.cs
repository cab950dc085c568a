/*
 * Runs the color-balancing analysis for one side of a topology as a chain of jobs, where each job
 * is queued only after the previous one completes. The constructor collects the images and
 * previews that belong to that side. OnNextJob is set as every job's completion callback and uses
 * the _jobNo counter to pick the next step, skipping steps when sun angle or dehaze is disabled.
 * Results captured along the way, the exposure data and the sidelap information, are exposed
 * together with the inputs through the ITopologyInfo properties. A failure, a cancellation, an
 * unexpected job type or an exception ends the sequence through FinishSequence.
 */
using System;
using System.Collections.Generic;
using iXProcess.ColorBalancing;
using iXProcess.EventGroups;

using iXProcess.Project;

using iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;
using DalveRix.Logging;




namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.PasPana
{
    /// <summary>
    /// With every option enabled, the steps run in this order: exposure analysis, exposure
    /// leveling, sun angle, internal overlap, overlap analysis, overlap correction, analysis,
    /// clipping, analysis, dehaze, clipping, analysis, and finally an optional preview save.
    /// </summary>
    internal class PasPanaTopologySequence : Sequence, ITopologyInfo
    {
        /// <summary>
        /// Every image of the selected side from each node's parent, in the order found. It is
        /// handed to the exposure jobs and exposed as ImageList.
        /// </summary>
        private readonly List<ImageData> _topologyImageList = new List<ImageData>();

        private readonly Dictionary<string, IImageNode> _topology;
        /// <summary>
        /// Previews keyed by image UniqueID and limited to the images in _topologyImageList. Every
        /// job in the sequence receives this subset rather than the full preview list.
        /// </summary>
        private readonly Dictionary<string, Preview> _topologyPreviewList;
        private readonly Dictionary<string, ImageData> _imagesToAnalyzeDictionary;

        private readonly List<Connection> _connectionList;

        private readonly bool _savePreview;

        private bool _useSunAngle = true;
        private readonly bool _useSunAngleDependentSlope;

        private bool _fixOverlapBias = true;
        private bool _fixSideLapBias = true;

        private bool _useDehaze;
        private bool _useMidToneLuminosity;

        /// <summary>
        /// Null until step 1 stores the exposure analysis result.
        /// </summary>
        private Dictionary<string, ExposureData> _exposureDataList;

        /// <summary>
        /// Overwritten by each completed OverlapAnalysisJob, so it holds the result of the latest
        /// analysis.
        /// </summary>
        private List<LineSidelapInfo> _sidelapInfoList;

        /// <summary>
        /// Replaced in the constructor from the color balancing settings and passed unchanged to
        /// SunAngleJob.MaxMinutesPerCalculation.
        /// </summary>
        private int _maxSecondsPerSunAngleCalculation = 15;

        private double _clipPreventionAmount = 1;


        public PasPanaTopologySequence(
                        PreviewAnalysisManager analysisManager,
                        ColorBalanceJobManager jobManager,
                        ProjectManager projectManager,
                        ProjectEventGroup projectEventGroup,
                        OverlapEventGroup overlapEventGroup,
                        ColorBalancingEventGroup colorBalancingEventGroup,
                        string title,
                        Dictionary<string, ImageData> imagesToAnalyzeDictionary,
                        Dictionary<string, IImageNode> topology,
                        Dictionary<string, Preview> previewList,
                        List<Connection> connectionList,
                        bool savePreview,
                        bool useMidToneLuminosity,
                        bool fixOverlapBias,
                        bool fixSideLapBias) : base(analysisManager, projectManager, jobManager, projectEventGroup, overlapEventGroup, colorBalancingEventGroup)
        {
            _topology = topology;
            _connectionList = connectionList;
            _jobGroupName = title;

            _savePreview = savePreview;

            _useMidToneLuminosity = useMidToneLuminosity;
            _fixOverlapBias = fixOverlapBias;
            _fixSideLapBias = fixSideLapBias;


            // These settings are copied once here, so later changes to these events do not affect
            // this sequence. The options built inside OnNextJob, by contrast, read the event group
            // when each step starts.
            _useDehaze = _colorBalancingEventGroup.EnableDeHazeDataEvent.Data;

            _useSunAngle = _colorBalancingEventGroup.EnableSunAngleDataEvent.Data;
            _clipPreventionAmount = _colorBalancingEventGroup.ClipPreventionAmountDataEvent.Data;
            _maxSecondsPerSunAngleCalculation = _colorBalancingEventGroup.MaxMinutesPerSunAngleCalculationDataEvent.Data;

            _imagesToAnalyzeDictionary = imagesToAnalyzeDictionary;
            _topologyPreviewList = new Dictionary<string, Preview>();
            foreach (IImageNode node in _topology.Values)
            {
                // A node counts as the IR/IL side when its configuration name is "IR" or "IL"; any
                // other name counts as the other side.
                bool isLeftNode = node.ImageData.Configuration.Name is "IR" or "IL";
                // Iterate over all the images asigned to the topology file involed
                foreach (ImageData image in node.ImageData.Parent.Images.Values)
                {
                    bool isLeftImage = image.Configuration.Name is "IR" or "IL";
                    // if they are then they belong to the topology
                    if (isLeftNode == isLeftImage)
                    {
                        // Dictionary.Add throws on a repeated UniqueID and the indexer throws when
                        // previewList has no entry. So previewList must hold every selected image,
                        // and no two same-side nodes may share a parent.
                        _topologyImageList.Add(image);
                        _topologyPreviewList.Add(image.UniqueID, previewList[image.UniqueID]);
                    }
                }
            }
        }

        /// <summary>
        /// Completion callback and step dispatcher for the whole chain. job is the job that just
        /// finished, and _jobNo names the step to queue next. Each case queues one job with
        /// OnCompletion set to this method and advances _jobNo, so the method is re-entered once
        /// per step until case 12 or 13 calls FinishSequence(true).
        /// </summary>
        protected override void OnNextJob(IColorBalanceJob job, bool success)
        {
            IColorBalanceJob nextJob;
            bool retryAnalysis = false;
            // A null job skips this check. Cancellation is checked before success, so a cancelled
            // job ends through FinishSequence(false, true) rather than the plain failure path.
            if (job != null)
            {
                // we've been cancelled
                if (job.CancellationToken.IsCancellationRequested)
                {
                    Logger.LogDebug("Color balancing is cancelled");
                    // dispose evenything
                    FinishSequence(false, true);
                    return;
                }
            }

            // Any unsuccessful completion ends the whole sequence, and no later step runs.
            if (!success)
            {
                // error or cancel => delete result, quit result
                FinishSequence(false);
                return;

            }


            try
            {
                // Captured before the switch whatever the step, so SidelapInfoList always follows
                // the newest overlap analysis.
                if (job is OverlapAnalysisJob overlapAnalysisJob)
                {
                    _sidelapInfoList = overlapAnalysisJob.SidelapInfoList;
                }
                switch (_jobNo)
                {
                    case 0:

                        // 1 create correction result
                        var parameters =
                            new ExposureValueAnalysisJob.Options(_colorBalancingEventGroup);

                        nextJob = new ExposureValueAnalysisJob(_topologyImageList, _topologyPreviewList, parameters)
                        {
                            OnCompletion = OnNextJob,
                        };

                        _jobManager.AddJob(nextJob, _progressBarJobGroup);
                        _jobNo += 1;


                        break;

                    case 1:
                        // Check for the result of previous job
                        // Typecast just to be save
                        if (job is ExposureValueAnalysisJob exposureValueAnalysisJob)
                        {
                            _exposureDataList = exposureValueAnalysisJob.ExposureDatalist;

                            nextJob = new ExposureParameterLevelingJob(_projectManager, _topologyImageList, _topologyPreviewList, _exposureDataList)
                            {
                                OnCompletion = OnNextJob,
                                SaveImage = _savePreview,
                            };

                            _jobManager.AddJob(nextJob, _progressBarJobGroup);
                            _jobNo += 1;
                            // With sun angle disabled, _jobNo goes from 1 straight to 3, so step 2
                            // (SunAngleJob) never runs.
                            if (!_useSunAngle)
                            {
                                _jobNo += 1;
                            }
                        }
                        else
                        {
                            // Any other job type at step 1 leaves no exposure data, so the
                            // sequence is ended after the switch.
                            retryAnalysis = true;
                        }
                        break;

                    case 2:

                        nextJob = new SunAngleJob(_projectManager, _topology, _topologyPreviewList, _imagesToAnalyzeDictionary)
                        {
                            OnCompletion = OnNextJob,
                            UseSunAngleDependentSlope = _useSunAngleDependentSlope,
                            MaxMinutesPerCalculation = _maxSecondsPerSunAngleCalculation,
                            SaveImage = _savePreview,
                        };

                        _jobManager.AddJob(nextJob, _progressBarJobGroup);
                        _jobNo += 1;

                        break;

                    case 3:
                        nextJob = new PasPanaInternalOverlapJob(_projectManager, _topology, _topologyPreviewList, _imagesToAnalyzeDictionary)
                        {
                            OnCompletion = OnNextJob
                        };

                        _jobManager.AddJob(nextJob, _progressBarJobGroup);
                        _jobNo += 1;

                        break;

                    case 4:

                        // The overlap analyses at steps 4, 6, 8 and 11 measure the state after
                        // each correction and refresh _sidelapInfoList.
                        nextJob = new OverlapAnalysisJob(true, _imagesToAnalyzeDictionary, _topology, _connectionList, _topologyPreviewList)
                        {
                            OnCompletion = OnNextJob,
                            UseMidTones = _useMidToneLuminosity
                        };

                        _jobManager.AddJob(nextJob, _progressBarJobGroup);
                        _jobNo += 1;

                        break;

                    case 5:
                        nextJob = new PasPanaOverlapJob(_projectManager, _topology, _topologyPreviewList, _imagesToAnalyzeDictionary)
                        {
                            OnCompletion = OnNextJob,
                            FixBias = _fixOverlapBias,
                            SaveImage = _savePreview,
                            UseMidTones = _useMidToneLuminosity,
                            Algorithm = _colorBalancingEventGroup.OverlapAlgorithmDataEvent.Data,
                        };

                        _jobManager.AddJob(nextJob, _progressBarJobGroup);
                        _jobNo += 1;

                        break;

                    case 6:
                        // Run analysis
                        nextJob = new OverlapAnalysisJob(true, _imagesToAnalyzeDictionary, _topology, _connectionList, _topologyPreviewList)
                        {
                            OnCompletion = OnNextJob,
                            UseMidTones = _useMidToneLuminosity
                        };

                        _jobManager.AddJob(nextJob, _progressBarJobGroup);
                        _jobNo += 1;

                        // Skip de haze jobs if not enabled
                        if (!_useDehaze)
                        {
                            // With dehaze disabled this jumps to step 8, skipping the clipping job
                            // of step 7 and running another analysis next. The full trace with
                            // dehaze off is 6 → 8 → 10 → 11 → 12.
                            _jobNo = 8;
                        }
                        break;

                    case 7:
                        var clippingOptions = new ClippingJob.Options(_colorBalancingEventGroup);

                        nextJob = new ClippingJob(_projectManager, _topologyPreviewList, _imagesToAnalyzeDictionary, clippingOptions)
                        {
                            Name = "Clipping Prevention",
                            OnCompletion = OnNextJob,
                            ClipPreventionAmount = _clipPreventionAmount,
                            SaveImage = _savePreview,
                        };

                        _jobManager.AddJob(nextJob, _progressBarJobGroup);
                        _jobNo += 1;
                        break;

                    case 8:
                        // Run analysis
                        nextJob = new OverlapAnalysisJob(true, _imagesToAnalyzeDictionary, _topology, _connectionList, _topologyPreviewList)
                        {
                            OnCompletion = OnNextJob,
                            UseMidTones = _useMidToneLuminosity
                        };

                        _jobManager.AddJob(nextJob, _progressBarJobGroup);
                        _jobNo += 1;


                        // Skip de haze jobs if not enabled
                        if (!_useDehaze)
                        {
                            // Skips step 9 (DeHazeJob); the clipping of step 10 still runs.
                            _jobNo = 10;
                        }
                        break;

                    case 9:

                        var dehazeOptions = new DeHazeJob.Options(_colorBalancingEventGroup);
                        nextJob = new DeHazeJob(_projectManager, _topologyPreviewList, _imagesToAnalyzeDictionary, dehazeOptions)
                        {
                            OnCompletion = OnNextJob,
                            SaveImage = _savePreview,
                        };

                        _jobManager.AddJob(nextJob, _progressBarJobGroup);
                        _jobNo += 1;
                        break;

                    case 10:

                        // Second clipping pass, after dehaze, with MinimizeExposureDeviation
                        // turned off; all other options still come from the event group.
                        nextJob = new ClippingJob(_projectManager, _topologyPreviewList, _imagesToAnalyzeDictionary,
                            new ClippingJob.Options(_colorBalancingEventGroup)
                            {
                                MinimizeExposureDeviation = false
                            })
                        {
                            OnCompletion = OnNextJob,
                            ClipPreventionAmount = _clipPreventionAmount,
                            SaveImage = _savePreview,
                        };

                        _jobManager.AddJob(nextJob, _progressBarJobGroup);
                        _jobNo += 1;
                        break;

                    case 11:
                        // Run analysis
                        nextJob = new OverlapAnalysisJob(true, _imagesToAnalyzeDictionary, _topology, _connectionList, _topologyPreviewList)
                        {
                            OnCompletion = OnNextJob,
                            UseMidTones = _useMidToneLuminosity
                        };

                        _jobManager.AddJob(nextJob, _progressBarJobGroup);
                        _jobNo += 1;

                        break;

                    case 12:
                        // Save corrected images if the setting differs from 1:1 scale
                        if (_colorBalancingEventGroup.PreviewScaleEvent.Data != 1 || !_colorBalancingEventGroup.EnableUpdateOnMapDataEvent.Data)
                        {
                            // The save job is queued only when the preview scale is not 1 or
                            // updating on the map is off. Otherwise the sequence finishes here and
                            // step 13 is never reached.
                            nextJob = new SavePreviewJob(_projectManager, _topologyPreviewList, _imagesToAnalyzeDictionary)
                            {
                                OnCompletion = OnNextJob,
                                HiLightClippedPixels = _colorBalancingEventGroup.HiLightClippedPixelsDataEvent.Data,
                            };

                            _jobManager.AddJob(nextJob, _progressBarJobGroup);
                            _jobNo += 1;
                        }
                        else
                        {
                            FinishSequence(true);
                        }

                        break;

                    case 13:
                        // Reached only after the save job of step 12 completes.
                        FinishSequence(true);
                        break;
                }
            }
            catch (Exception e)
            {
                // An exception while building or queuing a job ends the sequence as failed.
                // Because each increment follows AddJob, _jobNo is not advanced past the failing
                // step.
                Logger.LogWarning("Exception in color balancing sequencer: " + e.Message);
                FinishSequence(false);
            }

            // Checked after the try block, so the step-1 type mismatch ends the sequence the same
            // way as a failed job.
            if (retryAnalysis)
            {
                FinishSequence(false);
            }
        }

        /// <summary>
        /// The ITopologyInfo properties return the sequence's own collections, not copies.
        /// </summary>
        public List<ImageData> ImageList => _topologyImageList;

        public Dictionary<string, ExposureData> ExposureDataList => _exposureDataList;

        public List<LineSidelapInfo> SidelapInfoList => _sidelapInfoList;

        public Dictionary<string, Preview> PreviewList => _topologyPreviewList;

        public Dictionary<string, IImageNode> Topology => _topology;

        public List<Connection> ConnectionList => _connectionList;
    }
}
