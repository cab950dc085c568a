using System.Collections.Generic;

namespace SolviZa
{
    /// <summary>
    /// The point lists added to a data record as its primitives.
    /// </summary>
    public partial class MapDataRecord
    {
        private readonly List<List<GeoPoint>> addedPrimitives = new List<List<GeoPoint>>();

        /// <summary>
        /// Adds one primitive through the positions, closed into an area when asked; returns the
        /// number of primitives the record holds.
        /// </summary>
        public int addPrimitives(List<GeoPoint> positions, bool closed)
        {
            List<GeoPoint> points = new List<GeoPoint>(positions);
            if (closed && points.Count > 2 && points[0] != points[points.Count - 1])
                points.Add(points[0]);
            addedPrimitives.Add(points);
            return addedPrimitives.Count;
        }
    }
}
