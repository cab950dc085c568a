namespace SolviZa{
	/// <summary>
	/// Exposes the native object typed as a GeoRectangle.
	/// </summary>
	public class GeoRectangle : GeoArea
	{
		public unsafe NorraRia.GeoRectangle* getNativeObject(){
			return ( NorraRia.GeoRectangle* ) ((DisplayObject)this).getNativeObject();
		}
	}
} // SolviZa
