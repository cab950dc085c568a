/*
 * Runs the color-balancing pipeline for one topology as a fixed chain of queued jobs, and each
 * job's completion calls OnNextJob again. The order is exposure value analysis, exposure parameter
 * leveling, optional sun-angle correction, overlap analysis, AI or classic overlap leveling,
 * overlap analysis, clipping prevention, and another overlap analysis. After that come optional
 * dehaze with a second clipping pass, a final overlap analysis, and a preview save when the scale
 * or map settings call for one. _jobNo holds the step to start next, and steps are skipped by
 * raising it further. All jobs are handed one preview dictionary limited to the topology's images,
 * and the outcome is exposed through the read-only properties at the end.
 */
using P1WindowsFoundation.UiMessageBox;
using System;
using System.Collections.Generic;
using iXProcess.ColorBalancing;
using iXProcess.EventGroups;
using iXProcess.MapManagement.Overlaps;
using iXProcess.Project;
using iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;
using DalveRix.Logging;
using Color = System.Windows.Media.Color;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    internal class TopologySequence : Sequence, ITopologyInfo
    {
        private readonly Dictionary<string, IImageNode> _topology;
        /// <summary>
        /// Holds only the previews whose keys are in _topology. Every job in the chain receives
        /// this same dictionary.
        /// </summary>
        private readonly Dictionary<string, Preview> _topologyPreviewList;
        private readonly Dictionary<string, ImageData> _imagesToAnalyzeDictionary;
        private readonly List<Connection> _connectionList;
        /// <summary>
        /// Image data of the topology nodes, in the enumeration order of _topology.
        /// </summary>
        private readonly List<ImageData> _topologyImageList = new List<ImageData>();
        private readonly bool _savePreview;
        /// <summary>
        /// The constructor overwrites the initial values of _useAi, _useSunAngle, _useDehaze,
        /// _clipPreventionAmount and _maxSecondsPerSunAngleCalculation with values from the event
        /// group.
        /// </summary>
        private bool _useAi = true;
        private bool _useSunAngle = true;
        private bool _useSunAngleDependentSlope;
        private bool _fixOverlapBias = true;
        private bool _fixSideLapBias = true;
        private bool _useDehaze;
        private int _maxSecondsPerSunAngleCalculation = 15;
        private bool _useMidToneLuminosity;
        private double _clipPreventionAmount = 1d;

        /// <summary>
        /// Set from the exposure value analysis result when step 1 runs, and null before that.
        /// </summary>
        private Dictionary<string, ExposureData> _exposureDataList;
        /// <summary>
        /// Replaced each time an OverlapAnalysisJob completes, so it holds the most recent analysis
        /// in the chain.
        /// </summary>
        private List<LineSidelapInfo> _sidelapInfoList;

        public TopologySequence(
            PreviewAnalysisManager analysisManager,
            ColorBalanceJobManager jobManager,
            ProjectManager projectManager,
            ProjectEventGroup projectEventGroup,
            OverlapEventGroup overlapEventGroup,
            ColorBalancingEventGroup colorBalancingEventGroup,
            string title,
            Dictionary<string, ImageData> imagesToAnalyzeDictionary,
            Dictionary<string, IImageNode> topology,
            Dictionary<string, Preview> topologyPreviewList,
            List<Connection> connectionList,
            bool savePreview,
            bool useMidToneLuminosity,
            bool fixOverlapBias,
            bool fixSideLapBias
        )
            : base(analysisManager, projectManager, jobManager, projectEventGroup, overlapEventGroup, colorBalancingEventGroup)
        {
            _topology = topology;
            _connectionList = connectionList;
            _jobGroupName = title;
            _savePreview = savePreview;
            _useMidToneLuminosity = useMidToneLuminosity;

            _fixOverlapBias = fixOverlapBias;
            _fixSideLapBias = fixSideLapBias;

            // These settings are read once here, so later changes in the event group do not affect
            // this run. The overlap algorithm, preview scale, map update, clipped-pixel highlight
            // and job Options are read when their step is reached.
            _useAi = _colorBalancingEventGroup.EnableAiDataEvent.Data;
            _useDehaze = _colorBalancingEventGroup.EnableDeHazeDataEvent.Data;
            _useSunAngle = _colorBalancingEventGroup.EnableSunAngleDataEvent.Data;
            _clipPreventionAmount = _colorBalancingEventGroup.ClipPreventionAmountDataEvent.Data;
            _maxSecondsPerSunAngleCalculation = _colorBalancingEventGroup.MaxMinutesPerSunAngleCalculationDataEvent.Data;

            _imagesToAnalyzeDictionary = imagesToAnalyzeDictionary;
            _topologyPreviewList = new Dictionary<string, Preview>();

            // The indexer throws KeyNotFoundException if topologyPreviewList lacks an entry for
            // any image in the topology.
            foreach (var image in _topology)
            {
                _topologyImageList.Add(image.Value.ImageData);
                _topologyPreviewList.Add(image.Key, topologyPreviewList[image.Key]);
            }
        }

        protected override void OnNextJob(IColorBalanceJob job, bool success)
        {
            // A null job does not match this pattern and falls through to the success check.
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
                // This is checked before the switch, so an OverlapAnalysisJob completing at step
                // 3, 5, 8 or 11 refreshes the sidelap info whichever case runs next.
                if (job is OverlapAnalysisJob overlapAnalysisJob)
                {
                    _sidelapInfoList = overlapAnalysisJob.SidelapInfoList;
                }

                switch (_jobNo)
                {
                    // The incoming job is not inspected here; this step only starts the chain with
                    // exposure value analysis.
                    case 0:
                        ExposureValueAnalysisJob.Options evaOptions = new ExposureValueAnalysisJob.Options(_colorBalancingEventGroup);
                        job = new ExposureValueAnalysisJob(_topologyImageList, _topologyPreviewList, evaOptions)
                        {
                            OnCompletion = OnNextJob
                        };

                        _jobManager.AddJob(job, _progressBarJobGroup);
                        _jobNo++;
                        break;

                    case 1:
                        // The job that completed must be the exposure analysis from step 0; any
                        // other type marks the sequence as failed.
                        if (job is ExposureValueAnalysisJob eva)
                        {
                            _exposureDataList = eva.ExposureDatalist;
                            job = new ExposureParameterLevelingJob(_projectManager, _topologyImageList, _topologyPreviewList, _exposureDataList)
                            {
                                OnCompletion = OnNextJob,
                                SaveImage = _savePreview
                            };
                            _jobManager.AddJob(job, _progressBarJobGroup);
                            _jobNo++;

                            // Without sun angle, _jobNo goes from 1 to 3, so when leveling
                            // completes the SunAngleJob step is passed over and overlap analysis
                            // is queued directly.
                            if (_useSunAngle == false)
                            {
                                _jobNo++;
                            }
                        }
                        else
                        {
                            failed = true;
                        }
                        break;

                    // Reached only when sun angle is enabled.
                    case 2:
                        job = new SunAngleJob(_projectManager, _topology, _topologyPreviewList, _imagesToAnalyzeDictionary)
                        {
                            OnCompletion = OnNextJob,
                            UseSunAngleDependentSlope = _useSunAngleDependentSlope,
                            MaxMinutesPerCalculation = _maxSecondsPerSunAngleCalculation,
                            SaveImage = _savePreview
                        };
                        _jobManager.AddJob(job, _progressBarJobGroup);
                        _jobNo++;

                        break;

                    case 3:
                        job = new OverlapAnalysisJob(_projectManager.IsPasPana, _imagesToAnalyzeDictionary, _topology, _connectionList, _topologyPreviewList)
                        {
                            OnCompletion = OnNextJob,
                            UseMidTones = _useMidToneLuminosity
                        };
                        _jobManager.AddJob(job, _progressBarJobGroup);
                        _jobNo++;

                        break;

                    case 4:


                        // Chooses between AI overlap leveling and OverlapJob; only OverlapJob
                        // receives the bias, mid-tone and algorithm settings.
                        if (_useAi)
                        {
                            job = new OverlapAiJob(_projectManager, _topology, _topologyPreviewList, _imagesToAnalyzeDictionary)
                            {
                                OnCompletion = OnNextJob,
                                SaveImage = _savePreview
                            };
                        }
                        else
                        {
                            job = new OverlapJob(_projectManager, _topology, _topologyPreviewList, _imagesToAnalyzeDictionary)
                            {
                                OnCompletion = OnNextJob,
                                SaveImage = _savePreview,
                                FixBias = _fixOverlapBias,
                                UseMidTones = _useMidToneLuminosity,
                                Algorithm = _colorBalancingEventGroup.OverlapAlgorithmDataEvent.Data
                            };
                        }
                        _jobManager.AddJob(job, _progressBarJobGroup);
                        _jobNo++;

                        break;

                    case 5:
                        job = new OverlapAnalysisJob(_projectManager.IsPasPana, _imagesToAnalyzeDictionary, _topology, _connectionList, _topologyPreviewList)
                        {
                            OnCompletion = OnNextJob,
                            UseMidTones = _useMidToneLuminosity
                        };
                        _jobManager.AddJob(job, _progressBarJobGroup);

                        // The two increments move _jobNo from 5 to 7. No case handles 6, so the
                        // next completion queues clipping prevention.
                        _jobNo++;
                        _jobNo++;

                        break;

                    case 7:

                        // First clipping pass; its options are built from the event group's
                        // current values.
                        ClippingJob.Options clippingOptions = new ClippingJob.Options(_colorBalancingEventGroup);

                        job = new ClippingJob(_projectManager, _topologyPreviewList, _imagesToAnalyzeDictionary, clippingOptions)
                        {
                            Name = "Clipping Prevention",
                            OnCompletion = OnNextJob,
                            ClipPreventionAmount = _clipPreventionAmount,
                            SaveImage = _savePreview
                        };
                        _jobManager.AddJob(job, _progressBarJobGroup);
                        _jobNo++;

                        break;

                    case 8:
                        job = new OverlapAnalysisJob(_projectManager.IsPasPana, _imagesToAnalyzeDictionary, _topology, _connectionList, _topologyPreviewList)
                        {
                            OnCompletion = OnNextJob,
                            UseMidTones = _useMidToneLuminosity
                        };
                        _jobManager.AddJob(job, _progressBarJobGroup);
                        _jobNo++;

                        // Without dehaze, _jobNo jumps to 11, so when this analysis completes case
                        // 11 queues the next overlap analysis and cases 9 and 10 are passed over.
                        if (_useDehaze == false)
                        {
                            _jobNo = 11;
                        }

                        break;

                    case 9:
                        DeHazeJob.Options dehazeOptions = new DeHazeJob.Options(_colorBalancingEventGroup);

                        job = new DeHazeJob(_projectManager, _topologyPreviewList, _imagesToAnalyzeDictionary, dehazeOptions)
                        {
                            OnCompletion = OnNextJob,
                            SaveImage = _savePreview,
                        };

                        _jobManager.AddJob(job, _progressBarJobGroup);
                        _jobNo++;

                        break;

                    case 10:

                        // Second clipping pass, run on the dehazed previews.
                        ClippingJob.Options clippingOptionsDehaze = new ClippingJob.Options(_colorBalancingEventGroup);

                        job = new ClippingJob(_projectManager, _topologyPreviewList, _imagesToAnalyzeDictionary, clippingOptionsDehaze)
                        {
                            OnCompletion = OnNextJob,
                            ClipPreventionAmount = _clipPreventionAmount,
                            SaveImage = _savePreview
                        };

                        _jobManager.AddJob(job, _progressBarJobGroup);
                        _jobNo++;

                        break;

                    case 11:

                        job = new OverlapAnalysisJob(_projectManager.IsPasPana, _imagesToAnalyzeDictionary, _topology, _connectionList, _topologyPreviewList)
                        {
                            OnCompletion = OnNextJob,
                            UseMidTones = _useMidToneLuminosity
                        };
                        _jobManager.AddJob(job, _progressBarJobGroup);
                        _jobNo++;

                        break;

                    case 12:
                        // Previews are saved when PreviewScale is not 1 or when map updates are
                        // disabled. For example, with scale 1 and map updates on, the sequence
                        // finishes without queuing a save.
                        if (_colorBalancingEventGroup.PreviewScaleEvent.Data != 1 || _colorBalancingEventGroup.EnableUpdateOnMapDataEvent.Data == false)
                        {
                            job = new SavePreviewJob(_projectManager, _topologyPreviewList, _imagesToAnalyzeDictionary)
                            {
                                OnCompletion = OnNextJob,
                                HiLightClippedPixels = _colorBalancingEventGroup.HiLightClippedPixelsDataEvent.Data
                            };
                            _jobManager.AddJob(job, _progressBarJobGroup);
                            _jobNo++;
                        }
                        else
                        {
                            // No job is queued on this path, so no further callback arrives and
                            // the sequence ends here.
                            FinishSequence(true, false);
                        }

                        break;

                    case 13:

                        // Reached when the SavePreviewJob completes.
                        FinishSequence(true, false);

                        break;
                }
            }
            catch (Exception ex)
            {
                // failed is not set on this path, so FinishSequence runs only once.
                Logger.LogWarning("Exception in color balancing sequencer: " + ex.Message);
                FinishSequence(false, false);
            }

            // Set only when a step receives a job of the wrong type.
            if (failed)
            {
                FinishSequence(false, false);
            }
        }

        /// <summary>
        /// ExposureDataList and SidelapInfoList remain null until their steps have completed.
        /// </summary>
        public Dictionary<string, IImageNode> Topology => _topology;
        public Dictionary<string, Preview> PreviewList => _topologyPreviewList;
        public List<Connection> ConnectionList => _connectionList;
        public List<ImageData> ImageList => _topologyImageList;
        public Dictionary<string, ExposureData> ExposureDataList => _exposureDataList;
        public List<LineSidelapInfo> SidelapInfoList => _sidelapInfoList;
    }
}
