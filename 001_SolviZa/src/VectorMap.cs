/*
 * Wraps a native vector map layer, exposing symbol, line, fill and font styles, sizes, outline
 * settings and text placement as properties that forward to InterMAPhics.Interop.VectorMap
 * functions through the typed pointer from getNativeObject. Style setters ignore null and remember
 * the assigned wrapper in a private field, while style getters rebuild a wrapper from the native
 * pointer and overwrite that field. SymbolSize, LineWidth and TextSize are uint here but int
 * natively, so they are cast both ways. TextAlignment and TextOffset are write-only; OutlineColor
 * and TextFormat are read-only.
 */
using System;
using SolviZa;

namespace SolviZa
{
    /// <summary>
    /// Vector map layer for ViewGenUGI used for display DAFIF Vector, OGR and ESRI Shape formats
    /// </summary>
    public unsafe class VectorMap : Map
    {
        /// <summary>
        /// Horizontal alignment modes for vector map
        /// </summary>
        public enum HorizontalAlignment
        {
            Left = 0,///< labels/symbols are aligned so pixel position is left of the text/marker
            Center = 1, ///< labels/symbols are aligned so pixel position is center the the text/marker
            Right = 2 ///< labels/symbols are aligned so pixel position is right of the text/marker
        };

        /// <summary>
        /// Vertical alignment modes for vector map
        /// </summary>
        public enum VerticalAlignment
        {
            Top = 0,	///< labels/symbols are aligned so pixel position is top of the text/marker
            Middle = 1,///< labels/symbols are aligned so pixel position is middle of the text/marker
            Bottom = 2 ///< labels/symbols are aligned so pixel position is bottom of the text/marker
        };
        
        /// <summary>
        /// Holds the last symbol assigned through PointSymbol or read back from native code.
        /// </summary>
        private Symbol _symbol;
        public Symbol PointSymbol
        {
            set
            {
                unsafe
                {
                    // A null symbol is ignored: the native symbol and _symbol keep their previous
                    // values and no exception is raised.
                    if(value != null)
                    {
                        _symbol = value;
                        // Native code receives the symbol's own native pointer, while the managed
                        // wrapper is kept in _symbol.
                        InterMAPhics.Interop.VectorMap.VectorMap_setPointSymbol(this.getNativeObject(), value.getNativeObject());
                    }
                }
                GC.KeepAlive(this);
            }
            get
            {
                unsafe
                {
                    // Reads back whatever the native layer holds; a null pointer returns null and
                    // clears _symbol, dropping a previously assigned wrapper.
                    InterMAPhics.Symbol *aSymbol = InterMAPhics.Interop.VectorMap.VectorMap_getPointSymbol(this.getNativeObject());
                    if(aSymbol != null)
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
        /// Stored natively as int. In the default unchecked context the getter turns a native -1
        /// into 4294967295, and the setter sends 3000000000 as -1294967296.
        /// </summary>
        public uint SymbolSize
        {
            get
            {
                int outVal = InterMAPhics.Interop.VectorMap.VectorMap_getSymbolSize(this.getNativeObject());
                GC.KeepAlive(this);
                return (uint)outVal;
            }
            set
            {
                InterMAPhics.Interop.VectorMap.VectorMap_setSymbolSize(this.getNativeObject(), (int)value);
                GC.KeepAlive(this);
            }
        }

        private LineStyle _lineStyle;
        /// <summary>
        /// Same null-ignoring setter and pointer-rebuilding getter as PointSymbol, applied to the
        /// style of line features.
        /// </summary>
        public LineStyle LineFeaturesStyle
        {
            set
            {
                unsafe
                {
                    if (value != null)
                    {
                        _lineStyle = value;
                        InterMAPhics.Interop.VectorMap.VectorMap_setLineFeaturesStyle(this.getNativeObject(), value.getNativeObject());
                    }
                }
                GC.KeepAlive(this);
            }
            get
            {
                unsafe
                {
                    InterMAPhics.LineStyle *aLineStyle = InterMAPhics.Interop.VectorMap.VectorMap_getLineFeaturesStyle(this.getNativeObject());
                    if(aLineStyle != null)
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
        /// Same int and uint casting as SymbolSize, in both directions.
        /// </summary>
        public uint LineWidth
        {
            get
            {
                int outVal = InterMAPhics.Interop.VectorMap.VectorMap_getLineWidth(this.getNativeObject());
                GC.KeepAlive(this);
                return (uint)outVal;
            }
            set
            {
                InterMAPhics.Interop.VectorMap.VectorMap_setLineWidth(this.getNativeObject(), (int)value);
                GC.KeepAlive(this);
            }
        }

        private FillStyle _fillStyle;
        /// <summary>
        /// Same pattern as PointSymbol for the fill style: null is ignored on set, and a null
        /// native fill reads as null.
        /// </summary>
        public FillStyle Fill
        {
            set
            {
                unsafe
                {
                    if (value != null)
                    {
                        _fillStyle = value;
                        InterMAPhics.Interop.VectorMap.VectorMap_setFill(this.getNativeObject(), value.getNativeObject());
                    }
                }
                GC.KeepAlive(this);
            }
            get
            {
                unsafe
                {
                    InterMAPhics.FillStyle *aFillStyle = InterMAPhics.Interop.VectorMap.VectorMap_getFill(this.getNativeObject());
                    if(aFillStyle != null)
                    {
                        _fillStyle = FillStyle.getFillStyle(aFillStyle);
                        return _fillStyle;
                    }
                    _fillStyle = null;
                    return _fillStyle;
                }
            }
        }

        /// <summary>
        /// Same int and uint casting as SymbolSize, applied to text size.
        /// </summary>
        public uint TextSize
        {
            get
            {
                int outVal = InterMAPhics.Interop.VectorMap.VectorMap_getTextSize(this.getNativeObject());
                GC.KeepAlive(this);
                return (uint)outVal;
            }
            set
            {
                InterMAPhics.Interop.VectorMap.VectorMap_setTextSize(this.getNativeObject(), (int)value);
                GC.KeepAlive(this);
            }
        }

        private FontStyle _fontStyle;
        /// <summary>
        /// Same pattern as PointSymbol for the font: null is ignored on set, and the getter wraps
        /// the native pointer with FontStyle.getFontStyle.
        /// </summary>
        public FontStyle Font
        {
            set
            {
                unsafe
                {
                    if (value != null)
                    {
                        _fontStyle = value;
                        InterMAPhics.Interop.VectorMap.VectorMap_setFont(this.getNativeObject(), value.getNativeObject());
                    }
                }
                GC.KeepAlive(this);
            }
            get
            {
                unsafe
                {
                    InterMAPhics.FontStyle *aFontStyle = InterMAPhics.Interop.VectorMap.VectorMap_getFont(this.getNativeObject());
                    if(aFontStyle != null)
                    {
                        _fontStyle = FontStyle.getFontStyle(aFontStyle);
                        return _fontStyle;
                    }
                    _fontStyle = null;
                    return _fontStyle;  
                }
            }
        }
        /// <summary>
        /// Unlike the other sizes, native code takes and returns a uint here, so no cast is
        /// involved.
        /// </summary>
        public uint OutlineSize
        {
            get
            {
                uint outVal = InterMAPhics.Interop.VectorMap.VectorMap_getOutlineSize(this.getNativeObject());
                GC.KeepAlive(this);
                return outVal;
            }
            set
            {
                InterMAPhics.Interop.VectorMap.VectorMap_setOutlineSize(this.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Forwarded as a float with no range check on the managed side.
        /// </summary>
        public float OutlineFade
        {
            get
            {
                float outVal = InterMAPhics.Interop.VectorMap.VectorMap_getOutlineFade(this.getNativeObject());
                GC.KeepAlive(this);
                return outVal;
            }
            set
            {
                InterMAPhics.Interop.VectorMap.VectorMap_setOutlineFade(this.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public Color OutlineColor
        {
            get
            {
                unsafe
                {
                    InterMAPhics.Color *outLine = InterMAPhics.Interop.VectorMap.VectorMap_getOutlineColor(this.getNativeObject());
                    if (outLine != null)
                    {
                        // Color_getInt packs the native color into one integer in RGBA order, and
                        // a new managed Color is built from that integer value.
                        Color color = new Color(InterMAPhics.Interop.Color.Color_getInt(outLine, InterMAPhics.Color.ColorFormat.RGBA));
                        GC.KeepAlive(this);
                        return color;
                    }
                    GC.KeepAlive(this);
                    // A null native color gives null rather than a default color.
                    return null;
                }
            }
        }

        /// <summary>
        /// Each of the nine Alignment values is split into a native horizontal part and a vertical
        /// part; for example, MiddleRight becomes HA_RIGHT with VA_MIDDLE.
        /// </summary>
        public Alignment TextAlignment
        {
            set
            {
                unsafe
                {
                    // A value outside the nine cases matches nothing, so no native call is made
                    // and the alignment stays as it was.
                    switch (value)
                    {
                        case Alignment.TopLeft:
                            InterMAPhics.Interop.VectorMap.VectorMap_setTextAlignment(this.getNativeObject(), InterMAPhics.VectorMap.HorizontalAlignment.HA_LEFT, InterMAPhics.VectorMap.VerticalAlignment.VA_TOP);
                            break;

                        case Alignment.TopCenter:
                            InterMAPhics.Interop.VectorMap.VectorMap_setTextAlignment(this.getNativeObject(), InterMAPhics.VectorMap.HorizontalAlignment.HA_CENTER, InterMAPhics.VectorMap.VerticalAlignment.VA_TOP);
                            break;

                        case Alignment.TopRight:
                            InterMAPhics.Interop.VectorMap.VectorMap_setTextAlignment(this.getNativeObject(), InterMAPhics.VectorMap.HorizontalAlignment.HA_RIGHT, InterMAPhics.VectorMap.VerticalAlignment.VA_TOP);
                            break;

                        case Alignment.MiddleLeft:
                            InterMAPhics.Interop.VectorMap.VectorMap_setTextAlignment(this.getNativeObject(), InterMAPhics.VectorMap.HorizontalAlignment.HA_LEFT, InterMAPhics.VectorMap.VerticalAlignment.VA_MIDDLE);
                            break;

                        case Alignment.MiddleCenter:
                            InterMAPhics.Interop.VectorMap.VectorMap_setTextAlignment(this.getNativeObject(), InterMAPhics.VectorMap.HorizontalAlignment.HA_CENTER, InterMAPhics.VectorMap.VerticalAlignment.VA_MIDDLE);
                            break;

                        case Alignment.MiddleRight:
                            InterMAPhics.Interop.VectorMap.VectorMap_setTextAlignment(this.getNativeObject(), InterMAPhics.VectorMap.HorizontalAlignment.HA_RIGHT, InterMAPhics.VectorMap.VerticalAlignment.VA_MIDDLE);
                            break;

                        case Alignment.BottomLeft:
                            InterMAPhics.Interop.VectorMap.VectorMap_setTextAlignment(this.getNativeObject(), InterMAPhics.VectorMap.HorizontalAlignment.HA_LEFT, InterMAPhics.VectorMap.VerticalAlignment.VA_BOTTOM);
                            break;

                        case Alignment.BottomCenter:
                            InterMAPhics.Interop.VectorMap.VectorMap_setTextAlignment(this.getNativeObject(), InterMAPhics.VectorMap.HorizontalAlignment.HA_CENTER, InterMAPhics.VectorMap.VerticalAlignment.VA_BOTTOM);
                            break;

                        case Alignment.BottomRight:
                            InterMAPhics.Interop.VectorMap.VectorMap_setTextAlignment(this.getNativeObject(), InterMAPhics.VectorMap.HorizontalAlignment.HA_RIGHT, InterMAPhics.VectorMap.VerticalAlignment.VA_BOTTOM);
                            break;
                    }

                }
               
                GC.KeepAlive(this);
            }
        }
        public ScreenPoint TextOffset
        {
            set
            {
                // Sends the X and Y pixel values of the point as two separate arguments.
                InterMAPhics.Interop.VectorMap.VectorMap_setTextOffset(this.getNativeObject(), value.X._pixelValue, value.Y._pixelValue);
                GC.KeepAlive(this);
            }
        }
        /// <summary>
        /// Read-only copy of the native format string into a new managed string.
        /// </summary>
        public String TextFormat { get { String outStr =
                                           new String(InterMAPhics.Interop.VectorMap.VectorMap_getTextFormat(this.getNativeObject()));
                                         GC.KeepAlive(this); return outStr; } }
        /// <summary>
        /// Casts the base map pointer to the native VectorMap type; the cast is unchecked, so the
        /// map must have been created natively as a vector map.
        /// </summary>
        public unsafe InterMAPhics.VectorMap *getNativeObject()
        {
            InterMAPhics.VectorMap *myObject = (InterMAPhics.VectorMap *)base.getNativeObject();
            return myObject;
        }
    }
}
