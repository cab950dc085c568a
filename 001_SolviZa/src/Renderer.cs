/*
 * Wraps a native renderer: the internal constructor adopts an existing native pointer, and
 * getNativeObject hands it back typed as a renderer.
 */
using System;
using InterMAPhics;

namespace SolviZa
{
    public class Renderer: BaseObject
    {
        public enum RendererType
        {
            Invalid = 0,
            OpenGLWindow = 1,
            OpenGLTexture = 2,
            OpenGLOffscreen = 3,
            OpenGLRegion = 4
        };

        internal unsafe Renderer(InterMAPhics.Renderer* source)
        {
            // If setNativeObject throws, the flag stays false and the finally block disposes the
            // half-built wrapper before the exception leaves the constructor.
            bool initialized = false;
            try
            {
                this.setNativeObject((InterMAPhics.Object*)source);
                initialized = true;
            }
            finally
            {
                if (!initialized)
                {
                    base.Dispose(true);
                }
            }
        }
        protected Renderer()
        {
        }

        internal unsafe InterMAPhics.Renderer* getNativeObject()
        {
            return (InterMAPhics.Renderer*)base.getNativeObject();
        }
    }
}
