namespace SolviZa{
	/// <summary>
	/// Exposes the native object typed as a ScreenCircle.
	/// </summary>
	public class ScreenCircle : ScreenArea
	{
		public unsafe NorraRia.ScreenCircle* getNativeObject(){
			return ( NorraRia.ScreenCircle* ) ((DisplayObject)this).getNativeObject();
		}
	}
} // SolviZa
