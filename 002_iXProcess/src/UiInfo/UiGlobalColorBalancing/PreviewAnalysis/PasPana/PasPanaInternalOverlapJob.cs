/*
 * Levels the gain of the previews inside each PasPana capture point so that neighbouring cameras
 * match where their frames overlap. OnRun groups the image nodes by capture point and by whether
 * their configuration is IL or IR, and it levels each group on a parallel worker. Within a capture
 * point the ND preview is never gained: L1 is matched to ND and L2 to L1, R1 to ND and R2 to R1,
 * and for the IL/IR pair IR is matched to IL. When SaveImage is true, each adjusted preview is
 * saved to the project's preview-analysis set.
 */
using iXProcess.Project;
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.PasPana
{
    internal class PasPanaInternalOverlapJob : AnalysisJob
    {
        private Dictionary<string, Preview> _previewList;
        public bool SaveImage { get; set; } = true;
        ProjectManager _projectManager;
        Dictionary<string, IImageNode> _imageNodeList;

        public PasPanaInternalOverlapJob(ProjectManager projectManager, Dictionary<string, IImageNode> imageNodeList, Dictionary<string, Preview> previewList, Dictionary<string, ImageData> imageList) : base(imageList.Values.ToList())
        {
            Name = "Capture point leveling";
            _projectManager = projectManager;
            _imageNodeList = imageNodeList;
            _previewList = previewList;
        }

        protected override void OnRun()
        {
            CancellationToken.ThrowIfCancellationRequested();
            // The progress maximum counts image nodes, not groups, so each group adds one step per
            // node.
            int max = _imageNodeList.Count;
            Progress?.SetMax(max);
            
            Progress?.SetTextAndProgress(Name + ": Leveling Capture Points", Progress.GetProgress());
            // Runs once per capture point and configuration kind, in parallel. Each call levels
            // the whole capture point of its group, so no two calls touch the same previews.
            Parallel.ForEach(_imageNodeList.Values.GroupBy(imageNode => new
            {
                imageNode.ImageData.Parent,
                IsNir = imageNode.ImageData.Configuration.Name == "IL" || imageNode.ImageData.Configuration.Name == "IR"
            }), group =>
            {
                // Only the first node is passed because leveling works from its Parent, which
                // every node in the group shares.
                LevelPasPanaInternally(group.First(), group.Key.IsNir);
                foreach (var node in group)
                {
                    Progress?.IncrementProgress();
                }
            });
            Progress?.SetProgress(Progress.GetMax());
        }

        private void LevelPasPanaInternally(IImageNode imageNode, bool configurationIsNir)
        {
            var imageDataCollection = imageNode.ImageData.Parent.Images.Values;
            double adjustmentRatio;
            // Maps configuration name to image id. ToDictionary throws if a capture point holds
            // two images with the same configuration name, and the lookups below throw
            // KeyNotFoundException if a named configuration is missing.
            var imageDict = imageDataCollection.ToDictionary(image => image.Configuration.Name, image => image.UniqueID);
            // Overlap share passed to GetOverlapImage: 0.32 for the IL/IR pair, 0.12 for the other
            // cameras.
            float overlapPercentage = configurationIsNir ? 0.32f : 0.12f;

            void AdjustGainBasedOnOverlap(string baseImageId, string targetImageId, bool isLeftSide)
            {
                // If either preview is absent from _previewList, this pair is skipped without any
                // change.
                if (_previewList.TryGetValue(imageDict[baseImageId], out var basePreview) && _previewList.TryGetValue(imageDict[targetImageId], out var targetPreview))
                {
                    var baseImage = basePreview.GetOverlapImage(overlapPercentage, isLeftSide, out double baseRatio);
                    // The target strip is taken from the side opposite the base strip, so the
                    // base's left strip is compared with the target's right strip.
                    var targetImage = targetPreview.GetOverlapImage(overlapPercentage, !isLeftSide, out double targetRatio);

                    // Worked example: baseRatio 0.6 and targetRatio 0.5 give 1.2, so the target's
                    // gain is raised to match the base.
                    adjustmentRatio = baseRatio/targetRatio;

                    targetPreview.Gain(adjustmentRatio);

                    if (SaveImage)
                    {
                        targetPreview.SaveImage(_projectManager.PreviewAnalysisPreviewSetId);
                    }
                }
            }

            bool isLeftSide = true;

            if (configurationIsNir)
            {
                // IL is the base: its right strip is compared with IR's left strip.
                AdjustGainBasedOnOverlap("IL", "IR", !isLeftSide);
            }
            else
            {
                // Order matters, because L1 is gained before it serves as the base for L2, so L2
                // is matched to the already-leveled L1; the same holds for R1 and R2.
                AdjustGainBasedOnOverlap("ND", "L1", isLeftSide);
                AdjustGainBasedOnOverlap("L1","L2", isLeftSide);

                AdjustGainBasedOnOverlap("ND", "R1", !isLeftSide);
                AdjustGainBasedOnOverlap("R1", "R2", !isLeftSide);
            }
        }
    }
}
