using SolviZa;

namespace SolviZa {
/// <summary>
/// The GeoPolyline class is used to define a collection of related geoVectors, each having a sequential
/// line-segment connection to the next, forming a path of line-segments.
/// </summary>
/// <remarks>
/// The GeoPolyline and GeoLine class is derived from geoPrimitive. GeoPolyline is a collection of
/// geoVectors, where each geoVector has a sequential connection to the next geoVector, just
/// as a GeoLine is a collection of two geoVectors. The advantage of GeoPolylines is a convenient way
/// to define a path of line-segments using a single GeoPolyline, and hence, having a more efficient
/// data structure. A higher performance in rendering is expected when using GeoPolylines instead of GeoLines.
/// </remarks>
public class GeoPolyline : GeoLine
{
		public unsafe GeoPolyline()
		{
			setNativeObject(InterMAPhics.Native.Create());
		}

	
    /// <summary>
    /// Hides the GeoLine accessor with a typed GeoPolyline pointer.
    /// </summary>
    unsafe public new InterMAPhics.GeoPolyline *getNativeObject()
	{
        return (InterMAPhics.GeoPolyline *)base.getNativeObject ();
	}
}

}
