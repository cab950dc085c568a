/*
 * Wraps a native curtain object whose properties each forward to a Module1 call on the typed
 * pointer from getNativeObject. The values live on the native side, not in this object. The one
 * exception is the material, whose managed wrapper is also held in m_Material.
 */
using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	public unsafe class WorldCurtain : WorldPrimitive3D
	{
		public Material m_Material;
		public Material CurtainMaterial
		{
				set 
				{
					// A null value is ignored and leaves both m_Material and the native material
					// unchanged. Keeping the reference keeps the Material wrapper reachable for as
					// long as this curtain is.
					if (value != null)
					{
						m_Material = value;
						unsafe 
						{
							Module1.fta ((InterMAPhics.WorldCurtain*)getNativeObject (), (InterMAPhics.BaseMaterial*)m_Material.getNativeObject ());
						}
					}
				}
		} // -- End of CurtainMaterial ----
		
		public bool Wireframe
		{
				get 		 
				{
					
					return (bool)(Module1.ftd ((InterMAPhics.WorldCurtain*)getNativeObject ()));
					
				}
				set 
				{
					Module1.ftc ((InterMAPhics.WorldCurtain*)getNativeObject (), value);
				}
		} // End of Wireframe
		
		public bool EdgeLine
		{
				set 
				{
					Module1.fte ((InterMAPhics.WorldCurtain*)getNativeObject (), value);
				} // void fte(...)
				get 
				{
					// Reads true for any native Edge value other than the enum's default zero
					// value, so every non-zero value counts as on.
					return Module1.ftf ((InterMAPhics.WorldCurtain*)getNativeObject ()) != default(InterMAPhics.WorldCurtain.Edge);
				}
		} // End of EdgeLine
		
		public Color EdgeColor
		{
				get 
				{
					Color result = null;
					InterMAPhics.Color* b =  Module1.fth ((InterMAPhics.WorldCurtain*)getNativeObject ());
					// When there is no native colour the result is null; otherwise dgq reads the
					// colour as one packed ARGB value, which builds a new Color on each read.
					if (b != null)
					{
						result = new Color (Module1.dgq (b, InterMAPhics.Color.ColorFormat.ARGB)); 
					}
					return result;
				} // Color* fth()
		} // End of EdgeColor
		
		public ushort EdgeLineSize
		{
				get 
				{
					return (ushort)(Module1.ftj ((InterMAPhics.WorldCurtain*)getNativeObject ()));
				}
				set 
				{
					Module1.fti ((InterMAPhics.WorldCurtain*)getNativeObject (), value);
				}
		} // End of EdgeLineSize
		
		public bool RenderWithQuads
		{
				get 		 
				{
					
					return (bool)(Module1.ftl ((InterMAPhics.WorldCurtain*)getNativeObject ()));
					
				}
				set 
				{
					Module1.ftk ((InterMAPhics.WorldCurtain*)getNativeObject (), value);
				}
		} // End of RenderWithQuads

		
	
		public new unsafe InterMAPhics.WorldCurtain* getNativeObject ()
		{
			return (InterMAPhics.WorldCurtain*)base.getNativeObject();
		}
	}
}
