/*
 * Wraps a native WMTS service: the constructor attaches the given pointer through the base,
 * disposing the wrapper if that throws, and AddLayer hands a layer's native pointer to the native
 * service's add.
 */
namespace SolviZa
{
	public class WMTSService : WebService
	{
		public enum PixelFormat
		{
			BGRA = 0,
			RGBA = 1,
			ARGB = 2,
			BGR = 3,
			RGB = 4
		}

		public enum RenderFlags
		{
			TopToBottom = 0,
			BottomToTop = 1
		}

		public unsafe WMTSService(InterMAPhics.WMTSService* source)
		{
			// Stays false if setNativeObject throws, so the finally block disposes the wrapper
			// instead of leaving it half-built.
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

		public unsafe InterMAPhics.WMTSService* getNativeObject()
		{
			return (InterMAPhics.WMTSService*)base.getNativeObject();
		}

		public void AddLayer(WMTSLayer layer)
		{
			unsafe
			{
				InterMAPhics.WMTSLayer* layerJNI = layer.getNativeObject();
				InterMAPhics.WMTSService.add((InterMAPhics.WMTSService*)
				                             this.getNativeObject(),
				                             (InterMAPhics.WMTSLayer*)layerJNI);
			}
		}
	}
}
