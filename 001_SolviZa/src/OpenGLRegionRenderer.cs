/*
 * An OpenGL renderer whose drawing surface dimensions are set by setSurfaceSize, which forwards
 * them to the native renderer.
 */
using InterMAPhicsSharp;

namespace SolviZa
{
    /// <summary>
    /// Renderer that use OpenGLAdapter.
    /// </summary>
    public class OpenGLRegionRenderer : OpenGLRenderer
    {
		OpenGLAdapter adapter;

        public unsafe void setSurfaceSize(int width, int height)
        {
			// Width and height are passed on as given; the managed side does no range checks.
			InterMAPhicsSharp.OpenGLRegionRenderer.imOpenGLRegionRendererSetSurfaceSize(getNativeObject (), width, height);
        }

		internal unsafe InterMAPhics.OpenGLRegionRenderer *getNativeObject()
		{
			return (InterMAPhics.OpenGLRegionRenderer *)base.getNativeObject();
		}
	}
}
