namespace SolviZa{
	/// <summary>
	/// Exposes the native object typed as a GeoCircle.
	/// </summary>
	public class GeoCircle : GeoArea
	{
		public unsafe NorraRia.GeoCircle* getNativeObject(){
			return ( NorraRia.GeoCircle* ) ((DisplayObject)this).getNativeObject();
		}
	}
} // SolviZa
