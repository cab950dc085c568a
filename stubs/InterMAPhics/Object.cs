// Stand-in for the native map engine's base object (InterMAPhics::Object): a plain block in
// unmanaged memory that keeps the peer references set on it. Nothing is rendered.
using System.Runtime.InteropServices;

namespace InterMAPhics
{
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Object
    {
        public enum PeerReference
        {
            PeerRefInternal = 0,
            Cpp = PeerRefInternal,
            POINTER = 2
        }

        private fixed long peers[3];

        /// <summary>A new zeroed object in unmanaged memory; freed by destroy.</summary>
        public static Object* create()
        {
            return (Object*)NativeMemory.AllocZeroed((nuint)sizeof(Object));
        }

        public static void destroy(Object* obj)
        {
            NativeMemory.Free(obj);
        }

        public static void* getPeerReference(Object* obj, PeerReference kind)
        {
            return (void*)obj->peers[(int)kind];
        }

        public static void setPeerReference(Object* obj, void* peer, PeerReference kind)
        {
            obj->peers[(int)kind] = (long)peer;
        }

        public void* getMapObject(PeerReference kind)
        {
            return (void*)peers[(int)kind];
        }
    }
}
