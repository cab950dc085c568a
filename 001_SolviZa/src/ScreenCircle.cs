/*
 * Gives typed access to the native ScreenCircle pointer through DisplayObject's getNativeObject.
 */
namespace SolviZa{
	public class ScreenCircle : ScreenArea
	{
		public unsafe InterMAPhics.ScreenCircle* getNativeObject(){
			return ( InterMAPhics.ScreenCircle* ) ((DisplayObject)this).getNativeObject();
		}
	}
} // SolviZa
