namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
    using VelvaTo.CameraSystem;
    using iXProcess.Project;
    using iXProcess.EventGroups;
    using iXProcess.MapManagement.Overlaps;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// This class calculates all of the overlaps for an entire Preview.
    /// The results are stored in a dictionary of OverlapInfo that is indexed by the image id
    /// of the leftmost image of an overlap.  The OverlapInfo then has the right side overlap info.
    /// </summary>
    /// <example>
    /// If we have a mission looking like this:
    /// <code>
    ///      A0 A1 A2 A3 A4 A5 A6
    ///      -------------------
    ///      B0 B1 B2 B3 B4 B5 B6
    ///      -------------------
    ///      C0 C1 C2 C3 C4 C5 C6
    /// </code>
    /// Then the overlaps generated for the right side and left side of each overlap looks like this.
    /// <code>
    ///      Right      |     Left
    ///      Key      Info     Info
    ///      ------------------------
    ///      A0        A<0-B     A0<
    ///      A1       A1-B0     A1<
    ///      A2       A2-B1     A2<
    ///      A3       A3-B2     A3<
    ///      A4       A4-B3     A4<
    ///      A5       A5-B4     A5<
    ///      A6       A6-B5     A6<
    ///      ------------------------
    ///      B0       B<0-C     B0<
    ///      B1       B1-C0     B1<
    ///      B2       B2-C1     B2<
    ///      B3       B3-C2     B3<
    ///      B4       B4-C3     B4<
    ///      B5       B5-C4     B5<
    ///      B6       B6-C5     B6<
    ///      ------------------------
    /// </code>
    /// The arrows indicate that the lesser value is on the left so the arrow points to the right
    /// and the higher value is on the right so the arrow points to the left.
    /// </example>
    internal class CalculateOverlapJob : AnalysisJob
    {
        /// <summary>
        /// Dictionary of OverlapInfos indexed by the first element of the left-most half
        /// of the OverlapInfo structure.
        /// </summary>
        public Dictionary <string, IOverlapInfo> OverlapInfoList = null;

        private ProjectEventGroup _projectEventGroup;
        private ProjectManager _projectManager;
        private OverlapEventGroup _overlapEventGroup;
        private Dictionary<string, ImageData> _imageDictionary;

        /// <summary>
        /// Create an instance of an overlap calculation job.
        /// </summary>
        /// <param name="projectManager">The IX Project Manager.</param>
        /// <param name="projectEventGroup">The project event group.</param>
        /// <param name="overlapEventGroup">The overlap event group.</param>
        /// <param name="imageList">The list of images.</param>
        public CalculateOverlapJob(ProjectManager projectManager, ProjectEventGroup projectEventGroup, OverlapEventGroup overlapEventGroup, Dictionary<string, ImageData> imageList) : base (imageList.Values.ToList())
        {
            this.Name = "Overlaps";
            this._projectEventGroup = projectEventGroup;
            this._projectManager = projectManager;
            this._overlapEventGroup = overlapEventGroup;
            this._imageDictionary = imageList;
        }

        /// <inheritdoc/>
        protected override void OnRun()
        {
            // In order to use the Overlap Calculator it must have already been initialized,
            // so the project manager and overlap event group are assigned here.

            CancellationToken.ThrowIfCancellationRequested();
            
            // The calculator is a shared singleton, so these assignments affect every other user
            // of it.
            OverlapCalculator.Instance.ProjectManager = _projectManager;
            OverlapCalculator.Instance.OverlapEventGroup = this._overlapEventGroup;

            int activeOrientation = _projectEventGroup.SelectedCamera.Data;
            // A null camera is passed on to FilterMissions if no camera matches the selected id.
            CameraConfiguration camera = _projectManager.ActiveCameraSystemConfiguration.Cameras.FirstOrDefault ((cam) => cam.Id == activeOrientation);

            // Use Overlap Calculator to filter the missions.
            var missionsFilteredOnSelectedCamera = OverlapCalculator.Instance.FilterMissions (_projectManager.WorkingSet.Missions, _imageDictionary, camera);

            //  If this is a pasPana preview we want to make lots of SidelapInfo structures with only a 
            //  Left or only a Right set from ND and IL, 
            OverlapInfoList = new Dictionary<string, IOverlapInfo> ();
            if (_projectManager.IsPasPana)
            {
                // for each image that is on the left side of the ND or IL line, create an Overlap Info
                foreach(var img in _imageDictionary)
                {
                    string configName = img.Value.Configuration.Name;
                    // Only images whose configuration is named ND or IL get an entry; all others
                    // get no OverlapInfo in this mode.
                    if ((configName == "ND") || (configName == "IL"))
                    {
                        Sidelap right = new Sidelap (img.Value, _overlapEventGroup) { Direction = "Right" };
                        Sidelap left = new Sidelap (img.Value, _overlapEventGroup) { Direction = "Left" };
                        OverlapInfo info = new OverlapInfo () { RightSidelap = right, LeftSidelap = left };
                        // TryAdd keeps the first entry if a key repeats, so an image id never gets
                        // two entries.
                        OverlapInfoList.TryAdd(img.Key, info);
                    }
                }
                
                // There will be a left flank and a right flank
                bool useFullMissionEdges = false;
                // Cancellation inside the calculation depends on the token being passed through
                // here.
                OverlapCalculator.Instance.CalculatePasPanaOverlaps(missionsFilteredOnSelectedCamera, useFullMissionEdges, Progress, OverlapInfoList, CancellationToken);
            }
            else
            {
                // for each image, create an OverlapInfo holding an overlap on each side.
                // the right edge has the other half of an overlap.
                // the left edge is the overlap we are indexing with.
                foreach (var img in _imageDictionary)
                {
                    Sidelap right = new Sidelap (img.Value, _overlapEventGroup) { Direction = "Right" };
                    Sidelap left = new Sidelap (img.Value, _overlapEventGroup) { Direction = "Left" };
                    OverlapInfo info = new OverlapInfo () { RightSidelap = right, LeftSidelap = left };
                    // Every image gets an entry, not only those in the filtered missions.
                    OverlapInfoList.TryAdd(img.Key, info);
                }

                // There will be two sidelaps for each overlap
                // OverlapInfoTable[x].RightSidelap contains 1 Side of the right-most overlap (right) -- Line 2
                // OverlapInfoTable[x].LeftSidelap  contains 1 Side of the left-most over  lap  (left)
                // So when analyzing for color balance overlap intensities just use the LeftSidelap.
                bool useFullMissionEdges = false;
                // The OverlapInfo entries must exist before this call, which fills them in.
                OverlapCalculator.Instance.CalculateOverlaps(missionsFilteredOnSelectedCamera, useFullMissionEdges, Progress, OverlapInfoList, CancellationToken);
            }
        }
    }
}
