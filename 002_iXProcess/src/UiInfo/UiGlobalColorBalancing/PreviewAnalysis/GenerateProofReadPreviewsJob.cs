/*
 * Queues a preview in the project's proof-read preview set for each image, using the convert
 * config taken from that image's entry in the given preview list. Progress moves one step per
 * image, and the method does no waiting of its own.
 */
using iXProcess.Project;
using iXProcess.PreviewsManagement;
using iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;
using P1.ImageSdk;
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    // Generate proof-read previews from the given previews' convert configs
    class GenerateProofReadPreviewsJob : AnalysisJob
    {
        private ProjectManager _projectManager;
        private Dictionary<string, Preview> _previewList;
        /// <summary>
        /// Defaults to true, so existing proof-read previews are made again unless the caller
        /// passes false.
        /// </summary>
        private bool _overwrite = true;

        public GenerateProofReadPreviewsJob(ProjectManager projectManager, Dictionary<string, Preview> previewList, Dictionary<string, ImageData> imageList, bool overwrite = true)
            : base(imageList.Values.ToList())
        {
            Name = "Proof-read Previews";
            _projectManager = projectManager;
            _previewList = previewList;
            _overwrite = overwrite;
        }

        protected override void OnRun()
        {
            Progress?.SetMax(_imageList.Count);

            Progress?.SetTextAndProgress("Generate Proof-Read Previews", 0);

            var previewsManager = _projectManager.PreviewsManager;

            string previewSetId = _projectManager.ProofReadPreviewSetId;
            
            foreach (var imageData in _imageList)
            {
                var path = _projectManager.PreviewsManager.GetPreviewPath(imageData.UniqueID, _projectManager.ProofReadPreviewSetId);
                // Without overwrite, only images with no high-resolution proof-read preview are
                // requested.
                if (_overwrite || string.IsNullOrEmpty(path.HighRes))
                {
                    // Images with no entry in the preview list are skipped without any message.
                    if (_previewList.TryGetValue(imageData.UniqueID, out var preview))
                    {
                        ConvertConfig convertConfig = preview.GetConvertConfig();

                        Logger.LogDebug($"{imageData.NiceName} Gain: {convertConfig.Gain:F2}");
                        previewsManager.RequestNewPreview(imageData, convertConfig, previewSetId);
                    }
                }

                // The step is counted for every image, including skipped ones, so progress always
                // reaches the max set above.
                Progress?.IncrementProgress();
            }
        }
    }
}
