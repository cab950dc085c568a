namespace SolviZa{
	/// <summary>
	/// Exposes the native object typed as a ScreenPolygon.
	/// </summary>
	public class ScreenPolygon : ScreenArea
	{
		public unsafe NorraRia.ScreenPolygon* getNativeObject(){
			return ( NorraRia.ScreenPolygon* ) ((DisplayObject)this).getNativeObject();
		}
	}
} // SolviZa
