/*
 * Exposes three write-only string properties on a native AML map set. Each setter marshals the
 * value to a temporary ANSI buffer and passes it to a different native routine: OpenAmlMapSet,
 * LoadAmlMapSet or SaveAmlMapSet. It then frees the buffer and keeps the wrapper alive until the
 * call has returned. None of the values can be read back through these properties.
 */
using InterMAPhics;
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
	public class NativeAMLMapSet : NativeMapSet
	{
		public string LatitudeString
		{
			set
			{
				unsafe
				{
					// The buffer is freed right after OpenAmlMapSet returns, so the native side
					// must copy anything it needs from the pointer during the call.
					sbyte* static_value = (sbyte*)Marshal.StringToHGlobalAnsi(value).ToPointer();
					Module1.OpenAmlMapSet(getNativeObject(), static_value);
					IntPtr value_ptr = new IntPtr(static_value);
					Marshal.FreeHGlobal(value_ptr);
					GC.KeepAlive(this);
				}
			}
		}

		public string LongitudeString
		{
			set
			{
				unsafe
				{
					sbyte* static_value = (sbyte*)Marshal.StringToHGlobalAnsi(value).ToPointer();
					Module1.LoadAmlMapSet(getNativeObject(), static_value);
					IntPtr value_ptr = new IntPtr(static_value);
					Marshal.FreeHGlobal(value_ptr);
					GC.KeepAlive(this);
				}
			}
		}

		public string FeatureName
		{
			set
			{
				unsafe
				{
					sbyte* static_value = (sbyte*)Marshal.StringToHGlobalAnsi(value).ToPointer();
					Module1.SaveAmlMapSet(getNativeObject(), static_value);
					IntPtr value_ptr = new IntPtr(static_value);
					Marshal.FreeHGlobal(value_ptr);
					GC.KeepAlive(this);
				}
			}
		}

		public unsafe InterMAPhics.NativeAMLMapSet* getNativeObject()
		{
			return (InterMAPhics.NativeAMLMapSet*)base.getNativeObject();
		}
	}
}
