/*
 * Gives typed access to the native GeomagneticModel pointer held by BaseObject.
 */
namespace SolviZa{
	public class GeomagneticModel : BaseObject
	{
		internal unsafe InterMAPhics.GeomagneticModel* getNativeObject(){
			return ( InterMAPhics.GeomagneticModel* ) base.getNativeObject();
		}
	}
} // SolviZa
