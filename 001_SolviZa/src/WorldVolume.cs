/*
 * Base for native solid shapes. Its material, wireframe, double-sided, edge-line, edge-colour and
 * edge-size properties forward to Module1 calls on the typed pointer, and only the material
 * wrapper is also held on the managed side. Being abstract, it is reached only through derived
 * shapes.
 */
using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	public unsafe abstract class WorldVolume : WorldPrimitive3D
	{
		public Material m_Material;
		public Material ShapeMaterial
		{
				set 
				{
					// Null is ignored; otherwise the wrapper is kept in m_Material, which keeps it
					// reachable for this volume's lifetime, before the native material is set.
					if (value != null)
					{
						m_Material = value;
						unsafe 
						{
							Module1.gev ((InterMAPhics.WorldVolume*)getNativeObject (), (InterMAPhics.BaseMaterial*)m_Material.getNativeObject ());
						}
					}
				}
		} // -- End of ShapeMaterial ----
		
		public bool Wireframe
		{
				get 		 
				{
					
					return (bool)(Module1.gey ((InterMAPhics.WorldVolume*)getNativeObject ()));
					
				}
				set 
				{
					Module1.gex ((InterMAPhics.WorldVolume*)getNativeObject (), value);
				}
		} // End of Wireframe
		
		public bool DoubleSidedMode
		{
				get 	
				{
					// Takes the typed pointer directly, since getNativeObject already returns
					// WorldVolume*.
					return (bool)(Module1.gcg (getNativeObject ()));
				}
				set 
				{
					Module1.gcf (getNativeObject (), value);
				}
		} // End of DoubleSidedMode
		
		public bool EdgeLine
		{
				get 
				{
					return (bool)(Module1.gfc ((InterMAPhics.WorldVolume*)getNativeObject ()));
				}
				set 
				{
					Module1.gfb ((InterMAPhics.WorldVolume*)getNativeObject (), value);
				}
		} // End of EdgeLine
		
		public Color EdgeColor
		{
				get 
				{
					Color result = null;
					// When there is no native colour the result is null; otherwise the ARGB value
					// read by dgq builds a new Color on each read.
					InterMAPhics.Color* b =  Module1.gfe ((InterMAPhics.WorldVolume*)getNativeObject ());
					if (b != null)
					{
						result = new Color (Module1.dgq (b, InterMAPhics.Color.ColorFormat.ARGB)); 
					}
					return result;
				} // Color* gfe()
		} // End of EdgeColor
		
		public ushort EdgeLineSize
		{
				get 
				{
					return (ushort)(Module1.gfg ((InterMAPhics.WorldVolume*)getNativeObject ()));
				}
				set 
				{
					Module1.gff ((InterMAPhics.WorldVolume*)getNativeObject (), value);
				}
		} // End of EdgeLineSize

		
	
		public new unsafe InterMAPhics.WorldVolume* getNativeObject ()
		{
			return (InterMAPhics.WorldVolume*)base.getNativeObject();
		}
	}
}
