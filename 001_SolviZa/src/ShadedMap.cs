namespace SolviZa
{
	public class ShadedMap : Map
	{
		/// <summary>
		/// Reinterprets the base native pointer as a shaded map.
		/// </summary>
		new public unsafe NorraRia.ShadedMap* getNativeObject()
		{
			return (NorraRia.ShadedMap*)((DisplayObject)this).getNativeObject();
		}
	}
}
