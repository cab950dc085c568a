/*
 * Wraps a native file source and exposes its file name as a string property, marshalling the name
 * into and out of native strings.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SolviZa
{
	public class FileSource : MapSource
	{
        /// Return Type: char*
        public unsafe string FileName
        {
            set
            {
                unsafe
                {
                    // The name is copied into an ANSI buffer on the unmanaged heap, passed to
                    // setFilename and freed right after that call returns.
                    sbyte* _param0 = (sbyte*)Marshal.StringToHGlobalAnsi(value);
		            this.getNativeObject()->setFilename(_param0);
		            IntPtr nativePtr0 =(System.IntPtr)_param0;
		            Marshal.FreeHGlobal(nativePtr0);
		            GC.KeepAlive(this);
                }
            }
            get
            {
                string retVal = new string(this.getNativeObject()->getFilename());
                GC.KeepAlive(this);
                return retVal;
            }
        }

        new public unsafe InterMAPhics.FileSource* getNativeObject()
        {
            return (InterMAPhics.FileSource*)((BaseObject)this).getNativeObject();
        }
	}
}
