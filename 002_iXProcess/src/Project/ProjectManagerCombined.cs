/*
 * Collects the images of the capture points highlighted in the image tree, and builds the tree's
 * mission and line nodes. ImageSelection reads the shared set of selected flight items and keeps
 * only CapturePointPass items. It filters their images by the selected camera Id, or, in
 * capture-point mode, by that camera's colour type. Selecting images and setting focus go the
 * other way, through an ISelectImage supplied by Initialize and through the project event group.
 * Mission holds LinePass nodes and LinePass holds CapturePointPass nodes, each in a dictionary
 * keyed by insertion count and mirrored in the tree's children.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using iXProcess.Utils;
using VelvaTo;
using VelvaTo.CameraSystem;
using static VelvaTo.FlightManagement.PostFlight.MissionExecution;
using System.Windows.Controls.Primitives;
using iXProcess.Project;
using Stopwatch = System.Diagnostics.Stopwatch;
using iXProcess.EventGroups;
using System.Windows;
using Point = System.Windows.Point;
using Caliburn.Micro;
#pragma warning disable SA1402 // File may only contain a single type
#pragma warning disable SA1649 // File name must match first type name

namespace iXProcess.Project
{
    /// <summary>
    /// Bridges the project's current block or camera configuration, the event group's selected
    /// camera and the image tree's selection. Initialize must run before SelectImages or
    /// SelectCapturePoints, since they call through _selectImage.
    /// </summary>
    internal class ImageSelection
    {
        #region Private Fields

        private ProjectManager _projectManager;

        private ISelectImage _selectImage;

        private iXProcess.EventGroups.ProjectEventGroup _projectEventGroup;

        #endregion Private Fields

        #region Public Constructors

        public ImageSelection(ProjectManager projectManager, iXProcess.EventGroups.ProjectEventGroup projectEventGroup)
        {
            _projectManager = projectManager;
            _projectEventGroup = projectEventGroup;
        }

        #endregion Public Constructors

        #region Public Methods

        public void Initialize(ISelectImage selectImage)
        {
            _selectImage = selectImage;
        }

        public List<string> GetHighlightedImageIds()
        {
            var activityToken = ActivityMonitor.Start("Getting highlighted image IDs...");

            // Uses the default arguments, so the IDs come from the orientation-filtered mode, not
            // the capture-point mode.
            List<string> result = GetHighlightedImages().Select(i => i.UniqueID).ToList();
            ActivityMonitor.Done(activityToken);
            return result;
        }

        public List<ImageData> GetHighlightedImages(bool returnCapturePoint = false, bool allColors = false)
        {
            // Asserts the selected camera's Force flag before anything is read.
            System.Diagnostics.Trace.Assert(_projectEventGroup.SelectedCamera.Force);

            var activityToken = ActivityMonitor.Start("Getting highlighted images...");

            var result = new List<ImageData>();
            var activeOrientation = _projectEventGroup.SelectedCamera.Data;

            //for now get the camera with the selected orientation
            // Block will be null when we're doing a scan selection
            var block = _projectManager.CurrentBlock;

            // With a current block, the camera comes from the block's own configuration, matched
            // by the selected camera's Id (the active orientation). It can be null if the
            // block has no camera with that Id. In that case the colour comparison below only
            // passes when allColors is set.
            var camera = block != null
                ? block.ActiveCameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Id == activeOrientation)
                : _projectManager.ActiveCameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Id == activeOrientation);

            // Only CapturePointPass items contribute, so selected items of any other kind add
            // nothing to the result.
            foreach (var flightItem in iXProcess.UiImageTree.FlightItem.SelectedFlightItems)
            {
                if(flightItem is CapturePointPass capturePointPass)
                {
                    foreach (KeyValuePair<int, ImageData> i in capturePointPass.Images)
                    {
                        // In capture-point mode, every image of the pass whose colour type matches
                        // is kept, so one pass can add several orientations. Otherwise an image is
                        // kept only when its corrected orientation equals the selected camera Id.
                        if (returnCapturePoint)
                        {
                            if (i.Value.Configuration.ColorType == camera?.ColorType || allColors)
                            {
                                result.Add(i.Value);
                            }
                        }
                        else if (i.Value.GetCorrectedCameraOrientation() == activeOrientation)
                        {
                            result.Add(i.Value);
                        }
                    }
                }
            }

            ActivityMonitor.Done(activityToken);
            return result;
        }

        /// <summary>
        /// Shorthand for the capture-point mode of GetHighlightedImages.
        /// </summary>
        public List<ImageData> GetHighlightedCapturePoints(bool allColors = false)
        {
            return GetHighlightedImages(true, allColors);
        }

        public void SelectImages(List<string> imageIdList)
        {
            _selectImage.SelectImages(imageIdList);
        }

        public void SelectCapturePoints(List<string> imageIdList)
        {
            _selectImage.SelectCapturePoint(imageIdList);
        }

        public void SetFocusedImage(string imageId)
        {
            // Focus is published through the shared event group rather than through ISelectImage.
            _projectEventGroup.FocusedImageId.Data = imageId;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Tree node for one pass of one flight line. It owns the line's capture points and shows
    /// summary counts for the active camera.
    /// </summary>
    internal class LinePass : iXProcess.UiImageTree.FlightItem
    {
        #region Public Fields

        /// <summary>
        /// Keys come from the count at insertion, so the first capture point added gets 0, the next
        /// gets 1, and so on.
        /// </summary>
        public Dictionary<int, CapturePointPass> CapturePoints { get; private set; } = new Dictionary<int, CapturePointPass>();

        #endregion Public Fields

        #region Public Constructors

        public LinePass(int missionId, int lineNo, int passNo, LoggedLine loggedLine, VelvaTo.CameraSystem.CameraConfiguration activeOrientation)
            : base("Line", $"Line {lineNo} Pass {passNo}", lineNo, activeOrientation)
        {
            MissionId = missionId;
            LineNo = lineNo;
            PassNo = passNo;
            LoggedLine = loggedLine;
        }

        #endregion Public Constructors

        #region Public Properties

        public int LineNo { get; }

        public int PassNo { get; }

        public int MissionId { get; }

        public LoggedLine LoggedLine { get; }

        public string UniqueKey => $"{MissionId}.{LineNo}.{PassNo}";

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Returns the dictionary key assigned to the capture point and also adds it to the tree
        /// through the base Add.
        /// </summary>
        public int Add(CapturePointPass capturePoint)
        {
            int id = CapturePoints.Count;
            CapturePoints.Add(id, capturePoint);
            base.Add(capturePoint);
            return id;
        }

        /// <summary>
        /// Same keying as Add, but appends straight to Children instead of going through the base
        /// Add.
        /// </summary>
        public int AddWithoutParenting(CapturePointPass capturePoint)
        {
            int id = CapturePoints.Count;
            CapturePoints.Add(id, capturePoint);
            Children.Add(capturePoint);
            return id;
        }

        public override void SortChildren()
        {
            // Orders by image number, whatever order the capture points were added in.
            var orderedList = CapturePoints.Values.OrderBy(c => c.ImageNo);
            ApplySortedChildren(orderedList);
        }

        /// <summary>
        /// Refreshes the counts whenever a child reports a change.
        /// </summary>
        public override void ChildChanged()
        {
            base.ChildChanged();
            UpdateInfo();
        }

        public override int ActiveOrientation
        {
            get => _activeOrientation;

            set
            {
                _activeOrientation = value;
                // Resolves the camera whose Id matches the new orientation, then recounts so that
                // the included count reflects that camera's images.
                ActiveConfiguration = CameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Id == _activeOrientation);
                UpdateInfo();
            }
        }

        /// <summary>
        /// Rebuilds the summary text in one pass over Children. With 10 children, 4 of them
        /// included, 2 highlighted and 3 hidden, it gives Info "4 of 10", NoOfSelections "2" and
        /// NoOfHidden "7/3".
        /// </summary>
        public void UpdateInfo()
        {
            int includedImages = 0;
            int indicatedImages = 0;
            int hiddenItems = 0;

            // The hidden count covers every child, while the highlighted and included counts cover
            // only capture points.
            foreach (UiImageTree.FlightItem item in Children)
            {
                if (item is CapturePointPass capturePoint)
                {
                    if (capturePoint.IsHighLighted)
                    {
                        indicatedImages = indicatedImages + 1;
                    }

                    // Included is judged on the image for the active camera. A capture point with
                    // no such image is not counted as included.
                    ImageData imageData = capturePoint.GetImage(ActiveConfiguration);

                    if (imageData != null)
                    {
                        if (imageData.IncludedState == UiImageTree.FlightItem.IncludedType.Included)
                        {
                            includedImages = includedImages + 1;
                        }
                    }
                }

                if (!item.IsVisible)
                {
                    hiddenItems++;
                }
            }

            Info = $"{includedImages} of {Children.Count}";
            InfoToolTip = $"Included: {includedImages}, Total: {Children.Count}, " +
                          $"Selected: {indicatedImages}, Hidden: {hiddenItems}";

            if (indicatedImages == 0)
            {
                NoOfSelections = string.Empty;
            }
            else
            {
                NoOfSelections = indicatedImages.ToString();
            }

            // This is the count of visible children.
            var visibleItems = Children.Count - hiddenItems;

            // The hidden marker is left blank when nothing is hidden or when everything is hidden.
            if (hiddenItems == 0 || visibleItems == 0)
            {
                NoOfHidden = string.Empty;
            }
            else
            {
                NoOfHidden = $"{visibleItems}/{hiddenItems}";
            }
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Top-level tree node for one mission. It owns the mission's line passes.
    /// </summary>
    internal class Mission : iXProcess.UiImageTree.FlightItem
    {
        #region Public Constructors

        public Mission(string name, int no, VelvaTo.CameraSystem.CameraConfiguration activeOrientation)
                : base("Mission", name, no, activeOrientation)
        {
            // Missions start expanded in the tree.
            IsItemExpanded = true;
        }

        #endregion Public Constructors

        #region Public Properties

        public Dictionary<int, LinePass> Lines { get; } = new Dictionary<int, LinePass>();

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Keys follow insertion count, as in LinePass.Add, and the line pass is also added to the
        /// tree through the base Add.
        /// </summary>
        public int Add(LinePass linePass)
        {
            int id = Lines.Count;
            Lines.Add(id, linePass);
            base.Add(linePass);
            return id;
        }

        public override void SortChildren()
        {
            var orderedList = Lines.Values.OrderBy(l => l.LineNo).ThenBy(l => l.PassNo);
            ApplySortedChildren(orderedList);

            // Sorting a mission also sorts each line's capture points by image number.
            foreach(var line in orderedList)
            {
                line.SortChildren();
            }
        }

        #endregion Public Methods
    }
}
