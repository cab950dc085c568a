/*
 * Wraps a native web terrain layer: it reads the layer title from native code and adds map sources
 * to the layer by their native pointers.
 */
using System;

namespace SolviZa
{
	public class WebTerrainLayer : Container
	{
		internal unsafe WebTerrainLayer(InterMAPhics.WebTerrainLayer* source)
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

		public unsafe string getTitle()
		{
			sbyte* title = InterMAPhics.WebTerrainLayer.getTitle((InterMAPhics.WebTerrainLayer*)
			                                                     this.getNativeObject());

			// A null native title yields null; otherwise the zero-terminated native bytes are
			// copied into a new managed string.
			if (title != null)
			{
				GC.KeepAlive(this);
				return new string(title);
			}
			else
			{
				return null;
			}
		}

		public unsafe void AddMapSource(MapSource map)
		{
			InterMAPhics.MapSource* mapJNI = map.getNativeObject();
			InterMAPhics.WebTerrainLayer.add((InterMAPhics.WebTerrainLayer*)
			                                 this.getNativeObject(), mapJNI);
		}

		internal unsafe InterMAPhics.WebTerrainLayer* getNativeObject()
		{
			return (InterMAPhics.WebTerrainLayer*)base.getNativeObject();
		}
	}
}
