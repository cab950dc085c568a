/*
 * Wraps an existing native primitive source pointer as a custom source, disposing itself if
 * adopting the pointer throws.
 */
using System;

namespace SolviZa
{
	public class PrimitiveSource : CustomSource
	{
		internal unsafe PrimitiveSource(InterMAPhics.PrimitiveSource* source)
		{
			bool returnNormally = false;
			try
			{
				setNativeObject((InterMAPhics.Object*)source);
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

		/// <summary>
		/// Casts through BaseObject so the call does not recurse into this method.
		/// </summary>
		internal new unsafe InterMAPhics.PrimitiveSource* getNativeObject()
		{
			return (InterMAPhics.PrimitiveSource*)((BaseObject)this).getNativeObject();
		}
	}
}
