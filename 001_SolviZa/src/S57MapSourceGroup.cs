/*
 * Wraps a native S57 map source group as a TiledMapSource and exposes its properties read-only;
 * Expression is the only one that can also be set. Getters take the typed pointer from
 * getNativeObject, make one native call and translate the result. Enums go through switches with
 * fallbacks, C strings become managed strings, and style pointers become LineStyle, FillStyle or
 * Symbol objects cached in private fields. Expression marshals its text to an ANSI buffer and
 * throws when native code rejects it. getAvailableAttributesList converts the native attribute
 * list into a managed List and keeps it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace SolviZa
{
    public class S57MapSourceGroup : TiledMapSource
    {
        /// <summary>
        /// Holds the list from the latest getAvailableAttributesList call; null until the first
        /// call.
        /// </summary>
        List<VectorAttribute> _attributesList = null;

        BasicFont _basicFont = null;

         /// <summary>
         /// Passes the given group's native pointer to the native update call and returns the flag
         /// it reports; the MarshalAs attribute fixes that bool as one byte when marshaled.
         /// </summary>
         [return: MarshalAs(UnmanagedType.U1)]
        public bool updateDefaultS57Attributes(S57MapGroup s57MapGroup)
        {
            unsafe
            {
                InterMAPhics.TiledMapSource* nativeObj = (InterMAPhics.TiledMapSource*)this.getNativeObject();
                InterMAPhics.S57MapGroup* nativeS57MapGroup = s57MapGroup.getNativeObject();
                bool bRet = InterMAPhics.NativeMethods.S57MapSourceGroup_updateDefaultS57Attributes((InterMAPhics.S57MapSourceGroup*)nativeObj, nativeS57MapGroup);
                GC.KeepAlive(this);
                return bRet;
            }
        }

        LineStyle _lineStyle = null;
        /// <summary>
        /// Rebuilt on every read from the native line style pointer; a null pointer yields null and
        /// clears _lineStyle.
        /// </summary>
        public LineStyle MapLineStyle
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57MapSourceGroup* obj = (InterMAPhics.S57MapSourceGroup*)this.getNativeObject();
                    InterMAPhics.LineStyle* pLineStyle = InterMAPhics.NativeMethods.S57MapSourceGroup_getLineStyle((InterMAPhics.S57MapSourceGroup*)getNativeObject());
                    if (pLineStyle != null)
                    {
                        _lineStyle = LineStyle.getLineStyle(pLineStyle);
                    }
                    else
                    {
                        _lineStyle = null;
                    }
                    return _lineStyle;
                }
            }
        }

        FillStyle _fillStyle = null;
        /// <summary>
        /// Same pattern as MapLineStyle, for the native fill style.
        /// </summary>
        public FillStyle MapFillStyle
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57MapSourceGroup* obj = (InterMAPhics.S57MapSourceGroup*)this.getNativeObject();
                    InterMAPhics.FillStyle* pFillStyle = InterMAPhics.NativeMethods.S57MapSourceGroup_getFillStyle((InterMAPhics.S57MapSourceGroup*)getNativeObject());
                    if (pFillStyle != null)
                    {
                        _fillStyle = FillStyle.getFillStyle(pFillStyle);
                    }
                    else
                    {
                        _fillStyle = null;
                    }
                    return _fillStyle;
                }
            }
        }

        Symbol _symbol = null;
        /// <summary>
        /// Same pattern as MapLineStyle, wrapping the native symbol through Symbol.getSymbol.
        /// </summary>
        public Symbol MapSymbol
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57MapSourceGroup* obj = (InterMAPhics.S57MapSourceGroup*)this.getNativeObject();
                    InterMAPhics.Symbol* pSymbol = InterMAPhics.NativeMethods.S57MapSourceGroup_getSymbol((InterMAPhics.S57MapSourceGroup*)getNativeObject());
                    if (pSymbol != null)
                    {
                        _symbol = Symbol.getSymbol(pSymbol);
                    }
                    else
                    {
                        _symbol = null;
                    }
                    return _symbol;
                }
            }
        }

        public uint SymbolSize
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57MapSourceGroup* obj = (InterMAPhics.S57MapSourceGroup*)this.getNativeObject();
                    // Native code returns a uint here, so no sign conversion takes place.
                    uint nSize = InterMAPhics.NativeMethods.S57MapSourceGroup_getSymbolSize(obj);
                    GC.KeepAlive(this);
                    return nSize;
                }
            }
        }


        /// <summary>
        /// Seven native feature kinds map one-to-one onto the S57-prefixed managed values.
        /// </summary>
        public S57FeatureType FeatureType
        {
            get
            {
                unsafe
                {
                    InterMAPhics.TiledMapSource* NativeObj = (InterMAPhics.TiledMapSource*)this.getNativeObject();
                    InterMAPhics.S57FeatureType nType = InterMAPhics.NativeMethods.S57MapSourceGroup_getFeatureType((InterMAPhics.S57MapSourceGroup*)NativeObj);
                    // Starts at S57NoFeature and keeps it for any native value outside the seven
                    // cases, so an unknown kind reads as no feature instead of throwing.
                    S57FeatureType feature = S57FeatureType.S57NoFeature;
                    switch (nType)
                    {

                        case InterMAPhics.S57FeatureType.Point:
                            feature = S57FeatureType.S57Point;
                            break;
                        case InterMAPhics.S57FeatureType.Line:
                            feature = S57FeatureType.S57Line;
                            break;
                        case InterMAPhics.S57FeatureType.Area:
                            feature = S57FeatureType.S57Area;
                            break;
                        case InterMAPhics.S57FeatureType.PointText:
                            feature = S57FeatureType.S57PointText;
                            break;
                        case InterMAPhics.S57FeatureType.LineText:
                            feature = S57FeatureType.S57LineText;
                            break;
                        case InterMAPhics.S57FeatureType.AreaText:
                            feature = S57FeatureType.S57AreaText;
                            break;
                        case InterMAPhics.S57FeatureType.Point3D:
                            feature = S57FeatureType.S57Point3D;
                            break;
                        default:
                            break;
                    }

                    GC.KeepAlive(this);

                    return feature;
                }
            }
        }

        public string DatabaseName
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57MapSourceGroup* NativeObj = (InterMAPhics.S57MapSourceGroup*)this.getNativeObject();
                    string retString = new string(InterMAPhics.NativeMethods.S57MapSourceGroup_getDatabaseName(NativeObj));
                    GC.KeepAlive(this);
                    return retString;
                }
            }
        }

        public override TiledMapSource.MapType TypeOfMap
        {
            get
            {
                return TiledMapSource.MapType.S57Map;
            }
        }

        /// <summary>
        /// Unlike S57MapGroup.ColorTable, this getter also carries CUSTOM across; any unlisted
        /// native value reads as DAY.
        /// </summary>
        public Enum ColorType
        {
            get
            {
                unsafe
                {
                    InterMAPhics.TiledMapSource* NativeObj = (InterMAPhics.TiledMapSource*)this.getNativeObject();
                    S57MapLayer.ColorType type = S57MapLayer.ColorType.DAY;

                    switch (InterMAPhics.NativeMethods.S57MapSourceGroup_getColorType((InterMAPhics.S57MapSourceGroup*)NativeObj))
                    {
                        case InterMAPhics.S57MapLayer.ColorType.DAY:
                            type = S57MapLayer.ColorType.DAY;
                            break;
                        case InterMAPhics.S57MapLayer.ColorType.NIGHT:
                            type = S57MapLayer.ColorType.NIGHT;
                            break;
                        case InterMAPhics.S57MapLayer.ColorType.DUSK:
                            type = S57MapLayer.ColorType.DUSK;
                            break;
                        case InterMAPhics.S57MapLayer.ColorType.CUSTOM:
                            type = S57MapLayer.ColorType.CUSTOM;
                            break;
                        default:
                            break;
                    }
                    // The managed ColorType is boxed here to match the Enum return type.
                    Enum retVal = type;
                    GC.KeepAlive(this);
                    return retVal;
                }
            }
        }

        public string Coverage
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57MapSourceGroup* NativeObj = (InterMAPhics.S57MapSourceGroup*)this.getNativeObject();
                    string retString = new string(InterMAPhics.NativeMethods.S57MapSourceGroup_getCoverage(NativeObj));
                    GC.KeepAlive(this);
                    return retString;
                }
            }
        }

        public string Expression
        {
            set
            {
                unsafe
                {
                    // The expression text is converted to an ANSI HGlobal buffer for the native
                    // call.
                    sbyte* sValue = (sbyte*)(void*)Marshal.StringToHGlobalAnsi(value);
                    InterMAPhics.S57MapSourceGroup* NativeObj = (InterMAPhics.S57MapSourceGroup*)this.getNativeObject();
                    bool bRet = InterMAPhics.NativeMethods.S57MapSourceGroup_setExpression((InterMAPhics.S57MapSourceGroup*)NativeObj, sValue);
                    // The buffer is freed before the result is checked, so it is released whether
                    // or not the exception below is thrown.
                    IntPtr p0 = (IntPtr)sValue;
                    Marshal.FreeHGlobal(p0);
                    // A false native result is reported as AdvancedMappingException with
                    // ErrorValue InvalidInputParameters.
                    if (!bRet)
                    {
                        AdvancedMappingException advMapException = new AdvancedMappingException();
                        advMapException.ErrorValue = AdvancedMappingReturnCode.InvalidInputParameters;
                        throw (advMapException);
                    }
                    GC.KeepAlive(this);
                }
            }

            get
            {
                unsafe
                {
                    InterMAPhics.S57MapSourceGroup* NativeObj = (InterMAPhics.S57MapSourceGroup*)this.getNativeObject();
                    // new string copies the native null-terminated bytes into a managed string.
                    string retString = new string(InterMAPhics.NativeMethods.S57MapSourceGroup_getExpression(NativeObj));
                    GC.KeepAlive(this);
                    return retString;
                }
            }
        }

        public string FeatureClass
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57MapSourceGroup* NativeObj = (InterMAPhics.S57MapSourceGroup*)this.getNativeObject();
                    string retString = new string(InterMAPhics.NativeMethods.S57MapSourceGroup_getFeatureClass((InterMAPhics.S57MapSourceGroup*)NativeObj));
                    GC.KeepAlive(this);
                    return retString;
                }
            }
        }

        public uint FeatureCode
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57MapSourceGroup* NativeObj = (InterMAPhics.S57MapSourceGroup*)this.getNativeObject();
                    uint nCode = InterMAPhics.NativeMethods.S57MapSourceGroup_getFeatureCode((InterMAPhics.S57MapSourceGroup*)NativeObj);
                    GC.KeepAlive(this);
                    return nCode;
                }
            }
        }

        public uint FontSize
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57MapSourceGroup* NativeObj = (InterMAPhics.S57MapSourceGroup*)this.getNativeObject();
                    uint nSize = InterMAPhics.NativeMethods.S57MapSourceGroup_getFontSize((InterMAPhics.S57MapSourceGroup*)NativeObj);
                    GC.KeepAlive(this);
                    return nSize;
                }
            }
        }

        public string Library
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57MapSourceGroup* NativeObj = (InterMAPhics.S57MapSourceGroup*)this.getNativeObject();
                    string retString = new string(InterMAPhics.NativeMethods.S57MapSourceGroup_getLibrary((InterMAPhics.S57MapSourceGroup*)NativeObj));
                    GC.KeepAlive(this);
                    return retString;
                }
            }
        }

        public uint LineWidth
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57MapSourceGroup* NativeObj = (InterMAPhics.S57MapSourceGroup*)this.getNativeObject();
                    uint width = InterMAPhics.NativeMethods.S57MapSourceGroup_getLineWidth((InterMAPhics.S57MapSourceGroup*)NativeObj);
                    GC.KeepAlive(this);
                    return width;
                }
            }
        }

        public bool S52VisibilityState
        {
            get
            {
                unsafe
                {
                    InterMAPhics.S57MapSourceGroup* NativeObj = (InterMAPhics.S57MapSourceGroup*)this.getNativeObject();
                    bool bRetVal = InterMAPhics.NativeMethods.S57MapSourceGroup_getS52VisibilityState((InterMAPhics.S57MapSourceGroup*)NativeObj);
                    GC.KeepAlive(this);
                    return bRetVal;
                }
            }
        }

        /// <summary>
        /// Each call fetches a fresh native attribute list, converts it with toVectorAttributeList
        /// and replaces _attributesList. The returned List is the same object held in the field
        /// until the next call.
        /// </summary>
        public unsafe List<VectorAttribute> getAvailableAttributesList()
            {
                InterMAPhics.S57MapSourceGroup* NativeObj = (InterMAPhics.S57MapSourceGroup*)getNativeObject();
                InterMAPhics.AVAList* pAvaList= InterMAPhics.NativeMethods.S57MapSourceGroup_getAvailableAttributes((InterMAPhics.S57MapSourceGroup*)NativeObj);
                _attributesList = InterMAPhics.NativeMethods.toVectorAttributeList(pAvaList);
                GC.KeepAlive(this);
                return _attributesList;
            
        }

        public unsafe InterMAPhics.S57MapSourceGroup* getNativeObject()
        {
            unsafe
            {
                // Reinterprets the base TiledMapSource pointer as the S57 group type.
                return (InterMAPhics.S57MapSourceGroup*)base.getNativeObject();
            }
        }

        /// <summary>
        /// Private helper that returns false without reading mapPresentationObj.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool updateDefaultAttributes(Map mapPresentationObj)
        {
            return false;
        }
    }
}
