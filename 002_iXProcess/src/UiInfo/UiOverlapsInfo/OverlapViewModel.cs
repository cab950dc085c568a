/*
 * Wraps one Overlap for display in a WPF list: it builds a one-line Description, passes Approved
 * through with change notification, and decides whether an approve box shows. The constructor
 * subscribes to the overlap's ApprovedChanged event and builds the description. Destruct
 * unsubscribes and sets a flag so that late events raise nothing, so owners should call it before
 * discarding the view model. The isPasPana flag picks between two naming schemes: capture-point
 * names, or image names that also carry an orientation. Two methods return distinct image IDs tied
 * to the overlap, either the direct images or the Red-configuration images under those images'
 * parents.
 */
using iXProcess.Project;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System;

namespace iXProcess.UiInfo.UiOverlapsInfo
{
    /// <summary>
    /// Deriving from Caliburn.Micro's PropertyChangedBase lets NotifyOfPropertyChange raise
    /// PropertyChanged for WPF bindings.
    /// </summary>
    internal class OverlapViewModel : Caliburn.Micro.PropertyChangedBase
    {
        static string _arrowGlyph = "⭢";
        /// <summary>
        /// The subscription keeps a reference from the Overlap to this view model until Destruct
        /// removes it.
        /// </summary>
        public OverlapViewModel(Overlap overlap, bool isPasPana, bool isMultiMission, bool isPhysicalCameraOrientation)
        {
            Overlap = overlap;
            Overlap.ApprovedChanged += ApprovedChanged;
            CreateDescription(isPasPana, isMultiMission, isPhysicalCameraOrientation);
        }

        /// <summary>
        /// With isPasPana set and isMultiMission false, the result looks like "Overlap from
        /// L3-P1-12 ⭢ L3-P1-13  (87%)", where F0 rounds a score of 86.6 to 87. If FromImage is
        /// null, Description is left unassigned and keeps its previous value, which is null on the
        /// first call.
        /// </summary>
        public void CreateDescription(bool isPasPana, bool isMultiMission, bool isPhysicalCameraOrientation)
        {
            if (isPasPana)
            {
                string overlapType;
                string description;

                // A Sidelap with no sub-overlaps shows its Direction; otherwise it lists the
                // distinct target capture points.
                if (Overlap is Sidelap sidelap)
                {
                    overlapType = "Side-lap";
                    description = sidelap.Overlaps.Count == 0 ? sidelap.Direction : GetDistinctToCapturePointNames(sidelap.Overlaps, isMultiMission) ?? "";
                }
                else
                {
                    overlapType = "Overlap";
                    description = Overlap.ToImage != null ? GetCapturePointName(Overlap.ToImage, isMultiMission) ?? "" : Overlap.Direction;
                }

                // Any exception while building names is turned into the Description text instead
                // of propagating to the caller.
                try
                {
                    if (Overlap.FromImage != null)
                    {
                        Description = $"{overlapType} from {GetCapturePointName(Overlap.FromImage, isMultiMission)} {_arrowGlyph} {description}  ({Overlap.OverlapScore:F0}%)";
                    }
                }
                catch (Exception ex)
                {
                    Description = "Failed to create Description. " + ex.Message;
                }
            }
            else
            {
                // These names include the orientation, so several images from one capture point
                // appear as separate entries.
                string overlapType;
                string description;

                if (Overlap is Sidelap sidelap)
                {
                    overlapType = "Side-lap";
                    description = sidelap.Overlaps.Count == 0 ? sidelap.Direction : GetToImageNamesGrouped(sidelap.Overlaps, isMultiMission, isPhysicalCameraOrientation) ?? "";
                }
                else
                {
                    overlapType = "Overlap";
                    description = Overlap.ToImage != null ? GetImageName(Overlap.ToImage, isMultiMission, isPhysicalCameraOrientation) ?? "" : Overlap.Direction;
                }

                try
                {
                    if (Overlap.FromImage != null)
                    {
                        Description = $"{overlapType} from {GetImageName(Overlap.FromImage, isMultiMission, isPhysicalCameraOrientation)} {_arrowGlyph} {description}  ({Overlap.OverlapScore:F0}%)";
                    }
                }
                catch (Exception ex)
                {
                    Description = "Failed to create Description. " + ex.Message;
                }
            }
        }

        /// <summary>
        /// Rebuilds Description with new naming flags by rerunning the same logic as the
        /// constructor.
        /// </summary>
        public void UpdateDescription(bool isPasPana, bool isMultiMission, bool isPhysicalCameraOrientation)
        {
            CreateDescription(isPasPana, isMultiMission, isPhysicalCameraOrientation);
        }

        /// <summary>
        /// For a Sidelap from A with sub-overlaps A→B and A→C, the list is A, B, A, C, A before
        /// Distinct and A, B, C after it.
        /// </summary>
        public List<string> GetRelatedImagesList()
        {
            List<string> imageIds = new List<string>();
            // FromImage may be null, as in CreateDescription, so it is only added when present.
            if (Overlap.FromImage != null)
            {
                imageIds.Add(Overlap.FromImage.UniqueID);
            }
            if (Overlap is Sidelap sidelap)
            {
                foreach (Overlap o in sidelap.Overlaps)
                {
                    if (o.ToImage != null)
                    {
                        imageIds.Add(o.ToImage.UniqueID);
                    }
                    imageIds.Add(o.FromImage.UniqueID);
                }
            }
            else
            {
                if (Overlap.ToImage != null)
                {
                    imageIds.Add(Overlap.ToImage.UniqueID);
                }
            }
            return imageIds.Distinct().ToList();
        }

        /// <summary>
        /// Parent.Images holds the images that share a parent with an image, and only those whose
        /// configuration color is Red are collected; Distinct drops any parent counted twice.
        /// </summary>
        public List<string> GetRelatedPanaImagesList()
        {
            List<string> imageIds = new List<string>();
            if (Overlap.FromImage != null)
            {
                foreach (ImageData imageData in Overlap.FromImage.Parent.Images.Values)
                {
                    if (imageData.Configuration.ColorType == VelvaTo.CameraSystem.CameraColor.Red)
                    {
                        imageIds.Add(imageData.UniqueID);
                    }
                }
            }
            
            if (Overlap is Sidelap sidelap)
            {
                // Grouping by ToImage's parent keeps one overlap per parent, so each parent's
                // images are scanned once. Overlaps with a null ToImage form a null group, which
                // the check below skips.
                foreach (Overlap o in sidelap.Overlaps.GroupBy(o => o.ToImage?.Parent).Select(group => group.First()).ToArray())
                {
                    if (o.ToImage != null)
                    {
                        foreach (ImageData imageData in o.ToImage.Parent.Images.Values)
                        {
                            if (imageData.Configuration.ColorType == VelvaTo.CameraSystem.CameraColor.Red)
                            {
                                imageIds.Add(imageData.UniqueID);
                            }
                        }
                    }
                }
            }
            else
            {
                if (Overlap.ToImage != null)
                {
                    foreach (ImageData imageData in Overlap.ToImage.Parent.Images.Values)
                    {
                        if (imageData.Configuration.ColorType == VelvaTo.CameraSystem.CameraColor.Red)
                        {
                            imageIds.Add(imageData.UniqueID);
                        }
                    }
                }
            }
            return imageIds.Distinct().ToList();
        }

        /// <summary>
        /// Set by Destruct and checked in ApprovedChanged, so the handler stops notifying after
        /// teardown.
        /// </summary>
        private bool _destructed;
		
        /// <summary>
        /// There is no local copy: reads and writes go to the wrapped Overlap, so every view model
        /// over the same Overlap sees the same value.
        /// </summary>
        public bool Approved
        {
            get
            {
                return Overlap.Approved;
            }
            set
            {
                Overlap.Approved = value;
                NotifyOfPropertyChange(nameof(Approved));
            }
        }

        /// <summary>
        /// The approve box shows only for NoOverlap and BelowTolerance; Undefined and every other
        /// status collapse it.
        /// </summary>
        public Visibility ApproveBoxVisibility
        {
            get
            {
                return Overlap.Status switch
                {
                    OverlapStatus.NoOverlap => Visibility.Visible,
                    OverlapStatus.BelowTolerance => Visibility.Visible,
                    OverlapStatus.Undefined => Visibility.Collapsed,
                    _ => Visibility.Collapsed
                };
            }
        }

        public Overlap Overlap { get; }
        public string Description { get; private set; }

        /// <summary>
        /// The flag is set before unsubscribing, so an event already in flight when this runs also
        /// raises nothing.
        /// </summary>
        public void Destruct()
        {
            _destructed = true;
            Overlap.ApprovedChanged -= ApprovedChanged;
        }

        /// <summary>
        /// The bool argument is ignored, and bindings re-read Approved from the Overlap.
        /// </summary>
        private void ApprovedChanged(bool obj)
        {
            if (!_destructed)
            {
                NotifyOfPropertyChange(nameof(Approved));
            }
        }

        private string GetImageName(ImageData image, bool includeMission, bool isPhysicalCameraOrientation)
        {
            string orientation = isPhysicalCameraOrientation ? image.Configuration.Name : image.GetGeographicalOrientation();

            if (includeMission)
            {
                return $"M{image.MissionNo}-L{image.LineNo}-P{image.LinePass}-{image.NoInLine}-{orientation}";
            }
            else
            {
                return $"L{image.LineNo}-P{image.LinePass}-{image.NoInLine}-{orientation}";
            }
        }

        /// <summary>
        /// Unlike GetImageName, this adds no orientation, so all images taken at one capture point
        /// share a name.
        /// </summary>
        private string GetCapturePointName(ImageData image, bool includeMission)
        {
            if (includeMission)
            {
                return $"M{image.MissionNo}-L{image.LineNo}-P{image.LinePass}-{image.NoInLine}";
            }
            else
            {
                return $"L{image.LineNo}-P{image.LinePass}-{image.NoInLine}";
            }
        }

        /// <summary>
        /// Distinct names are joined into a single string. One name is returned bare, names a and b
        /// become "(a, b)", and no names give "".
        /// </summary>
        private string GetToImageNamesGrouped(List<Overlap> overlaps, bool includeMission, bool isPhysicalCameraOrientation)
        {
            List<string> names = new List<string>();
            foreach (var overlap in overlaps)
            {
                if (overlap.ToImage != null)
                {
                    names.Add(GetImageName(overlap.ToImage, includeMission, isPhysicalCameraOrientation));
                }
            }

            names = names.Distinct().ToList();
            if (names.Any())
            {
                if (names.Count == 1)
                {
                    return names[0];
                }

                string listedNames = "(";
                foreach (string name in names)
                {
                    listedNames += name + ", ";
                }

                // With at least one name the string always exceeds two characters, so this strips
                // the trailing ", " before the closing parenthesis.
                if (listedNames.Length > 2)
                {
                    listedNames = listedNames.Remove(listedNames.Length - 2);
                }

                listedNames += ")";
                return listedNames;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Works like GetToImageNamesGrouped but skips targets whose configuration color is Blue
        /// and uses capture-point names, so several images at one point collapse into one entry.
        /// </summary>
        private string GetDistinctToCapturePointNames(List<Overlap> overlaps, bool includeMission)
        {
            List<string> capturePointNames = new List<string>();
            foreach (Overlap overlap in overlaps)
            {
                if (overlap.ToImage != null && overlap.ToImage.Configuration.ColorType != VelvaTo.CameraSystem.CameraColor.Blue)
                {
                    capturePointNames.Add(GetCapturePointName(overlap.ToImage, includeMission));
                }
            }

            capturePointNames = capturePointNames.Distinct().ToList();
            if (capturePointNames.Any())
            {
                if (capturePointNames.Count == 1)
                {
                    return capturePointNames[0];
                }

                string listedNames = "(";
                foreach (string name in capturePointNames)
                {
                    listedNames += name + ", ";
                }

                if (listedNames.Length > 2)
                {
                    listedNames = listedNames.Remove(listedNames.Length - 2);
                }

                listedNames += ")";
                return listedNames;
            }
            else
            {
                return "";
            }
        }
    }
}
