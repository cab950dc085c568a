/*
 * Represents one point in the plane with a time value, wrapping one or more GeoPoint captures that
 * fall on it. It keeps back references from those GeoPoints to itself and pushes its cluster index
 * down to them. There are three ways to build one: from raw values, which leaves GeoPoint and
 * GeoPointSet null; from a GeoPoint, which starts the set with it; or as a copy of another
 * DataPoint. The copy shares the GeoPoint objects and moves only the primary one's back reference.
 * AddGeoPoint merges further captures, replacing exact duplicates, and rechecks that all captures
 * share one event id. Equality and hashing use X, Y, Timestamp and GeoIndex0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.SymbolStore;
using System.Linq;
using ObvoNo.Model.Geo;
using ObvoNo.Utility;
using DalveRix.Logging;
using System.ComponentModel;

namespace ObvoNo.Model
{  
    public class DataPoint : INotifyPropertyChanged
    {
        #region Constructors
        /// <summary>
        /// GeoPoint and GeoPointSet stay null, so the methods that walk them (AssignClusterIndex,
        /// AssignGeoPointsBackReference, AddGeoPoint, VerifyGeoPointReferences) need an instance
        /// built from a GeoPoint. The id fills both GeoIndex0 and EventId, and the scaled
        /// coordinates start equal to the raw ones.
        /// </summary>
        public DataPoint(int id, double x, double y, double timestamp, int imageId)
        {
            GeoIndex0 = id;
            EventId = id;
            XScaled = X = x;
            YScaled = Y = y;
            Timestamp = timestamp;
            ImageId = imageId;
        }

        /// <summary>
        /// Timestamp takes the GeoPoint's normalized time. The GeoPoint's back reference is set to
        /// this, so a GeoPoint points at the DataPoint that most recently wrapped it.
        /// </summary>
        public DataPoint(GeoPoint geo)
        {
            GeoIndex0 = geo.Index;
            EventId = geo.EventId;
            XScaled = X = geo.X;
            YScaled = Y = geo.Y;
            Timestamp = geo.TimestampNorm;
            GeoPoint = geo;
            GeoPointSet = new List<GeoPoint>() { geo };
            geo.DataPoint = this;
            ImageId = geo.ImageID;
        }

        /// <summary>
        /// other.MissingPoints and other.GeoPointSet must be non-null, while OtherIDsInSet may be
        /// null. XScaled and YScaled come from other.X and other.Y, not from other's scaled values.
        /// The speed and altitude values, HasSingleEventId and RenderMe are not copied. The lists
        /// are new, but their elements are shared.
        /// </summary>
        public DataPoint(DataPoint other)
        {
            GeoIndex0 = other.GeoIndex0;
            EventId = other.EventId;
            XScaled = X = other.X;
            YScaled = Y = other.Y;
            Timestamp = other.Timestamp;
            LineNumber = other.LineNumber;
            NumberInLine = other.NumberInLine;
            ClusterIndex = other.ClusterIndex;
            AngleToNextPoint = other.AngleToNextPoint;
            TimeToNextPoint = other.TimeToNextPoint;
            DistanceToNextPoint = other.DistanceToNextPoint;
            OtherIDsInSet = other.OtherIDsInSet?.ToList();
            MissingPointsCount = other.MissingPointsCount;
            MissingPoints = other.MissingPoints.ToList();
            Pass = other.Pass;
            GeoPoint = other.GeoPoint;
            GeoPointSet = other.GeoPointSet.ToList();
            // Only the primary GeoPoint is repointed to the copy. Other members of GeoPointSet
            // keep pointing at the source until AssignGeoPointsBackReference runs.
            GeoPoint.DataPoint = this;
            ImageId = other.ImageId;
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Doubles are compared exactly, so two points at the same place and time but with
        /// different GeoIndex0 are not equal. This matches the four fields GetHashCode combines.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj == null) return false;
            DataPoint? other = obj as DataPoint;
            return other != null && this.X == other.X && this.Y == other.Y && this.Timestamp == other.Timestamp && this.GeoIndex0 == other.GeoIndex0;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(GeoIndex0, X, Y, Timestamp);
        }

        #region Method Variables
        public int EventId { get; set; } = -1;
        public int GeoIndex0 { get; set; }
        public int ImageId { get; set; } = -1;
        public List<int> OtherIDsInSet { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double XScaled { get; set; }
        public double YScaled { get; set; }
        public double Timestamp { get; set; }
        public int ClusterIndex { get; set; }
        public int LineNumber { get; set; } = -1;
        public int MissingPointsCount { get; set; }
        public int Pass { get; set; } = 1;
        public int NumberInLine { get; set; } = -1;

        public List<DataPoint> MissingPoints { get; private set; } = new List<DataPoint>();
        public bool RenderMe { get; set; } = true;

        /// <summary>
        /// The primary GeoPoint is normally also in GeoPointSet, so it may be set twice with the
        /// same value.
        /// </summary>
        public void AssignClusterIndex(int iCluster)
        {
            ClusterIndex = iCluster;
            GeoPoint.ClusterIndex = iCluster;
            foreach (var item in GeoPointSet)
            {
                item.ClusterIndex = iCluster;
            }
        }
        /// <summary>
        /// Restores every back reference, for example after the copy constructor, which moves only
        /// the primary one.
        /// </summary>
        public void AssignGeoPointsBackReference()
        {
            GeoPoint.DataPoint = this;
            foreach (var item in GeoPointSet)
            {
                item.DataPoint = this;
            }
        }

        /// <summary>
        /// Checking each adjacent pair is enough because equality chains: if every neighbor
        /// matches, all of them match. A null, empty or single-element set returns true.
        /// </summary>
        public bool VerifySingleEventId()
        {
            if (GeoPointSet is null || GeoPointSet.Count == 0) return true;
            for (int i = 1; i < GeoPointSet.Count; i++)
            {
                if (GeoPointSet[i].EventId != GeoPointSet[i - 1].EventId)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Uses the raw X and Y, not the scaled values; for example, (0,0) to (3,4) gives 5.
        /// </summary>
        public double DistanceTo(DataPoint other)
        {
            double deltaX = this.X - other.X;
            double deltaY = this.Y - other.Y;
            return Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
        }

        public double DistanceToOrigin()
        {
            return Math.Sqrt(this.X * this.X + this.Y * this.Y);
        }

        /// <summary>
        /// Returns true only when all of the following hold. The primary GeoPoint's DataPoint leads
        /// back to the same GeoPoint. GeoIndex0 equals its Index. The set holds a member with that
        /// Index whose DataPoint leads to the primary and whose CaptureInfo equals the primary's.
        /// Every member's DataPoint is the primary's DataPoint. It returns false when no member has
        /// that Index.
        /// </summary>
        public bool VerifyGeoPointReferences()
        { 
            bool thisRefToIndex0 = this.GeoPoint == this.GeoPoint.DataPoint.GeoPoint;
            bool matchIndex0 = this.GeoIndex0 == this.GeoPoint.Index;
            var first = GeoPointSet.FirstOrDefault(p=>p.Index == GeoIndex0);
            if(first is null) return false;
            bool firstMatch = this.GeoPoint == first.DataPoint.GeoPoint;
            bool captureMatch = this.GeoPoint.CaptureInfo == first.CaptureInfo;
            bool GeoBackRef = true;
            foreach (var item in GeoPointSet)
            {
                if (item.DataPoint != this.GeoPoint.DataPoint)
                {
                    GeoBackRef = false;
                    break;
                }
            }
            return thisRefToIndex0 && GeoBackRef && matchIndex0 && firstMatch && captureMatch;
        }

        public double AngleToNextPoint { get; set; }
        public double TimeToNextPoint { get; set; }
        public double DistanceToNextPoint { get; set; }
        public double SpeedToNextPointHorizontal { get; set; }
        public double SpeedFromPreviousPointHorizontal { get; set; }
        public double SpeedToNextPointVertical { get; set; }
        public double SpeedFromPreviousPointVertical { get; set; }
        public double AltitudeDiffToNextPoint { get; set; }
        #endregion

        public GeoPoint GeoPoint { get; set; }
        /// <summary>
        /// Adds the geopoint to the list of geopoints in this DataPoint
        /// However, if a GeopPoint exist, we will replace it with the new geopoint provided
        /// </summary>
        /// <param name="geo"></param>
        public void AddGeoPoint(GeoPoint geo)
        {
            // The back reference is set before the search, so even when an existing capture is
            // kept ("LR" below), geo still points here.
            geo.DataPoint = this;
            // A duplicate means the same camera serial, normalized latitude and longitude, GPS
            // week seconds and timestamp, all compared exactly.
            var match = GeoPointSet.FirstOrDefault(p => p.CameraSerialNo == geo.CameraSerialNo
                                                            && p.LatitudeNorm == geo.LatitudeNorm
                                                            && p.LongitudeNorm == geo.LongitudeNorm
                                                            && p.CaptureInfo.GPSWeekSeconds == geo.CaptureInfo.GPSWeekSeconds
                                                            && p.Timestamp == geo.Timestamp);
            if (match != null)
            {
                // If there is an exact match, then we will just replace what is there with the current one
                // This can only happen if the user said to go back and reprocess the data as the first time
                // through would have brought in duplicate geopoint information
                int index = GeoPointSet.IndexOf(match);
                if (index >= 0)
                {
                    // The match already requires equal serial numbers, so this branch runs for
                    // every match.
                    if (geo.CameraSerialNo == GeoPointSet[index].CameraSerialNo)
                    {
                        string s1 = GeoPointSet[index].CaptureInfo.DualHeadCameraSide;
                        string s2 = geo.CaptureInfo.DualHeadCameraSide;
                        // Existing side, then new side. "LR" keeps the stored left capture, and
                        // "RL" stores the new left one, so either order ends with the "L" capture.
                        // Any other pair, including equal or empty sides, replaces the stored one
                        // and logs.
                        string side = s1 + s2;
                        switch(side)
                        {
                            case "LR": 
                                break;
                            case "RL":
                                GeoPointSet[index] = geo;
                                break;
                            default:
                                GeoPointSet[index] = geo;
                                Logger.LogInformation($"Two captures on same point that are not the same multiheaded camera ImageId: {geo.ImageID} and {GeoPointSet[index].ImageID}");
                                break;
                        }
                    }

                    // When position 0 may have been replaced, the primary GeoPoint and GeoIndex0
                    // are resynced to it; in the "LR" case this reassigns the same values.
                    if (index == 0)
                    {
                        GeoPoint = GeoPointSet[0]; // Makes GeoPoint at index 0 what the DataPoint's Geopoint should refer to
                        GeoIndex0 = GeoPointSet[0].Index;
                    }
                }
            }
            else
            {
                // A new capture is appended, and the primary GeoPoint stays unchanged.
                GeoPointSet.Add(geo);
            }

            // HasSingleEventId stays false until the first AddGeoPoint call, even for a set built
            // with one GeoPoint by the constructor.
            HasSingleEventId = VerifySingleEventId();
            if(!HasSingleEventId)
            {
                Logger.LogInformation($"In DataPoint {EventId}, the latest addition to GeoPointSet has EventId {geo.EventId}");
            }
        }

        public bool HasSingleEventId { get; private set; }
        public List<GeoPoint> GeoPointSet { get; private set; }

        public int CaptureCount 
        { 
            get
            {
                // Instances built from raw values report 0.
                return GeoPointSet is null ? 0 : GeoPointSet.Count;
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null check covers the case with no subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
