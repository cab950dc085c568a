namespace SolviZa{
	/// <summary>
	/// Exposes the native object typed as a ScreenPolyline.
	/// </summary>
	public class ScreenPolyline : ScreenLine
	{
		public unsafe NorraRia.ScreenPolyline* getNativeObject(){
			return ( NorraRia.ScreenPolyline* ) ((DisplayObject)this).getNativeObject();
		}
	}
} // SolviZa
