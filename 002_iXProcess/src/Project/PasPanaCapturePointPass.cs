/*
 * Collects the images of one capture point: five RGB slots (L2, L1, ND, R1, R2) and two NIR slots
 * (IL, IR), filled by Add according to camera name, where the first image for a slot is kept. Once
 * all RGB slots are filled it builds an aggregated RGB footprint from chosen corner points sorted
 * clockwise. Once IL, IR and ND are present it builds the NIR footprint from the union of the IL
 * and IR footprints, together with their intersection. Polygons are built lazily from these point
 * lists and cached, and rebuilding a list clears its cached polygon. Add also copies the forward
 * and backward overlaps and both sidelaps from the image's parent capture point. Those overlaps
 * are exposed by direction as polygons and ids.
 */
using SolviZa;
using iXProcess.EventGroups;
using iXProcess.MapManagement.Overlaps;
using VelvaTo.CameraSystem;
using DalveRix.Logging;
using System.Collections.Generic;
using System.Linq;

namespace iXProcess.Project
{
    internal class PasPanaCapturePointPass : CapturePointPass, IOverlapInfo
    {
        public enum FootprintBlockingState
        {
            /// <summary>
            /// Not yet known whether footprint is blocked
            /// </summary>
            Unknown,
            /// <summary>
            /// Footprint not blocked by gaps or omissions
            /// </summary>
            Clear, 
            /// <summary>
            /// RGB images are blocked
            /// </summary>
            RgbBlocked, 
            /// <summary>
            /// NIR images are blocked
            /// </summary>
            NirBlocked, 
            /// <summary>
            /// Both RGB and NIR are blocked
            /// </summary>
            RgbAndNirBlocked
        }

        public enum FootprintType
        {
            RGB, NIR
        }


        private GeoPolygon _geoPolygonRgbFootprint;
        private GeoPolygon _geoPolygonNirFootprint;

        public float InterImageOverlapNormalized { get; private set; } = 0.2f;

        private List<GeoPoint> _geoPointsRgbFootprint = new List<GeoPoint>();

        private List<GeoPoint> _geoPointsNirFootprint = new List<GeoPoint>();

        private int _selectedRgbImageCount;

        private int _selectedNirImageCount;

        private List<ImageData> _allRgbImages;

        public OverlapEventGroup? OverlapEventGroup;

        private List<GeoPoint> _geoPointsNirIntraOverlap = new();

        public PasPanaCapturePointPass(int linePassId, int imageNo, int passNo, CameraConfiguration? activeConfiguration,
            bool isObliqueSwapped, OverlapEventGroup? overlapEventGroup)
            : base(linePassId, imageNo, passNo, activeConfiguration, isObliqueSwapped)
        {
            OverlapEventGroup = overlapEventGroup;
        }

        /// <summary>
        /// Image slots refer to the same ImageData objects. The point lists are new lists with the
        /// same entries. Cached polygons and overlaps are not copied, so the polygons are rebuilt
        /// on first request.
        /// </summary>
        public PasPanaCapturePointPass(PasPanaCapturePointPass other)
            : this(other.LinePassId, other.ImageNo, other.PassNo, other.ActiveConfiguration, other.IsObliqueSwapped, other.OverlapEventGroup)
        {
            L2 = other.L2;
            L1 = other.L1;
            ND = other.ND;
            R1 = other.R1;
            R2 = other.R2;
            IL = other.IL;
            IR = other.IR;

            _geoPointsRgbFootprint = new List<GeoPoint>();
            foreach (var point in other.AggregatedRgbImageFootprint)
            {
                _geoPointsRgbFootprint.Add(point);
            }

            _geoPointsNirFootprint = new List<GeoPoint>();
            foreach (var point in other.AggregatedNirImageFootprint)
            {
                _geoPointsNirFootprint.Add(point);
            }
        
            _geoPointsNirIntraOverlap = new List<GeoPoint>();
            foreach (var point in other.NirImageIntraOverlap)
            {
                _geoPointsNirIntraOverlap.Add(point);
            }

        }

        /// <summary>
        /// Forward and backward overlaps are dropped, while the sidelap objects stay and only lose
        /// their child overlaps and polygons.
        /// </summary>
        public override void ClearOverlaps()
        {
            base.ClearOverlaps();
            ForwardOverlap = null;
            BackwardOverlap = null;
            LeftSidelap?.ClearOverlaps();
            RightSidelap?.ClearOverlaps();
        }

        public override void Add(CameraConfiguration cameraConfiguration, ImageData image)
        {
            // Is the image for an RGB or pan camera?
            if (cameraConfiguration.ColorType == CameraColor.RGB)
            {
                // A slot is filled only while empty, so a second image for the same camera name
                // leaves the slot unchanged but still reaches base.Add.
                if (cameraConfiguration.Name == "L2" && L2 == null)
                    L2 = image;
                else if (cameraConfiguration.Name == "L1" && L1 == null)
                    L1 = image;
                else if (cameraConfiguration.Name == "ND" && ND == null)
                {
                    ND = image;
                    // Both sidelaps start with ND as from-image and no to-image, so they report
                    // IsEmpty.
                    LeftSidelap = new Sidelap(ND, OverlapEventGroup) {Direction = "Left"};
                    RightSidelap = new Sidelap(ND, OverlapEventGroup) {Direction = "Right"};
                    // The first sidelap, and hence the first NIR image, is only available at this point.
                    if (HasAllNirImages)
                        CreatePointListForAggregatedNirImageFootprint();
                }
                else if (cameraConfiguration.Name == "R1" && R1 == null)
                    R1 = image;
                else if (cameraConfiguration.Name == "R2" && R2 == null)
                    R2 = image;

                // This check runs after every RGB image, and the builder returns early once its
                // list has points, so only the first complete set builds the footprint.
                if (HasAllRgbImages)
                    CreatePointListForAggregatedRgbImageFootprint();
            }
            else // The image is for an NIR camera
            {
                if (cameraConfiguration.Name == "IL" && IL == null)
                    IL = image;
                else if (cameraConfiguration.Name == "IR" && IR == null)
                    IR = image;

                // ND is required because the NIR builder checks ND's corners and center, even
                // though it sorts around IL.
                if (HasAllNirImages && ND != null)
                    CreatePointListForAggregatedNirImageFootprint();
            }

            // Copy default Overlap/Sidelap objects and copy the data
            // If the Overlap/Sidelap objects are null at the first image, they are updated in the next images of the same line pass.
            // Not nice but works.
            PasPanaCapturePointPass parentCapPoint = image.Parent as PasPanaCapturePointPass;
            // Each overlap or sidelap found on the parent replaces this instance's one with a copy
            // that keeps the same UniqueId. A null on the parent leaves the current value,
            // including the sidelaps just created for ND.
            if (parentCapPoint.ForwardOverlap != null)
            {
                ForwardOverlap = new Overlap(parentCapPoint.ForwardOverlap);
            }
            if (parentCapPoint.BackwardOverlap != null)
            {
                BackwardOverlap = new Overlap(parentCapPoint.BackwardOverlap);
            }
            if (parentCapPoint.RightSidelap != null)
            {
                RightSidelap = new Sidelap(parentCapPoint.RightSidelap);
            }
            if (parentCapPoint.LeftSidelap != null)
            {
                LeftSidelap = new Sidelap(parentCapPoint.LeftSidelap);
            }

            // The base class receives the image after the slots and overlaps are set.
            base.Add(cameraConfiguration, image);
        }

        #region Properties used in ImageFootprint control

        /// <summary>
        /// For example MissionNo 3, LineNo 12, LinePass 1 and NoInLine 45 give "M3-L12-P1-45".
        /// Without ND the name is empty.
        /// </summary>
        public override string FullNameCompact
        {
            get
            {
                if (ND == null)
                    return "";
                return $"M{ND.MissionNo}-L{ND.LineNo}-P{ND.LinePass}-{ND.NoInLine}";
            }
        }

        /// <summary>
        /// Returns a new default GeoPoint when ND or its center is missing, so callers never
        /// receive null.
        /// </summary>
        public GeoPoint FootprintCenter
        {
            get
            {
                if (ND == null || ND.FootprintCenter == null)
                    return new GeoPoint();
                return ND.FootprintCenter;
            }
        }

        public FootprintBlockingState FootprintBlockingStatus { get; set; }

        #endregion

        /// <summary>
        /// With recreate, both lists are rebuilt even if already filled, but each builder still
        /// returns early when images or corners are missing.
        /// </summary>
        public void CreateAggregatedImageFootprintPoints(bool recreate = false)
        {
            CreatePointListForAggregatedRgbImageFootprint(recreate);
            CreatePointListForAggregatedNirImageFootprint(recreate);
        }

        /// <summary>
        /// Any value other than RGB returns the NIR list.
        /// </summary>
        public List<GeoPoint> GetAggregatedImageFootprintPoints(FootprintType footprint)
        {
            return footprint switch
            {
                FootprintType.RGB => AggregatedRgbImageFootprint,
                _ => AggregatedNirImageFootprint
            };
        }

        /// <summary>
        /// Creates a point list of all RGB pasImageFootprint points in clockwise order
        ///
        /// The points of the nadirs are most extreme, except in the case of a yaw of 180 degrees. 
        /// In that case the points of the nadir on its side are used.
        /// </summary>
        private void CreatePointListForAggregatedRgbImageFootprint(bool recreate = false)
        {
            // Needs all five RGB images and their corners; otherwise the list stays as it was.
            if (L2 == null || L1 == null || ND == null || R1 == null || R2 == null)
                return;
            if (L2.FootPrintCorners == null || L1.FootPrintCorners == null || ND.FootPrintCorners == null ||
                R1.FootPrintCorners == null || R2.FootPrintCorners == null)
                return;

            // This point order seems quite awkward,
            // and it does not look properly sorted at all,
            // but it is the most stable we have found until now.
            // keep it unsorted here, we sort to clockwise later

            if (!recreate && _geoPointsRgbFootprint.Any())
                return;

            // A new list replaces the old one, so callers holding the earlier
            // AggregatedRgbImageFootprint list keep the old points.
            _geoPointsRgbFootprint = new List<GeoPoint>();

            // Twelve points are taken: L2 corners 3, 0, 1; ND corners 0, 1; all four R2 corners;
            // ND corners 2, 3; then L2 corner 2. Corners of L1 and R1 are not used.
            _geoPointsRgbFootprint.Add(L2.FootPrintCorners[3]);
            _geoPointsRgbFootprint.Add(L2.FootPrintCorners[0]);
            _geoPointsRgbFootprint.Add(L2.FootPrintCorners[1]);

            _geoPointsRgbFootprint.Add(ND.FootPrintCorners[0]);
            _geoPointsRgbFootprint.Add(ND.FootPrintCorners[1]);

            _geoPointsRgbFootprint.Add(R2.FootPrintCorners[0]);
            _geoPointsRgbFootprint.Add(R2.FootPrintCorners[1]);
            _geoPointsRgbFootprint.Add(R2.FootPrintCorners[2]);
            _geoPointsRgbFootprint.Add(R2.FootPrintCorners[3]);

            _geoPointsRgbFootprint.Add(ND.FootPrintCorners[2]);
            _geoPointsRgbFootprint.Add(ND.FootPrintCorners[3]);

            _geoPointsRgbFootprint.Add(L2.FootPrintCorners[2]);

            // Note: we do the sort separately, because then we can test the sorting without repeating the other math.
            _geoPointsRgbFootprint = GeoMappingUtils.SortPointsClockwise(_geoPointsRgbFootprint, ND.FootprintCenter, ND.Configuration.Yaw);
            // Dropping the cached polygon makes GetPolygonFootprint build it from the new points.
            _geoPolygonRgbFootprint = null;
        }

        /// <summary>
        /// The polygon is cached on first call. Rebuilding the point lists drops the cached polygon
        /// so that the next call creates it again.
        /// </summary>
        public GeoPolygon GetPolygonFootprint(FootprintType footprintType)
        {
            // If called before the point list exists, the polygon is built from the empty list and
            // kept until the list is rebuilt.
            if (footprintType == FootprintType.RGB)
            {

                if (_geoPolygonRgbFootprint == null)
                {
                    _geoPolygonRgbFootprint = new GeoPolygon(_geoPointsRgbFootprint);
                    // extentToPoints fills these four points, but only the upper-left and
                    // lower-right are passed to setCorners.
                    LatLongPoint upperLeftLatLon = new LatLongPoint();
                    LatLongPoint lowerLeftLatLon = new LatLongPoint();
                    LatLongPoint lowerRightLatLon = new LatLongPoint();
                    LatLongPoint upperRightLatLon = new LatLongPoint();
                    // The extent is reset from its own upper-left and lower-right corners.
                    _geoPolygonRgbFootprint.Extent.extentToPoints(upperLeftLatLon, upperRightLatLon, lowerLeftLatLon,
                        lowerRightLatLon);
                    _geoPolygonRgbFootprint.Extent.setCorners(upperLeftLatLon, lowerRightLatLon);
                }
                return _geoPolygonRgbFootprint;
                
            }

            // Every non-RGB type is served by the NIR branch, which uses the same caching and
            // extent reset.
            if (_geoPolygonNirFootprint == null)
            {
                _geoPolygonNirFootprint = new GeoPolygon(_geoPointsNirFootprint);
                LatLongPoint upperLeftLatLon = new LatLongPoint();
                LatLongPoint lowerLeftLatLon = new LatLongPoint();
                LatLongPoint lowerRightLatLon = new LatLongPoint();
                LatLongPoint upperRightLatLon = new LatLongPoint();
                _geoPolygonNirFootprint.Extent.extentToPoints(upperLeftLatLon, upperRightLatLon, lowerLeftLatLon,
                    lowerRightLatLon);
                _geoPolygonNirFootprint.Extent.setCorners(upperLeftLatLon, lowerRightLatLon);
            }
            return _geoPolygonNirFootprint;
        }


        /// <summary>
        /// Matches the same strings that Sidelap constructors and Directions use. It logs and
        /// returns null for an unknown direction and also when the matching overlap is null. It can
        /// return a null polygon when the overlap exists but has none.
        /// </summary>
        public GeoPolygon GetOverlapPolygon(string direction)
        {
            if (direction == "Forward" && ForwardOverlap != null)
            {
                return ForwardOverlap.OverlapPolygon;
            }
            if (direction == "Backward" && BackwardOverlap != null)
            {
                return BackwardOverlap.OverlapPolygon;
            }
            if (direction == "Right" && RightSidelap != null)
            {
                return RightSidelap.OverlapPolygon;
            }
            if (direction == "Left" && LeftSidelap != null)
            {
                return LeftSidelap.OverlapPolygon;
            }
            Logger.LogDebug($"PasPanaCapturePointPass.GetOverlapPolygon: Unknown direction parameter!");
            return null;
        }
        
        /// <summary>
        /// Ids are added in the order forward, backward, left, right, skipping nulls, so the list
        /// holds zero to four ids.
        /// </summary>
        public List<int> GetFootprintOverlapIds()
        {
            List<int> overlapIds = new List<int>();
            if (ForwardOverlap != null)
            {
                overlapIds.Add(ForwardOverlap.UniqueId);
            }
            if (BackwardOverlap != null)
            {
                overlapIds.Add(BackwardOverlap.UniqueId);
            }
            if (LeftSidelap != null)
            {
                overlapIds.Add(LeftSidelap.UniqueId);
            }
            if (RightSidelap != null)
            {
                overlapIds.Add(RightSidelap.UniqueId);
            }

            return overlapIds;
        }

        /// <summary>
        /// Recounts on every read and stores the count in a field. It expects all five RGB slots to
        /// be filled and is true when at least one image is selected.
        /// </summary>
        public bool IsRgbSelected
        {
            get
            {
                _selectedRgbImageCount = 0;
                if (L2.IsSelected)
                    _selectedRgbImageCount++;
                if (L1.IsSelected)
                    _selectedRgbImageCount++;
                if (ND.IsSelected)
                    _selectedRgbImageCount++;
                if (R1.IsSelected)
                    _selectedRgbImageCount++;
                if (R2.IsSelected)
                    _selectedRgbImageCount++;

                return _selectedRgbImageCount > 0;
            }
        }

        /// <summary>
        /// Same pattern as IsRgbSelected for the two NIR slots.
        /// </summary>
        public bool IsNirSelected
        {
            get
            {
                _selectedNirImageCount = 0;
                if (IL.IsSelected)
                    _selectedNirImageCount++;
                if (IR.IsSelected)
                    _selectedNirImageCount++;

                return _selectedNirImageCount > 0;
            }
        }

        /// <summary>
        /// Needs IL, IR and ND with their corners, and ND's center; without them the list stays as
        /// it was.
        /// </summary>
        private void CreatePointListForAggregatedNirImageFootprint(bool recreate = false)
        {
            if (IL == null || IR == null || ND == null)
                return;
            if (IL.FootPrintCorners == null || IR.FootPrintCorners == null || ND.FootPrintCorners == null || ND.FootprintCenter == null)
                return;
            if (!recreate && _geoPointsNirFootprint.Any())
                return;

            _geoPointsNirFootprint = new List<GeoPoint>();

            GeoPolygon nirFootprintIl = new GeoPolygon(IL.FootPrintCorners);
            GeoPolygon nirFootprintIr = new GeoPolygon(IR.FootPrintCorners);

            // The union of the two NIR footprints is sorted clockwise around IL's center using
            // IL's yaw.
            GeoPolygon union = GeoMappingUtils.UnionPolygons(nirFootprintIl, nirFootprintIr);
            _geoPointsNirFootprint = GeoMappingUtils.SortPointsClockwise(union.getPoints(), IL.FootprintCenter, IL.Configuration.Yaw);
            _geoPolygonNirFootprint = null;

            // Only the first intersecting area is kept as the intra-overlap, sorted the same way
            // as the union.
            List<GeoPoint> nirIntraOverlap = PrimitiveIntersection.getIntersectingArea(nirFootprintIl, nirFootprintIr)[0].getPoints();
            _geoPointsNirIntraOverlap = GeoMappingUtils.SortPointsClockwise(nirIntraOverlap, IL.FootprintCenter, IL.Configuration.Yaw);
        }

        private bool HasAllRgbImages =>
            L2 != null && L1 != null && ND != null && R1 != null && R2 != null;

        private bool HasAllNirImages => IL != null && IR != null;

        public bool IsIncludedInColorBalancing { get; set; }

        #region properties for access to sub-objects

        public List<ImageData> AllRgbImages
        {
            get
            {
                // The list is made on first access and keeps the slot values of that moment; later
                // slot changes do not update it.
                _allRgbImages ??= new List<ImageData> { L2, L1, ND, R1, R2 };
                return _allRgbImages;
            }
        }

        public ImageData L2 { get; private set; }
        public ImageData L1 { get; private set; }
        public ImageData ND { get; private set; }
        public ImageData R1 { get; private set; }
        public ImageData R2 { get; private set; }
        public ImageData IL { get; private set; }
        public ImageData IR { get; private set; }

        /// <summary>
        /// region between last center RGB camera frame and current center RGB camera frame
        /// </summary>
        public Overlap ForwardOverlap { get; set; }

        /// <summary>
        /// region between "last left RGB camera frame" and "current left RGB camera frame"
        /// </summary>
        public Overlap BackwardOverlap { get; set; }

        /// <summary>
        /// region already scanned between current and right flight lines
        /// </summary>
        public Sidelap RightSidelap { get; set; }

        /// <summary>
        /// region already scanned between current and left flight lines
        /// </summary>
        public Sidelap LeftSidelap { get; set; }

        /// <summary>
        /// Each of these returns the stored list itself, not a copy.
        /// </summary>
        public List<GeoPoint> AggregatedRgbImageFootprint => _geoPointsRgbFootprint;

        public List<GeoPoint> AggregatedNirImageFootprint => _geoPointsNirFootprint;
        public List<GeoPoint> NirImageIntraOverlap => _geoPointsNirIntraOverlap;

        #endregion
        private CameraConfiguration? InitialConfiguration
        {
            get => ActiveConfiguration;
        }
    }

}
