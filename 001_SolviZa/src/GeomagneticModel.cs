namespace SolviZa{
	/// <summary>
	/// Managed handle that exposes only its native pointer.
	/// </summary>
	public class GeomagneticModel : BaseObject
	{
		internal unsafe NorraRia.GeomagneticModel* getNativeObject(){
			return ( NorraRia.GeomagneticModel* ) base.getNativeObject();
		}
	}
} // SolviZa
