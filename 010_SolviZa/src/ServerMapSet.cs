/*
 * Lets a map set act as a server. startListeningForClients passes the port to the native start
 * call and returns its one-byte bool result, and stopListeningForClients calls the native stop
 * routine and returns nothing.
 */
using InterMAPhics;
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
	public class ServerMapSet : MapSet
	{
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool startListeningForClients(int port)
		{
			bool result = Module1.StartServerMapSet(getNativeObject(), port);
			GC.KeepAlive(this);
			return result;
		}

		public unsafe void stopListeningForClients()
		{
			Module1.StopServerMapSet(getNativeObject());
			GC.KeepAlive(this);
		}

		public unsafe InterMAPhics.ServerMapSet* getNativeObject()
		{
			return (InterMAPhics.ServerMapSet*)base.getNativeObject();
		}
	}
}
