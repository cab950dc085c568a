namespace SolviZa{
	public class GeoElevationData : Primitive
	{
		/// <summary>
		/// Wraps an existing native elevation object, disposing itself if attaching fails.
		/// </summary>
		internal unsafe GeoElevationData( NorraRia.GeoElevationData *source){
			bool success = false;
			try
			{
				setNativeObject( (NorraRia.Object*) source);
				success = true;
			}
			finally
			{
				if (!success)
					Dispose( true);
			}
		}

		internal unsafe NorraRia.GeoElevationData* getNativeObject(){
			return ( NorraRia.GeoElevationData* ) ((BaseObject)this).getNativeObject();
		}
	}
} // SolviZa
