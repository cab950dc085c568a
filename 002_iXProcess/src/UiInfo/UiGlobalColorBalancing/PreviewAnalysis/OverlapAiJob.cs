/*
 * Turns each image node and its connections into AIImage and AIOverlap objects that feed an
 * AIDataSet. GradientOptimizer then adjusts the gain of every image to reduce the error across
 * overlaps. The constructor builds the data set and puts it on the project if the project has none
 * yet. OnRun optimises, stores the data set on the project, applies each gain to the matching
 * preview, and can save that preview into the preview-analysis set.
 */
using iXProcess.ColorBalancing;
using iXProcess.Project;
using iXProcess.UiInfo.UiGlobalColorBalancing.AI;
using iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;
using iXProcess.Utils;
using P1.ImageSdk;
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    // Optimizes the gains of the images from their overlaps and saves the previews
    class OverlapAiJob : AnalysisJob
    {
        private GradientOptimizer _gradientOptimizer;
        private AIDataSet _dataSet;
        private ProjectManager _projectManager;
        private Dictionary<string, IImageNode> _imageNodeList;
        private Dictionary<string, Preview> _previewList;
        private Dictionary<string, AIImage> _aiImages;

        /// <summary>
        /// Filled by BuildAiNodes with every overlap it returns, and passed to the data set.
        /// </summary>
        private List<AIOverlap> _overlaps = new List<AIOverlap>();

        /// <summary>
        /// When false, gains are still applied to the previews, but nothing is saved and progress
        /// only covers the optimisation.
        /// </summary>
        public bool SaveImage { get; set; } = true;

        public OverlapAiJob(ProjectManager projectManager,
            Dictionary<string, IImageNode> imageNodeList,
            Dictionary<string, Preview> previewList, 
            Dictionary<string, ImageData> imageList)
            : base(imageList.Values.ToList())
        {
            Name = "Overlap AI";

            _projectManager = projectManager;
            _imageNodeList = imageNodeList;
            _previewList = previewList;

            // Builds the nodes
            BuildAiNodes();

            // The data set needs _aiImages and _overlaps, both of which BuildAiNodes must fill
            // first.
            _dataSet = new AIDataSet(_aiImages.Values.ToList(), _overlaps);
            _gradientOptimizer = new GradientOptimizer(_dataSet);

            // Only the first job makes the project's data set, with its error computed. OnRun
            // replaces it later with the optimised set.
            if (_projectManager.AIDataSet == null)
            {
                _dataSet.CalculateError();

                _projectManager.AIDataSet = _dataSet;
            }
        }

        protected override void OnRun()
        {
            int imgsCount = _imageNodeList.Count;
            int tickMax =  10000;
            // The optimisation has a fixed budget of 10000 steps, and saving adds one step per
            // image. For example, 300 images with saving give a max of 10300.
            int maxProgress = SaveImage ? imgsCount + tickMax : tickMax;
            
            Progress?.SetMax(maxProgress);

            Progress?.SetTextAndProgress($"{Name}: Calculate gain for {imgsCount} images using AI", 0);

            double err1 = _dataSet.CalculateError();
            Info = $"Error: {err1:F2}";

            // Progress moves one step each time the optimizer raises its iteration event.
            _gradientOptimizer.OnEveryIteration += (msg) => {
                Progress?.IncrementProgress(); 
            };
            _gradientOptimizer.OptimizeGains(tickMax);

            _projectManager.AIDataSet = _dataSet;

            Progress?.SetTextAndProgress($"{Name}: Save preview for {imgsCount}", tickMax);

            int count = 0;

            // count increases for every AI image, including those without a preview, so the "of
            // imgsCount" text counts all nodes.
            foreach (var pair in _aiImages)
            {
                count++;
                if (_previewList.TryGetValue(pair.Key, out var preview))
                {
                    preview.Gain(pair.Value.Gain);
                    if (SaveImage)
                    {
                        preview.SaveImage(_projectManager.PreviewAnalysisPreviewSetId, false);

                        // Every tenth save also updates the status text; the other saves only step
                        // the progress.
                        if (count % 10 == 0)
                        {
                            Progress?.UpdateProgress(1, $"{Name}: Save preview {count} of {imgsCount}");
                        } else
                        {
                            Progress?.IncrementProgress();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a structure of AIImage and AIOverlap from the images and their overlaps
        /// </summary>
        private void BuildAiNodes()
        {
            _aiImages = new Dictionary<string, AIImage>();
            foreach (var pair in _imageNodeList)
            {
                _aiImages.Add(pair.Key, new AIImage(pair.Value));
            }

            // Skips connections that are absent.
            void AddConnection(List<Connection> list, Connection? connection)
            {
                if (connection != null)
                {
                    list.Add(connection);
                }
            }
            // Every connection is seen from both images it joins. AddOverlap may return null, and
            // only the overlaps it returns are kept.
            foreach (var pair in _aiImages)
            {
                var aiLeft = pair.Value;
                var left = aiLeft.ImageNode;
                var list = new List<Connection>();
                // Front and Back are NextInLine and PreviousInLine in some order, so both in-line
                // neighbours are gathered whichever way the line was flown.
                AddConnection(list, left.Front);
                AddConnection(list, left.Back);
                AddConnection(list, left.NextLine0);
                AddConnection(list, left.NextLine1);
                AddConnection(list, left.PreviousLine0);
                AddConnection(list, left.PreviousLine1);

                foreach (var connection in list)
                {
                    AIOverlap? overlap;
                    // The current image's luminosity is always passed first, then the neighbour's.
                    // This is why the two branches pass the left and right values in opposite
                    // orders.
                    if (connection.LeftImage == left)
                    {
                        // Looking up a neighbour's UniqueID throws if that neighbour is not in the
                        // node list.
                        overlap = aiLeft.AddOverlap(_aiImages[connection.RightImage.ImageData.UniqueID], connection.LeftLuminosity, connection.RightLuminosity);
                    }
                    else
                    {
                        overlap = aiLeft.AddOverlap(_aiImages[connection.LeftImage.ImageData.UniqueID], connection.RightLuminosity, connection.LeftLuminosity);
                    }

                    if (overlap != null)
                    {
                        _overlaps.Add(overlap);
                    }
                }
            }
        }

        /// <summary>
        /// Logs the overlap errors as a grid of images sorted by NiceName. A cell is left blank
        /// when there is no overlap or the error is exactly 0, and a second overlap for the same
        /// pair is logged.
        /// </summary>
        private void Print(double error)
        {
            Logger.LogDebug($"Error: {error:F2}");
            var array = _aiImages.Values.ToList().OrderBy((i) => i.ImageNode.ImageData.NiceName).ToList();
            int count = array.Count;

            double[,] nearArray = new double[count, count];
            
            foreach (var overlap in _overlaps)
            {
                int left = array.IndexOf(overlap.Left);
                int right = array.IndexOf(overlap.Right);
                // The matrix is kept symmetric. If a pair's cell is already filled, that pair has
                // a second overlap.
                if (nearArray[left, right] == 0)
                {
                    nearArray[left, right] = overlap.Error;
                    nearArray[right, left] = overlap.Error;
                }
                else
                {
                    Logger.LogDebug($"We have a problem with two overlaps between {left},{right}");
                }
            }

            StringBuilder builder;

            builder = new StringBuilder();
            builder.Append("0");
            for (int i = 0; i < count; i++)
            {
                builder.Append($",   {i}");
            }
            Logger.LogDebug(builder.ToString());
            for (int j = 0; j < count; j++)
            {
                builder = new StringBuilder();
                builder.Append($"{j}");
                for (int i = 0; i < count; i++)
                {
                    if (nearArray[i, j] == 0)
                    {
                        builder.Append($",   ");
                    }
                    else
                    {
                        builder.Append($",{nearArray[i,j]:F2}");
                    }
                }
                Logger.LogDebug(builder.ToString());
            }
            int nr = 0;
            foreach (var image in array)
            {
                Logger.LogDebug($"{nr++:00} {image.ImageNode.ImageData.NiceName}: Gain={image.Gain:F2} Luminosity={image.Value:F2}");
            }
        }
    }
}
