/*
 * Drives a native ARCS map set through calls that all follow one pattern. Each marshals its string
 * argument to an ANSI buffer that is freed after use, calls the native routine and keeps the
 * wrapper alive. It then returns the native result unchanged as an int, a bool or a copied string.
 * The bool results are marshaled as single bytes.
 */
using InterMAPhics;
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
	public class NativeARCSMapSet : NativeMapSet
	{
		/// <summary>
		/// Returns the int from GetArcsMapIndex for the given directory as is; no range or error
		/// check is applied here.
		/// </summary>
		public unsafe int setChartDirectory(string directory)
		{
			sbyte* static_directory = (sbyte*)Marshal.StringToHGlobalAnsi(directory).ToPointer();
			int result = Module1.GetArcsMapIndex(getNativeObject(), static_directory);
			IntPtr directory_ptr = new IntPtr(static_directory);
			Marshal.FreeHGlobal(directory_ptr);

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// U1 marshals the bool result as a single byte for native callers.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool setPermitDirectory(string permitDir)
		{
			sbyte* static_permitDir = (sbyte*)Marshal.StringToHGlobalAnsi(permitDir).ToPointer();
			bool result = Module1.ContainsArcsMap(getNativeObject(), static_permitDir);
			IntPtr permitDir_ptr = new IntPtr(static_permitDir);
			Marshal.FreeHGlobal(permitDir_ptr);

			GC.KeepAlive(this);
			return result;
		}

		public unsafe string getPermitDirectory()
		{
			// Copies the native string from GetArcsMapName into a new managed string.
			string result = new String(Module1.GetArcsMapName(getNativeObject()));
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool setPIN(string PIN)
		{
			sbyte* static_PIN = (sbyte*)Marshal.StringToHGlobalAnsi(PIN).ToPointer();
			bool result = Module1.IsArcsMapOpen(getNativeObject(), static_PIN);
			IntPtr PIN_ptr = new IntPtr(static_PIN);
			Marshal.FreeHGlobal(PIN_ptr);

			GC.KeepAlive(this);
			return result;
		}

		public unsafe string getPIN()
		{
			// Returns a managed copy of the string from GetArcsCatalogPath, so later native
			// changes do not alter the returned value.
			string result = new String(Module1.GetArcsCatalogPath(getNativeObject()));
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool setManualPermit(string manualPermit)
		{
			sbyte* static_manualPermit = (sbyte*)Marshal.StringToHGlobalAnsi(manualPermit).ToPointer();
			bool result = Module1.ValidateArcsMap(getNativeObject(), static_manualPermit);
			IntPtr manualPermit_ptr = new IntPtr(static_manualPermit);
			Marshal.FreeHGlobal(manualPermit_ptr);

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Passes updateDir to GetArcsEntryCount and returns its int without checking it.
		/// </summary>
		public unsafe int beginUpdate(string updateDir)
		{
			sbyte* static_updateDir = (sbyte*)Marshal.StringToHGlobalAnsi(updateDir).ToPointer();
			int result = Module1.GetArcsEntryCount(getNativeObject(), static_updateDir);
			IntPtr updateDir_ptr = new IntPtr(static_updateDir);
			Marshal.FreeHGlobal(updateDir_ptr);

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Forwards one chart name to GetArcsStatus and returns the native int as is.
		/// </summary>
		public unsafe int installUpdate(string chartName)
		{
			sbyte* static_chartName = (sbyte*)Marshal.StringToHGlobalAnsi(chartName).ToPointer();
			int result = Module1.GetArcsStatus(getNativeObject(), static_chartName);
			IntPtr chartName_ptr = new IntPtr(static_chartName);
			Marshal.FreeHGlobal(chartName_ptr);

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Takes no argument and calls DisposeArcsMapSet on the native object; the managed wrapper
		/// itself is not disposed here.
		/// </summary>
		public unsafe void endUpdate()
		{
			Module1.DisposeArcsMapSet(getNativeObject());
			GC.KeepAlive(this);
		}

		public unsafe InterMAPhics.NativeARCSMapSet* getNativeObject()
		{
			return (InterMAPhics.NativeARCSMapSet*)base.getNativeObject();
		}
	}
}
