/*
 * Wraps a native 3-D model whose file name, scale, double-sided flag and material are read and
 * written through Module1 calls on the typed pointer. Two managed references are kept alongside:
 * the last material set and the last model data attached. The model data reference is what
 * getAttachedModelData returns, rather than anything read back from the native side.
 */
using System.Runtime.CompilerServices;

using System.Security;

namespace SolviZa
{
	public unsafe class WorldModel : WorldPrimitive3D
	{
		private WorldModelData m_data;
		private Material m_Material;
		//! Class Attributes
		public string FileName
		{
			get
			{
				InterMAPhics.WorldModel* b = (InterMAPhics.WorldModel*)getNativeObject ();
				sbyte* a = Module1.fyv (b);
				// Copies the null-terminated 8-bit characters returned by fyv into a new managed
				// string on every read.
				return new string (a);
			}
		}
		public double Scale
		{
				get 		 
				{	
					return (double)(Module1.fyz ((InterMAPhics.WorldModel*)getNativeObject ()));
				}
				set 
				{
					Module1.fyy ((InterMAPhics.WorldModel*)getNativeObject (), (double)value);
				}
		} // End of Scale
		
		public Material ModelMaterial
		{
			set
			{
				if (value != null)
				{
					// A null value is ignored; otherwise the wrapper is kept in m_Material before
					// fzb receives its native pointer.
					m_Material = value;
					unsafe 
					{
						Module1.fzb ((InterMAPhics.WorldModel*)getNativeObject (), (InterMAPhics.BaseMaterial*)m_Material.getNativeObject ());
					}
				}
			}
		} // -- End of ModelMaterial ----
		
		public bool DoubleSided
		{
				get 		
				{
					return (bool)(Module1.fzf ((InterMAPhics.WorldModel*)getNativeObject ()));
				}
				set 
				{
					Module1.fze ((InterMAPhics.WorldModel*)getNativeObject (), value);
				}
		} // End of DoubleSided

		
	
		//! Public member functions.
		public void attachModelData (WorldModelData newData)
		{
			// m_data is replaced even when newData is null, and in that case fzd receives a null
			// pointer.
			m_data = newData;
			InterMAPhics.WorldModelData* c = null;
			if (newData != null)
			{
				c = (InterMAPhics.WorldModelData*)newData.getNativeObject ();
			}
			Module1.fzd ((InterMAPhics.WorldModel*)getNativeObject (), c);
		} // End of attachModelData
		public WorldModelData getAttachedModelData ()
		{
			return m_data;
		} // End of getAttachedModelData
		
		public new unsafe InterMAPhics.WorldModel* getNativeObject ()
		{
			return (InterMAPhics.WorldModel*)base.getNativeObject();
		}
	}
}
