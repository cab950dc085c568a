/*
 * Wraps a native ESRI shape map source behind managed properties. Each property fetches the typed
 * native pointer through getNativeObject and forwards to one InterMAPhics.Interop.ESRIMapSource
 * function. Plain numbers and flags pass through unchanged. Line style, fill and symbol pointers
 * are turned into managed wrappers and cached in private fields. Shape and unit codes are
 * translated between native and nested managed enums. Strings going in are copied to unmanaged
 * ANSI buffers that are freed right after the call, and most members call GC.KeepAlive after the
 * native call so the wrapper stays reachable while its pointer is in use.
 */
using System;
using System.Collections.Generic;

namespace SolviZa
{
    /// <summary>
    /// Provides ESRI Shape map source implementation
    /// </summary>
    public unsafe class ESRIMapSource : TiledMapSource
    {
        /// <summary>
        /// Supported ESRI shape types, Only flat 2D geometry supported
        /// </summary>
        public enum ESRIShapeType
        {
            /// <summary>
            /// Values follow the numeric shape type codes of the shapefile format, so numbers such
            /// as 2, 4 or 6 have no member. ESRIUnknown (32) lies outside that set. Casting any
            /// unlisted number to this enum gives an unnamed value rather than an error.
            /// </summary>
            ESRINullshape = 0,	//!< Null shape
            ESRIPoint = 1,	    //!< Point
            ESRIPolyline = 3,	//!< Polyline
            ESRIPolygon = 5,	//!< Polygon
            ESRIMultipoint = 8,//!< Multipoint
            ESRIPointZ = 11,	//!< x, y, z & measure
            ESRIPolylineZ = 13,//!< x, y, z & measure
            ESRIPolygonZ = 15,	//!< x, y, z & measure
            ESRIMultipointZ = 18,//!< x, y, z & measure
            ESRIPointM = 21,	//!< x, y & measure
            ESRIPolylineM = 23,//!< x, y & measure
            ESRIPolygonM = 25,	//!< x, y & measure
            ESRIMultipointM = 28,//!< x, y & measure
            ESRIMultipatch = 31,//!< x, y, z & measure
            ESRIUnknown = 32	//!< Unknow/unsupported feature
        };

        /// <summary>
        /// Supported unit type of ESRI shape feature
        /// </summary>
        public enum ESRIShapeUnitType
        {
            /// <summary>
            /// These numbers belong to the managed enum only; TypeOfUnit converts to and from
            /// InterMAPhics.ESRIShapeUnitType member by member, so the two enums need to agree on
            /// names, not on numbers.
            /// </summary>
            ESRINone = 0,
            ESRIMeter = 1,    // Meters
            ESRIKilometer = 2,    // Kilometers
            ESRIFoot = 3,     // Feet
        };
        /// <summary>
        /// Holds the list last returned by getAvailableAttributesList; each call replaces it rather
        /// than adding to it.
        /// </summary>
        private List<VectorAttribute> _attributesList;
        /// <summary>
        /// Mirrors the wrapper last returned by MapLineStyle, or null when the native source
        /// reported no line style.
        /// </summary>
        private LineStyle _lineStyle;
        /// <summary>
        /// Read-only and queried from native code on every access; _lineStyle is written here but
        /// never served in place of a fresh native query.
        /// </summary>
        public LineStyle MapLineStyle
        {
            get
            {
                unsafe
                {
                    // A null pointer means the native source has no line style, so the cache is
                    // cleared and null is returned instead of wrapping a null pointer.
                    InterMAPhics.LineStyle *aLineStyle = InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getLineStyle(getNativeObject());
                    if (aLineStyle != null)
                    {
                        // LineStyle.getLineStyle gives the managed view of the native pointer, and
                        // the field is updated so it matches what this getter last returned.
                        _lineStyle = LineStyle.getLineStyle(aLineStyle);
                        return _lineStyle;
                    }
                    _lineStyle = null;
                    return _lineStyle;
                }

            }
        }
        /// <summary>
        /// Mirrors the wrapper last returned by MapFillStyle, or null when no native fill style
        /// exists.
        /// </summary>
        private FillStyle _fillStyle;
        public FillStyle MapFillStyle
        {
            get
            {
                unsafe
                {
                    // Same pattern as MapLineStyle: a null native fill pointer clears _fillStyle
                    // and yields null, otherwise FillStyle.getFillStyle wraps it.
                    InterMAPhics.FillStyle *aFillStyle = InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getFillStyle(this.getNativeObject());
                    if (aFillStyle != null)
                    {
                        _fillStyle = FillStyle.getFillStyle(aFillStyle);
                        return _fillStyle;
                    }
                    _fillStyle = null;
                    return _fillStyle;

                }
            }
        }

        private BasicFont _basicFont;

        private Symbol _symbol;
        /// <summary>
        /// Read-only symbol; a null native symbol pointer clears _symbol and returns null,
        /// otherwise Symbol.getSymbol wraps the pointer.
        /// </summary>
        public Symbol MapSymbol
        {
            get
            {
                unsafe
                {
                    InterMAPhics.Symbol *aSymbol = InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getSymbol(this.getNativeObject());
                    if (aSymbol != null)
                    {
                        _symbol = Symbol.getSymbol(aSymbol);
                        return _symbol;
                    }
                    _symbol = null;
                    return _symbol;

                }
            }
        }
        /// <summary>
        /// Read-only size copied straight from the native source as a uint, with no conversion or
        /// caching.
        /// </summary>
        public uint FontSize {
            get
            {
                // GC.KeepAlive after the native call keeps this wrapper reachable until the call
                // has returned, so the garbage collector cannot collect it while the raw pointer
                // from getNativeObject is still in use.
                uint outVal = InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getFontSize(this.getNativeObject()); GC.KeepAlive(this); return outVal;
            }
        }
        public uint SymbolSize {
            get
            {
                uint outVal = InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getSymbolSize(this.getNativeObject()); GC.KeepAlive(this); return outVal;
            }
        }
        public uint LineWidth {
            get
            {
                uint outVal = InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getLineWidth(this.getNativeObject()); GC.KeepAlive(this); return outVal;
            }
        }
        /// <summary>
        /// The native shape code goes through Utilities.ConvertEsriShapeType and the result is cast
        /// to ESRIShapeType. C# enum casts are unchecked, so a number with no named member comes
        /// back as an unnamed value instead of throwing.
        /// </summary>
        public ESRIShapeType ShapeType { get { ESRIShapeType outVal =
                                                   (ESRIShapeType)Utilities.ConvertEsriShapeType(InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getShapeType(this.getNativeObject()));
                                                 GC.KeepAlive(this); return outVal; } }
        /// <summary>
        /// new String copies the native characters into a managed string, so the returned value
        /// does not depend on the native buffer after the getter ends.
        /// </summary>
        public String ShapeFileName { get { String outStr =
                                              new String(InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getShapeFileName(this.getNativeObject()));
                                            GC.KeepAlive(this); return outStr; } }
        /// <summary>
        /// Always ESRIMap, independent of the native object, so no native call or KeepAlive is
        /// involved.
        /// </summary>
        public override TiledMapSource.MapType TypeOfMap { get { return TiledMapSource.MapType.ESRIMap ; } }
        /// <summary>
        /// Get or Set value of Default Use External Projection flag
        /// </summary>
        public bool LoadingUTMInformationFromFile
        {
            // Reads and writes the native flag exposed as defaultUseExternalProjection and
            // setDefaultUseExternalProjection; getter and setter address the same flag.
            get
            {
                bool outFlag;
                unsafe
                {
#pragma warning disable CA1416 // Validate platform compatibility
                    // The CA1416 suppression only silences the platform-compatibility analyzer
                    // around this call; it does not change what runs.
                    outFlag = InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_defaultUseExternalProjection(this.getNativeObject());
#pragma warning restore CA1416 // Validate platform compatibility
                }
                GC.KeepAlive(this);
                return outFlag;
            }
            set
            {
                unsafe
                {
#pragma warning disable CA1416 // Validate platform compatibility
                    InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_setDefaultUseExternalProjection(this.getNativeObject(), value);
#pragma warning restore CA1416 // Validate platform compatibility
                }
            }
        }
        /// <summary>
        /// Get or Set value of Central meridian
        /// </summary>
        public double CentralMeridian
        {
            // The projection parameters from here through InverseFlattening are pass-throughs:
            // each getter returns the native value and each setter hands its argument to native
            // code with no range check on the managed side.
            get
            {
                double outVal = InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getCentralMeridian(this.getNativeObject());
                GC.KeepAlive(this);
                return outVal;
            }
            set
            {
                unsafe
                {
#pragma warning disable CA1416 // Validate platform compatibility
                    InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_setCentralMeridian(this.getNativeObject(), value);
#pragma warning restore CA1416 // Validate platform compatibility
                }
            }
        }
        /// <summary>
        /// Get or Set value of Latitude zone
        /// </summary>
        public sbyte LatitudeZone
        {
            // Held as a signed byte, so only -128 to 127 can be expressed; the value crosses to
            // native code without conversion.
            get
            {
                sbyte outVal = InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getLatitudeZone(this.getNativeObject());
                GC.KeepAlive(this);
                return outVal;
            }
            set
            {
                unsafe
                {
                    InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_setLatitudeZone(this.getNativeObject(), value);
                }
            }
        }
        /// <summary>
        /// Passed as a plain int in both directions; any zone range rule is left to native code.
        /// </summary>
        public int LongitudeZone
        {
            get
            {
                int outVal = InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getLongitudeZone(this.getNativeObject());
                GC.KeepAlive(this);
                return outVal;
            }
            set
            {
                unsafe
                {
#pragma warning disable CA1416 // Validate platform compatibility
                    InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_setLongitudeZone(this.getNativeObject(), value);
#pragma warning restore CA1416 // Validate platform compatibility
                }
            }
        }
        /// <summary>
        /// Get or Set value of False Northing
        /// </summary>
        public double FalseNorthing
        {
            get
            {
                double outVal = InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getFalseNorthing(this.getNativeObject());
                GC.KeepAlive(this);
                return outVal;
            }
            set
            {
                unsafe
                {
#pragma warning disable CA1416 // Validate platform compatibility
                    InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_setFalseNorthing(this.getNativeObject(), value);
#pragma warning restore CA1416 // Validate platform compatibility
                }
            }
        }
        /// <summary>
        /// Get or Set value of False Easting
        /// </summary>
        public double FalseEasting
        {
            get
            {
                double outVal = InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getFalseEasting(this.getNativeObject());
                GC.KeepAlive(this);
                return outVal;
            }
            set
            {
                unsafe
                {
#pragma warning disable CA1416 // Validate platform compatibility
                    InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_setFalseEasting(this.getNativeObject(), value);
#pragma warning restore CA1416 // Validate platform compatibility
                }
            }
        }
        /// <summary>
        /// Get or Set value of Latitude of origin
        /// </summary>
        public double LatitudeOfOrigin {
            get
            {
                double outVal = InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getLatitudeOfOrigin(this.getNativeObject());
                GC.KeepAlive(this);
                return outVal;
            }
            set
            {
                unsafe
                {
#pragma warning disable CA1416 // Validate platform compatibility
                    InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_setLatitudeOfOrigin(this.getNativeObject(), value);
#pragma warning restore CA1416 // Validate platform compatibility
                }
            }
        }
        /// <summary>
        /// Get or Set value of Affinity factor
        /// </summary>
        public double ScaleFactor
        {
            get
            {
                double outVal = InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getScaleFactor(this.getNativeObject());
                GC.KeepAlive(this);
                return outVal;
            }
            set
            {
                unsafe
                {
#pragma warning disable CA1416 // Validate platform compatibility
                    InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_setScaleFactor(this.getNativeObject(), value);
#pragma warning restore CA1416 // Validate platform compatibility
                }
            }
        }
        /// <summary>
        /// Describes the ellipsoid together with InverseFlattening; the two are set independently,
        /// so changing one leaves the other as it was.
        /// </summary>
        public double EquatorialRadius
        {
            get
            {
                double outVal = InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getEquatorialRadius(this.getNativeObject());
                GC.KeepAlive(this);
                return outVal;
            }
            set
            {
                unsafe
                {
#pragma warning disable CA1416 // Validate platform compatibility
                    InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_setEquatorialRadius(this.getNativeObject(), value);
#pragma warning restore CA1416 // Validate platform compatibility
                }
            }
        }
        /// <summary>
        /// Native boolean option, read fresh on every access; nothing is cached on the managed
        /// side.
        /// </summary>
        public bool ExtractInnerFeatures
        {
            get
            {
                bool outFlag;
                unsafe
                {
#pragma warning disable CA1416 // Validate platform compatibility
                    outFlag = InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getExtractInnerFeatures(this.getNativeObject());
#pragma warning restore CA1416 // Validate platform compatibility
                }
                GC.KeepAlive(this);
                return outFlag;
            }
            set
            {
                unsafe
                {
#pragma warning disable CA1416 // Validate platform compatibility
                    InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_setExtractInnerFeatures(this.getNativeObject(), value);
#pragma warning restore CA1416 // Validate platform compatibility
                }
            }
        }
        /// <summary>
        /// Second ellipsoid parameter alongside EquatorialRadius, forwarded as a double with no
        /// check.
        /// </summary>
        public double InverseFlattening
        {
            get
            {
                double outVal = InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getInverseFlattening(this.getNativeObject());
                GC.KeepAlive(this);
                return outVal;
            }
            set
            {
                unsafe
                {
#pragma warning disable CA1416 // Validate platform compatibility
                    InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_setInverseFlattening(this.getNativeObject(), value);
#pragma warning restore CA1416 // Validate platform compatibility
                }
            }
        }
        /// <summary>
        /// Translates unit codes case by case in both directions instead of casting between the
        /// managed and native enums.
        /// </summary>
        public ESRIShapeUnitType TypeOfUnit
        {
            get
            {
                // Starts at ESRINone, so a native unit code not covered by the switch is reported
                // as ESRINone.
                ESRIShapeUnitType aType = ESRIShapeUnitType.ESRINone;
                unsafe
                {
                    // The native getter named getESRIShapeType returns an
                    // InterMAPhics.ESRIShapeUnitType, and that unit value is what the switch
                    // matches on.
                    InterMAPhics.ESRIShapeUnitType anUnitType = InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getESRIShapeType(this.getNativeObject());
                    switch (anUnitType)
                    {
                        case InterMAPhics.ESRIShapeUnitType.ESRINone:
                            aType = ESRIShapeUnitType.ESRINone;
                            break;

                        case InterMAPhics.ESRIShapeUnitType.ESRIMeter:
                            aType = ESRIShapeUnitType.ESRIMeter;
                            break;

                        case InterMAPhics.ESRIShapeUnitType.ESRIKilometer:
                            aType = ESRIShapeUnitType.ESRIKilometer;
                            break;

                        case InterMAPhics.ESRIShapeUnitType.ESRIFoot:
                            aType = ESRIShapeUnitType.ESRIFoot;
                            break;
                    }
                }
                GC.KeepAlive(this);
                return aType;
            }
            set
            {
                // new on an enum type produces its zero value, so a managed value outside the four
                // cases below sends numeric 0 to native code.
                InterMAPhics.ESRIShapeUnitType anUnitType = new InterMAPhics.ESRIShapeUnitType();
                switch (value)
                {
                    case ESRIShapeUnitType.ESRINone:
                        anUnitType = InterMAPhics.ESRIShapeUnitType.ESRINone;
                        break;
                    case ESRIShapeUnitType.ESRIMeter:
                        anUnitType = InterMAPhics.ESRIShapeUnitType.ESRIMeter;
                        break;

                    case ESRIShapeUnitType.ESRIKilometer:
                        anUnitType = InterMAPhics.ESRIShapeUnitType.ESRIKilometer;
                        break;

                    case ESRIShapeUnitType.ESRIFoot:
                        anUnitType = InterMAPhics.ESRIShapeUnitType.ESRIFoot;
                        break;
               }
               unsafe
               {
#pragma warning disable CA1416 // Validate platform compatibility
                    InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_setESRIShapeType(this.getNativeObject(), anUnitType);
#pragma warning restore CA1416 // Validate platform compatibility
                }
            }
        }
        /// <summary>
        /// Native unit value forwarded as a double in both directions, independent of TypeOfUnit on
        /// the managed side.
        /// </summary>
        public double UnitValue
        {
            get
            {
                double outVal = InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getUnitValue(this.getNativeObject());
                GC.KeepAlive(this);
                return outVal;
            }
            set
            {
                unsafe
                {
#pragma warning disable CA1416 // Validate platform compatibility
                    InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_setUnitValue(this.getNativeObject(), value);
#pragma warning restore CA1416 // Validate platform compatibility
                }
            }
        }
        /// <summary>
        /// Setting hands the expression text to native code, which reports acceptance through a
        /// bool; reading copies back the text native code holds.
        /// </summary>
        public String Expression
        {
            set
            {
                // The managed string is copied into an unmanaged ANSI buffer so native code
                // receives a null-terminated byte string; a null value yields IntPtr.Zero and so a
                // null pointer.
                IntPtr inputIntPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value);
                unsafe
                {
                    AdvancedMappingException except;
#pragma warning disable CA1416 // Validate platform compatibility
                    bool success = InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_setExpression(this.getNativeObject(), (SByte*)inputIntPtr);
#pragma warning restore CA1416 // Validate platform compatibility
                    // The buffer is freed before the success check, so it is released on both the
                    // success and the failure path; native code must therefore be finished with
                    // the pointer when the call returns.
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(inputIntPtr);
                    // A false result from native code becomes an AdvancedMappingException whose
                    // ErrorValue is InvalidInputParameters.
                    if (!success)
                    {
                        except = new AdvancedMappingException();
                        except.ErrorValue = AdvancedMappingReturnCode.InvalidInputParameters;
                        throw except;
                    }
                }
                GC.KeepAlive(this);
            }
            get
            {
                // Copies the native expression text into a new managed string.
                String outStr = new String(InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getExpression(this.getNativeObject()));
                GC.KeepAlive(this);
                return outStr;
            }
        }
        /// <summary>
        /// Marshalled the same way as Expression, but the native setter returns nothing, so no
        /// result is checked and no exception is raised.
        /// </summary>
        public String AttributeLabel
        {
            set
            {
                IntPtr inputIntPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value);
                unsafe
                {
#pragma warning disable CA1416 // Validate platform compatibility
                    InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_setAttributeLabel(this.getNativeObject(), (SByte*)inputIntPtr);
#pragma warning restore CA1416 // Validate platform compatibility
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(inputIntPtr);
                }
                GC.KeepAlive(this);
            }
            get
            {
                String outStr = new String(InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getAttributeLabel(this.getNativeObject()));
                GC.KeepAlive(this);
                return outStr;
            }
        }
        /// <summary>
        /// Native boolean option forwarded in both directions with no caching.
        /// </summary>
        public bool MergeFeatures
        {
            get
            {
                bool outFlag;
                unsafe
                {
#pragma warning disable CA1416 // Validate platform compatibility
                    outFlag = InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getMergeFeatures(this.getNativeObject());
#pragma warning restore CA1416 // Validate platform compatibility
                }
                GC.KeepAlive(this);
                return outFlag;
            }
            set
            {
                unsafe
                {
#pragma warning disable CA1416 // Validate platform compatibility
                    InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_setMergeFeatures(this.getNativeObject(), value);
#pragma warning restore CA1416 // Validate platform compatibility
                }
            }
        }
        /// <summary>
        /// Returns the list of available attributes for the current shape file
        /// NOTE: Do not call this method to set an expression.  Instead, call
        /// aESRIShapeMapSource1->setExpression(). 
        /// </summary>
        /// <returns>A vector of attribute structures</returns>
        public List<VectorAttribute> getAvailableAttributesList()
        {
            // Fetches the native attribute list, converts it with Utilities.apvecto2List and
            // stores the result in _attributesList; the returned list is the same object as the
            // stored field.
            unsafe
            {
                InterMAPhics.ESRIMapSource *source = this.getNativeObject();
#pragma warning disable CA1416 // Validate platform compatibility
                _attributesList = Utilities.apvecto2List(InterMAPhics.Interop.ESRIMapSource.ESRIMapSource_getAvailableAttributesList(source));
#pragma warning restore CA1416 // Validate platform compatibility
                GC.KeepAlive(this);
                return _attributesList;
            }
        }
        /// <summary>
        /// Reinterprets the base class's native pointer as an InterMAPhics.ESRIMapSource pointer.
        /// C# pointer casts are unchecked, so this relies on the base object having been created as
        /// a native ESRI map source. Every native call in this class takes its pointer from here.
        /// </summary>
        public unsafe InterMAPhics.ESRIMapSource *getNativeObject()
        {
            InterMAPhics.ESRIMapSource *mySource = (InterMAPhics.ESRIMapSource *)base.getNativeObject();
            return mySource;
        }
        

    }
}
