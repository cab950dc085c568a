/*
 * Gives typed access to the native GeoCircle pointer by casting what DisplayObject's
 * getNativeObject returns.
 */
namespace SolviZa{
	public class GeoCircle : GeoArea
	{
		public unsafe InterMAPhics.GeoCircle* getNativeObject(){
			return ( InterMAPhics.GeoCircle* ) ((DisplayObject)this).getNativeObject();
		}
	}
} // SolviZa
