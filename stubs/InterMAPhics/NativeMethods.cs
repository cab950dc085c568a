// Stand-in for the native map engine's flat helper functions (NativeMethods): plain C# versions.
using System.Runtime.InteropServices;

namespace InterMAPhics
{
    public static unsafe partial class NativeMethods
    {
        /// <summary>Rounds half away from zero, as C's round does.</summary>
        public static double round(double value)
        {
            return System.Math.Round(value, System.MidpointRounding.AwayFromZero);
        }

        public static void* mphAllocateMemory(ulong size)
        {
            return NativeMemory.Alloc((nuint)size);
        }

        public static void mphDeleteMemory(void* memory)
        {
            NativeMemory.Free(memory);
        }
    }
}
