/*
 * Wraps a native WMTS layer that collects map layers, map presentations and maps. Each add takes
 * the child's native pointer, records the child in the managed container, then attaches it
 * natively with WMTSLayer_add.
 */
namespace SolviZa
{
	public class WMTSLayer : Container
	{
		protected WMTSLayer()
		{
		}

		/// <summary>
		/// Adopts an existing native pointer and disposes the base if storing it throws.
		/// </summary>
		internal unsafe WMTSLayer(InterMAPhics.WMTSLayer* source)
		{
			bool _flag_Created = false;
			try
			{
				this.setNativeObject((InterMAPhics.Object*)source);
				_flag_Created = true;
			}
			finally
			{
				if (!_flag_Created)
				{
					base.Dispose(true);
				}
			}
		}


		public unsafe string getTitle()
		{
			// A null native title gives null; otherwise the characters are copied into a new
			// managed string.
			sbyte* __r = InterMAPhics.NativeMethods.WMTSLayer_getTitle(getNativeObject());
			if (__r != null)
			{
				System.GC.KeepAlive(this);
				return new string(__r);
			}
			return null;
		}


		public unsafe void add(SolviZa.MapLayer layer)
		{
			InterMAPhics.MapLayer* tmp0 = layer.getNativeObject();
			base.addDisplayObject(layer);
			InterMAPhics.NativeMethods.WMTSLayer_add(getNativeObject(), tmp0);
		}


		public unsafe void add(SolviZa.MapPresentation mapPresentation)
		{
			InterMAPhics.MapPresentation* tmp0 = mapPresentation.getNativeObject();
			base.addDisplayObject(mapPresentation);
			InterMAPhics.NativeMethods.WMTSLayer_add(getNativeObject(), tmp0);
		}


		public unsafe void add(SolviZa.Map map)
		{
			InterMAPhics.Map* tmp0 = map.getNativeObject();
			base.addDisplayObject(map);
			InterMAPhics.NativeMethods.WMTSLayer_add(getNativeObject(), tmp0);
		}


		internal new unsafe InterMAPhics.WMTSLayer* getNativeObject()
		{
			return (InterMAPhics.WMTSLayer*)((SolviZa.BaseObject)this).getNativeObject();
		}
	}
}
