using InterMAPhicsSharp;

namespace SolviZa
{
	/// <summary>
	/// Renderer that uses OpenGL.
	/// </summary>
	public class OpenGLRenderer : Renderer
	{
        /// <summary>
		/// FSAA mode represents the spatial fidelity of the image to be rendered.
        /// </summary>
		public enum AntiAliasing
		{
			/// <summary>
			/// These values follow the native enum order. The setter maps each case explicitly.
			/// </summary>
			Disabled = 0,
			MSAA_2X = 1,
			MSAA_4X = 2,
			MSAA_8X = 3,
			MSAA_16X = 4,
			// The name the program's map view asks for; the setter has no case for it, so it
			// leaves anti-aliasing off.
			kNormal,
		};

		/// <summary>
		/// Sets the anti-aliasing mode to be used by the renderer.
		/// </summary>
		/// <param name="mode">FSAA mode.</param>
		public unsafe void setAntiAliasing(AntiAliasing mode)
		{
			InterMAPhics.OpenGLRenderer* me = getNativeObject();
			InterMAPhics.OpenGLRenderer.AntiAliasing nativeMode = InterMAPhics.OpenGLRenderer.AntiAliasing.aaDisabled;
			
			// An undefined value keeps the initial aaDisabled, so anti-aliasing is turned off
			// rather than left unchanged.
			switch (mode)
			{
			    case AntiAliasing.Disabled:
				    nativeMode = InterMAPhics.OpenGLRenderer.AntiAliasing.aaDisabled;
				    break;
			    case AntiAliasing.MSAA_2X:
				    nativeMode = InterMAPhics.OpenGLRenderer.AntiAliasing.aaMSAA_2X;
				    break;
			    case AntiAliasing.MSAA_4X:
				    nativeMode = InterMAPhics.OpenGLRenderer.AntiAliasing.aaMSAA_4X;
				    break;
			    case AntiAliasing.MSAA_8X:
				    nativeMode = InterMAPhics.OpenGLRenderer.AntiAliasing.aaMSAA_8X;
				    break;
			    case AntiAliasing.MSAA_16X:
				    nativeMode = InterMAPhics.OpenGLRenderer.AntiAliasing.aaMSAA_16X;
				    break;
			}
			InterMAPhicsSharp.OpenGLRenderer.imOpenGLSetAntiAliasing(me, nativeMode);
		}

        /// <summary>
		/// Texture filtering mode to be used by the renderer.
        /// </summary>
		public enum Filtering
		{
			Bilinear = 0,
			Trilinear = 1,
			Anisotropic2X = 2,
			Anisotropic4X = 3,
			Anisotropic8X = 4,
			Anisotropic16X = 5,
			// The name the program's map view asks for; the setter has no case for it, so it
			// falls back to bilinear.
			kMedium,
		};
		
		/// <summary>
		/// Sets the filtering mode to be used by the renderer.
		/// </summary>
		/// <param name="mode">Filtering mode.</param>
		public unsafe void setFiltering(Filtering mode)
		{
			InterMAPhics.OpenGLRenderer* me = getNativeObject();
			InterMAPhics.OpenGLRenderer.Filtering nativeMode = InterMAPhics.OpenGLRenderer.Filtering.fltBilinear;
			// An undefined value falls back to the initial fltBilinear.
			switch (mode)
			{
			    case Filtering.Bilinear:
				    nativeMode = InterMAPhics.OpenGLRenderer.Filtering.fltBilinear;
				    break;
			    case Filtering.Trilinear:
				    nativeMode = InterMAPhics.OpenGLRenderer.Filtering.fltTrilinear;
				    break;
			    case Filtering.Anisotropic2X:
				    nativeMode = InterMAPhics.OpenGLRenderer.Filtering.fltAnisotropic2X;
				    break;
			    case Filtering.Anisotropic4X:
				    nativeMode = InterMAPhics.OpenGLRenderer.Filtering.fltAnisotropic4X;
				    break;
			    case Filtering.Anisotropic8X:
				    nativeMode = InterMAPhics.OpenGLRenderer.Filtering.fltAnisotropic8X;
				    break;
			    case Filtering.Anisotropic16X:
				    nativeMode = InterMAPhics.OpenGLRenderer.Filtering.fltAnisotropic16X;
				    break;
			}
			InterMAPhicsSharp.OpenGLRenderer.imOpenGLSetFiltering(me, nativeMode);
		}

		public enum Origin
		{
		    TopLeft = 0,
			BottomLeft = 1,
			// The name the program's map view uses.
			kLowerLeft = BottomLeft
		}
		
		public unsafe void setOrigin(Origin origin)
		{
			InterMAPhics.OpenGLRenderer* me = getNativeObject();
			InterMAPhics.OpenGLRenderer.Origin nativeOrigin = InterMAPhics.OpenGLRenderer.Origin.orgTopLeft;
			// An undefined value falls back to the initial orgTopLeft.
			switch (origin)
			{
			case Origin.TopLeft:
				nativeOrigin = InterMAPhics.OpenGLRenderer.Origin.orgTopLeft;
				break;
			case Origin.BottomLeft:
				nativeOrigin = InterMAPhics.OpenGLRenderer.Origin.orgBottomLeft;
				break;
			}
			InterMAPhicsSharp.OpenGLRenderer.imOpenGLSetOrigin(me, nativeOrigin);
		}
		
		internal unsafe InterMAPhics.OpenGLRenderer *getNativeObject()
		{
			return (InterMAPhics.OpenGLRenderer *)base.getNativeObject();
		}
    }
}
