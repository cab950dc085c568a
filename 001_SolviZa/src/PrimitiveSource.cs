using System;

namespace SolviZa
{
	public class PrimitiveSource : CustomSource
	{
		/// <summary>
		/// If attaching the native object throws, the wrapper is disposed, the same as in
		/// CustomSource.
		/// </summary>
		internal unsafe PrimitiveSource(NorraRia.PrimitiveSource* source)
		{
			bool returnNormally = false;
			try
			{
				setNativeObject((NorraRia.Object*)source);
				returnNormally = true;
			}
			finally
			{
				if (!returnNormally)
				{
					base.Dispose(true);
				}
			}
		}

		internal new unsafe NorraRia.PrimitiveSource* getNativeObject()
		{
			return (NorraRia.PrimitiveSource*)((BaseObject)this).getNativeObject();
		}
	}
}
