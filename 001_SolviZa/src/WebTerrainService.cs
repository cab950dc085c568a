/*
 * Wraps a native web terrain service; the constructor attaches the given pointer, disposing the
 * wrapper if that throws, and AddLayer passes a terrain layer's native pointer to the native
 * service.
 */
namespace SolviZa
{
	public class WebTerrainService : WebService
	{
		internal unsafe WebTerrainService(InterMAPhics.WebTerrainService* source)
		{
			bool isSuccess = false;

			try
			{
				base.setNativeObject((InterMAPhics.Object*)source);
				isSuccess = true;
			}
			finally
			{
				if (!isSuccess)
				{
					base.Dispose(true);
				}
			}
		}

		public unsafe void AddLayer(WebTerrainLayer layer)
		{
			InterMAPhics.WebTerrainLayer* layerJNI = layer.getNativeObject();
			InterMAPhics.WebTerrainService.add((InterMAPhics.WebTerrainService*)
			                                   this.getNativeObject(), layerJNI);
		}

		internal unsafe InterMAPhics.WebTerrainService* getNativeObject()
		{
			return (InterMAPhics.WebTerrainService*)base.getNativeObject();
		}
	}
}
