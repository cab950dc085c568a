/*
 * Applies previously computed per-image exposure gains to in-memory previews and, when SaveImage
 * is set, writes each result into the project's preview-analysis preview set. Previews are
 * processed in parallel, and progress is advanced once for each preview handled.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using iXProcess.ColorBalancing;
using iXProcess.Project;
using iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;
using iXProcess.Utils;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    class ExposureParameterLevelingJob : AnalysisJob
    {
        /// <summary>
        /// Defaults to true; when false, gains are applied only to the previews in memory and
        /// nothing is written.
        /// </summary>
        public bool SaveImage { get; set; } = true;

        private readonly ProjectManager _projectManager;
        private Dictionary<string, Preview> _previewList;
        private Dictionary<string, ExposureData> _exposureDataList;

        public ExposureParameterLevelingJob(ProjectManager projectManager, List<ImageData> imageList, Dictionary<string, Preview> previewList, Dictionary<string, ExposureData> exposureDataList)
            : base(imageList)
        {
            Name = "Exposure Leveling";
            _projectManager = projectManager;
            _exposureDataList = exposureDataList;
            _previewList = previewList;
        }

        protected override void OnRun()
        {
            Progress?.SetMax(_previewList.Count);
            Progress?.SetTextAndProgress("Updating Previews", 0);
            using var _ = new ScopedActivity("Generating Thumbnails...");
            // Each preview runs on its own worker. A cancellation request stops previews that have
            // not started yet but not those already running. Skipped previews never advance
            // progress, so the bar can stay below its maximum.
            Parallel.ForEach(_previewList.Values, preview =>
            {
                if (!CancellationToken.IsCancellationRequested)
                {
                    // A preview with no exposure entry for its image's UniqueID keeps its current
                    // gain but is still saved when SaveImage is true.
                    if (_exposureDataList.TryGetValue(preview.ImageData.UniqueID, out ExposureData exposureData))
                    {
                        preview.Gain(exposureData.Gain);
                    }

                    if (SaveImage)
                    {
                        preview.SaveImage(_projectManager.PreviewAnalysisPreviewSetId, false);
                    }

                    Progress?.IncrementProgress();
                }
            });
        }
    }
}
