using System;
using InterMAPhics;
using System.Runtime.InteropServices;


namespace SolviZa
{
    /** <a href="http://localhost:1313/LookAtSolviZa/doc/html/IVC_Geometry_API.html#Heat_Map">IVC Heat Map Geometry</A>
    * \ingroup CLI_Geometry
    */
    public class GeoHeatMap : GeoPrimitive
    {
        public unsafe  void setIntensityMultiplier(float multiplier)
        {
          // Unlike the other calls, this one has no GC.KeepAlive after it, so the wrapper can
          // become unreachable during the native call.
          Interop.GeoHeatMap_setIntensityMultiplier((InterMAPhics.GeoHeatMap *)getNativeObject(), multiplier);
        }
        public unsafe float getIntensityMultiplier()
        {
            float ret = Interop.GeoHeatMap_getIntensityMultiplier((InterMAPhics.GeoHeatMap *)getNativeObject());
            GC.KeepAlive(this);
            return ret;
        }
        //! Queries whether the search distance value is interpreted as screen or world distance
        //! \Also see: setSearchDistanceFactor
        //! \return True means the distance is relative to the screen in pixels, false world (Meters).
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe Boolean isScreenSearchDistance()
        {
            // True means the search distance is in screen pixels; false means it is in world
            // meters.
            Boolean ret = Interop.GeoHeatMap_isScreenSearchDistance((InterMAPhics.GeoHeatMap *)getNativeObject());
            GC.KeepAlive(this);
            return ret;
        }
        /// <summary>
        /// Internal, so outside callers use the base accessor.
        /// </summary>
        internal unsafe new InterMAPhics.GeoHeatMap *getNativeObject()
        {
            return (InterMAPhics.GeoHeatMap *)base.getNativeObject();
        }
    }

} // namespace SolviZa
