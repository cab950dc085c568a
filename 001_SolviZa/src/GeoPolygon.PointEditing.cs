using System.Collections.Generic;

namespace SolviZa
{
	/// <summary>
	/// Changing a polygon's corner points.
	/// </summary>
	public partial class GeoPolygon
	{
		/// <summary>
		/// Adds a corner after the last one.
		/// </summary>
		public void append(GeoPoint point)
		{
			List<GeoPoint> points = getPoints();
			points.Add(point);
			Positions = points;
		}

		public void setPoints(List<GeoPoint> points)
		{
			Positions = points;
		}
	}
}
