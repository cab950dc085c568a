/*
 * Wraps a native web vector service; the constructor attaches the given pointer, disposing the
 * wrapper if that throws, and AddLayer passes a vector layer's native pointer to the native
 * service.
 */
namespace SolviZa
{
	public class WebVectorService : WebService
	{
		internal unsafe WebVectorService(InterMAPhics.WebVectorService* source)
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

		public unsafe void AddLayer(WebVectorLayer layer)
		{
			InterMAPhics.WebVectorLayer* layerJNI = layer.getNativeObject();
			InterMAPhics.WebVectorService.add((InterMAPhics.WebVectorService*)
			                                  this.getNativeObject(), layerJNI);
		}

		internal unsafe InterMAPhics.WebVectorService* getNativeObject()
		{
			return (InterMAPhics.WebVectorService*)base.getNativeObject();
		}
	}
}
