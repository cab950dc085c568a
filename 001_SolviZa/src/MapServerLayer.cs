/*
 * Wraps an existing native MapServerLayer pointer. If storing the pointer throws, the finally
 * block disposes the half-built wrapper before the exception propagates.
 */
namespace SolviZa
{
	public class MapServerLayer : WMTSLayer
	{
		internal unsafe MapServerLayer(InterMAPhics.MapServerLayer* source)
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


		internal new unsafe InterMAPhics.MapServerLayer* getNativeObject()
		{
			return (InterMAPhics.MapServerLayer*)((SolviZa.DisplayObject)this).getNativeObject();
		}
	}
}
