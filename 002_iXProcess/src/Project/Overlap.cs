/*
 * Records how one image (FromImage) overlaps another (ToImage), with a score, persisted review
 * data and a status derived from that score. The constructors chain from the parameterless one up
 * to the one taking a score, and only the chain through the event-group constructor draws a new
 * UniqueId from a counter shared by all instances. The copy constructor keeps the source's
 * UniqueId, so a copy and its source count as equal under OverlapComparer. Status compares
 * OverlapScore with nadir or oblique tolerances held by OverlapEventGroup. Setting Approved
 * notifies both images, the event group and subscribers, but only when FromImage is set.
 */
using static iXProcess.ColorBalancing.MappingUtils;
using iXProcess.EventGroups;
using iXProcess.JsonConverters;
using System.Text.Json.Serialization;
using System.Threading;

namespace iXProcess.Project
{
    /// <summary>
    /// This class defines an overlap between an image and another image in an attached wing (forward or backward overlap).
    /// A sidelap is a special case of an overlap, where the other image is not in the wing of interest, but in one of its side wings.
    /// </summary>
    [JsonConverter(typeof(OverlapJsonConverter))]
    internal class Overlap
    {
        // For tracing, an instance unique id is assigned to each instance.

        private bool _approved = false;

        /// <summary>
        /// Supplies the tolerances that Status reads whenever the score is non-zero, and the signal
        /// that Approved raises.
        /// </summary>
        public OverlapEventGroup? OverlapEventGroup;

        /// <summary>
        /// Shared by every instance; Interlocked.Increment makes concurrent constructions get
        /// distinct ids, starting at 1.
        /// </summary>
        private static int _counter = 0;
        public Overlap()
        {
            Construction += "C1 ";
        }

        public Overlap(OverlapEventGroup overlapEventGroup) : this()
        {
            Construction += "C2 ";
            OverlapEventGroup = overlapEventGroup;
            // This is the only place a fresh id is drawn; a constructor that does not chain
            // through here leaves UniqueId at 0 or copies it.
            UniqueId = Interlocked.Increment(ref _counter);
        }

        public Overlap(ImageData fromImage, bool isSidelap, OverlapEventGroup overlapEventGroup, ImageData? toImage = null)
            : this(overlapEventGroup) // Chain constructors
        {
            Construction += "C3 ";
            FromImage = fromImage;
            FromImageId = fromImage.UniqueID;
            ToImage = toImage;
            // An overlap with no to-image stores an empty id and is reported by IsEmpty.
            ToImageId = toImage?.UniqueID ?? "";
            IsSidelap = isSidelap;
            // A zero score makes Status report NoOverlap until a real score is set.
            OverlapScore = 0.0;
            CheckedCorners = new List<SolviZa.GeoPoint>();
        }

        public Overlap(ImageData fromImage, ImageData toImage, double score, bool isSidelap, OverlapEventGroup overlapEventGroup) : this(fromImage, isSidelap, overlapEventGroup, toImage)
        {
            Construction += "C4 ";
            OverlapScore = score;
            CheckedCorners = new List<SolviZa.GeoPoint>();
        }

        public Overlap(Overlap other)
        {

            // Approved is set while FromImage is still null, so the setter stores the value
            // without firing any notifications during the copy.
            Approved = other.Approved;
            Construction += "C5 ";
            DebugInfo = other.DebugInfo;
            Direction = other.Direction;
            FromImage = other.FromImage;
            FromImageId = other.FromImageId;
            FromImagePanaOverlapScores = other.FromImagePanaOverlapScores;
            IsPanaOverlap = other.IsPanaOverlap;
            IsSidelap = other.IsSidelap;
            OverlapEventGroup = other.OverlapEventGroup;
            OverlapScore = other.OverlapScore;
            PanaAssignment = other.PanaAssignment;
            ToImage = other.ToImage;
            ToImageId = other.ToImageId;
            ToImagePanaOverlapScores = other.ToImagePanaOverlapScores;
            // Keeping the id makes the copy equal to its source under OverlapComparer.
            UniqueId = other.UniqueId;

            // The list is new, so later changes to either list do not affect the other; the
            // entries themselves are added as they are.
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
                    // Each normalized point is rebuilt from its coordinates, so the copy's points
                    // are separate objects.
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

            // The polygon is rebuilt from the source's points; it stays null when the source has
            // none.
            if (other.OverlapPolygon != null)
            {
                OverlapPolygon = new SolviZa.GeoPolygon(other.OverlapPolygon.getPoints());
            }
        }

        /// <summary>
        /// Traces the constructor chain: the four-image-score constructor runs C1, C2, C3, C4 in
        /// that order, giving "C1 C2 C3 C4 ", while the copy constructor gives "C5 ".
        /// </summary>
        public string Construction { get; private set; }

        /// <summary>Names stored in Direction.</summary>
        public enum Directions
        {
            Forward,
            Backward,
            Left,
            Right
        }

        /// <summary>Names stored in PanaAssignment: which side of a pana capture point an overlap stands for.</summary>
        public enum PanaAssignments
        {
            ForwardOverlap,
            LeftSidelap,
            RightSidelap
        }

        /// <summary>
        /// Stores both score strings unchanged; nothing here parses them.
        /// </summary>
        public void SetImageIntersectionsWithPanaFootprintSidelap(string fromCapPointImageOverlapScores,
            string toCapPointImageOverlapScores)
        {
            FromImagePanaOverlapScores = fromCapPointImageOverlapScores;
            ToImagePanaOverlapScores = toCapPointImageOverlapScores;
        }


        #region Overlap administration

        /// <summary>
        /// Builds a short label, for example "A -&gt; B score: 0.75" from the images' NiceName
        /// values and the score. For an empty overlap it appends " IsEmpty", and for a sidelap with
        /// child overlaps also their count.
        /// </summary>
        public string AutoInfo
        {
            get
            {
                string result = FromImage.NiceName;

                if (IsEmpty)
                {
                    result += " IsEmpty";
                    if (this is Sidelap sidelap)
                    {
                        result += (sidelap.Overlaps.Count > 0) ? " Overlaps=" + sidelap.Overlaps.Count : "";
                    }
                }
                else
                {
                    result += " -> " + ToImage.NiceName;
                    result += " score: " + OverlapScore;
                }

                return result;
            }
        }

        public List<SolviZa.GeoPoint> CheckedCorners { get; set; }

        public SolviZa.GeoPolygon? OverlapPolygon { get; set; }

        public int UniqueId { get; set; }

        public ImageData FromImage { get; set; }

        public string FromImageId { get; set; }

        public ImageData ToImage { get; set; }

        public string ToImageId { get; set; }

        public virtual double OverlapScore { get; set; }

        /// <summary>
        /// True whenever ToImage is null, for example after the constructor that is given no
        /// to-image.
        /// </summary>
        public bool IsEmpty => ToImage == null;

        public bool IsSidelap { get; set; } = false;

        public List<NormalizedPoint>? FromImageNormalizedCornerPoints { get; set; } = null;

        public List<NormalizedPoint>? ToImageNormalizedCornerPoints { get; set; } = null;

        #endregion

        #region Overlap data for persistence

        public event Action<bool>? ApprovedChanged;

        /// <summary>
        /// Notifications happen only on a real change, in this order: FromImage, ToImage if
        /// present, the event group signal, then ApprovedChanged subscribers.
        /// </summary>
        public bool Approved
        {
            get => _approved;
            set
            {
                if (_approved != value)
                {
                    _approved = value;
                    if (FromImage != null)
                    {
                        FromImage.OverlapApprovedChanged();
                        ToImage?.OverlapApprovedChanged();
                        OverlapEventGroup?.OverlapApprovedChanged.Signal();
                        ApprovedChanged?.Invoke(_approved);
                    }
                }
            }
        }

        public bool IsPanaOverlap { get; set; } = false;

        public string FromImagePanaOverlapScores { get; set; } = "";

        public string ToImagePanaOverlapScores { get; set; } = "";

        public string DebugInfo { get; set; }

        public string Direction { get; set; }

        public string PanaAssignment { get; set; } = "";

        #endregion

        #region Overlap/Sidelap status

        /// <summary>
        /// The from-image camera position picks the tolerance: a center camera uses
        /// OverlapNadirTolerance, any other uses OverlapObliqueTolerance. A score of exactly 0 is
        /// NoOverlap. Otherwise, with a tolerance of 0.4, a score of 0.3 gives BelowTolerance and a
        /// score of 0.4 gives AboveTolerance.
        /// </summary>
        public virtual OverlapStatus Status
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
                    {
                        return OverlapStatus.NoOverlap;
                    }
                    else
                    {
                        if (OverlapScore < OverlapEventGroup.OverlapNadirTolerance.Data)
                        {
                            return OverlapStatus.BelowTolerance;
                        }
                        return OverlapStatus.AboveTolerance;
                    }
                }
                if (OverlapScore == 0)
                {
                    return OverlapStatus.NoOverlap;
                }
                else
                {
                    if (OverlapScore < OverlapEventGroup.OverlapObliqueTolerance.Data)
                    {
                        return OverlapStatus.BelowTolerance;
                    }
                    return OverlapStatus.AboveTolerance;
                }
            }
        }

        #endregion
    }
}
