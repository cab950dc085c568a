using InterMAPhicsSharp;

namespace SolviZa
{
	/// <summary>
	/// Renderer that uses OpenGL to render to a texture.
	/// </summary>
	public class OpenGLTextureRenderer : OpenGLRenderer
	{
		OpenGLAdapter adapter = null;
		
		/// <summary>
		/// Sets the texture where the renderer should draw.
		/// </summary>
		/// <param name="id">Identifier of the texture to draw to.</param>
		public unsafe void setTexture(uint id)
		{
			// The id is an OpenGL texture name, passed through without checking.
			InterMAPhicsSharp.OpenGLTextureRenderer.imOpenGLTextureRendererSetTexture(getNativeObject(), id);
		}

		internal unsafe InterMAPhics.OpenGLTextureRenderer *getNativeObject()
		{
			return (InterMAPhics.OpenGLTextureRenderer *)base.getNativeObject();
		}
	}
}
