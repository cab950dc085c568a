/*
 * Construction creates a native object and stores it with setNativeObject; getNativeObject casts
 * it back to the offscreen renderer type.
 */
using InterMAPhicsSharp;

namespace SolviZa
{
    public class OpenGLOffscreenRenderer : OpenGLRenderer
    {
        public unsafe OpenGLOffscreenRenderer()
        {
            setNativeObject(InterMAPhics.Native.Create());
        }

        internal unsafe InterMAPhics.OpenGLOffscreenRenderer* getNativeObject()
        {
            return (InterMAPhics.OpenGLOffscreenRenderer*)base.getNativeObject();
        }
    }
}
