/*
 * Exposes a native DAFIF map source to managed code as a TiledMapSource subclass. Every member
 * fetches the native pointer through getNativeObject, makes one call through CInvokes, and turns
 * the result into a managed string, list, enum, style object or number. Strings going to native
 * code are copied into a temporary ANSI buffer that is freed right after the call. The style
 * getters build a new wrapper on every read and store it in a field, so each field holds only the
 * value read most recently. The two enums give managed types for the feature kind and for the
 * attribute list the native side reports.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public class DAFIFMapSource : TiledMapSource
    {
        /// <summary>
        /// Plain holder of public fields with no logic; numValues is never checked against the
        /// lengths of attributeValues or attributeValueDescriptions, and both lists start out null.
        /// </summary>
        public class DAFIFAttributeData
        {
            public DAFIFAttributeData() { }
            public int numValues;
            public string attributeName;
            public string attributeDescription;
            public List<string> attributeValues;
            public List<string> attributeValueDescriptions;
        }
        /// <summary>
        /// Each member after NoAttribute is a distinct single bit, so values can be OR-ed without
        /// overlap: Navigation | Fuel is 0x4 | 0x400 = 0x404, and testing either bit still recovers
        /// both.
        /// </summary>
        public enum DAFIFAttributeType
        {
            NoAttribute = 0,
            Supplemental1 = 0x1,
            Supplemental2 = 0x2,
            Navigation = 0x4,
            PR = 0x8,
            Waypoints = 0x10,
            Saus = 0x20,
            Heliport = 0x40,
            Boundary = 0x80,
            ATS1 = 0x100,
            ATS2 = 0x200,
            Fuel = 0x400,
            Oil = 0x800,
            Country = 0x1000,
            State = 0x2000,
            Surface = 0x4000
        };
        /// <summary>
        /// The FeatureType getter maps these case by case from the native kinds, so their numbers
        /// need not match the native enum.
        /// </summary>
        public enum DAFIFFeatureType
        {
            Point = 0,
            Text = 1,
            Line = 2,
            Area = 3,
            Runway = 4,
            NoFeature = 5
        };

        /// <summary>
        /// Filled by getAvailableAttributesList and replaced on every call to it.
        /// </summary>
        List<DAFIFAttributeType> _attributesList;
        LineStyle _lineStyle;
        FillStyle _fillStyle;
        BasicFont _basicFont;
        Symbol _symbol;

        /// <summary>
        /// Each read copies the native name into a new managed string.
        /// </summary>
        public unsafe string LibraryName
        {
            get
            {
                InterMAPhics.DAFIFMapSource* pMyObject = ((InterMAPhics.DAFIFMapSource*)getNativeObject());
                string pyLibraryName = new string(CInvokes.ekn(pMyObject));
                // Keeps this wrapper reachable until the native call has returned, so it cannot be
                // collected while only the raw pointer is in use.
                GC.KeepAlive(this);
                return pyLibraryName;
            }
        }
        public unsafe List<DAFIFAttributeType> getAvailableAttributesList()
        {
            InterMAPhics.DAFIFMapSource* pMyObject = ((InterMAPhics.DAFIFMapSource*)getNativeObject());
            // CInvokes.cri converts the native result into a managed list, and the field is
            // overwritten each time, so a caller holding an earlier list keeps the old instance.
            _attributesList = CInvokes.cri(CInvokes.eko(pMyObject));
            GC.KeepAlive(this);
            return _attributesList;
        }
        public unsafe string Expression
        {
            get
            {
                InterMAPhics.DAFIFMapSource* pMyObject = ((InterMAPhics.DAFIFMapSource*)getNativeObject());
                string pyExpression = new string(CInvokes.ekr(pMyObject));
                GC.KeepAlive(this);
                return pyExpression;
            }
            set
            {
                InterMAPhics.DAFIFMapSource* pMyObject = ((InterMAPhics.DAFIFMapSource*)getNativeObject());
                // Allocates an unmanaged ANSI copy of value; characters the system code page
                // cannot represent may be changed in this conversion.
                sbyte* pyValue = (sbyte*)Marshal.StringToHGlobalAnsi(value).ToPointer();
                bool bRC = CInvokes.ekq(pMyObject, pyValue);
                // The buffer is freed before bRC is checked, so it is released whether or not the
                // exception below is thrown.
                System.IntPtr valueIntPtr = new IntPtr(pyValue);
                Marshal.FreeHGlobal(valueIntPtr);
                // A false return from the native setter becomes an AdvancedMappingException
                // carrying InvalidInputParameters.
                if (!bRC)
                {
                    AdvancedMappingException amError = new AdvancedMappingException();
                    amError.ErrorValue = AdvancedMappingReturnCode.InvalidInputParameters;
                    throw amError;
                }
                GC.KeepAlive(this);
            }
        }
        public unsafe DAFIFFeatureType FeatureType
        {
            get
            {
                InterMAPhics.DAFIFMapSource* pMyObject = ((InterMAPhics.DAFIFMapSource*)getNativeObject());
                // Point is the fallback: a native value that matches no case leaves pyType as
                // Point.
                DAFIFFeatureType pyType = DAFIFFeatureType.Point;
                switch (CInvokes.eks(pMyObject))
                {
                    case InterMAPhics.DAFIFFeatureType.DAFIFPoint:
                        pyType = DAFIFFeatureType.Point;
                        break;
                    case InterMAPhics.DAFIFFeatureType.DAFIFText:
                        pyType = DAFIFFeatureType.Text;
                        break;
                    case InterMAPhics.DAFIFFeatureType.DAFIFLine:
                        pyType = DAFIFFeatureType.Line;
                        break;
                    case InterMAPhics.DAFIFFeatureType.DAFIFArea:
                        pyType = DAFIFFeatureType.Area;
                        break;
                    case InterMAPhics.DAFIFFeatureType.DAFIFRunway:
                        pyType = DAFIFFeatureType.Runway;
                        break;
                    case InterMAPhics.DAFIFFeatureType.DAFIFNoFeature:
                        pyType = DAFIFFeatureType.NoFeature;
                        break;
                }
                GC.KeepAlive(this);
                return pyType;
            }
        }
        public unsafe string FeatureDescription
        {
            get
            {
                InterMAPhics.DAFIFMapSource* pMyObject = ((InterMAPhics.DAFIFMapSource*)getNativeObject());
                string pyDescription = new string(CInvokes.ekt(pMyObject));
                GC.KeepAlive(this);
                return pyDescription;
            }
        }

        /// <summary>
        /// A fixed tag; the native object is not queried.
        /// </summary>
        public override MapType TypeOfMap { get { return MapType.DAFIFMap; } }

        public unsafe LineStyle MapLineStyle
        {
            get
            {
                // A null native style gives null; otherwise LineStyle.getLineStyle builds a new
                // wrapper, which is also stored in _lineStyle.
                InterMAPhics.LineStyle* pLineStyle = CInvokes.ekv(((InterMAPhics.DAFIFMapSource*)getNativeObject()));
                if (pLineStyle != null)
                    _lineStyle = LineStyle.getLineStyle(pLineStyle);
                else
                    _lineStyle = null;
                return _lineStyle;
            }
        }

        public unsafe FillStyle MapFillStyle
        {
            get
            {
                // Same null-to-null pattern as MapLineStyle, applied to the fill style.
                InterMAPhics.FillStyle* pFillStyle = CInvokes.eky(((InterMAPhics.DAFIFMapSource*)getNativeObject()));
                if (pFillStyle != null)
                    _fillStyle = FillStyle.getFillStyle(pFillStyle);
                else
                    _fillStyle = null;
                return _fillStyle;
            }
        }

        public unsafe Symbol MapSymbol
        {
            get
            {
                // Same pattern again, applied to the symbol.
                InterMAPhics.Symbol* pSymbol = CInvokes.ekx(((InterMAPhics.DAFIFMapSource*)getNativeObject()));
                if (pSymbol != null)
                    _symbol = Symbol.getSymbol(pSymbol);
                else
                    _symbol = null;
                return _symbol;
            }
        }

        /// <summary>
        /// This getter and the two size getters after it return the native unsigned value
        /// unchanged, with no range check.
        /// </summary>
        public unsafe uint FontSize
        {
            get
            {
                InterMAPhics.DAFIFMapSource* pMyObject = ((InterMAPhics.DAFIFMapSource*)getNativeObject());
                uint val = CInvokes.ela(pMyObject);
                GC.KeepAlive(this);
                return val;
            }
        }

        public unsafe uint SymbolSize
        {
            get
            {
                InterMAPhics.DAFIFMapSource* pMyObject = ((InterMAPhics.DAFIFMapSource*)getNativeObject());
                uint val = CInvokes.eld(pMyObject);
                GC.KeepAlive(this);
                return val;
            }
        }

        public unsafe uint LineWidth
        {
            get
            {
                InterMAPhics.DAFIFMapSource* pMyObject = ((InterMAPhics.DAFIFMapSource*)getNativeObject());
                uint val = CInvokes.ekw(pMyObject);
                GC.KeepAlive(this);
                return val;
            }
        }

        /// <summary>
        /// Hides the base method and returns a narrower pointer type; the cast assumes the base
        /// native object really is a DAFIF map source, and nothing checks that.
        /// </summary>
        public unsafe new InterMAPhics.DAFIFMapSource* getNativeObject()
        {
            return (InterMAPhics.DAFIFMapSource*)base.getNativeObject();
        }
    }
}
