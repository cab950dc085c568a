/*
 * Extends Overlap so that one sidelap can gather several child overlaps, one per distinct
 * to-image, together with a list of polygons. Its Status follows the same rules as Overlap but
 * uses the sidelap tolerances. The copy constructor copies the base fields the way Overlap's does
 * and makes new Overlaps and OverlapPolygons lists that hold the same entries.
 */
using SolviZa;
using static iXProcess.ColorBalancing.MappingUtils;
using iXProcess.EventGroups;
using iXProcess.JsonConverters;
using System.Text.Json.Serialization;

namespace iXProcess.Project
{
    /// <summary>
    /// This subclass of Overlap defines a sidelap between an image and one or more images in one (or more?) side(s) of its wing.
    /// </summary>
    internal class Sidelap : Overlap
    {
        /// <summary>Names stored in Direction for a sidelap.</summary>
        public enum SidelapDirection
        {
            Left,
            Right
        }

        /// <summary>
        /// The overlapEventGroup parameter is stored in OverlapEventGroup. This constructor leaves
        /// UniqueId 0.
        /// </summary>
        public Sidelap(OverlapEventGroup overlapEventGroup = null)
        {
            // The parameterless base constructor runs first, so Construction is "C1 " here.
            OverlapEventGroup = overlapEventGroup;
            Overlaps = new List<Overlap>();
            IsSidelap = true;
            OverlapPolygons = new List<GeoPolygon>();
        }

        /// <summary>
        /// Chains through the base constructors, so this sidelap gets a fresh UniqueId, IsSidelap
        /// true and no to-image.
        /// </summary>
        public Sidelap(ImageData fromImage, OverlapEventGroup overlapEventGroup) : base(fromImage, true, overlapEventGroup)
        {
            Overlaps = new List<Overlap>();
            OverlapPolygons = new List<GeoPolygon>();
        }

        /// <summary>
        /// The base parameterless constructor runs implicitly, giving Construction "C1 ". Approved
        /// is set while FromImage is null, so no notifications fire during the copy.
        /// </summary>
        public Sidelap(Sidelap other)
        {
            Approved = other.Approved;
            DebugInfo = other.DebugInfo;
            Direction = other.Direction;
            FromImage = other.FromImage;
            FromImageId = other.FromImageId;
            FromImagePanaOverlapScores = other.FromImagePanaOverlapScores;
            IsPanaOverlap = other.IsPanaOverlap;
            IsSidelap = other.IsSidelap;
            OverlapScore = other.OverlapScore;
            OverlapEventGroup = other.OverlapEventGroup;
            PanaAssignment = other.PanaAssignment;
            ToImage = other.ToImage;
            ToImageId = other.ToImageId;
            ToImagePanaOverlapScores = other.ToImagePanaOverlapScores;
            UniqueId = other.UniqueId;

            CheckedCorners = new List<SolviZa.GeoPoint>();
            if (other.CheckedCorners != null)
            {
                foreach (SolviZa.GeoPoint geoPoint in other.CheckedCorners)
                {
                    CheckedCorners.Add(geoPoint);
                }
            }

            FromImageNormalizedCornerPoints = new List<NormalizedPoint>();
            if (other.FromImageNormalizedCornerPoints != null)
            {
                foreach (NormalizedPoint normalizedPoint in other.FromImageNormalizedCornerPoints)
                {
                    FromImageNormalizedCornerPoints.Add(new NormalizedPoint(normalizedPoint.X, normalizedPoint.Y));
                }
            }

            ToImageNormalizedCornerPoints = new List<NormalizedPoint>();
            if (other.ToImageNormalizedCornerPoints != null)
            {
                foreach (NormalizedPoint normalizedPoint in other.ToImageNormalizedCornerPoints)
                {
                    ToImageNormalizedCornerPoints.Add(new NormalizedPoint(normalizedPoint.X, normalizedPoint.Y));
                }
            }
            // The list is new but holds the same Overlap objects, so changing a child overlap
            // affects both sidelaps.
            Overlaps = new List<Overlap>();
            if (other.Overlaps != null)
            {
                foreach (Overlap overlap in other.Overlaps)
                {
                    Overlaps.Add(overlap);
                }
            }
            if (other.OverlapPolygon != null)
            {
                OverlapPolygon = new GeoPolygon(other.OverlapPolygon.getPoints());
            }
            OverlapPolygons = new List<GeoPolygon>();
            if (other.OverlapPolygons != null)
            {
                foreach (GeoPolygon overlapPolygon in other.OverlapPolygons)
                {
                    OverlapPolygons.Add(overlapPolygon);
                }
            }

        }

        /// <summary>
        /// An overlap whose ToImage.UniqueID is already present is ignored. Both the new overlap
        /// and every listed one need a ToImage for the check.
        /// </summary>
        public void Add(Overlap overlap)
        {
            if (!Overlaps.Exists(o => o.ToImage.UniqueID == overlap.ToImage.UniqueID))
            {
                Overlaps.Add(overlap);
            }
        }
            


        public void SetOverlapScore(double score)
        {
            OverlapScore = score;
        }
        #region Overlap administration

        public override double OverlapScore { get; set; }

        public List<Overlap> Overlaps { get; set; }
        public List<GeoPolygon> OverlapPolygons { get; set; }

        /// <summary>
        /// Only the child lists are emptied; score, polygon, to-image and approval stay.
        /// </summary>
        public void ClearOverlaps()
        {
            Overlaps.Clear();
            OverlapPolygons.Clear();
        }

        #endregion

        #region Sidelap status

        /// <summary>
        /// A center camera uses SidelapNadirTolerance and any other uses SidelapObliqueTolerance.
        /// With a tolerance of 0.3, a score of 0.2 is BelowTolerance, 0.3 is AboveTolerance and
        /// exactly 0 is NoOverlap.
        /// </summary>
        public override OverlapStatus Status
        {
            get
            {
                if (FromImage == null)
                {
                    return OverlapStatus.Undefined;
                }
                if (FromImage.LoggedImage.CameraConfiguration.Position == VelvaTo.CameraSystem.CameraPosition.Center)
                {
                    if (OverlapScore == 0)
                        return OverlapStatus.NoOverlap;
                    if (OverlapScore < OverlapEventGroup.SidelapNadirTolerance.Data)
                        return OverlapStatus.BelowTolerance;
                    return OverlapStatus.AboveTolerance;
                }
                if (OverlapScore == 0)
                    return OverlapStatus.NoOverlap;
                if (OverlapScore < OverlapEventGroup.SidelapObliqueTolerance.Data)
                    return OverlapStatus.BelowTolerance;
                return OverlapStatus.AboveTolerance;
            }
        }

        #endregion
    }
}
