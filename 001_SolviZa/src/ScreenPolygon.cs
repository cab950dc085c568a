/*
 * Gives typed access to the native ScreenPolygon pointer through DisplayObject's getNativeObject.
 */
namespace SolviZa{
	public class ScreenPolygon : ScreenArea
	{
		public unsafe InterMAPhics.ScreenPolygon* getNativeObject(){
			return ( InterMAPhics.ScreenPolygon* ) ((DisplayObject)this).getNativeObject();
		}
	}
} // SolviZa
