namespace SolviZa
{
	/// <summary>
	/// Setting the point from its MGRS text.
	/// </summary>
	public partial class MGRSPoint
	{
		private unsafe void setMGRSString(string value)
		{
			InterMAPhics.Native.Set(getNativeObject(), "MGRSString", value);
		}
	}
}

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
