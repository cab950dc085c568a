// Stand-in for the native map engine's adapters that call back into managed code: the OpenGL
// context adapter and the trace event adapter keep the delegates they are built with. The stand-in
// has no OpenGL context and records no trace events, so it never calls them.
using System;
using InterMAPhics;

public unsafe struct OpenGLAdapterCLIInterface
{
    public InterMAPhics.Object _base;
}

public unsafe struct TraceEventAdapter
{
    public InterMAPhics.Object _base;
}

public static unsafe partial class CppMethods
{
    public static OpenGLAdapterCLIInterface* constructOpenGLAdapterCLIInterface(OpenGLAdapterCLIInterface* block, Delegate makeCurrent, Delegate doneCurrent)
    {
        Native.Init(block);
        Native.Set(block, "MakeCurrent", makeCurrent);
        Native.Set(block, "DoneCurrent", doneCurrent);
        return block;
    }

    public static void delete(void* block, ulong size)
    {
        Native.Free(block);
    }
}

namespace InterMAPhics
{
    public static unsafe partial class Interop
    {
        public static TraceEventAdapter* TraceEventAdapter_TraceEventAdapter(TraceEventAdapter* block, Delegate onEvent, Delegate onCounter)
        {
            Native.Init(block);
            Native.Set(block, "OnEvent", onEvent);
            Native.Set(block, "OnCounter", onCounter);
            return block;
        }

        public static void delete(void* block, int size)
        {
            Native.Free(block);
        }
    }
}
