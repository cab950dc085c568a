/*
 * Wraps a native vector map source, exposing its database, library, coverage and feature class
 * names, feature type, expression, attribute label and rendering settings through
 * InterMAPhics.Interop.VectorMapSource calls on the typed pointer from getNativeObject. Strings
 * from native code are copied into managed strings, and strings sent to it go through temporary
 * ANSI buffers. Native feature-type codes are translated into the nested VectorFeatureType enum. A
 * rejected expression surfaces as an AdvancedMappingException, and style getters wrap native
 * pointers into managed objects cached in private fields.
 */
using System;
using System.Collections.Generic;

namespace SolviZa
{
    /// <summary>
    /// Provides DAFIF Vector map source implementation
    /// </summary>
    public unsafe class VectorMapSource : TiledMapSource
    {
        /// <summary>
        /// Defines vector feature types
        /// </summary>
        public enum VectorFeatureType
        {
            /// <summary>
            /// Managed values only; FeatureType maps the native DAFIFFeatureType codes onto them by
            /// name, not by number.
            /// </summary>
            Point = 0,
            Text = 1,
            Line = 2,
            Area = 3,
            Runway = 4,
            NoFeature = 5
        };

        /// <summary>
        /// Database, Library, Coverage and FeatureClass are read-only; each access asks native code
        /// again and copies the result into a new string.
        /// </summary>
        public String Database { get { String outStr = 
                                   new String(InterMAPhics.Interop.VectorMapSource.VectorMapSource_getDatabase(this.getNativeObject())); 
                                   GC.KeepAlive(this); return outStr; } }
        public String Library { get { String outStr = 
                                    new String(InterMAPhics.Interop.VectorMapSource.VectorMapSource_getLibrary(this.getNativeObject()));
                                    GC.KeepAlive(this); return outStr; } }
        public String Coverage { get { String outStr = 
                                     new String(InterMAPhics.Interop.VectorMapSource.VectorMapSource_getCoverage(this.getNativeObject())); 
                                     GC.KeepAlive(this); return outStr; } }
        public String FeatureClass { get { String outStr = 
                                         new String(InterMAPhics.Interop.VectorMapSource.VectorMapSource_getFeatureClass(this.getNativeObject())); 
                                         GC.KeepAlive(this); return outStr; } }
        public VectorFeatureType FeatureType
        {
            get
            {
                InterMAPhics.VectorMapSource* source = getNativeObject();
                // Starts at Point, so a native code outside the six cases reads as Point, not
                // NoFeature.
                VectorFeatureType featureType = VectorFeatureType.Point;
                switch (InterMAPhics.Interop.VectorMapSource.VectorMapSource_getFeatureType(source))
                {
                    case InterMAPhics.DAFIFFeatureType.ePoint:
                        featureType = VectorFeatureType.Point;
                        break;

                    case InterMAPhics.DAFIFFeatureType.eText:
                        featureType = VectorFeatureType.Text;
                        break;

                    case InterMAPhics.DAFIFFeatureType.eLine:
                        featureType = VectorFeatureType.Line;
                        break;

                    case InterMAPhics.DAFIFFeatureType.eArea:
                        featureType = VectorFeatureType.Area;
                        break;

                   case InterMAPhics.DAFIFFeatureType.eRunway:
                        featureType = VectorFeatureType.Runway;
                        break;

                   case InterMAPhics.DAFIFFeatureType.eNoFeature:
                        featureType = VectorFeatureType.NoFeature;
                        break;
                }
                GC.KeepAlive(this);
                return featureType;
            }
        }
        /// <summary>
        /// Set marshals the text to an unmanaged ANSI buffer, frees it after the native call, and
        /// throws AdvancedMappingException with InvalidInputParameters if native code returned
        /// false.
        /// </summary>
        public String Expression
        {
            set
            {
                IntPtr inputIntPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value);
                unsafe
                {
                    AdvancedMappingException except;
                    // Native code must be finished with the buffer when this call returns, because
                    // the next line frees it on both the success and the failure path.
                    bool success = InterMAPhics.Interop.VectorMapSource.VectorMapSource_setExpression(this.getNativeObject(),(SByte*)inputIntPtr);                    
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(inputIntPtr);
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
                String outStr = new String(InterMAPhics.Interop.VectorMapSource.VectorMapSource_getExpression(this.getNativeObject()));
                GC.KeepAlive(this);
                return outStr;
            }
        }
        /// <summary>
        /// Replaced by each getAvailableAttributesList call rather than added to.
        /// </summary>
        private List<VectorAttribute> _attributesList;
        // Returns the list of available attributes for the current table.
        // NOTE: Do not call this method to set an expression.  Instead, call
        // aVectorMapSource1-> Expression to set and get the expression string.
        public List<VectorAttribute> getAvailableAttributesList()
        {
            unsafe
            {
                InterMAPhics.VectorMapSource *source = this.getNativeObject();
                // Utilities.apvector2List turns the native result into a List<VectorAttribute>;
                // the stored field and the returned list are the same object.
                _attributesList = Utilities.apvector2List(InterMAPhics.Interop.VectorMapSource.VectorMapSource_getAvailableAttributesList(source));
                GC.KeepAlive(this);
                return _attributesList;
            }
        }
        private LineStyle _lineStyle;
        public LineStyle MapLineStyle
        {
            get
            {
                unsafe
                {
                    // A null native line style clears _lineStyle and returns null; otherwise
                    // LineStyle.getLineStyle wraps the pointer and the field keeps that wrapper.
                    InterMAPhics.LineStyle *aLineStyle = InterMAPhics.Interop.VectorMapSource.VectorMapSource_getLineStyle(getNativeObject());
                    if (aLineStyle != null)
                    {
                        _lineStyle = LineStyle.getLineStyle(aLineStyle);
                        return _lineStyle;
                    }
                    _lineStyle = null;
                    return _lineStyle;
                }
            }
        }
        /// <summary>
        /// Calls the same native getLineWidth as LineWidth below, so both properties always return
        /// the same value.
        /// </summary>
        public uint MapLineWidth { get { uint outVal =
                                         InterMAPhics.Interop.VectorMapSource.VectorMapSource_getLineWidth(getNativeObject());
                                       GC.KeepAlive(this); return outVal; } }
        private FillStyle _fillStyle;
        public FillStyle MapFillStyle
        {
            get
            {
                unsafe
                {
                    // Same null handling as MapLineStyle: no native fill gives null and clears
                    // _fillStyle.
                    InterMAPhics.FillStyle *aFillStyle = InterMAPhics.Interop.VectorMapSource.VectorMapSource_getFillStyle(this.getNativeObject());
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
        public Symbol MapSymbol
        {
            get
            {
                unsafe
                {
                    // A null native symbol clears _symbol and returns null; otherwise
                    // Symbol.getSymbol wraps the pointer.
                    InterMAPhics.Symbol *aSymbol = InterMAPhics.Interop.VectorMapSource.VectorMapSource_getSymbol(this.getNativeObject());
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
        /// Read-only size copied straight from native code as a uint.
        /// </summary>
        public uint FontSize { get { uint outVal =
                                      InterMAPhics.Interop.VectorMapSource.VectorMapSource_getFontSize(this.getNativeObject());
                                    GC.KeepAlive(this); return outVal; } }
        /// <summary>
        /// Read-only symbol size copied straight from native code as a uint.
        /// </summary>
        public uint SymbolSize { get { uint outVal =
                                         InterMAPhics.Interop.VectorMapSource.VectorMapSource_getSymbolSize(this.getNativeObject());
                                       GC.KeepAlive(this); return outVal; } }
        public uint LineWidth { get { uint outVal = 
                                        InterMAPhics.Interop.VectorMapSource.VectorMapSource_getLineWidth(this.getNativeObject());
                                      GC.KeepAlive(this); return outVal; } }
        public String AttributeLabel
        {
            set
            {
                IntPtr inputIntPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value);
                unsafe
                {
                    // The native setter returns nothing, so unlike Expression no result is checked
                    // and no exception is raised; the buffer is freed right after the call.
                    InterMAPhics.Interop.VectorMapSource.VectorMapSource_setAttributeLabel(this.getNativeObject(),(SByte *)inputIntPtr);
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(inputIntPtr);
                }
                GC.KeepAlive(this);
            }
            get
            {
                String outStr = new String(InterMAPhics.Interop.VectorMapSource.VectorMapSource_getAttributeLabel(this.getNativeObject()));
                GC.KeepAlive(this);
                return outStr;
            }
        }
        /// <summary>
        /// The getter and the setter keep this alive after the native call.
        /// </summary>
        public bool ExtractInnerFeatures
        {
            get
            {
                bool outFlag;
                unsafe
                {
#pragma warning disable CA1416 // Validate platform compatibility
                    // Native boolean option, read fresh on every access with nothing cached on the
                    // managed side.
                    outFlag = InterMAPhics.Interop.VectorMapSource.VectorMapSource_getExtractInnerFeatures(this.getNativeObject());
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
                    InterMAPhics.Interop.VectorMapSource.VectorMapSource_setExtractInnerFeatures(this.getNativeObject(), value);
#pragma warning restore CA1416 // Validate platform compatibility
                }
                GC.KeepAlive(this);
            }
        }
        public bool MergeFeatures
        {
            get
            {
                bool outFlag;
                unsafe
                {
#pragma warning disable CA1416 // Validate platform compatibility
                    // Native boolean option forwarded in both directions with no caching.
                    outFlag = InterMAPhics.Interop.VectorMapSource.VectorMapSource_getMergeFeatures(this.getNativeObject());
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
                    InterMAPhics.Interop.VectorMapSource.VectorMapSource_setMergeFeatures(this.getNativeObject(), value);
#pragma warning restore CA1416 // Validate platform compatibility
                }
                GC.KeepAlive(this);
            }
        }
        /// <summary>
        /// Always VECTORMap, with no native call.
        /// </summary>
        public override TiledMapSource.MapType TypeOfMap { get { return TiledMapSource.MapType.VECTORMap; } }
        public unsafe InterMAPhics.VectorMapSource *getNativeObject() 
        { 
            // Unchecked pointer cast, so the base object must have been created natively as a
            // VectorMapSource; all native calls in this class take their pointer from here.
            InterMAPhics.VectorMapSource *mySource = (InterMAPhics.VectorMapSource *)base.getNativeObject();
            return mySource;
        }
        

    }
}
