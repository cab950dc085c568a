/*
 * Builds and reattaches overlap records between images taken along flight lines. Forward overlaps
 * link an image to the next capture point on the same line that holds an image from the same
 * camera. Sidelaps link it to the closest images on adjacent lines of similar heading. Each is
 * scored as intersection area in percent of the image's footprint. CalculateOverlaps and
 * CalculatePasPanaOverlaps merge mission lines by line number into MergedLines, process the lines
 * in parallel, then finalize sidelap scores and return the distinct overlaps. Setup and
 * SetupPasPana resolve stored overlaps' image ids against the project working set in the
 * background and reattach them.
 */
using SolviZa;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.Utils;
using iXProcess.UiImageTree;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using DalveRix.Logging;
using P1WindowsFoundation.UiProgressBar;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace iXProcess.MapManagement.Overlaps
{
    internal partial class OverlapCalculator
    {
        /// <summary>
        /// Timed by Setup and SetupPasPana around the background reference resolution; the elapsed
        /// milliseconds go into the activity status message. Both methods restart this same
        /// instance.
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// Read only by FindClosestPanaImagesOfColorTypeOnLine: when true, a nearest neighbour
        /// image is kept only if its footprint intersects the current image's footprint; when false
        /// every nearest image found is returned.
        /// </summary>
        private bool _requireIntersection;
        /// <summary>
        /// Callback for each scored overlap built during a calculation. It is stored from the
        /// argument of CalculateOverlaps or CalculatePasPanaOverlaps and set back to null after
        /// finalization, so the routines invoke it with ?. because it may be absent.
        /// </summary>
        private Action<Overlap> _onNonEmptyOverlapCreated;

        /// <summary>
        /// Backing field for Instance; stays null until the first read.
        /// </summary>
        static private OverlapCalculator _instance;

        /// <summary>
        /// Id returned by ActivityMonitor.Start when a calculation begins; the finalize step passes
        /// it to ActivityMonitor.Done to end that activity.
        /// </summary>
        private int _monitorId;

        /// <summary>
        /// Private so that Instance is the only way to obtain an object of this class.
        /// </summary>
        private OverlapCalculator()
        { }

        /// <summary>
        /// Supplies the working-set image dictionary used to resolve overlap image ids and to add
        /// placeholder overlaps. Without it the Calculate methods return null and the Setup
        /// continuations skip their final pass.
        /// </summary>
        public ProjectManager ProjectManager { get; set; }
        /// <summary>
        /// Passed to every Overlap created or reattached here.
        /// </summary>
        public OverlapEventGroup OverlapEventGroup { get; set; }
        /// <summary>
        /// One LinePass per distinct line number, rebuilt by GetMergedLines at the start of every
        /// Setup and Calculate call. The finalize methods read it after the line pass, so a run
        /// started in between would change the lines they score.
        /// </summary>
        public List<LinePass> MergedLines { get; private set; }

        static public OverlapCalculator Instance
        {
            // Created on the first read; later reads return that same object.
            get { return _instance ?? (_instance = new OverlapCalculator()); }
        }

        /// <summary>
        /// Returns a copy of the mission, line and capture-point hierarchy that keeps only images
        /// not marked Excluded, rebuilt for activeOrientation. Capture points, lines and missions
        /// left with no kept image are dropped, so an all-excluded input yields an empty list.
        /// </summary>
        public List<Mission> FilterMissions(List<Mission> missions, Dictionary<string, ImageData> originalImages, CameraConfiguration activeOrientation)
        {
            List<Mission> filteredMissions = new List<Mission>();
            // Keyed by the keys of originalImages, while membership below is tested by each
            // image's UniqueID, so those keys must be the UniqueIDs for an image to be kept.
            Dictionary<string, ImageData> activatedImages = new Dictionary<string, ImageData>();

            foreach (KeyValuePair<string, ImageData> kvp in originalImages)
            {
                if (kvp.Value.IncludedState != FlightItem.IncludedType.Excluded)
                {
                    activatedImages.Add(kvp.Key, kvp.Value);
                }
            }

            foreach (Mission mission in missions)
            {
                bool missionNotEmpty = false;
                // A new empty mission with the original name and number; it reaches the result
                // only if one of its lines keeps an image.
                Mission newMission = new Mission(mission.Name, mission.Number, activeOrientation);

                foreach (KeyValuePair<int, LinePass> l in mission.Lines)
                {
                    bool lineNotEmpty = false;
                    // The line copy keeps the logged line, pass number and highlight flag but
                    // starts with no capture points.
                    LinePass newLine = new LinePass(mission.Number, l.Value.LoggedLine.LineNumber, l.Value.PassNo, l.Value.LoggedLine, activeOrientation);
                    newLine.IsHighLighted = l.Value.IsHighLighted;

                    foreach (KeyValuePair<int, CapturePointPass> cp in l.Value.CapturePoints)
                    {
                        bool capturePointNotEmpty = false;

                        // The rebuilt capture point's index is the number of lines already added
                        // to the new mission, not its position within the line.
                        int index = newMission.Lines.Count;
                        CapturePointPass cPoint = null;
                        // Capture points of the PasPana type are copied with their own copy
                        // constructor so the type is kept; any other kind is rebuilt from image
                        // number, pass number and swap flag.
                        PasPanaCapturePointPass pasPan = cp.Value as PasPanaCapturePointPass;

                        if (pasPan != null)
                        {
                            cPoint = new PasPanaCapturePointPass(pasPan);
                        }
                        else
                        {
                            cPoint = new CapturePointPass(index, cp.Value.ImageNo, cp.Value.PassNo, activeOrientation, cp.Value.IsObliqueSwapped);
                        }

                        // Marks the rebuilt capture point with the name of the routine that
                        // created it.
                        cPoint.CreatedIn = "OverlapCalculator.FilterMisions";

                        foreach (KeyValuePair<int, ImageData> i in cp.Value.Images)
                        {
                            // An image survives only if its UniqueID is among the non-excluded
                            // entries collected above.
                            if (activatedImages.ContainsKey(i.Value.UniqueID))
                            {
                                cPoint.Add(i.Value.Configuration, i.Value);
                                capturePointNotEmpty = true;
                            }
                        }

                        if (capturePointNotEmpty)
                        {
                            newLine.Add(cPoint);
                            capturePointNotEmpty = true;
                            lineNotEmpty = true;
                        }
                    }

                    // A line is added only when at least one of its capture points kept an image;
                    // the mission is handled the same way below.
                    if (lineNotEmpty)
                    {
                        newMission.Add(newLine);
                        missionNotEmpty = true;
                    }
                }

                if (missionNotEmpty)
                {
                    filteredMissions.Add(newMission);
                }
            }

            return filteredMissions;
        }

        /// <summary>
        /// Reattaches previously stored overlaps to images. Merged lines are rebuilt synchronously.
        /// A background task then resolves image ids and links each overlap onto its images. A
        /// continuation gives every working-set image placeholder forward and backward overlaps
        /// before reporting to ProjectManager.FinishedOverlapsCreation. The method returns before
        /// that work is done.
        /// </summary>
        public void Setup(List<Mission> missions, List<Overlap> overlaps)
        {
            // Links a plain overlap to its images. A one-sided overlap with no target id and
            // Backward direction becomes the source image's BackwardOverlap; any other becomes its
            // ForwardOverlap. The target image, when resolved, gets it as BackwardOverlap.
            void AssignOverlapWithCompoundImages(Overlap overlap)
            {
                if (overlap.ToImageId == "" && overlap.Direction == Overlap.Directions.Backward.ToString())
                {
                    overlap.FromImage.BackwardOverlap = overlap;
                }
                else
                {
                    overlap.FromImage.ForwardOverlap = overlap;
                }

                // ToImage is null for one-sided overlaps whose ToImageId is empty, so the
                // target-side link and the compound recomputation are skipped for them.
                if (overlap.ToImage != null)
                {
                    overlap.ToImage.BackwardOverlap = overlap;

                    // When both ends are compound images, the left and right half overlaps are
                    // recalculated from the halves' footprints rather than taken from storage.
                    if (overlap.FromImage.IsCompoundImage && overlap.ToImage.IsCompoundImage)
                    {
                        CompoundLeftImageForwardOverlap(overlap.FromImage, overlap.ToImage);
                        CompoundRightImageForwardOverlap(overlap.FromImage, overlap.ToImage);
                    }
                }
            }

            // Runs before the task starts and calls ClearOverlaps on every capture point of the
            // given missions, so the stored overlaps reattached below do not mix with earlier ones
            // on those capture points.
            GetMergedLines(missions);

            // Not awaited: the caller gets control back at once and learns of completion only
            // through ProjectManager.FinishedOverlapsCreation.
            Task.Run(() =>
            {
                stopwatch.Restart();
                // Overlaps whose images cannot be resolved are dropped here. Because overlaps is a
                // captured variable, the continuation below reports this filtered list, not the
                // argument.
                overlaps = AssignOverlappingImageReferences(overlaps);

                // Overlaps are linked concurrently, one per iteration.
                Parallel.ForEach(overlaps, (data) =>
                {
                    try
                    {
                        // The sidelap container is not stored on the image itself; each child
                        // overlap is added to its source image's right or left sidelap by
                        // direction.
                        if (data is Sidelap sidelap)
                        {
                            sidelap.OverlapEventGroup = OverlapEventGroup;

                            foreach (Overlap o in sidelap.Overlaps)
                            {
                                o.OverlapEventGroup = OverlapEventGroup;
                                AssignSidelapToFromImage(o);
                            }
                        }
                        else
                        {
                            data.OverlapEventGroup = OverlapEventGroup;
                            AssignOverlapWithCompoundImages(data);
                        }
                    }

                    catch(Exception ex)
                    {
                        // A failure on one overlap is logged at debug level and does not stop the
                        // others.
                        Logger.LogDebug("OverlapCalculator: error in finalizing overlaps. " + ex.Message);
                    }                    
                });

                stopwatch.Stop();
                ActivityMonitor.Status($"Overlaps updated in {stopwatch.ElapsedMilliseconds} ms");
            }).ContinueWith(_ =>
            {
                // The continuation runs once the first task has finished, whether or not it
                // faulted; without a ProjectManager nothing further happens.
                if (ProjectManager != null)
                {
                    Task.Run(() =>
                    {
                        // Gives every working-set image a target-less Forward and Backward overlap
                        // where none was attached, so no image is left with a null slot.
                        Parallel.ForEach(ProjectManager.WorkingSet.Images.Values,(image) =>
                        {
                            try
                            {
                                CheckImageOverlaps(image);
                            }
                            catch (Exception ex)
                            {
                                Logger.LogDebug("OverlapCalculator: error in finalizing overlaps. " + ex.Message);
                            }
                        });

                        // Called once, after all images have been checked, with the filtered
                        // overlap list.
                        ProjectManager.FinishedOverlapsCreation(overlaps);
                    });
                }
            });
        }

        /// <summary>
        /// Same flow as Setup, but links overlaps to both the images and their PasPana capture
        /// points, and does not recompute compound image halves.
        /// </summary>
        public void SetupPasPana(List<Mission> missions, List<Overlap> overlaps)
        {
            GetMergedLines(missions);

            Task.Run(() =>
            {
                stopwatch.Restart();
                overlaps = AssignOverlappingImageReferences(overlaps);

                Parallel.ForEach(overlaps, (data) =>
                {
                    try
                    {
                        if (data is Sidelap sidelap)
                        {
                            sidelap.OverlapEventGroup = OverlapEventGroup;

                            foreach (Overlap o in sidelap.Overlaps)
                            {
                                o.OverlapEventGroup = OverlapEventGroup;
                                // Each child is added to its image's sidelap by direction. When
                                // its PanaAssignment names that side, the capture point's sidelap
                                // is replaced by this container.
                                AssignOverlapForBothDirections(o, sidelap);
                            }

                            // An empty sidelap has no child to carry it, so it is put straight
                            // onto the source image's capture point by direction; the parent must
                            // be a PasPana capture point for this to succeed.
                            if(sidelap.Overlaps.Count == 0)
                            {
                                PasPanaCapturePointPass capPoint = sidelap.FromImage.Parent as PasPanaCapturePointPass;
                                if(sidelap.Direction == Sidelap.SidelapDirection.Right.ToString())
                                {
                                    capPoint.RightSidelap = sidelap;
                                }
                                if (sidelap.Direction == Sidelap.SidelapDirection.Left.ToString())
                                {
                                    capPoint.LeftSidelap = sidelap;
                                }
                            }
                        }
                        else
                        {
                            // Plain overlaps go to the images and, when assigned as a pana forward
                            // overlap, to the capture points as well.
                            data.OverlapEventGroup = OverlapEventGroup;
                            AssignOverlapForBothDirections(data);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogDebug("OverlapCalculator: error in finalizing overlaps. " + ex.Message);
                    }
                });

                stopwatch.Stop();
                ActivityMonitor.Status($"Overlaps updated in {stopwatch.ElapsedMilliseconds} ms");
            }).ContinueWith(_ =>
            {
                if (ProjectManager != null)
                {
                    Task.Run(() =>
                    {
                        Parallel.ForEach(ProjectManager.WorkingSet.Images.Values, (image) =>
                        {
                            try
                            {
                                CheckImageOverlaps(image);
                            }
                            catch (Exception ex)
                            {
                                Logger.LogDebug("OverlapCalculator: error in finalizing overlaps. " + ex.Message);
                            }
                        });

                        ProjectManager.FinishedOverlapsCreation(overlaps);
                    });
                }
            });
        }

        /// <summary>
        /// Resolves FromImageId and ToImageId against the working-set images and stores the results
        /// on the overlap. Returns false when the source id is null, missing or maps to null, or
        /// when a non-empty target id cannot be resolved. Each unresolved id is recorded once in
        /// overlapImagesMissing when collecting is on. An empty ToImageId means a one-sided overlap
        /// and still succeeds.
        /// </summary>
        private bool AssignImageReferences(Overlap overlap, List<string> overlapImagesMissing, bool collectOverlapImagesMissing)
        {
            // A null overlap is treated like one without a source image.
            if (overlap?.FromImageId == null)
            {
                return false;
            }

            string fromImageId = overlap.FromImageId;
            ImageData fromImageData = null;

            if (ProjectManager.WorkingSet.Images.TryGetValue(fromImageId, out fromImageData))
            {
                if (fromImageData != null)
                {
                    // FromImage is set before the target is checked, so a failed target lookup
                    // still leaves the source reference on the overlap.
                    overlap.FromImage = fromImageData;
                    string toImageId = overlap.ToImageId;

                    if (toImageId != "")
                    {
                        ImageData toImageData = null;

                        if (ProjectManager.WorkingSet.Images.TryGetValue(toImageId, out toImageData))
                        {
                            if (toImageData != null)
                            {
                                overlap.ToImage = toImageData;
                            }
                            else
                            {
                                // The dictionary can hold a key with a null value; that is handled
                                // the same as a missing key.
                                if (collectOverlapImagesMissing && !overlapImagesMissing.Contains(toImageId))
                                {
                                    overlapImagesMissing.Add(toImageId);
                                }

                                return false;
                            }
                        }
                        else
                        {
                            if (collectOverlapImagesMissing && !overlapImagesMissing.Contains(toImageId))
                            {
                                overlapImagesMissing.Add(toImageId);
                            }

                            return false;
                        }
                    }
                }
                else
                {
                    if (collectOverlapImagesMissing && !overlapImagesMissing.Contains(fromImageId))
                    {
                        overlapImagesMissing.Add(fromImageId);
                    }

                    return false;
                }
            }
            else
            {
                if (collectOverlapImagesMissing && !overlapImagesMissing.Contains(fromImageId))
                {
                    overlapImagesMissing.Add(fromImageId);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns only the overlaps whose references resolve. For a sidelap, unresolved child
        /// overlaps are removed from it in place. The sidelap itself is kept if its own source
        /// resolves, even when no child remains.
        /// </summary>
        private List<Overlap> AssignOverlappingImageReferences(List<Overlap> allOverlaps)
        {
            bool collectOverlapImagesMissing = true;
            List<string> overlapImagesMissing = new List<string>();
            List<Overlap> validOverlaps = new List<Overlap>();

            foreach (Overlap trespass in allOverlaps)
            {
                if (trespass is Sidelap sidelap)
                {
                    List<Overlap> overlapsToRemove = new List<Overlap>();

                    foreach (Overlap overlap in sidelap.Overlaps)
                    {
                        if (!AssignImageReferences(overlap, overlapImagesMissing, collectOverlapImagesMissing))
                        {
                            overlapsToRemove.Add(overlap);
                        }
                    }

                    // Removal happens after the loop because a list cannot be changed while
                    // foreach enumerates it.
                    foreach (Overlap overlapToRemove in overlapsToRemove)
                    {
                        sidelap.Overlaps.Remove(overlapToRemove);
                    }

                    if (AssignImageReferences(sidelap, overlapImagesMissing, collectOverlapImagesMissing))
                    {
                        validOverlaps.Add(trespass);
                    }
                }
                else if (AssignImageReferences(trespass, overlapImagesMissing, collectOverlapImagesMissing))
                {
                    validOverlaps.Add(trespass);
                }
            }

            return validOverlaps;
        }



        /// <summary>
        /// True when the source image is set and a non-empty target id has its image; for a
        /// sidelap, every child must meet the same two conditions.
        /// </summary>
        private bool OverlapHasValidImageReferences(Overlap overlap)
        {
            if (overlap.FromImage == null)
            {
                return false;
            }

            if (overlap.ToImageId != "" && overlap.ToImage == null)
            {
                return false;
            }

            if (overlap is Sidelap sidelap)
            {
                foreach (Overlap thisSidelap in sidelap.Overlaps)
                {
                    if (thisSidelap.FromImage == null)
                    {
                        return false;
                    }

                    if (thisSidelap.ToImageId != "" && thisSidelap.ToImage == null)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Only reports: invalid overlaps are counted and the count is shown as an activity status,
        /// while the list is left unchanged. Children of a sidelap are counted separately from the
        /// sidelap.
        /// </summary>
        private void EnsureOverlapsHaveValidImageReferences(List<Overlap> overlaps)
        {
            List<Overlap> overlapsWithInvalidImageReferences = new List<Overlap>();

            foreach (Overlap trespass in overlaps)
            {
                if (trespass is Sidelap sidelap)
                {
                    foreach (Overlap thisSidelap in sidelap.Overlaps)
                    {
                        if (!OverlapHasValidImageReferences(thisSidelap))
                        {
                            overlapsWithInvalidImageReferences.Add(thisSidelap);
                        }
                    }

                    if (!OverlapHasValidImageReferences(sidelap))
                    {
                        overlapsWithInvalidImageReferences.Add(sidelap);
                    }
                }
                else if (!OverlapHasValidImageReferences(trespass))
                {
                    overlapsWithInvalidImageReferences.Add(trespass);
                }
            }

            if (overlapsWithInvalidImageReferences.Any())
            {
                ActivityMonitor.Status($"OverlapCalculator.EnsureOverlapsHaveValidImageReferences: found {overlapsWithInvalidImageReferences.Count} Overlaps have NULL refs!");
            }
        }

        /// <summary>
        /// Fills an image's missing forward or backward slot with a target-less overlap of that
        /// direction; existing overlaps are left as they are.
        /// </summary>
        private void CheckImageOverlaps(ImageData image)
        {
            if (image.ForwardOverlap == null)
            {
                image.ForwardOverlap = new Overlap(image, false, OverlapEventGroup, null) { Direction = "Forward" };
            }

            if (image.BackwardOverlap == null)
            {
                image.BackwardOverlap = new Overlap(image, false, OverlapEventGroup, null) { Direction = "Backward" };
            }
        }

        /// <summary>
        /// Scores every merged line's sidelaps after the line pass and gathers all overlaps into a
        /// set keyed by UniqueId. An overlap that is one image's forward and another's backward
        /// therefore appears once. With a destination dictionary, scores and placeholders go to the
        /// entries found there, and images without an entry are skipped. The work runs on a pool
        /// task the caller waits for; without a ProjectManager nothing runs and an empty list is
        /// returned.
        /// </summary>
        private List<Overlap> FinalizeOverlapsScore(IProgressBar progress, Dictionary<string, IOverlapInfo> destination = null)
        {
            ConcurrentDictionary<int, Overlap> overlaps = new ConcurrentDictionary<int, Overlap>();

            // Shadows the member of the same name: writes placeholders to the given overlap info
            // instead of the image and adds each new one to the result set.
            void CheckImageOverlaps(ImageData image, IOverlapInfo destination = null)
            {
                if (destination == null)
                    return;
                if (destination.ForwardOverlap == null)
                {
                    destination.ForwardOverlap = new Overlap(image, false, OverlapEventGroup, null) { Direction = "Forward" };
                    overlaps.TryAdd(destination.ForwardOverlap.UniqueId, destination.ForwardOverlap);
                }
                if (destination.BackwardOverlap == null)
                {
                    destination.BackwardOverlap = new Overlap(image, false, OverlapEventGroup, null) { Direction = "Backward" };
                    overlaps.TryAdd(destination.BackwardOverlap.UniqueId, destination.BackwardOverlap);
                }
            }

            // Sets the sidelap's score to the percentage of the source image footprint covered by
            // its child overlaps. Several children are first united where they intersect, so
            // shared area is not counted twice, and each united piece's intersection with the
            // footprint is summed. One child uses the intersection of the two whole footprints. No
            // children leaves the score at 0. Example: a 1000 m² footprint and pieces covering 150
            // and 100 m² give 25.
            void CalculateSidelapScore(Sidelap sidelap)
            {
                var image = sidelap.FromImage;
                sidelap.SetOverlapScore(0);
                var imgPoly = new GeoPolygon(image.FootPrintCorners);
                double areaPoly = GetArea(imgPoly);                
                #region Unit as much possible

                if (sidelap.Overlaps.Count > 1)
                {
                    List<GeoPolygon> partList = sidelap.Overlaps.Select((o) => o.OverlapPolygon).ToList();
                    sidelap.OverlapPolygons = UniteAsMuchAsPossible(partList);

                    foreach (GeoPolygon overlapPolygon in sidelap.OverlapPolygons)
                    {
                        var intersection = FindIntersection(imgPoly, overlapPolygon);
                        double intersectionPart = intersection.Item2 / areaPoly * 100;
                        sidelap.SetOverlapScore(sidelap.OverlapScore + intersectionPart);
                    }

                    // A total over 100 is logged as an error and the score is left as summed.
                    if (sidelap.OverlapScore > 100.0)
                    {
                        Logger.LogError($"OverlapCalculator: {image.NiceName} has {sidelap.OverlapScore} sidelap score to the {sidelap.Direction}. what's wrong?");
                        return;
                    }
                    #endregion
                }
                else if (sidelap.Overlaps.Count == 1)
                {                    
                    sidelap.OverlapPolygons = sidelap.Overlaps.Select((o) => o.OverlapPolygon).ToList();
                    // The single child may list the source image at either end, so the other end
                    // is picked by id.
                    ImageData otherImage = GetOtherImage(sidelap.FromImageId, sidelap.Overlaps[0]);
                    var intersection = FindIntersection(image, otherImage);
                    double intersectionPart = intersection.Item2;
                    sidelap.SetOverlapScore(intersectionPart / areaPoly * 100);
                }
            }

            Task _ = ProjectManager != null ? Task.Run(() =>
            {
                // Every camera of the system is tried at every capture point; a capture point
                // without an image for a camera is passed over for it.
                var cameraConfigurations = FlightItem.CameraSystemConfiguration.Cameras.ToList();
                
                // Lines are finalized in parallel; each line advances the progress bar by one
                // step.
                Parallel.ForEach(MergedLines, (line) =>
                {
                    foreach (CapturePointPass capPoint in line.CapturePoints.Values)
                    {
                        foreach (var cameraConfiguration in cameraConfigurations)
                        {
                            ImageData image = capPoint.GetImage(cameraConfiguration);

                            if (image != null)
                            {
                                try
                                {
                                    IOverlapInfo imageInfo = null;

                                    // With a destination dictionary, results go to the image's
                                    // entry there; otherwise the image itself holds them.
                                    if (destination != null)
                                    {
                                        destination.TryGetValue(image.UniqueID, out imageInfo);
                                    }
                                    else
                                    {
                                        imageInfo = image;
                                    }

                                    // An image with no entry in the destination is not finalized.
                                    if (imageInfo == null)
                                    {
                                        continue;
                                    }

                                    // Placeholders come first so the forward and backward slots
                                    // are non-null when they are added to the set below.
                                    CheckImageOverlaps(image, imageInfo);
                                    CalculateSidelapScore(imageInfo.RightSidelap);
                                    CalculateSidelapScore(imageInfo.LeftSidelap);

                                    // TryAdd ignores a UniqueId already present, so shared
                                    // overlaps are collected once.
                                    overlaps.TryAdd(imageInfo.ForwardOverlap.UniqueId, imageInfo.ForwardOverlap);
                                    overlaps.TryAdd(imageInfo.BackwardOverlap.UniqueId, imageInfo.BackwardOverlap);
                                    overlaps.TryAdd(imageInfo.RightSidelap.UniqueId, imageInfo.RightSidelap);
                                    overlaps.TryAdd(imageInfo.LeftSidelap.UniqueId, imageInfo.LeftSidelap);
                                }
                                catch(Exception ex)
                                {
                                    Logger.LogDebug("OverlapCalculator: error in finalizing overlaps. " + ex.Message);
                                }
                            }
                        }
                    }

                    progress.UpdateProgress(1, $"Finalized Line {line.LineNo}");
                });

                Logger.LogDebug("OverlapCalculator: Finalized overlap calculations");
                ActivityMonitor.Done(_monitorId);
                
            }) : null;

            // Blocks until the parallel pass ends, so the result is read only after every line is
            // done.
            _?.Wait();

            return overlaps.Values.ToList();
        }

        /// <summary>
        /// PasPana counterpart of FinalizeOverlapsScore. It works per capture point rather than per
        /// image and fills missing forward and backward slots on the capture point with
        /// placeholders built from its ND image. The capture point's sidelaps are scored against
        /// its RGB footprint. Every capture point in MergedLines is taken to be a PasPana capture
        /// point.
        /// </summary>
        private List<Overlap> FinalizePasPanaOverlapsScore(IProgressBar progress, Dictionary<string, IOverlapInfo> destination = null)
        {
            ConcurrentDictionary<int, Overlap> overlaps = new ConcurrentDictionary<int, Overlap>();

            // Scores the child overlaps as a share of the capture point's RGB footprint in
            // percent. Several children are united first and their pieces' intersections with the
            // footprint summed; a single child counts its own overlap polygon's area directly.
            // Example: a 4000 m² RGB footprint and one 600 m² child polygon give 15.
            void CalculateSidelapScorePasPana(PasPanaCapturePointPass panaCapPoint, Sidelap sidelap)
            {
                sidelap.SetOverlapScore(0);
                var footPrint = panaCapPoint.GetPolygonFootprint(PasPanaCapturePointPass.FootprintType.RGB);
                double area = GetArea(footPrint);

                if (sidelap.Overlaps.Count > 1)
                {
                    List<GeoPolygon> partList = sidelap.Overlaps.Select((o) => o.OverlapPolygon).ToList();
                    sidelap.OverlapPolygons = UniteAsMuchAsPossible(partList);

                    foreach (GeoPolygon overlapPolygon in sidelap.OverlapPolygons)
                    {
                        var intersection = FindIntersection(footPrint, overlapPolygon);
                        double intersectionPart = intersection.Item2 / area * 100;
                        sidelap.SetOverlapScore(sidelap.OverlapScore + intersectionPart);
                    }

                    if (sidelap.OverlapScore > 100.0)
                    {
                        // As in the image version, a total above 100 is logged and the summed
                        // score is kept.
                        Logger.LogError($"OverlapCalculator: {panaCapPoint.Name} has {sidelap.OverlapScore} sidelap score to the {sidelap.Direction}. what's wrong?");
                        return;
                    }

                }
                else if (sidelap.Overlaps.Count == 1)
                {
                    double overlapArea = GetArea(sidelap.Overlaps[0].OverlapPolygon);
                    sidelap.SetOverlapScore(overlapArea / area * 100);
                }
            }

            Task _ = ProjectManager != null ? Task.Run(() =>
            {
                var cameraConfigurations = FlightItem.CameraSystemConfiguration.Cameras.ToList();

                Parallel.ForEach(MergedLines, (line) =>
                {
                    foreach (CapturePointPass cp in line.CapturePoints.Values)
                    {   
                        PasPanaCapturePointPass panaCapPoint =cp as PasPanaCapturePointPass;

                        // Placeholders are built from the ND image but stored on the capture
                        // point, so its slots are non-null before being collected.
                        if (panaCapPoint.ForwardOverlap == null)
                        {
                            panaCapPoint.ForwardOverlap = new Overlap(panaCapPoint.ND, false, OverlapEventGroup, null) { Direction = "Forward" };
                        }

                        if (panaCapPoint.BackwardOverlap == null)
                        {
                            panaCapPoint.BackwardOverlap = new Overlap(panaCapPoint.ND, false, OverlapEventGroup, null) { Direction = "Backward" };
                        }

                        overlaps.TryAdd(panaCapPoint.ForwardOverlap.UniqueId, panaCapPoint.ForwardOverlap);
                        overlaps.TryAdd(panaCapPoint.BackwardOverlap.UniqueId, panaCapPoint.BackwardOverlap);

                        // Right and left sidelaps must already be set on the capture point; after
                        // scoring they are added to the result by UniqueId.
                        CalculateSidelapScorePasPana(panaCapPoint, panaCapPoint.RightSidelap);
                        CalculateSidelapScorePasPana(panaCapPoint, panaCapPoint.LeftSidelap);

                        overlaps.TryAdd(panaCapPoint.RightSidelap.UniqueId, panaCapPoint.RightSidelap);
                        overlaps.TryAdd(panaCapPoint.LeftSidelap.UniqueId, panaCapPoint.LeftSidelap);
                    }

                    progress.UpdateProgress(1, $"Finalized Line {line.LineNo}");
                });

                Logger.LogDebug("OverlapCalculator: Finalized overlap calculations");
                ActivityMonitor.Done(_monitorId);
            }) : null;

            _?.Wait();

            return overlaps.Values.ToList();
        }

        /// <summary>
        /// Get each unique line number of all the mission and create a merged line (with merged captures points and overlapping clear images) of each line number
        /// </summary>
        private void GetMergedLines(List<Mission> missions)
        {
            // Started afresh on every call, so lines from a previous run are discarded.
            MergedLines = new List<LinePass>();

            foreach (Mission mission in missions)
            {
                foreach (LinePass line in mission.Lines.Values)
                {
                    // Lines with the same number from different missions share one merged line,
                    // found by a linear search over those built so far.
                    LinePass mergedLine = MergedLines.FirstOrDefault(l => l.LineNo == line.LineNo);
                    if (mergedLine == null)
                    {
                        // Merged lines carry -1 for mission and pass numbers because they can span
                        // several; the logged line and configuration come from the first line seen
                        // with that number.
                        mergedLine = new LinePass(-1, line.LineNo, -1, line.LoggedLine, line.ActiveConfiguration);
                        MergedLines.Add(mergedLine);
                    }

                    foreach (CapturePointPass cp in line.CapturePoints.Values)
                    {
                        // Gives each capture point empty overlap slots before the calculation or
                        // reattachment that follows. Capture points of every line with this number
                        // are collected, so several may share one ImageNo.
                        cp.ClearOverlaps();
                        mergedLine.AddWithoutParenting(cp);
                    }
                }
            }
        }

        private List<LinePass> GetConsecutiveLines(LinePass line, List<LinePass> sortedLines)
        {
            int index = sortedLines.IndexOf(line);

            List<LinePass> consecutiveLines = new List<LinePass>();

            // sortedLines is ordered by LineNo, so LastOrDefault picks the nearest lower number
            // and FirstOrDefault below picks the nearest higher one.
            LinePass previousLine = sortedLines.LastOrDefault(l => l.LineNo < line.LineNo && AreSimilarAzimuths(l, line, 10));

            if (previousLine != null)
            {
                consecutiveLines.Add(previousLine);
            }

            LinePass nextLine = sortedLines.FirstOrDefault(l => l.LineNo > line.LineNo && AreSimilarAzimuths(l, line, 10));

            if (nextLine != null)
            {
                consecutiveLines.Add(nextLine);
            }

            return consecutiveLines;
        }

        /// <summary>
        /// Copy of MergedLines ordered by ascending line number, as GetConsecutiveLines needs.
        /// </summary>
        private List<LinePass> GetSortedMergedLines()
        {
            List<LinePass> sortedLines = new List<LinePass>();

            foreach (LinePass l in MergedLines.OrderBy(l => l.LineNo))
            {
                sortedLines.Add(l);
            }

            return sortedLines;
        }

        #region PasPana Overlaps

        /// <summary>
        /// Calculation for PasPana capture points, run per line in parallel over RGB images, except
        /// those of cameras named L1 and R1, and over NIR images. ND and IL images drive forward
        /// overlaps. The other RGB images and all NIR images look for sidelaps, and capture-point
        /// RGB footprint overlaps are also built. Returns null when ProjectManager,
        /// OverlapEventGroup or the camera system configuration is missing, or when the run is
        /// cancelled; otherwise returns the finalized overlaps.
        /// </summary>
        public List<Overlap> CalculatePasPanaOverlaps(List<Mission> missions, bool usePhysicalCameraOrientation, IProgressBar progress, Dictionary<string, IOverlapInfo> overlapInfoDestination = null, CancellationToken cancelToken = default, Action<Overlap> onNonEmptyOverlapCreated = null)
        {
            bool isCancelled = false;

            if (ProjectManager == null || OverlapEventGroup == null || FlightItem.CameraSystemConfiguration == null)
            {
                Logger.LogError("OverlapCalculator: cannot calculate overlaps, missing " + (ProjectManager == null ? "project manager" : "overlap event group"));
                return null;
            }

            // Stored for the routines below and reset to null after finalization.
            _onNonEmptyOverlapCreated = onNonEmptyOverlapCreated;

            Logger.LogDebug("OverlapCalculator: start finding overlaps");
            _monitorId = ActivityMonitor.Start("Calculating Overlaps...");

            List<CameraConfiguration> cameraConfigurations = FlightItem.CameraSystemConfiguration.Cameras.ToList();
            List<CameraConfiguration> panaRgbCameraConfigurations = new List<CameraConfiguration>();
            List<CameraConfiguration> panaNirCameraConfigurations = new List<CameraConfiguration>();

            foreach (CameraConfiguration camConfiguration in cameraConfigurations)
            {
                // Cameras of other colour types land in neither list and are not processed.
                if (camConfiguration.ColorType == CameraColor.RGB && camConfiguration.Name != "L1" && camConfiguration.Name != "R1")
                {
                    panaRgbCameraConfigurations.Add(camConfiguration);
                }
                else if (camConfiguration.ColorType == CameraColor.NIR)
                {
                    panaNirCameraConfigurations.Add(camConfiguration);
                }
            }

            // This also calls ClearOverlaps on every capture point, before the PasPana-specific
            // clearing below.
            GetMergedLines(missions);

            // One step per line in the line pass, one for the finalize label and one per line
            // during finalization. Example: 4 merged lines give a maximum of 9.
            progress.SetMax(MergedLines.Count * 2 + 1);

            List<LinePass> sortedLines = GetSortedMergedLines();

            // Clears before any overlap is created, because the pass writes backward overlaps onto
            // capture points further along the line that it has not reached yet.
            ClearPasPanaCapturePointOverlaps(sortedLines);

            Parallel.ForEach(MergedLines, (line) =>
            {
                try
                {
                    List<LinePass> consecutiveLines = GetConsecutiveLines(line,sortedLines);
                    // Used only in the progress message: the number of capture points on the line.
                    int firstIndex = line.CapturePoints.Count;
                    // Min throws for a line without capture points; the general catch below logs
                    // that and the line is skipped.
                    int minIndex = line.CapturePoints.Values.Min((cap)=>cap.ImageNo);
                    int maxIndex = line.CapturePoints.Values.Max((cap) => cap.ImageNo);

                    // Walks image numbers in order, gaps included; a number with no capture point
                    // gives an empty group. Several capture points can share a number because
                    // merged lines combine passes.
                    for (int j = minIndex; j <= maxIndex; j++)
                    {
                        var capPoints = line.CapturePoints.Values.Where((cap) => cap.ImageNo == j).ToList();

                        foreach(var capPoint in capPoints)
                        {
                            PasPanaCapturePointPass pasPanaCapPoint = capPoint as PasPanaCapturePointPass;

                            foreach (CameraConfiguration cameraConfiguration in panaRgbCameraConfigurations)
                            {
                                // Checked before each image. The thrown exception ends this line's
                                // work, and isCancelled makes the method return null instead of
                                // finalizing.
                                if (cancelToken.IsCancellationRequested)
                                {
                                    isCancelled = true;
                                    throw new OperationCanceledException();
                                }

                                ImageData image = capPoint.GetImage(cameraConfiguration);

                                if (image != null)
                                {
                                    // j + 1 makes the forward search start at the next image
                                    // number.
                                    CalculateOverlapsForPasPanaRgbImage(image, line, consecutiveLines, pasPanaCapPoint, j + 1, maxIndex, overlapInfoDestination, usePhysicalCameraOrientation);
                                }
                            }

                            foreach (CameraConfiguration cameraConfiguration in panaNirCameraConfigurations)
                            {
                                if (cancelToken.IsCancellationRequested)
                                {
                                    isCancelled = true;
                                    throw new OperationCanceledException();
                                }

                                ImageData image = capPoint.GetImage(cameraConfiguration);

                                if (image != null)
                                {
                                    CalculateOverlapsForPasPanaNirImage(image, line, consecutiveLines, pasPanaCapPoint, j + 1, maxIndex, overlapInfoDestination, usePhysicalCameraOrientation);
                                }
                            }
                        }
                    }
                    // Reached only when the line completed without an exception.
                    progress.UpdateProgress(1, $"Line {line.LineNo}, {firstIndex} Capture Points");
                }
                catch (OperationCanceledException oce)
                {
                    // Cancellation ends only this line; the other lines stop at their own token
                    // checks.
                    Logger.LogWarning("Calculate overlaps exception: " + oce.Message);
                }
                catch (Exception e)
                {
                    Logger.LogWarning("Calculate overlaps exception: " + e.Message);
                }
            });

            List<Overlap> result = null;

            // A cancelled run skips finalization and returns null.
            if (!isCancelled)
            {
                progress.UpdateProgress(1, "Finalize Scores");
                result = FinalizePasPanaOverlapsScore(progress, overlapInfoDestination);
                _onNonEmptyOverlapCreated = null;
            }

            // The progress bar is closed on both paths.
            progress.Close();

            return result;
        }

        /// <summary>
        /// Calls ClearOverlaps on every PasPana capture point of every merged line, visiting them
        /// by image number in the order the calculation uses.
        /// </summary>
        private void ClearPasPanaCapturePointOverlaps(List<LinePass> sortedLines)
        {
            foreach(LinePass line in MergedLines)
            {
                List<LinePass> consecutiveLines = GetConsecutiveLines(line, sortedLines);
                int minIndex = line.CapturePoints.Values.Min((cap) => cap.ImageNo);
                int maxIndex = line.CapturePoints.Values.Max((cap) => cap.ImageNo);

                for (int j = minIndex; j <= maxIndex; j++)
                {
                    var capPoints = line.CapturePoints.Values.Where((cap) => cap.ImageNo == j).ToList();

                    foreach (var capPoint in capPoints)
                    {
                        PasPanaCapturePointPass pasPanaCapPoint = capPoint as PasPanaCapturePointPass;
                        pasPanaCapPoint.ClearOverlaps();
                    }
                }
            }
        }

        /// <summary>
        /// Handles one RGB image of a PasPana capture point. For the ND camera it links the image
        /// forward to the ND image of the next capture point holding one, and also links the two
        /// capture points' RGB footprints. Every other RGB camera looks for sidelap partners on the
        /// consecutive lines instead. Overlap info from the destination is looked up by the capture
        /// point's ND image id, whatever the camera.
        /// </summary>
        private void CalculateOverlapsForPasPanaRgbImage(ImageData image, LinePass line, List<LinePass> consecutiveLines, PasPanaCapturePointPass currCapPoint, int currCapPointIndex, int lastCapPointIndex, Dictionary<string, IOverlapInfo> overlapInfoDestination, bool usePhysicalCameraOrientation)
        {
            CameraConfiguration imageConfig = image.Configuration;
            ImageData forwardImage = null;
            List<CapturePointPass> forwardCapPoints = GetForwardCapturePoints(line, imageConfig, currCapPointIndex, lastCapPointIndex);
            IOverlapInfo imageInfo = null;
            IOverlapInfo forwardImageInfo = null;

            if (overlapInfoDestination != null)
            {
                overlapInfoDestination.TryGetValue(currCapPoint.ND.UniqueID, out imageInfo);
            }

            // Only ND images create forward overlaps here, and they create no sidelaps.
            if (imageConfig.Name == "ND")
            {
                foreach (CapturePointPass forwardCapPoint in forwardCapPoints)
                {
                    forwardImage = forwardCapPoint.GetImage(imageConfig);

                    if (forwardImage != null)
                    {
                        if (overlapInfoDestination != null)
                        {
                            overlapInfoDestination.TryGetValue(forwardImage.UniqueID, out forwardImageInfo);
                        }
                        PasPanaCapturePointPass forwardPanaCapPoint = forwardCapPoint as PasPanaCapturePointPass;

                        ForwardOverlapRoutine(image, forwardImage, imageInfo, forwardImageInfo);

                        // Forward overlap for RGB footprint
                        CalculateOverlapsForPasPanaRgbFootprint(currCapPoint, forwardPanaCapPoint);
                    }
                }
            }
            // Sidelap overlaps for RGB footprint 
            else
            {
                if (consecutiveLines != null && image.FootprintCenter != null)
                {
                    foreach (var consecutiveLine in consecutiveLines)
                    {
                        // Nearest same-colour images on the neighbour line, taken from its one or
                        // two closest capture points.
                        List<ImageData> closestImages = FindClosestPanaImagesOfColorTypeOnLine(image, consecutiveLine, imageConfig, usePhysicalCameraOrientation, true);

                        if (closestImages.Any())
                        {
                            // Image-level sidelaps go onto the image itself, since no destination
                            // is passed.
                            SidelapRoutine(image, closestImages);

                            if (imageConfig.Name != "ND")
                            {
                                // Capture-point level RGB sidelaps, also copied to the looked-up
                                // overlap info when present.
                                CalculateSidelapsForPasPanaRgbFootprint(image, closestImages, currCapPoint, imageConfig, imageInfo); // RGB x RGB sidelaps
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// NIR counterpart. Only the IL image links forward, to the next capture point's IL image.
        /// Every NIR image, IL included, looks for sidelaps on the consecutive lines. Overlap info
        /// is looked up by the capture point's IL image id and receives both the forward and the
        /// sidelap results.
        /// </summary>
        private void CalculateOverlapsForPasPanaNirImage(ImageData image, LinePass line, List<LinePass> consecutiveLines, PasPanaCapturePointPass currCapPoint, int currCapPointIndex, int lastCapPointIndex, Dictionary<string, IOverlapInfo> overlapInfoDestination, bool usePhysicalCameraOrientation)
        {
            CameraConfiguration imageConfig = image.Configuration;
            ImageData forwardImage = null;
            List<CapturePointPass> forwardCapPoints = GetForwardCapturePoints(line, imageConfig, currCapPointIndex, lastCapPointIndex);
            IOverlapInfo imageInfo = null;
            IOverlapInfo forwardImageInfo = null;

            if (overlapInfoDestination != null)
            {
                overlapInfoDestination.TryGetValue(currCapPoint.IL.UniqueID, out imageInfo);
            }

            if (imageConfig.Name == "IL")
            {
                foreach (CapturePointPass forwardCapPoint in forwardCapPoints)
                {
                    forwardImage = forwardCapPoint.GetImage(imageConfig);

                    if (forwardImage != null)
                    {
                        if (overlapInfoDestination != null)
                        {
                            overlapInfoDestination.TryGetValue(forwardImage.UniqueID, out forwardImageInfo);
                        }

                        ForwardOverlapRoutine(image, forwardImage, imageInfo, forwardImageInfo);
                    }
                }
            }

            // Sidelap overlaps for NIR footprint 
            if (consecutiveLines != null && image.FootprintCenter != null)
            {
                foreach (var consecutiveLine in consecutiveLines)
                {
                    List<ImageData> closestImages = FindClosestPanaImagesOfColorTypeOnLine(image, consecutiveLine, imageConfig, usePhysicalCameraOrientation, true);

                    if (closestImages.Any())
                    {
                        SidelapRoutine(image, closestImages, imageInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the capture points at the first image number, from currCapPointIndex up to
        /// lastCapPointIndex, that holds an image for the camera, or an empty list when none does.
        /// Example: searching from 6 when 6 has no image for the camera but 7 has two capture
        /// points with one returns those two.
        /// </summary>
        private List<CapturePointPass> GetForwardCapturePoints(LinePass line, CameraConfiguration cameraConfiguration, int currCapPointIndex, int lastCapPointIndex)
        {
            List<CapturePointPass> forwardCapPoints = new List<CapturePointPass>();
            for (int i = currCapPointIndex; i <= lastCapPointIndex; i++)
            {
                // Each pass replaces the list, so only the first non-empty group is kept.
                forwardCapPoints = line.CapturePoints.Values.Where(cap => cap.ImageNo == i && cap.GetImage(cameraConfiguration) != null).ToList();
                if (forwardCapPoints.Count > 0)
                {
                    break;
                }
            }

            return forwardCapPoints;
        }

        /// <summary>
        /// Links two PasPana capture points through their RGB footprints, writing to the first
        /// one's forward slot and the second one's backward slot.
        /// </summary>
        private void CalculateOverlapsForPasPanaRgbFootprint(PasPanaCapturePointPass panaCapPoint, PasPanaCapturePointPass forwardPanaCapPoint)
        {
            if (panaCapPoint == null)
            {
                return;
            }

            // When the footprints do not intersect, placeholder pana overlaps go into whichever of
            // the two slots is empty.
            if (!CalcPasPanaFootprintOverlap(panaCapPoint, forwardPanaCapPoint, PasPanaCapturePointPass.FootprintType.RGB, out double score, out GeoPolygon intersection))
            {
                Overlap overlap = new Overlap(panaCapPoint.ND, false, OverlapEventGroup, forwardPanaCapPoint.ND) { Direction = "Forward" };
                overlap.IsPanaOverlap = true;
                overlap.PanaAssignment = Overlap.PanaAssignments.ForwardOverlap.ToString();
                panaCapPoint.ForwardOverlap ??= overlap;

                if (forwardPanaCapPoint != null)
                {
                    forwardPanaCapPoint.BackwardOverlap ??= overlap;
                }
            }

            // A NaN score likewise leads to placeholders in empty slots only.
            if (double.IsNaN(score))
            {
                Overlap overlap = new Overlap(panaCapPoint.ND, false, OverlapEventGroup, forwardPanaCapPoint.ND) { Direction = "Forward" };
                overlap.IsPanaOverlap = true;
                overlap.PanaAssignment = Overlap.PanaAssignments.ForwardOverlap.ToString();
                panaCapPoint.ForwardOverlap ??= overlap;

                if (forwardPanaCapPoint != null)
                {
                    forwardPanaCapPoint.BackwardOverlap ??= overlap;
                }
            }
            else
            {
                // The pair is skipped when the forward slot already links these two ND images.
                // Otherwise each slot takes the new overlap if it is empty or holds a lower score.
                if (!IsPanaOverlapAssigned(panaCapPoint, forwardPanaCapPoint))
                {
                    Overlap overlap = new Overlap(panaCapPoint.ND, forwardPanaCapPoint.ND, score, false, OverlapEventGroup);
                    overlap.Direction = "Forward";
                    overlap.IsPanaOverlap = true;
                    overlap.OverlapPolygon = intersection;
                    overlap.PanaAssignment = Overlap.PanaAssignments.ForwardOverlap.ToString();

                    if (panaCapPoint.ForwardOverlap == null || panaCapPoint.ForwardOverlap.OverlapScore < overlap.OverlapScore)
                    {
                        panaCapPoint.ForwardOverlap = overlap;
                    }
                    if (forwardPanaCapPoint.BackwardOverlap == null || forwardPanaCapPoint.BackwardOverlap.OverlapScore < overlap.OverlapScore)
                    {
                        forwardPanaCapPoint.BackwardOverlap = overlap;
                    }

                    // The callback sees the overlap even when neither slot kept it.
                    _onNonEmptyOverlapCreated?.Invoke(overlap);
                }
            }
        }

        /// <summary>
        /// True only when the capture point's forward overlap already runs from its own ND image to
        /// the other capture point's ND image.
        /// </summary>
        private bool IsPanaOverlapAssigned(PasPanaCapturePointPass panaCapPoint, PasPanaCapturePointPass forwardCapPoint)
        {
            if(panaCapPoint.ForwardOverlap == null)
            {
                return false;
            }

            if (panaCapPoint.ForwardOverlap.FromImageId == panaCapPoint.ND.UniqueID && panaCapPoint.ForwardOverlap.ToImageId == forwardCapPoint.ND.UniqueID)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same test for the right or left sidelap, also requiring the sidelap's direction to match
        /// the side asked for.
        /// </summary>
        private bool IsPanaSidelapAssigned(PasPanaCapturePointPass panaCapPoint, PasPanaCapturePointPass sidePanaCapPoint, bool isRight)
        {
            if (isRight)
            {
                if(panaCapPoint.RightSidelap != null && panaCapPoint.RightSidelap.FromImageId == panaCapPoint.ND.UniqueID && panaCapPoint.RightSidelap.ToImageId == sidePanaCapPoint.ND.UniqueID && panaCapPoint.RightSidelap.Direction == Sidelap.SidelapDirection.Right.ToString())
                {
                    return true;
                }
            }
            else{
                if (panaCapPoint.LeftSidelap != null && panaCapPoint.LeftSidelap.FromImageId == panaCapPoint.ND.UniqueID && panaCapPoint.LeftSidelap.ToImageId == sidePanaCapPoint.ND.UniqueID && panaCapPoint.LeftSidelap.Direction == Sidelap.SidelapDirection.Left.ToString())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scores two RGB images' footprints against each other and labels the result Internal; no
        /// intersection or a NaN score gives an unscored overlap with the same labels.
        /// </summary>
        private Overlap CreateOverlapObjectForIntraPanaFootprintRgbImages(ImageData image1, ImageData image2, string direction)
        {
            if(!CalcOverlap(image1.FootPrintCorners, image2.FootPrintCorners, out double score, out GeoPolygon intersection))
            {
                return new Overlap(image1, false, OverlapEventGroup, image2){Direction = direction, PanaAssignment = "Internal"};
            }

            if(double.IsNaN(score))
            {
                return new Overlap(image1, false, OverlapEventGroup, image2){Direction = direction, PanaAssignment = "Internal"};
            }
            else
            {
                return new Overlap(image1, image2, score, true, OverlapEventGroup){Direction = direction, PanaAssignment = "Internal"};
            }
        }

        /// <summary>
        /// Builds capture-point level RGB sidelaps toward nearby PasPana capture points. For each
        /// neighbour RGB image, the two capture points' RGB footprints are intersected, and the
        /// side is decided from their ND images. A footprint-level overlap is added to the current
        /// capture point. Then the best-matching image on each side is found, and a per-image
        /// overlap for statistics is added to the capture point and to the destination.
        /// </summary>
        private void CalculateSidelapsForPasPanaRgbFootprint(ImageData image, List<ImageData> closestImages, PasPanaCapturePointPass panaCapPoint, CameraConfiguration cameraConfiguration, IOverlapInfo destination = null)
        {
            // Only RGB cameras produce these sidelaps.
            if (panaCapPoint == null || cameraConfiguration.ColorType != CameraColor.RGB)
            {
                return;
            }

            // Neighbour images are visited in the index order of their capture points.
            closestImages = closestImages.OrderBy((img)=>img.Parent.Index).ToList();
            // A neighbour capture point is added only after its statistics overlap is made, so
            // later images of that neighbour are skipped from then on.
            List<PasPanaCapturePointPass> calculatedPasPanaCapPoints = new List<PasPanaCapturePointPass>();

            foreach (ImageData closestImage in closestImages)
            {
                if (closestImage.Configuration.ColorType == CameraColor.RGB)
                {
                    PasPanaCapturePointPass closestImagePanaCapPoint = closestImage.Parent as PasPanaCapturePointPass;

                    if (!calculatedPasPanaCapPoints.Contains(closestImagePanaCapPoint) && CalcPasPanaFootprintOverlap(panaCapPoint, closestImagePanaCapPoint, PasPanaCapturePointPass.FootprintType.RGB, out double overlapScore, out GeoPolygon overlapIntersection))
                    {
                        if (!double.IsNaN(overlapScore))
                        {
                            bool isRight;
                            Overlap trespassOuterImages = null;

                            // The side is decided on the ND images, so all RGB images of one
                            // capture point pair agree on it.
                            if (IsOtherImageOnRightSide(panaCapPoint.ND, closestImagePanaCapPoint.ND))
                            {
                                isRight = true;
                                // A footprint-level sidelap already linking these two ND images on
                                // this side is not created again.
                                if (!IsPanaSidelapAssigned(panaCapPoint, closestImagePanaCapPoint, true))
                                {
                                    trespassOuterImages = new Overlap(panaCapPoint.ND, closestImagePanaCapPoint.ND, overlapScore, true, OverlapEventGroup);
                                    trespassOuterImages.IsPanaOverlap = true;
                                    trespassOuterImages.Direction = Sidelap.SidelapDirection.Right.ToString();
                                    trespassOuterImages.PanaAssignment = Overlap.PanaAssignments.RightSidelap.ToString();
                                    panaCapPoint.RightSidelap.Add(trespassOuterImages);
                                }
                            }

                            else
                            {
                                isRight = false;
                                if (!IsPanaSidelapAssigned(panaCapPoint, closestImagePanaCapPoint, false))
                                {
                                    trespassOuterImages = new Overlap(panaCapPoint.ND, closestImagePanaCapPoint.ND, overlapScore, true, OverlapEventGroup);
                                    trespassOuterImages.IsPanaOverlap = true;
                                    trespassOuterImages.Direction = Sidelap.SidelapDirection.Left.ToString();
                                    trespassOuterImages.PanaAssignment = Overlap.PanaAssignments.LeftSidelap.ToString();
                                    panaCapPoint.LeftSidelap.Add(trespassOuterImages);
                                }
                            }
                            trespassOuterImages.OverlapPolygon = overlapIntersection;

                            // Picks whichever of the current capture point's L2 and R2 images
                            // overlaps the footprint intersection the most, in percent of its own
                            // area.
                            ImageData panaCapPointImgWithMaxOverlaps = FindPanaCapturePointImageWithMaxOverlap(panaCapPoint, image, overlapIntersection, out var intersectionArea, out string panaCapPointImageOverlapScoresText, true);
                            // Then picks, among all RGB images of the neighbour capture point, the
                            // one covering the first pick's footprint the most.
                            ImageData closestImagePanaCapPointImgWithMaxOverlaps = FindPanaCapturePointImageWithMaxOverlap(closestImagePanaCapPoint, closestImage, new GeoPolygon(panaCapPointImgWithMaxOverlaps.FootPrintCorners), out var intersectionArea2, out var closestImagePanaCapPointOverlapScoresText, false);

                            // The per-image overlap is made only when the two picks intersect with
                            // a usable score.
                            if (CalcOverlap(panaCapPointImgWithMaxOverlaps.FootPrintCorners, closestImagePanaCapPointImgWithMaxOverlaps.FootPrintCorners, out double gp9overlapScore, out GeoPolygon gp9intersection) && !double.IsNaN(gp9overlapScore))
                            {
                                Overlap overlapForStatistics = null;

                                if (isRight)
                                {
                                    if (!IsPanaSidelapAssigned(panaCapPoint, closestImagePanaCapPoint, true))
                                    {
                                        overlapForStatistics = new Overlap(panaCapPointImgWithMaxOverlaps, closestImagePanaCapPointImgWithMaxOverlaps, gp9overlapScore, true, OverlapEventGroup);
                                        overlapForStatistics.Direction = Sidelap.SidelapDirection.Right.ToString();
                                        overlapForStatistics.PanaAssignment = Overlap.PanaAssignments.RightSidelap.ToString();
                                        // Carries the text of every candidate's percentage on both
                                        // sides, as produced by
                                        // FindPanaCapturePointImageWithMaxOverlap.
                                        overlapForStatistics.SetImageIntersectionsWithPanaFootprintSidelap(panaCapPointImageOverlapScoresText, closestImagePanaCapPointOverlapScoresText);

                                        if (destination != null)
                                        {
                                            destination.RightSidelap.Add(overlapForStatistics);
                                        }

                                        panaCapPoint.RightSidelap.Add(overlapForStatistics);
                                    }
                                }
                                else
                                {
                                    if (!IsPanaSidelapAssigned(panaCapPoint, closestImagePanaCapPoint, false))
                                    {
                                        overlapForStatistics = new Overlap(panaCapPointImgWithMaxOverlaps, closestImagePanaCapPointImgWithMaxOverlaps, gp9overlapScore, true, OverlapEventGroup);
                                        overlapForStatistics.Direction = Sidelap.SidelapDirection.Left.ToString();
                                        overlapForStatistics.PanaAssignment = Overlap.PanaAssignments.LeftSidelap.ToString();
                                        overlapForStatistics.SetImageIntersectionsWithPanaFootprintSidelap(panaCapPointImageOverlapScoresText, closestImagePanaCapPointOverlapScoresText);
                                        
                                        if (destination != null)
                                        {
                                            destination.LeftSidelap.Add(overlapForStatistics);
                                        }

                                        panaCapPoint.LeftSidelap.Add(overlapForStatistics);
                                    }
                                }

                                overlapForStatistics.OverlapPolygon = gp9intersection;
                                calculatedPasPanaCapPoints.Add(closestImagePanaCapPoint);
                                // Only the per-image overlap is reported through the callback; the
                                // footprint-level one is not.
                                _onNonEmptyOverlapCreated?.Invoke(overlapForStatistics);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the candidate image whose footprint covers targetArea the most, scored as
        /// intersection area in percent of the candidate's own footprint area. Candidates are L2
        /// and R2 when onlyOuterImages is set, otherwise all RGB images of the capture point. If no
        /// candidate scores above 0, otherImage is returned with a reported score of 0.
        /// </summary>
        private ImageData FindPanaCapturePointImageWithMaxOverlap(PasPanaCapturePointPass panaCapPoint, ImageData otherImage, GeoPolygon targetArea, out (GeoPolygon, double) intersectionArea, out string imageOverlapScoresText, bool onlyOuterImages = false)
        {
            imageOverlapScoresText = "";
            double overlapScore = 0;
            double maxOverlapValue = 0;
            ImageData maxRgbImage = otherImage;
            (GeoPolygon, double) maxIntersectionResult = (new GeoPolygon(), 0);         
            
            List<ImageData> rgbImages;
            if (onlyOuterImages)
            {
                rgbImages = new List<ImageData>();
                rgbImages.Add(panaCapPoint.L2);
                rgbImages.Add(panaCapPoint.R2);
            }
            else
            {
                rgbImages = panaCapPoint.AllRgbImages;
            }
            
            foreach(var rgbImage in rgbImages)
            {
                GeoPolygon rgbImageGeoPolygon = new GeoPolygon(rgbImage.FootPrintCorners);
                var (intersection, area) = FindIntersection(rgbImageGeoPolygon, targetArea);                

                if (intersection != null)
                {
                    var rgbImageArea = GetArea(new GeoPolygon(rgbImage.FootPrintCorners));
                    // Example: 180 m² of a 1200 m² image footprint scores 15.
                    overlapScore = area / rgbImageArea * 100;                            
                }
                else
                {
                    overlapScore = 0;
                }

                // Every candidate is listed as its name and score with two decimals followed by a
                // space, such as (name:15.00).
                imageOverlapScoresText += $"({rgbImage.NiceName}:{overlapScore:F2}) ";

                // Strict comparison: on equal scores the earlier candidate is kept.
                if(maxOverlapValue < overlapScore)
                {
                    maxIntersectionResult = (intersection, area);
                    maxOverlapValue = overlapScore;
                    maxRgbImage = rgbImage;
                }
            }
            
            // The second element is overwritten with the best percentage, so callers receive a
            // score there, not an area.
            maxIntersectionResult.Item2 = maxOverlapValue;
            intersectionArea = maxIntersectionResult;
            return maxRgbImage;
        }

        /// <summary>
        /// Decides the side from the heading at trigger time and the bearing from this image's
        /// footprint centre to the other's. The relative bearing is yaw minus bearing; values
        /// between -180 and 0, or above 180, mean right. Example: yaw 90 and bearing 180 give -90,
        /// right; yaw 90 and bearing 0 give 90, left; yaw 350 and bearing 80 give 270, right.
        /// </summary>
        private bool IsOtherImageOnRightSide(ImageData image, ImageData otherImage)
        {
            double diffBetweenYaw = Math.Max(image.TriggerPosition.Yaw, otherImage.TriggerPosition.Yaw) - Math.Min(image.TriggerPosition.Yaw, otherImage.TriggerPosition.Yaw);
            var sameHeading = diffBetweenYaw < 30 || diffBetweenYaw > 330;
            double relativeBearingAngle = image.TriggerPosition.Yaw - new PolarPoint(image.FootprintCenter.getRangeAndBearing(otherImage.FootprintCenter)).Azimuth.Degrees;
            bool relativeBearingOppositeHeading = relativeBearingAngle < 0 ? (relativeBearingAngle > -180) : relativeBearingAngle > 180;

            return relativeBearingOppositeHeading;
        }

        #endregion

        /// <summary>
        /// Generic calculation. Every camera image of every capture point on every merged line is
        /// linked forward to the same camera's image at the next capture point holding one. It also
        /// gets sidelaps toward the closest same-colour images on the consecutive lines. Lines run
        /// in parallel. Results go to the images or, when given, to overlapInfoDestination entries.
        /// Returns null when prerequisites are missing or the run is cancelled.
        /// </summary>
        public List<Overlap> CalculateOverlaps(List<Mission> missions, bool usePhysicalCameraOrientation, IProgressBar progress, Dictionary<string, IOverlapInfo> overlapInfoDestination = null, CancellationToken cancelToken = default, Action<Overlap> onNonEmptyOverlapCreated = null)
        {
            bool isCancelled = false;

            if (ProjectManager == null || OverlapEventGroup == null || FlightItem.CameraSystemConfiguration == null)
            {
                Logger.LogError("OverlapCalculator: cannot calculate overlaps, missing " + (ProjectManager == null ? "project manager" : "overlap event group"));
                return null;
            }

            _onNonEmptyOverlapCreated = onNonEmptyOverlapCreated;

            Logger.LogDebug("OverlapCalculator: start finding overlaps");
            _monitorId = ActivityMonitor.Start("Calculating Overlaps...");

            List<CameraConfiguration> cameraConfigurations = FlightItem.CameraSystemConfiguration.Cameras.ToList();

            GetMergedLines(missions);

            // Same progress budget as the PasPana calculation: the line count twice plus one.
            progress.SetMax(MergedLines.Count * 2 + 1);

            List<LinePass> sortedLines = GetSortedMergedLines();

            Parallel.ForEach(MergedLines, (line) =>
            {
                try
                {
                    List<LinePass> consecutiveLines = GetConsecutiveLines(line, sortedLines);
                    int firstIndex = line.CapturePoints.Count;
                    // Min and Max throw for a line without capture points; the general catch below
                    // logs that and the line is skipped.
                    int firstImageNo = line.CapturePoints.Values.Min((cap) => cap.ImageNo);
                    int lastImageNo = line.CapturePoints.Values.Max((cap) => cap.ImageNo);

                    for (int j = firstImageNo; j <= lastImageNo; j++)
                    {
                        var capPoints = line.CapturePoints.Values.Where((cap) => cap.ImageNo == j).ToList();

                        foreach (var capPoint in capPoints)
                        {
                            foreach (CameraConfiguration cameraConfiguration in cameraConfigurations)
                            {
                                if (cancelToken.IsCancellationRequested)
                                {
                                    isCancelled = true;
                                    throw new OperationCanceledException();
                                }

                                ImageData image = capPoint.GetImage(cameraConfiguration);

                                if (image != null)
                                {
                                    ImageData forwardImage = null;
                                    // Forward candidates come from the next image number holding
                                    // this camera's image, so gaps in the numbering are bridged.
                                    List<CapturePointPass> forwardCapPoints = GetForwardCapturePoints(line, cameraConfiguration, j + 1, lastImageNo);
                                    IOverlapInfo imageInfo = null;
                                    IOverlapInfo forwardImageInfo = null;

                                    if (overlapInfoDestination != null)
                                    {
                                        // A missing entry leaves imageInfo null, and the routines
                                        // then write to the image itself.
                                        overlapInfoDestination.TryGetValue(image.UniqueID, out imageInfo);
                                    }

                                    foreach (CapturePointPass forwardCapPoint in forwardCapPoints)
                                    {
                                        forwardImage = forwardCapPoint.GetImage(cameraConfiguration);

                                        if (forwardImage != null)
                                        {
                                            if (overlapInfoDestination != null)
                                            {
                                                overlapInfoDestination.TryGetValue(forwardImage.UniqueID, out forwardImageInfo);
                                            }

                                            // Every forward candidate is offered; the routine
                                            // keeps the highest-scoring overlap in each slot.
                                            ForwardOverlapRoutine(image, forwardImage, imageInfo, forwardImageInfo);
                                        }
                                    }

                                    if (consecutiveLines != null)
                                    {
                                        foreach (var consecutiveLine in consecutiveLines)
                                        {
                                            // Images without a footprint centre cannot be compared
                                            // by distance and get no sidelaps.
                                            if (image.FootprintCenter != null)
                                            {
                                                List<ImageData> closestImages = FindClosestImagesOfColorTypeOnLine(image, consecutiveLine, cameraConfiguration, usePhysicalCameraOrientation);
                                                SidelapRoutine(image, closestImages, imageInfo);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    progress.UpdateProgress(1, $"Line {line.LineNo}, {firstIndex} Capture Points");
                }
                catch (OperationCanceledException oce)
                {
                    Logger.LogWarning("Calculate overlaps exception: " + oce.Message);
                }
                catch (Exception e)
                {
                    Logger.LogWarning("Calculate overlaps exception: " + e.Message);
                }
            });

            List<Overlap> result = null;

            if (!isCancelled)
            {
                progress.UpdateProgress(1, "Finalize Scores");
                result = FinalizeOverlapsScore(progress, overlapInfoDestination);
                _onNonEmptyOverlapCreated = null;
            }

            progress.Close();

            return result;
        }

        /// <summary>
        /// Adds a sidelap toward each close image whose footprint intersects this one, scored in
        /// percent of this image's area. Each is filed right or left by the same relative-bearing
        /// rule as IsOtherImageOnRightSide. Results go to destination, or to the image when none is
        /// given.
        /// </summary>
        private void SidelapRoutine(ImageData image, List<ImageData> closeImages, IOverlapInfo destination = null)
        {
            if (destination == null)
            {
                destination = image;
            }

            foreach (var closeImage in closeImages)
            {
                double diffBetweenYaw = Math.Max(image.TriggerPosition.Yaw, closeImage.TriggerPosition.Yaw) - Math.Min(image.TriggerPosition.Yaw, closeImage.TriggerPosition.Yaw);
                var sameHeading = diffBetweenYaw < 30 || diffBetweenYaw > 330;
                double relativeBearingAngle = image.TriggerPosition.Yaw - new PolarPoint(image.FootprintCenter.getRangeAndBearing(closeImage.FootprintCenter)).Azimuth.Degrees;
                bool relativeBearingOppositeHeading = relativeBearingAngle < 0 ? (relativeBearingAngle > -180) : relativeBearingAngle > 180;

                // Intersections under one square metre come back null, so no sidelap is made for
                // them.
                var (intersection, area) = FindIntersection(image, closeImage);

                if (intersection != null)
                {
                    var imgArea = GetArea(new GeoPolygon(image.FootPrintCorners));
                    // Example: 240 m² of a 1600 m² footprint gives 15.
                    var percentIntersection = area / imgArea * 100;
                    var overlap = new Overlap(image, closeImage, percentIntersection, true, OverlapEventGroup);
                    overlap.OverlapPolygon = intersection;

                    if (relativeBearingOppositeHeading)
                    {
                        overlap.Direction = "Right";
                        destination.RightSidelap.Add(overlap);
                    }
                    else
                    {
                        overlap.Direction = "Left";
                        destination.LeftSidelap.Add(overlap);
                    }

                    // Reported for every intersecting neighbour as soon as it is filed.
                    _onNonEmptyOverlapCreated?.Invoke(overlap);
                }
            }
        }

        /// <summary>
        /// Links an image to the next one along the line. A non-overlapping or unscorable pair
        /// still gets a placeholder overlap at each end that has none yet, so both ends are
        /// populated. When several forward candidates exist, each end keeps only the
        /// highest-scoring overlap.
        /// </summary>
        private void ForwardOverlapRoutine(ImageData image, ImageData forwardImage, IOverlapInfo destination = null, IOverlapInfo forwardDestination = null)
        {
            // A missing image is only logged; nothing is written.
            if (image == null)
            {
                Logger.LogError("OverlapCalculator: missing image for overlap routine");
                return;
            }

            if (destination == null)
            {
                destination = image;
            }

            // Without a forward destination, the forward image itself receives the backward link.
            if (forwardDestination == null)
            {
                forwardDestination = forwardImage;
            }

            #region

            // This case writes the placeholder over any forward overlap already stored and leaves
            // the backward side untouched.
            if (forwardImage == null)
            {
                Logger.LogError("OverlapCalculator: missing forwardImage for overlap routine");
                var missing = new Overlap(image, false, OverlapEventGroup, null) { Direction = "Forward" };
                destination.ForwardOverlap = missing;
                return;
            }

            // CalcOverlap fails for footprints without exactly four corners or without an
            // intersection of at least one square metre.
            if (!CalcOverlap(image.FootPrintCorners, forwardImage.FootPrintCorners, out double score, out GeoPolygon intersection))
            {
                var missing = new Overlap(image, false, OverlapEventGroup, forwardImage) { Direction = "Forward" };
                destination.ForwardOverlap ??= missing;
                forwardDestination.BackwardOverlap ??= missing;
                return;
            }

            if (double.IsNaN(score))
            {
                var missing = new Overlap(image, false, OverlapEventGroup, forwardImage) { Direction = "Forward" };
                destination.ForwardOverlap ??= missing;
                forwardDestination.BackwardOverlap ??= missing;
                return;
            }
            #endregion

            var overlap = new Overlap(image, forwardImage, score, false, OverlapEventGroup);
            overlap.Direction = "Forward";

            // Strict comparison: an equal score keeps the overlap already there.
            if (destination.ForwardOverlap == null || destination.ForwardOverlap.OverlapScore < overlap.OverlapScore)
            {
                destination.ForwardOverlap = overlap;
            }

            if (forwardDestination.BackwardOverlap == null || forwardDestination.BackwardOverlap.OverlapScore < overlap.OverlapScore)
            {
                forwardDestination.BackwardOverlap = overlap;
            }

            // The polygon is set after the slots are chosen, on the same object they may now hold.
            overlap.OverlapPolygon = intersection;
            _onNonEmptyOverlapCreated?.Invoke(overlap);

            // Compound images also get their left and right halves linked, computed from those
            // halves' own footprints.
            if (image.IsCompoundImage && forwardImage.IsCompoundImage)
            {
                CompoundLeftImageForwardOverlap(image, forwardImage);
                CompoundRightImageForwardOverlap(image, forwardImage);
            }
        }

        /// <summary>
        /// Forward overlap between the left halves of two compound images, stored in the left-half
        /// slots of both. A pair that does not intersect or gives NaN replaces both slots with a
        /// placeholder. A scored pair replaces a slot only when the slot is empty or scored lower.
        /// </summary>
        private void CompoundLeftImageForwardOverlap(ImageData image, ImageData forwardImage)
        {
            if (!CalcOverlap(image.LeftImgFootprintCorners, forwardImage.LeftImgFootprintCorners, out double score, out GeoPolygon intersection))
            {
                var missing = new Overlap(image, false, OverlapEventGroup, forwardImage) { Direction = "Forward" };
                image.LeftImgForwardOverlap = missing;
                forwardImage.LeftImgBackwardOverlap = missing;
                return;
            }

            if (double.IsNaN(score))
            {
                var missing = new Overlap(image, false, OverlapEventGroup, forwardImage) { Direction = "Forward" };
                image.LeftImgForwardOverlap = missing;
                forwardImage.LeftImgBackwardOverlap = missing;
                return;
            }

            var overlap = new Overlap(image, forwardImage, score, false, OverlapEventGroup);
            overlap.Direction = "Forward";

            if (image.LeftImgForwardOverlap == null || image.LeftImgForwardOverlap.OverlapScore < overlap.OverlapScore)
            {
                image.LeftImgForwardOverlap = overlap;
            }

            if (forwardImage.LeftImgBackwardOverlap == null || forwardImage.LeftImgBackwardOverlap.OverlapScore < overlap.OverlapScore)
            {
                forwardImage.LeftImgBackwardOverlap = overlap;
            }

            overlap.OverlapPolygon = intersection;
            _onNonEmptyOverlapCreated?.Invoke(overlap);
        }

        /// <summary>
        /// Same as the left-half version, using the right halves' footprints and slots.
        /// </summary>
        private void CompoundRightImageForwardOverlap(ImageData image, ImageData forwardImage)
        {
            if (!CalcOverlap(image.RightImgFootPrintCorners, forwardImage.RightImgFootPrintCorners, out double score, out GeoPolygon intersection))
            {
                var missing = new Overlap(image, false, OverlapEventGroup, forwardImage) { Direction = "Forward" };
                image.RightImgForwardOverlap = missing;
                forwardImage.RightImgBackwardOverlap = missing;
                return;
            }

            if (double.IsNaN(score))
            {
                var missing = new Overlap(image, false, OverlapEventGroup, forwardImage) { Direction = "Forward" };
                image.RightImgForwardOverlap = missing;
                forwardImage.RightImgBackwardOverlap = missing;
                return;
            }

            var overlap = new Overlap(image, forwardImage, score, false, OverlapEventGroup);
            overlap.Direction = "Forward";

            if (image.RightImgForwardOverlap == null || image.RightImgForwardOverlap.OverlapScore < overlap.OverlapScore)
            {
                image.RightImgForwardOverlap = overlap;
            }

            if (forwardImage.RightImgBackwardOverlap == null || forwardImage.RightImgBackwardOverlap.OverlapScore < overlap.OverlapScore)
            {
                forwardImage.RightImgBackwardOverlap = overlap;
            }

            overlap.OverlapPolygon = intersection;
            _onNonEmptyOverlapCreated?.Invoke(overlap);
        }

        /// <summary>
        /// Intersects the two capture points' footprints of the given type and scores the
        /// intersection in percent of the first one's footprint area. Returns false with score 0
        /// when there is no intersection.
        /// </summary>
        private bool CalcPasPanaFootprintOverlap(PasPanaCapturePointPass currCapPoint, PasPanaCapturePointPass forwardCapPoint, PasPanaCapturePointPass.FootprintType footprintType, out double score, out GeoPolygon intersection)
        {
            GeoPolygon currCapPointFootprintPolygon = currCapPoint.GetPolygonFootprint(footprintType);
            GeoPolygon forwardCapPointFootprintPolygon = forwardCapPoint.GetPolygonFootprint(footprintType);
            double area;

            (intersection, area) = FindIntersection(currCapPointFootprintPolygon, forwardCapPointFootprintPolygon);

            if(intersection == null)
            {
                score = 0;
                return false;
            }

            var originalArea = GetArea(currCapPointFootprintPolygon);
            score = area / originalArea * 100;
            return true;
        }

        /// <summary>
        /// Builds polygons from both corner lists and scores their largest intersection in percent
        /// of the first polygon's area. Example: 300 m² shared with a 1200 m² first footprint gives
        /// 25. Returns false, leaving score NaN and intersection null, when either list is null or
        /// does not have exactly four corners, or when there is no intersection.
        /// </summary>
        private bool CalcOverlap(List<GeoPoint> imageCorners, List<GeoPoint> forwardImageCorners, out double score, out GeoPolygon intersection)
        {
            //This has to be at 4 corners
            score = double.NaN;
            intersection = null;

            if (imageCorners == null || imageCorners.Count != 4 || forwardImageCorners == null || forwardImageCorners.Count != 4)
            {
                Logger.LogError("OverlapCalculator: an image without 4 corners");
                return false;
            }

            GeoPolygon imgPoly = new GeoPolygon(imageCorners);
            GeoPolygon forwardImagePoly = new GeoPolygon(forwardImageCorners);
            double area;

            (intersection, area) = FindIntersection(imgPoly, forwardImagePoly);

            if (intersection == null)
            {
                return false;
            }

            var originalArea = GetArea(imgPoly);
            score = area / originalArea * 100;
            return true;
        }

        /// <summary>
        /// Returns up to two images per camera position on the other line that lie nearest to this
        /// image's footprint centre. Unless isPana is set, only those whose footprints intersect
        /// this image are kept. Which positions are searched depends on the camera position and on
        /// how this image's heading compares with the line's.
        /// </summary>
        private List<ImageData> FindClosestImagesOfColorTypeOnLine(ImageData image, LinePass line, CameraConfiguration cameraConfiguration, bool usePhysicalCameraOrientation, bool isPana = false)
        {
            List<CameraPosition> cameraPositionsToCheck = new List<CameraPosition>();
            List<ImageData> resultImages = new List<ImageData>();

            // Centre cameras are compared with centre cameras, and front and back cameras with
            // both front and back.
            if (cameraConfiguration.Position == CameraPosition.Center)
            {
                cameraPositionsToCheck.Add(CameraPosition.Center);
            }
            else if (cameraConfiguration.Position == CameraPosition.Front || cameraConfiguration.Position == CameraPosition.Back)
            {
                cameraPositionsToCheck.Add(CameraPosition.Front);
                cameraPositionsToCheck.Add(CameraPosition.Back);
            }
            else
            {
                // Heading difference in the range 0 to 360 against the other line's first capture
                // point. Example: yaw 10 against 350 gives (10 - 350 + 360) % 360 = 20, the same
                // direction.
                var delta = (image.TriggerPosition.Yaw - line.CapturePoints.First().Value.TriggerPosition.Yaw + 360) % 360;

                if (delta >= 330 || delta <= 30) // heading same direction
                {
                    cameraPositionsToCheck.Add(cameraConfiguration.Position);
                }
                else if (delta >= 150 && delta <= 210) // heading opposite direcion
                {
                    // When the lines are flown in opposite directions, a side camera is compared
                    // with both sides, or with the opposite side only when physical camera
                    // orientation is used.
                    if (!usePhysicalCameraOrientation)
                    {//Same camera
                        cameraPositionsToCheck.Add(CameraPosition.Left);
                        cameraPositionsToCheck.Add(CameraPosition.Right);
                    }
                    else
                    {//opposite camera
                        if (cameraConfiguration.Position == CameraPosition.Left)
                        {
                            cameraPositionsToCheck.Add(CameraPosition.Right);
                        }
                        else
                        {
                            cameraPositionsToCheck.Add(CameraPosition.Left);
                        }
                    }
                }
                else
                {
                    // Headings differing by between 30 and 150 or between 210 and 330 degrees give
                    // no sidelap candidates.
                    return resultImages;
                }
            }
            GeoPolygon imagePoly = new GeoPolygon(image.FootPrintCorners);

            foreach (CameraPosition camPosition in cameraPositionsToCheck)
            {
                // 1000 km serves as the no-candidate-yet distance; an image farther away than that
                // is never chosen.
                WorldDistance distance = new Kilometer(1000);
                WorldDistance distanceToNextCloseImage = new Kilometer(1000);
                ImageData closestImage = null;
                ImageData anotherCloseImage = null;

                foreach (var capPoint in line.CapturePoints.Values)
                {
                    IEnumerable<ImageData> capPointImages = null;

                    // With isPana every image of the capture point is considered, whatever its
                    // camera position.
                    if(isPana)
                    {
                        capPointImages = capPoint.Images.Values;
                    }
                    else
                    {
                        capPointImages = capPoint.Images.Values.Where((img) => img.Configuration.Position == camPosition);
                    }

                    foreach (var capPointImage in capPointImages)
                    {
                        // Only images of the same colour type that have a footprint centre are
                        // measured.
                        if (capPointImage.Configuration.ColorType == image.Configuration.ColorType && capPointImage != null && capPointImage.FootprintCenter != null)
                        {
                            WorldDistance thisDistance = new PolarPoint(capPointImage.FootprintCenter.getRangeAndBearing(image.FootprintCenter)).Range;

                            // Keeps the nearest and second-nearest images: a new nearest pushes
                            // the old one to second place, and an image at exactly the nearest
                            // distance does not become second.
                            if (thisDistance < distance)
                            {
                                anotherCloseImage = closestImage;
                                distanceToNextCloseImage = distance;
                                closestImage = capPointImage;
                                distance = thisDistance;
                            }
                            else if (thisDistance < distanceToNextCloseImage && thisDistance != distance)
                            {
                                anotherCloseImage = capPointImage;
                                distanceToNextCloseImage = thisDistance;
                            }
                        }
                    }
                }

                // Unless isPana is set, a candidate counts only if its footprint intersects this
                // image's footprint.
                if (closestImage != null)
                {
                    if (isPana)
                    {
                        resultImages.Add(closestImage);
                    }
                    else if (PrimitiveIntersection.isIntersecting(new GeoPolygon(closestImage.FootPrintCorners), imagePoly))
                    {
                        resultImages.Add(closestImage);
                    }
                }

                if (anotherCloseImage != null)
                {
                    if (isPana)
                    {
                        resultImages.Add(anotherCloseImage);
                    }
                    else if (PrimitiveIntersection.isIntersecting(new GeoPolygon(anotherCloseImage.FootPrintCorners), imagePoly))
                    {
                        resultImages.Add(anotherCloseImage);
                    }
                }
            }

            return resultImages;
        }

        /// <summary>
        /// Returns the image of the given colour in capPoint whose footprint centre is nearest the
        /// current capture point's footprint centre, or null when that colour is absent or nothing
        /// lies within 1000 km.
        /// </summary>
        private ImageData FindClosestImageInCapturePointToCurrentImage(PasPanaCapturePointPass capPoint, PasPanaCapturePointPass currImagePanaCapPoint, CameraColor currImageCameraColor)
        {
            ImageData closestImage = null;
            WorldDistance distance = new Kilometer(1000);

            foreach (var capPointImage in capPoint.Images.Values)
            {
                if (capPointImage.Configuration.ColorType == currImageCameraColor && capPointImage != null && capPointImage.FootprintCenter != null)
                {
                    WorldDistance thisDistance = new PolarPoint(capPointImage.FootprintCenter.getRangeAndBearing(currImagePanaCapPoint.FootprintCenter)).Range;

                    if (thisDistance < distance)
                    {
                        closestImage = capPointImage;
                        distance = thisDistance;
                    }
                }
            }

            return closestImage;
        }

        /// <summary>
        /// PasPana version. It first finds the nearest and second-nearest capture points on the
        /// other line by footprint-centre distance to this image's own capture point. From each, it
        /// takes the same-colour image nearest that capture point. Returns up to two images;
        /// intersection with this image is required only when _requireIntersection is set.
        /// </summary>
        private List<ImageData> FindClosestPanaImagesOfColorTypeOnLine(ImageData image, LinePass line, CameraConfiguration cameraConfiguration, bool usePhysicalCameraOrientation, bool isPana = false)
        {
            List<ImageData> resultImages = new List<ImageData>();

            GeoPolygon imagePoly = new GeoPolygon(image.FootPrintCorners);
            WorldDistance distance = new Kilometer(1000);
            WorldDistance distanceToNextCloseImage = new Kilometer(1000);
            PasPanaCapturePointPass closestCapPoint = null;
            PasPanaCapturePointPass anotherCloseCapPoint = null;
            // The image's parent must be a PasPana capture point; distances are measured from its
            // footprint centre, not the image's.
            PasPanaCapturePointPass panaCapPoint = image.Parent as PasPanaCapturePointPass;

            foreach (var capPoint in line.CapturePoints.Values)
            {
                PasPanaCapturePointPass pasCapPoint = capPoint as PasPanaCapturePointPass;

                // Capture points without a footprint centre are skipped.
                if (pasCapPoint.FootprintCenter == null)
                {
                    continue;
                }

                WorldDistance thisDistance = new PolarPoint(pasCapPoint.FootprintCenter.getRangeAndBearing(panaCapPoint.FootprintCenter)).Range;

                // Same nearest and second-nearest bookkeeping as in
                // FindClosestImagesOfColorTypeOnLine.
                if (thisDistance < distance)
                {
                    anotherCloseCapPoint = closestCapPoint;
                    distanceToNextCloseImage = distance;
                    closestCapPoint = pasCapPoint;
                    distance = thisDistance;
                }
                else if (thisDistance < distanceToNextCloseImage && thisDistance != distance)
                {
                    anotherCloseCapPoint = pasCapPoint;
                    distanceToNextCloseImage = thisDistance;
                }
            }

            distance = new Kilometer(1000);
            distanceToNextCloseImage = new Kilometer(1000);

            if (closestCapPoint != null)
            {
                ImageData closestImage = FindClosestImageInCapturePointToCurrentImage(closestCapPoint, panaCapPoint, image.Configuration.ColorType);

                if (closestImage != null)
                {
                    if (_requireIntersection)
                    {
                        if (PrimitiveIntersection.isIntersecting(new GeoPolygon(closestImage.FootPrintCorners), imagePoly))
                        {
                            resultImages.Add(closestImage);
                        }
                    }
                    else
                    {
                        resultImages.Add(closestImage);
                    }
                }
            }

            distance = new Kilometer(1000);
            distanceToNextCloseImage = new Kilometer(1000);

            if (anotherCloseCapPoint != null)
            {
                ImageData anotherCloseImage = FindClosestImageInCapturePointToCurrentImage(anotherCloseCapPoint, panaCapPoint, image.Configuration.ColorType);

                if (anotherCloseImage != null)
                {
                    if (_requireIntersection)
                    {
                        if (PrimitiveIntersection.isIntersecting(new GeoPolygon(anotherCloseImage.FootPrintCorners), imagePoly))
                        {
                            resultImages.Add(anotherCloseImage);
                        }
                    }
                    else
                    {
                        resultImages.Add(anotherCloseImage);
                    }
                }
            }

            return resultImages;
        }

        /// <summary>
        /// Overload that intersects the two images' footprints.
        /// </summary>
        private (GeoPolygon, double Area) FindIntersection(ImageData image, ImageData otherImage)
        {
            return FindIntersection(new GeoPolygon(image.FootPrintCorners), new GeoPolygon(otherImage.FootPrintCorners));
        }

        /// <summary>
        /// Returns the largest piece of the intersection of two polygons, with its area from
        /// GetArea. When there is no piece, or the largest is under one square metre, (null, 0) is
        /// returned. Example: pieces of 0.4 and 3.2 m² return the 3.2 m² piece, while a single 0.5
        /// m² piece returns null.
        /// </summary>
        public (GeoPolygon, double Area) FindIntersection(GeoPolygon polygon1, GeoPolygon polygon2)
        {
            var intersections = PrimitiveIntersection.getIntersectingArea(polygon1, polygon2);
            int index = 0;
            double max = 0;

            if (intersections == null || intersections.Count == 0)
            {
                return (null, 0);
            }
            for (int i = 0; i < intersections.Count; i++)
            {
                var area = GetArea(intersections[i]);
                if (area > max)
                {
                    max = area;
                    index = i;
                }
            }

            if (max < 1)
            {
                return (null, 0);
            }

            return (intersections[index], max);
        }

        /// <summary>
        /// Area in square metres by the shoelace formula on a local plane. Each vertex becomes an
        /// offset from the first vertex by range and bearing, then the cross products of successive
        /// offsets are summed, the closing pair included. Fewer than three points give 0.
        /// </summary>
        public double GetArea(GeoPolygon polygon)
        {
            var points = polygon.getPoints();

            if (points.Count < 3)
            {
                return 0;
            }

            List<WorldPoint> offsets = new List<WorldPoint>
            {
                new WorldPoint()
            };

            // Offsets are relative to the first vertex, so the origin added above stands for that
            // vertex.
            for (int i = 1; i < points.Count; i++)
            {
                var p = points[0].getRangeAndBearing(points[i]);
                offsets.Add(p);
            }

            double area = 0;
            int j;
            // Example: a 10 m square gives offsets (0,0), (10,0), (10,10), (0,10). The terms are
            // 0, 100, 100 and a closing 0, so the area is 200 / 2 = 100.
            for (j = 0; j < offsets.Count - 1; j++)
            {
                area += (offsets[j].X.MeterValue * offsets[j + 1].Y.MeterValue) - (offsets[j + 1].X.MeterValue * offsets[j].Y.MeterValue);
            }
            area += (offsets[j].X.MeterValue * offsets[0].Y.MeterValue) - (offsets[0].X.MeterValue * offsets[j].Y.MeterValue);
            area /= 2.0;
            // The absolute value makes the result independent of vertex winding.
            return Math.Abs(area);
        }

        /// <summary>
        /// Merges intersecting polygons until no more merges happen, so overlapping parts are
        /// counted once when summed. Each pass unites every polygon with the first later one it
        /// intersects and marks that one as used. Passes repeat while more than two polygons remain
        /// and a pass shrank the list; a final pair is merged if it intersects. Example: A, B, C
        /// with only A and C intersecting become A∪C and B, which are then checked and kept apart.
        /// </summary>
        private List<GeoPolygon> UniteAsMuchAsPossible(List<GeoPolygon> list)
        {
            bool anyMerge = false;

            while (list.Count > 2)
            {
                var newList = new List<GeoPolygon>();
                List<int> indexesSkip = new List<int>();

                for (int i = 0; i < list.Count - 1; i++)
                {
                    if (indexesSkip.Contains(i))
                        continue;

                    // Reset for each i, so it tells whether this polygon went into a union in the
                    // current pass.
                    anyMerge = false;

                    for (int j = i + 1; j < list.Count; j++)
                    {
                        if (indexesSkip.Contains(j))
                            continue;

                        var intersection = FindIntersection(list[i], list[j]).Item1;

                        if (intersection != null)
                        {
                            var union = UnionPolygons(list[i], list[j]);
                            newList.Add(union);
                            anyMerge = true;
                            indexesSkip.Add(j);
                            break;
                        }
                    }

                    if (!anyMerge)
                        newList.Add(list[i]);
                }

                // The loop stops before the last index, so the last polygon is carried over here
                // unless a merge used it.
                if (!indexesSkip.Contains(list.Count - 1))
                    newList.Add(list[list.Count - 1]);

                // A pass with no merge leaves the count unchanged and ends the loop.
                if (list.Count == newList.Count)
                    break;

                list = newList;
            }

            if (list.Count == 2)
            {
                var intersection = FindIntersection(list[0], list[1]).Item1;
                if (intersection != null)
                {
                    var newPoly = UnionPolygons(list[0], list[1]);
                    return new List<GeoPolygon> { newPoly };
                }
                else
                    return list;
            }
            else
                return list;
        }

        /// <summary>
        /// True when the two lines' headings differ by less than threshold degrees, or are within
        /// threshold of opposite, so reciprocal passes count as similar. A failure to obtain the
        /// headings is logged and also returns true.
        /// </summary>
        static private bool AreSimilarAzimuths(LinePass line0, LinePass line1, double threshold)
        {
            try
            {
                double azimuth0 = 0;
                double azimuth1 = 0;

                // Planned ground-track targets are used when both lines carry line info; otherwise
                // the bearing from each line's first to its last capture point trigger position is
                // used.
                if(line0.LoggedLine.Info != null && line1.LoggedLine.Info != null)
                {
                    azimuth0 = line0.LoggedLine.Info.GroundTrackTarget;
                    azimuth1 = line1.LoggedLine.Info.GroundTrackTarget;
                }
                else
                {
                    Position firstPosition0 = line0.CapturePoints.First().Value.TriggerPosition;
                    Position lastPosition0 = line0.CapturePoints.Last().Value.TriggerPosition;

                    azimuth0 = VelvaTo.Utils.MathExtended.CalculateBearing(firstPosition0, lastPosition0);

                    Position firstPosition1 = line1.CapturePoints.First().Value.TriggerPosition;
                    Position lastPosition1 = line1.CapturePoints.Last().Value.TriggerPosition;

                    azimuth1 = VelvaTo.Utils.MathExtended.CalculateBearing(firstPosition1, lastPosition1);
                }
                
                // Make sure the angle is within the range [0, 360]
                double a0 = (azimuth0 + 360) % 360;
                double a1 = (azimuth1 + 360) % 360;

                // Compute the absolute difference
                double difference = a0 - a1;

                // Adjust for cases where the angle difference is greater than 180 degrees
                if (difference > 180)
                    difference -= 360;
                else if (difference < -180)
                    difference += 360;

                // Example with threshold 10: headings 2 and 185 differ by -183, adjusted to 177.
                // 177 is not under 10, but |177 - 180| = 3 is, so the lines are similar. Headings
                // 350 and 5 give -15 after adjustment, and neither 15 nor 165 is under 10.
                double absDifference = Math.Abs(difference);
                if (absDifference < threshold)
                {
                    return true;
                }
                else
                {
                    absDifference = Math.Abs(absDifference - 180);
                    if (absDifference < threshold)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Returning true on error keeps such lines as neighbour candidates.
                Logger.LogWarning($"Overlap cannot find angle between lines {line0.Name} or {line1.Name} - Exception: {ex.Message}");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Files the overlap into its source image's right sidelap when its direction is Right, and
        /// into the left sidelap for any other direction.
        /// </summary>
        static private void AssignSidelapToFromImage(Overlap overlap)
        {
            if (overlap.Direction == Overlap.Directions.Right.ToString())
            {
                overlap.FromImage.RightSidelap.Add(overlap);
                return;
            }

            overlap.FromImage.LeftSidelap.Add(overlap);
        }

        /// <summary>
        /// Returns whichever end of the overlap is not fromImageId; when ToImageId equals
        /// fromImageId, the source image is returned.
        /// </summary>
        static private ImageData GetOtherImage(string fromImageId, Overlap overlap)
        {
            ImageData otherImage = null;

            if (overlap.ToImageId != fromImageId)
            {
                otherImage = overlap.ToImage;
            }
            else
            {
                otherImage = overlap.FromImage;
            }

            return otherImage;
        }

        /// <summary>
        /// PasPana form of the plain overlap linking in Setup. Besides the images' forward and
        /// backward slots, it sets the matching slots on their PasPana capture points. A one-sided
        /// backward overlap goes to the capture point's backward slot whatever its assignment.
        /// Forward links reach the capture points only when PanaAssignment is ForwardOverlap.
        /// </summary>
        static private void AssignOverlapForBothDirections(Overlap overlap)
        {
            if (overlap.ToImageId == "" && overlap.Direction == Overlap.Directions.Backward.ToString())
            {
                overlap.FromImage.BackwardOverlap = overlap;
                PasPanaCapturePointPass panaCapPoint = overlap.FromImage.Parent as PasPanaCapturePointPass;

                if(panaCapPoint != null)
                {
                    panaCapPoint.BackwardOverlap = overlap;
                }
            }
            else
            {
                overlap.FromImage.ForwardOverlap = overlap;

                PasPanaCapturePointPass panaCapPoint = overlap.FromImage.Parent as PasPanaCapturePointPass;

                if (panaCapPoint != null && overlap.PanaAssignment == Overlap.PanaAssignments.ForwardOverlap.ToString())
                {
                    panaCapPoint.ForwardOverlap = overlap;
                }
            }

            if (overlap.ToImage != null)
            {
                overlap.ToImage.BackwardOverlap = overlap;

                PasPanaCapturePointPass panaCapPoint = overlap.ToImage.Parent as PasPanaCapturePointPass;

                if (panaCapPoint != null && overlap.PanaAssignment == Overlap.PanaAssignments.ForwardOverlap.ToString())
                {
                    panaCapPoint.BackwardOverlap = overlap;
                }
            }
        }

        /// <summary>
        /// Adds a sidelap child to its source image's right or left sidelap by direction, with
        /// anything other than Right counting as left. When the child's PanaAssignment names the
        /// same side, the source capture point's sidelap on that side is set to the given container
        /// and the child is added to it.
        /// </summary>
        static private void AssignOverlapForBothDirections(Overlap overlap, Sidelap sidelap)
        {
            if (overlap.Direction == Overlap.Directions.Right.ToString())
            {
                overlap.FromImage.RightSidelap.Add(overlap);

                PasPanaCapturePointPass panaCapPoint = overlap.FromImage.Parent as PasPanaCapturePointPass;

                if (panaCapPoint != null && overlap.PanaAssignment == Overlap.PanaAssignments.RightSidelap.ToString())
                {
                    panaCapPoint.RightSidelap = sidelap;
                    panaCapPoint.RightSidelap.Add(overlap);
                }
            }
            else
            {
                overlap.FromImage.LeftSidelap.Add(overlap);

                PasPanaCapturePointPass panaCapPoint = overlap.FromImage.Parent as PasPanaCapturePointPass;

                if (panaCapPoint != null && overlap.PanaAssignment == Overlap.PanaAssignments.LeftSidelap.ToString())
                {
                    panaCapPoint.LeftSidelap = sidelap;
                    panaCapPoint.LeftSidelap.Add(overlap);
                }

            }
        }
    }
}
