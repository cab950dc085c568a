/*
 * Wraps a native NITF source. load copies a file name into unmanaged ANSI memory for the native
 * loader, and FileName reads the native name back as a managed string. A false load result becomes
 * an NITFException with the file-open code.
 */
using System;

namespace SolviZa
{
    public class NITFSource : BaseObject
    {
        public NITFSource()
        {
            try
            {
                createNativeObject();
            }
            catch
            {
                this.Dispose(true);
                throw;
            }
        }

        public void load(string fileName) 
        {
            unsafe
            {
                sbyte* sname = (sbyte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(fileName).ToPointer();
                bool retval = NativeMethods.cli_NITFSource_Load(getNativeObject(), sname);
               
                // The unmanaged copy is freed before the result is checked, so the buffer is
                // released on both the success path and the failure path.
                System.Runtime.InteropServices.Marshal.FreeHGlobal(new IntPtr((sbyte*)sname));

                if (!retval)
                {
                    NITFException noo = new NITFException();
                    noo.ErrorValue = NITFException.Error.eNITFErrorTypeFileOpen;
                    throw noo;
                }
            }
            GC.KeepAlive(this);
        }

        public string FileName
        {
            get
            {
                unsafe
                {
                    // The native char pointer is read as a null-terminated string in the
                    // platform's default ANSI encoding.
                    string retval = new string(NativeMethods.cli_NITFSource_GetFileName(getNativeObject()));
                    GC.KeepAlive(this);
                    return retval;
                }
            }
        }

        unsafe public InterMAPhics.NITFSource* getNativeObject()
        {
            return (InterMAPhics.NITFSource*)base.getNativeObject();
        }

    };
}
