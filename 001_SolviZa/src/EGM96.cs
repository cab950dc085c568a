/*
 * Wraps a native EGM96 geoid model by handing its pointer, cast to the general geoid type, to the
 * GeoidModel base, which attaches it; getNativeObject casts the stored pointer back.
 */
using System.Runtime.InteropServices;

namespace SolviZa
{
    public class EGM96 : GeoidModel
    {
        internal unsafe EGM96(InterMAPhics.EGM96* nativeEGM96)
            : base((InterMAPhics.GeoidModel*)nativeEGM96)
        {
        }

        internal EGM96 Assign(EGM96 source)
        {
            return this;
        }

        public unsafe InterMAPhics.EGM96* getNativeObject()
        {
            return (InterMAPhics.EGM96*)base.getNativeObject();
        }

        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches end in base disposal; the explicit path runs it from a finally block.
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
