using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace InterMAPhics
{
    #region ScreenFloatDistance
    /// <summary>
    /// A structure designed to hold distance or size values in pixels
    /// but with a float precision.
    /// <seealso cref="ScreenDistance"/>
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [System.CLSCompliant(false)]
    [NativeCppClass()]
    public unsafe struct ScreenFloatDistance
    {
        #region Platform generated
        /// <summary>
        /// Opaque 4-byte storage that matches the native layout; it is never read from managed
        /// code.
        /// </summary>
        private int _storage;

        /// <summary>
        /// Resets the native value pointed to by A_0; the caller must pass a valid pointer.
        /// </summary>
        [SpecialName()]
        public static void Reset(ScreenFloatDistance* A_0)
        {
            Module1.fop(A_0);
        }
        #endregion
    }
    #endregion
}
