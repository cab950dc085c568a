/*
 * Holds a filtered working copy of a flight's images together with the mission, line and
 * capture-point hierarchy built over them. UpdateSet rebuilds both from another set: images that
 * fail any enabled filter are dropped. Missions, lines and capture points are then recreated for
 * the active camera configuration, keeping only those that still contain a kept image. Kept images
 * are the same objects as in the source set, and their Parent is repointed to the new capture
 * points. OnSetChanged fires after every update, and OnImagesSetChanged fires only when the kept
 * image keys differ from the previous set.
 */
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.PostFlight;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using P1WindowsFoundation.KeyboardManager;
using iXProcess.UiImageTree;
using iXProcess.Utils;
using System.Collections.Generic;

namespace iXProcess.Project
{
    internal class FlightItemSet
    {
        public event System.Action OnSetChanged;
        public event System.Action OnImagesSetChanged;

        /// <summary>
        /// All filters default to false, which keeps every image.
        /// </summary>
        public class FilterType
        {
            public FilterType()
            {
                FilterDuplicates = false;
                FilterROI = false;
                FilterDeselected = false;
                FilterExported = false;
            }

            public bool FilterDuplicates { get; set; }

            public bool FilterROI { get; set; }

            public bool FilterDeselected { get; set; }

            public bool FilterExported { get; set; }
        }

        public FlightItemSet()
        {
            Images = new Dictionary<string, ImageData>();
            Filter = new FilterType();
        }

        public List<Mission> Missions { get; private set; } = new List<Mission>();

        public FilterType Filter { get; private set; }

        public Dictionary<string, ImageData> Images { get; private set; }

        public void UpdateSet(FlightItemSet originalSet, FilterType filter, CameraConfiguration activeOrientation, 
            IPreviewKeyboardHandler keyboardHandler, Caliburn.Micro.IWindowManager windowManager, System.Windows.Threading.Dispatcher dispatcher)
        {
            var activity = new ScopedActivity("Updating working set...");

            var workingSetJobGroup = P1WindowsFoundation.UiProgressBarDialog.MultiProgressBar.Create("Update Working Set", false);
            P1WindowsFoundation.UiProgressBar.IProgressBar updateProgress = workingSetJobGroup.AddJob("Updating current set");
            // One step for "Update Missions", one per mission through IncrementProgress, and one
            // for "Finalizing".
            updateProgress.SetMax(2 + originalSet.Missions.Count);

            var newImageSetMap = new Dictionary<string, ImageData>();
            Missions.Clear();

            // filter
            var filterActivity = new ScopedActivity("Updating images..");
            Filter = filter;
            var differentSize = false;
            foreach (var oldImage in originalSet.Images)
            {
                if (filter.FilterROI && !oldImage.Value.IsInROI)
                    continue;
                // The duplicate filter drops an image only when it is flagged IsDuplicate and its
                // DuplicateState is -1; a flagged image with any other state is kept.
                if (filter.FilterDuplicates && (oldImage.Value.IsDuplicate && oldImage.Value.DuplicateState == -1))
                    continue;
                if (filter.FilterDeselected && oldImage.Value.IncludedState == FlightItem.IncludedType.Deselected)
                    continue;
                if (filter.FilterExported && oldImage.Value.IncludedState == FlightItem.IncludedType.Excluded)
                    continue;
                newImageSetMap.Add(oldImage.Key, oldImage.Value);
            }
            filterActivity.Dispose();

            // Detects a change in membership as well as in count. Example: old {a, b} and new {a,
            // c} have equal counts, but c is missing, so the flag becomes true.
            if (Images.Count != newImageSetMap.Count)
            {
                differentSize = true;
            }
            else
            {
                foreach (var key in newImageSetMap.Keys)
                {
                    if (!Images.ContainsKey(key))
                    {
                        differentSize = true;
                        break;
                    }
                }
            }

            // Must be replaced before the mission rebuild, because the membership test at the
            // capture-point level reads the new set.
            Images = newImageSetMap;
            var missionActivity = new ScopedActivity("Updating mission image set...");

            updateProgress.UpdateProgress(1, "Update Missions");
            foreach (var oldMission in originalSet.Missions)
            {
                updateProgress.IncrementProgress();
                var needToAddMission = false;
                var mission = new Mission(oldMission.Name, oldMission.Number, activeOrientation);
                foreach (var oldLinePass in oldMission.Lines)
                {
                    var shouldAddLine = false;
                    var line = new LinePass(oldMission.Number, oldLinePass.Value.LoggedLine.LineNumber,
                        oldLinePass.Value.PassNo, oldLinePass.Value.LoggedLine, activeOrientation);

                    line.IsHighLighted = oldLinePass.Value.IsHighLighted;
                    foreach (var oldCapturePoint in oldLinePass.Value.CapturePoints)
                    {
                        var needToAddCapturePoint = false;
                        var newCapturePointIndex = mission.Lines.Count;
                        CapturePointPass oldCapturePointValue = null;

                        // Pana capture points are copied with their copy constructor; the others
                        // are rebuilt for the active orientation.
                        if (oldCapturePoint.Value is PasPanaCapturePointPass panaCapturePointPass)
                        {
                            oldCapturePointValue = new PasPanaCapturePointPass(panaCapturePointPass);
                        }
                        else
                        {
                            oldCapturePointValue = new CapturePointPass(newCapturePointIndex, oldCapturePoint.Value.ImageNo, oldCapturePoint.Value.PassNo, activeOrientation, oldCapturePoint.Value.IsObliqueSwapped);
                        }
                        oldCapturePointValue.CreatedIn = "FlightItemSet.UpdateSet";
                        foreach (var oldImage in oldCapturePoint.Value.Images)
                        {
                            if (Images.ContainsKey(oldImage.Value.UniqueID))
                            {
                                // The image is reparented to the new capture point, which also
                                // changes what the source set's image objects point to.
                                oldCapturePointValue.Add(oldImage.Value.Configuration, oldImage.Value);
                                oldImage.Value.Parent = oldCapturePointValue;
                                needToAddCapturePoint = true;
                            }
                        }
                        // Capture points, lines and missions left without any kept image are not
                        // added.
                        if (needToAddCapturePoint)
                        {
                            line.Add(oldCapturePointValue);
                            needToAddCapturePoint = true;
                            shouldAddLine = true;
                        }
                    }
                    if (shouldAddLine)
                    {
                        mission.Add(line);
                        needToAddMission = true;
                    }
                }
                if (needToAddMission)
                {
                    Missions.Add(mission);
                }
            }
            missionActivity.Dispose();

            var finalizeActivity = new ScopedActivity("Finalizing updated mission set...");
            updateProgress.UpdateProgress(1, "Finalizing");

            // Fires unconditionally, while the images event fires only when membership changed.
            OnSetChanged?.Invoke();
            if (differentSize)
            {
                OnImagesSetChanged?.Invoke();
            }

            finalizeActivity.Dispose();

            activity.Dispose();
            updateProgress.Close();
            workingSetJobGroup.Done(false);
        }
    }
}
