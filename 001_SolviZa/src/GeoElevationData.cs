/*
 * Wraps a native elevation-data pointer that comes from inside the assembly.
 */
namespace SolviZa{
	public class GeoElevationData : Primitive
	{
		internal unsafe GeoElevationData( InterMAPhics.GeoElevationData *source){
			bool success = false;
			try
			{
				setNativeObject( (InterMAPhics.Object*) source);
				success = true;
			}
			finally
			{
				// If setNativeObject throws, Dispose(true) runs before the exception leaves the
				// constructor.
				if (!success)
					Dispose( true);
			}
		}

		internal unsafe InterMAPhics.GeoElevationData* getNativeObject(){
			return ( InterMAPhics.GeoElevationData* ) ((BaseObject)this).getNativeObject();
		}
	}
} // SolviZa
