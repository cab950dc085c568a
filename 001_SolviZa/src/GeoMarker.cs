              using System.Runtime.CompilerServices; using System.Runtime.InteropServices; using System; using System.Collections.Generic; using System.Text;
using SolviZa;

namespace SolviZa
{
    /// <summary cref="IVC.CatGeoMarker">	
    /// Represents a InterMAPhics Category Object #IVC.GEO_MARKER.
    /// </summary>
    public partial class GeoMarker : GeoPrimitive
    {
        /// <summary>
        /// A marker at the given position; the position is kept on the native object.
        /// </summary>
        public unsafe GeoMarker(GeoPoint position)
        {
            setNativeObject(InterMAPhics.Native.Create());
            InterMAPhics.Native.Set(getNativeObject(), "Position", new double[] { position.Latitude.Radians, position.Longitude.Radians });
        }

        /// <summary>
        /// Holds the last symbol set or fetched, so the managed wrapper stays reachable for as long
        /// as this marker holds it.
        /// </summary>
        private Symbol _symbol;
        /// <summary cref="IVC::CatGeoMarker::setMarkerSymbol()">	
        /// Sets the custom symbol rendered at each point.
        /// </summary>
        /// <param name="symbol">Custom symbol rendered at each point.</param>
        /// <remarks>This method only applies if the geomarker is a custom symbol.
        /// The method is not applicable to GeoMarkers configured for One to Many 
        /// or Time repeat markers. The method has no effect in these conditions.
        /// <p>It is up to the creator to delete any resources allocated to
        /// the "symbol" object. The new object does not control the lifetimes
        /// of the base pointers (color, image)
        /// assigned via the "symbol" object.</p></remarks>
        //marker
        //symbol parameter
        public unsafe Symbol MarkerSymbol
        {
            set
            {
                // A null value is ignored: the native symbol is left as it was and the cached
                // field is not cleared.
                if (value != null)
                {
                    _symbol = value;
                    InterMAPhics.GeoMarker.geomarkerSetSymbol(getNativeObject(), value.getNativeObject());
                }
                // Keeps this wrapper alive until the native call has returned, so a finalizer
                // cannot release the native object while the engine still uses its pointer.
                GC.KeepAlive(this);
            }
            /// <summary cref="IVC::CatGeoMarker::getMarkerSymbol()">	
            /// Gets the custom symbol rendered at each point.
            /// </summary>
            /// <remarks>This method only applies if the geomarker is a custom symbol.
            /// The method is not applicable to GeoMarkers configured for One to Many 
            /// or Time repeat markers. The method has no effect in these conditions.</remarks>
            /// <returns>Returns the custom symbol rendered at each point.</returns>

            get
            {
                // The cache is refreshed from the native side on every read, so a symbol set
                // directly on the native object is still seen here.
                InterMAPhics.Symbol* nativeSymbol = InterMAPhics.GeoMarker.geomarkerGetSymbol(getNativeObject());
                if (nativeSymbol != null)
                {
                    // Builds the managed wrapper through Symbol.getSymbol rather than reusing the
                    // cached instance, so the returned object may differ from the one passed to
                    // the setter.
                    _symbol = Symbol.getSymbol(nativeSymbol);
                }
                else
                {
                    // A null native symbol also clears the cache, so a later read never returns a
                    // stale symbol.
                    _symbol = null;
                }
                return _symbol;
            }
        }

        /// <summary cref="IVC::CatGeoMarker::setMarkerSize()">	
        /// Sets the scale applied to all markers when rendering.
        /// </summary>
        /// <param name="symbolSize">The scale factor.<p>The default 
        /// setting of 100% is the natural size of the image.<br/>
        /// Setting the symbol size to 0% is not valid.</p></param>
        /// <remarks>The overall size of each marker is based upon the size of the image 
        /// and the ratio of the size to the total pixel coverage of the image 
        /// (adjusted by the symbol size).
        /// <p>This method only applies if the geomarker is a custom symbol.
        /// The method is not applicable to GeoMarkers configured for One to Many 
        /// or Time repeat markers.</p><p></p><p>If the value requested is less than zero 
        /// it is equivered to zero 0% or 1%.</p></remarks>
        public unsafe UInt32 SymbolSize
        {
            get
            {
                // The native result is cast to int so that -1 can be detected; a raw value above
                // int.MaxValue would become negative here.
                int nativeValue = (int)InterMAPhics.GeoMarker.geomarkerGetSymbolSize(getNativeObject());
                // A native -1 is reported to callers as 0, so 0 from this getter can mean either
                // "no size" or "failed".
                if (nativeValue == -1)
                {
                    GC.KeepAlive(this);
                    return 0;
                }
                else
                {
                    // This branch returns without GC.KeepAlive, unlike the -1 branch.
                    return (uint)nativeValue;
                }
            }
            /// <summary cref="IVC::CatGeoMarker::getMarkerSize()">	
            /// Gets the scale applied to all markers when rendering.
            /// </summary>
            /// <remarks>This method only applies if the geombitmap is a custom symbol.
            /// The method is not applicable to GeoMarkers configured for One to Many 
            /// or Time repeat markers.</remarks>
            /// <returns>Returns markerSize.<p></p><p>The scale factor.
            /// <br/>The default 
            /// setting of 100% is the natural size of the image.</p></returns>
            set
            {
                // The value is passed through unchecked; the remarks call 0% invalid, so any range
                // handling happens in the native engine.
                InterMAPhics.GeoMarker.geomarkerSetSymbolSize(getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// Hides the base accessor and only reinterprets the same pointer as a GeoMarker; no type
        /// check is made.
        /// </summary>
        public unsafe InterMAPhics.GeoMarker* getNativeObject()
        {
            return (InterMAPhics.GeoMarker*)(base.getNativeObject());
        }
    };
}
