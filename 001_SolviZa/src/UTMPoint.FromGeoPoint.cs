using System;

namespace SolviZa
{
	/// <summary>
	/// The UTM point of a place, converted by the engine.
	/// </summary>
	public partial class UTMPoint
	{
		public unsafe UTMPoint(GeoPoint point)
			: this()
		{
			InterMAPhics.Utm.fromLatLong(getNativeObject(), point.Latitude.Radians, point.Longitude.Radians);
			GC.KeepAlive(this);
		}
	}
}
