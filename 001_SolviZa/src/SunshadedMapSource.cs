/*
 * Wraps a native sunshaded map source as a TiledMapSource, reporting SunshadedMap as its type.
 * Exaggeration is read and written and ProductLevel is read, each with one native call on the
 * typed pointer followed by GC.KeepAlive.
 */
using System;

namespace SolviZa
{
    public class SunshadedMapSource : TiledMapSource
    {
        /// <summary>
        /// Passed as a double straight through to native code in both directions, with no range
        /// check on this side.
        /// </summary>
        public double Exaggeration
        {
            get
            {
                unsafe
                {
                    InterMAPhics.SunshadedMapSource* NativeObject = (InterMAPhics.SunshadedMapSource*)this.getNativeObject();
                    double pVal = InterMAPhics.NativeMethods.SunshadedMapSource_getExaggeration((InterMAPhics.SunshadedMapSource*)NativeObject);
                    GC.KeepAlive(this);
                    return pVal;
                }
            }
            set
            {
                unsafe
                {
                    InterMAPhics.SunshadedMapSource* NativeObject = (InterMAPhics.SunshadedMapSource*)this.getNativeObject();
                    InterMAPhics.NativeMethods.SunshadedMapSource_setExaggeration((InterMAPhics.SunshadedMapSource*)NativeObject, value);
                    GC.KeepAlive(this);
                }
            }
        }

        public string ProductLevel
        {
            get
            {
                unsafe
                {
                    InterMAPhics.SunshadedMapSource* NativeObject = (InterMAPhics.SunshadedMapSource*)this.getNativeObject();
                    // new string copies the native null-terminated bytes into a managed string.
                    string retString = new string(InterMAPhics.NativeMethods.SunshadedMapSource_getProductLevel((InterMAPhics.SunshadedMapSource*)NativeObject));
                    GC.KeepAlive(this);
                    return retString;

                }
            }
        }

        public override TiledMapSource.MapType TypeOfMap
        {
            get
            {
                return TiledMapSource.MapType.SunshadedMap;
            }
        }

        /// <summary>
        /// Internal, unlike the public typed accessors on the other map source wrappers, so only
        /// this assembly can reach the typed pointer.
        /// </summary>
        unsafe internal InterMAPhics.SunshadedMapSource* getNativeObject()
        {
            unsafe
            {
                return (InterMAPhics.SunshadedMapSource*)base.getNativeObject();
            }
        }
    };
}
