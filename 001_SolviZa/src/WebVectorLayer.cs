/*
 * Wraps a native web vector layer: getTitle copies its native title into a managed string, and
 * three Add methods attach a map layer, a map presentation or a map by passing that object's
 * native pointer to an overloaded native add.
 */
using System;

namespace SolviZa
{
	public class WebVectorLayer : Container
	{
		internal unsafe WebVectorLayer(InterMAPhics.WebVectorLayer* source)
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
			sbyte* title =
				InterMAPhics.WebVectorLayer.getTitle((InterMAPhics.WebVectorLayer*)
				                                     this.getNativeObject());

			// A null native title yields null; otherwise the zero-terminated bytes are copied into
			// a new string before returning.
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

		public unsafe void AddMapLayer(MapLayer layer)
		{
			InterMAPhics.MapLayer* layerJNI = layer.getNativeObject();
			// Each Add method selects the native add overload by the pointer type it passes.
			InterMAPhics.WebVectorLayer.add((InterMAPhics.WebVectorLayer*)
			                                this.getNativeObject(), layerJNI);
		}

		public unsafe void AddMapPresentation(MapPresentation mapPresentation)
		{
			InterMAPhics.MapPresentation* mapPresentationJNI = mapPresentation.getNativeObject();
			InterMAPhics.WebVectorLayer.add((InterMAPhics.WebVectorLayer*)
			                                this.getNativeObject(), mapPresentationJNI);
		}

		public unsafe void AddMap(Map map)
		{
			InterMAPhics.Map* mapJNI = map.getNativeObject();
			InterMAPhics.WebVectorLayer.add((InterMAPhics.WebVectorLayer*)
			                                this.getNativeObject(), mapJNI);
		}

		internal unsafe InterMAPhics.WebVectorLayer* getNativeObject()
		{
			return (InterMAPhics.WebVectorLayer*)base.getNativeObject();
		}
	}
}
