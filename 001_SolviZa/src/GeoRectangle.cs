/*
 * Gives typed access to the native GeoRectangle pointer through DisplayObject's getNativeObject.
 */
namespace SolviZa{
	public class GeoRectangle : GeoArea
	{
		public unsafe InterMAPhics.GeoRectangle* getNativeObject(){
			return ( InterMAPhics.GeoRectangle* ) ((DisplayObject)this).getNativeObject();
		}
	}
} // SolviZa
