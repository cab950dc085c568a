/*
 * Connects a map set to a server by host string and port in two forms, which call different native
 * routines: ConnectRemoteMapSet and ReadRemoteMapSet. Both forms marshal the host to a temporary
 * ANSI buffer and free it after the call. Both then refresh tiled map references and convert the
 * native MappingErrorCode through MapSet.getReturnCode.
 */
using InterMAPhics;
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
	public class RemoteMapSet : MapSet
	{
		public unsafe AdvancedMappingReturnCode accessServerData(string ipAddress, int port)
		{
			sbyte* static_ipAddress = (sbyte*)Marshal.StringToHGlobalAnsi(ipAddress).ToPointer();
			InterMAPhics.MappingErrorCode status = Module1.ConnectRemoteMapSet(getNativeObject(), static_ipAddress, port);
			IntPtr ipAddress_ptr = new IntPtr(static_ipAddress);
			Marshal.FreeHGlobal(ipAddress_ptr);

			// References are refreshed even when the native status is an error, before the code is
			// converted.
			updateTiledMapReferences();
			AdvancedMappingReturnCode returnCode = MapSet.getReturnCode(status);
			GC.KeepAlive(this);
			return returnCode;
		}

		public unsafe AdvancedMappingReturnCode startAccessServerData(string ipAddress, int port)
		{
			sbyte* static_ipAddress = (sbyte*)Marshal.StringToHGlobalAnsi(ipAddress).ToPointer();
			InterMAPhics.MappingErrorCode status = Module1.ReadRemoteMapSet(getNativeObject(), static_ipAddress, port);
			IntPtr ipAddress_ptr = new IntPtr(static_ipAddress);
			Marshal.FreeHGlobal(ipAddress_ptr);

			updateTiledMapReferences();
			AdvancedMappingReturnCode returnCode = MapSet.getReturnCode(status);
			GC.KeepAlive(this);
			return returnCode;
		}

		public unsafe AdvancedMappingReturnCode getServerAccessStatus()
		{
			// The status is taken from the value DisposeRemoteMapSet returns for the native
			// object.
			AdvancedMappingReturnCode result = MapSet.getReturnCode(Module1.DisposeRemoteMapSet(getNativeObject()));
			GC.KeepAlive(this);
			return result;
		}

		public unsafe InterMAPhics.RemoteMapSet* getNativeObject()
		{
			return (InterMAPhics.RemoteMapSet*)base.getNativeObject();
		}
	}
}
