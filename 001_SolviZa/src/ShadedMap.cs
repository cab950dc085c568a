/*
 * Exposes a map's native pointer, read through DisplayObject, as a native shaded map.
 */
namespace SolviZa
{
	public class ShadedMap : Map
	{
		new public unsafe InterMAPhics.ShadedMap* getNativeObject()
		{
			return (InterMAPhics.ShadedMap*)((DisplayObject)this).getNativeObject();
		}
	}
}
