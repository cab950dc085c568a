              using System.Runtime.CompilerServices; using System.Runtime.InteropServices; using System; using System.Collections.Generic; using System.Text;
using SolviZa;

namespace SolviZa
{
    /// <summary cref="IVC.CatGeoMarker3D">	
    /// Represents a InterMAPhics Category Object #IVC.GEO_MARKER_3D.
    /// </summary>
    public class GeoMarker3D : GeoPrimitive3D
    {

        /// <summary>
        /// Holds the managed symbol so it stays reachable while the 3D marker uses its native
        /// object.
        /// </summary>
        private Symbol _symbol;


        /// <summary cref="IVC::CatGeoMarker3D::setMarkerSymbol()">	
        /// Sets the custom symbol used when rendering.
        /// </summary>
        /// <param name="markerSymbol">Custom symbol rendered at the point.</param>
        /// <remarks>This method only applies if the geomarker is a custom symbol.<br />
        /// The method is not applicable to GeoMarkers configured for One to Many <br />
        /// or Time repeat markers. The method has no effect in these conditions. <br />
        /// </remarks>
        //marker
        //symbol parameter
        public unsafe Symbol MarkerSymbol
        {
            set
            {
                // A null value is ignored and the previous symbol is kept.
                if (value != null)
                {
                    _symbol=value;
                    // The 3D marker stores its symbol through the polygon symbol call.
                    InterMAPhics.GeoMarker3D.geomarker3dSetPolygonSymbol(getNativeObject(), value.getNativeObject());
                }
                GC.KeepAlive(this);
            }
        /// <summary cref="IVC::CatGeoMarker3D::getMarkerSymbol()">	
        /// Gets the custom symbol used when rendering.
        /// </summary>
        /// <remarks>This method only applies if the geomarker is a custom symbol.
        /// The method is not applicable to GeoMarkers configured for One to Many 
        /// or Time repeat markers. The method has no effect in these conditions.</remarks>
        //returns custom symbol rendered at each point. 

            get
            {
                // The cache is refreshed from the engine on each read; the getter does not call
                // GC.KeepAlive.
                InterMAPhics.Symbol* nativeSymbol = InterMAPhics.GeoMarker3D.geomarker3dGetPolygonSymbol(getNativeObject());
                if (nativeSymbol != null)
                {
                    _symbol = Symbol.getSymbol(nativeSymbol);
                }
                else
                {
                    _symbol = null;
                }
                return _symbol;
            }
        }
        
        /// <summary cref="IVC::CatGeoMarker3D::setMarkerSize()">	
        /// Sets the scale applied to the marker when rendering.
        /// </summary>
        /// <param name="markerSize">The scale factor.<p>
        /// The default  setting of 8  is the natural size of the image. Larger numbers increase the size of the marker.</p></param>
        public unsafe UInt32 SymbolSize
        {
            get
            {
               // Returned as stored; unlike the 2D marker, no -1 mapping is applied.
               UInt32 retVal= InterMAPhics.GeoMarker3D.geomarker3dGetPolygonSymbolSize(getNativeObject());
                GC.KeepAlive(this);
                return retVal;
            }
            /// <summary cref="IVC::CatGeoMarker3D::getMarkerSize()">	
            /// Gets the scale applied to the marker when rendering.
            /// </summary>
            set
            {
                // The documented natural size is 8; larger values enlarge the marker, and no range
                // check is made here.
                InterMAPhics.GeoMarker3D.geomarker3dSetPolygonSymbolSize(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }
        /// <summary cref="IVC::CatGeoMarker3D::setTerrainRelative()">	
        /// Turns the setting that terrain altitude is added to point altitude when markers are rendered on or off.
        /// </summary>
        /// <param name="value">if set to true to consider terrain.</param>
        public unsafe bool TerrainRelative
        {
            /// <summary cref="IVC::CatGeoMarker3D::getTerrainRelative()">	
            /// Determines if terrain altitude is added to point altitude when markers are rendered.
            /// </summary>
            /// <returns>Returns true if terrain considered.</returns>
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                bool retVal = InterMAPhics.GeoMarker3D.geomarker3dGetTerrainRelative(getNativeObject());
                GC.KeepAlive(this);
                return retVal;
            }
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                // When true, terrain altitude is added to each point's altitude when rendering.
                InterMAPhics.GeoMarker3D.geomarker3dSetTerrainRelative(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe InterMAPhics.GeoMarker3D* getNativeObject()
        {
            return (InterMAPhics.GeoMarker3D*)base.getNativeObject();
        }


    }
}
