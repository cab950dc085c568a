/*
 * Gives typed access to the native ScreenPolyline pointer through DisplayObject's getNativeObject.
 */
namespace SolviZa{
	public class ScreenPolyline : ScreenLine
	{
		public unsafe InterMAPhics.ScreenPolyline* getNativeObject(){
			return ( InterMAPhics.ScreenPolyline* ) ((DisplayObject)this).getNativeObject();
		}
	}
} // SolviZa
