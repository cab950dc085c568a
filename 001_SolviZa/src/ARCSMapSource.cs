/*
 * Wraps a native ARCS map source as a TiledMapSource, reporting ARCSMap as its type and reading
 * the chart name through one native call.
 */
using System;
namespace SolviZa
{
    public class ARCSMapSource : TiledMapSource
    {


        public override TiledMapSource.MapType TypeOfMap
        {
            get
            {
                return TiledMapSource.MapType.ARCSMap;
            }
        }

        #region PublicMethods
        public string getChartName()
        {
            unsafe
            {
                InterMAPhics.ARCSMapSource* NativeObject = (InterMAPhics.ARCSMapSource*)this.getNativeObject();
                sbyte* sRetVal = InterMAPhics.NativeMethods.ARCSMapSource_getChartName((InterMAPhics.ARCSMapSource*)NativeObject);
                // A null chart name from native code becomes an empty string, so callers never get
                // a null reference here.
                if (sRetVal != null)
                {
                    GC.KeepAlive(this);
                    return new string(sRetVal);
                }

                return "";
            }
        }
        #endregion

        public unsafe InterMAPhics.ARCSMapSource* getNativeObject()
        {
            unsafe
            {
                return (InterMAPhics.ARCSMapSource*)base.getNativeObject();
            }
        }
    };
}
