/*
 * Wraps a native CIB map source as a subtype of RPFMapSource, built by an internal constructor
 * from an existing native pointer. DataSetName and CIBProductLevel each make one native call on
 * the typed pointer, convert the result and use GC.KeepAlive to keep the wrapper reachable until
 * the call returns.
 */
using System;

namespace SolviZa
{
    public class CIBMapSource:RPFMapSource
    {
        /// <summary>
        /// If setNativeObject throws, attached stays false and the finally block calls
        /// Dispose(true) before the exception leaves the constructor.
        /// </summary>
        internal unsafe CIBMapSource(InterMAPhics.CIBMapSource* nativeMapSource)
        {
            bool attached = false;
            try
            {
                unsafe
                {
                    this.setNativeObject((InterMAPhics.Object*)nativeMapSource);
                    attached = true;
                }
            }
            finally
            {
                if (!attached)
                {
                    Dispose(true);
                }
            }
        }

        public override TiledMapSource.MapType TypeOfMap
        {
            get
            {
                return TiledMapSource.MapType.CIBMap;
            }
        }

        public string DataSetName
        {
            get
            {
                unsafe 
                {
                    InterMAPhics.CIBMapSource* NativeObject = (InterMAPhics.CIBMapSource*)this.getNativeObject();
                    string retValue = new string(InterMAPhics.NativeMethods.CIBMapSource_getDataSetName((InterMAPhics.CIBMapSource*)NativeObject));
                    GC.KeepAlive(this);
                    return retValue;
                }
            }
        }

        public uint CIBProductLevel
        {
            get
            {
                unsafe 
                {
                    InterMAPhics.CIBMapSource* NativeObject = (InterMAPhics.CIBMapSource*)this.getNativeObject();
                    // The level arrives as an unsigned native value and is returned unchanged.
                    uint level = InterMAPhics.NativeMethods.CIBMapSource_getProductLevel((InterMAPhics.CIBMapSource*)NativeObject);
                    GC.KeepAlive(this);
                    return level;
                }
            }
        }

        public unsafe InterMAPhics.CIBMapSource* getNativeObject()
        {
            unsafe
            {
                // Goes through the TiledMapSource accessor rather than the RPFMapSource one, then
                // reinterprets the pointer as CIB-typed.
                return (InterMAPhics.CIBMapSource*)((TiledMapSource)this).getNativeObject();
            }
        }
    };
}
