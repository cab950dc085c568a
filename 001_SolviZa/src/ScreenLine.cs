/*
 * Base for line-like screen primitives, giving typed access to the native ScreenLine pointer.
 */
namespace SolviZa{
	public abstract class ScreenLine : ScreenPrimitive
	{
		private LineStyle _lineStyle;

		public unsafe InterMAPhics.ScreenLine* getNativeObject() {
			return (InterMAPhics.ScreenLine*) ((DisplayObject)this).getNativeObject();
		}
	}
} // SolviZa
