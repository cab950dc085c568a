/*
 * Base wrapper for native map sets that adds path access, loading of native maps and default
 * symbol style settings on top of MapSet. Loading comes in two forms. accessNativeMaps returns a
 * bool, while startAccessNativeMaps returns an AdvancedMappingReturnCode, and
 * getAccessNativeMapsStatus reads a status as the same code type. Both loading methods refresh
 * tiled map references after the native call whatever its result, and they are virtual so
 * subclasses can override them.
 */
using InterMAPhics;
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
	public class NativeMapSet : MapSet
	{
		public string NativeDatabasePath
		{
			get
			{
				unsafe
				{
					string result = new String(Module1.GetNativeMapSourcePath(getNativeObject()));
					GC.KeepAlive(this);
					return result;
				}
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual unsafe bool accessNativeMaps(string nativePath)
		{
			sbyte* static_nativePath = (sbyte*)Marshal.StringToHGlobalAnsi(nativePath).ToPointer();
			bool result = Module1.ReadNativeMapSetEntry(getNativeObject(), static_nativePath);
			IntPtr nativePath_ptr = new IntPtr(static_nativePath);
			Marshal.FreeHGlobal(nativePath_ptr);

			// Tiled map references are refreshed whatever the native result, before the bool is
			// returned.
			updateTiledMapReferences();
			return result;
		}

		public virtual unsafe AdvancedMappingReturnCode startAccessNativeMaps(string nativePath)
		{
			sbyte* static_nativePath = (sbyte*)Marshal.StringToHGlobalAnsi(nativePath).ToPointer();
			InterMAPhics.MappingErrorCode status = Module1.GetNativeMapError(getNativeObject(), static_nativePath);
			IntPtr nativePath_ptr = new IntPtr(static_nativePath);
			Marshal.FreeHGlobal(nativePath_ptr);

			updateTiledMapReferences();
			// The native MappingErrorCode is converted through MapSet.getReturnCode, the same
			// conversion the remote map set wrapper uses.
			AdvancedMappingReturnCode returnCode = MapSet.getReturnCode(status);
			GC.KeepAlive(this);
			return returnCode;
		}

		public virtual unsafe AdvancedMappingReturnCode getAccessNativeMapsStatus()
		{
			AdvancedMappingReturnCode result = MapSet.getReturnCode(Module1.GetNativeMapStatus(getNativeObject()));
			GC.KeepAlive(this);
			return result;
		}

		public unsafe void setDefaultSymbolStyleEnabled([MarshalAs(UnmanagedType.U1)] bool enable)
		{
			// The bool reaches SetNativeMapSetFlag marshaled as a single byte.
			Module1.SetNativeMapSetFlag(getNativeObject(), enable);
			GC.KeepAlive(this);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool isDefaultSymbolStyleEnabled()
		{
			bool result = Module1.IsNativeMapSetValid(getNativeObject());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe string getPathOfDefaultSymbolStyles()
		{
			string result = new String(Module1.GetNativeMapSetName(getNativeObject()));
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool setPathOfDefaultSymbolStyles(string path)
		{
			sbyte* static_path = (sbyte*)Marshal.StringToHGlobalAnsi(path).ToPointer();
			// Returns the native bool from HasNativeMapSetEntry for the given path.
			bool result = Module1.HasNativeMapSetEntry(getNativeObject(), static_path);
			IntPtr path_ptr = new IntPtr(static_path);
			Marshal.FreeHGlobal(path_ptr);

			GC.KeepAlive(this);
			return result;
		}

		public unsafe InterMAPhics.NativeMapSet* getNativeObject()
		{
			return (InterMAPhics.NativeMapSet*)base.getNativeObject();
		}
	}
}
