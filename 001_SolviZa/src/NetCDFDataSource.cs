/*
 * Wraps a native data source pointer held by the base object. The internal constructor adopts the
 * pointer, and callers reach native methods through the typed getNativeObject cast.
 */
using System;
using System.Runtime.CompilerServices;

namespace SolviZa
{
	public partial class NetCDFDataSource : BaseObject
	{
		internal unsafe NetCDFDataSource(InterMAPhics.NetCDFDataSource* nativeMapSource)
		{
			// If setNativeObject throws, ok stays false, so the finally block disposes the base
			// before the exception propagates.
			bool ok = false;
			try
			{
				setNativeObject((InterMAPhics.Object*)nativeMapSource);
				ok = true;
			}
			finally
			{
				if (!ok)
					base.Dispose(true);
			}
		}

		public void closeInternalFile()
		{
			unsafe
			{
				getNativeObject()->CloseinternalFile();
			}
			GC.KeepAlive(this);
		}

		public unsafe InterMAPhics.NetCDFDataSource* getNativeObject()
        {
			return (InterMAPhics.NetCDFDataSource*)base.getNativeObject();
		}
	}
}
