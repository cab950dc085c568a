/*
 * Gives typed access to the native world line by casting the base object's pointer.
 */
namespace SolviZa
{
	public class WorldLine : WorldPrimitive
	{
		private LineStyle _lineStyle;

		unsafe public InterMAPhics.WorldLine* getNativeObject()
        {
			return (InterMAPhics.WorldLine*)base.getNativeObject();
		}
	}
}
