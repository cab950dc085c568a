/*
 * Presents a native S-57 chart feature to managed code as a BasicPresentation. It can add a
 * feature file, report the feature's identity, type, extent and database, and get or set display
 * options such as color table, symbol style, label and text visibility, and sounding visibility.
 * Each member gets the native pointer, makes one CInvokes call, converts enums case by case or by
 * numeric cast, and then calls GC.KeepAlive. Mariner settings go through three callback overloads
 * that differ only in the type of the value. CallbackExists queries the same mechanism using the
 * END_OF_LIST value.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public class S57Feature : BasicPresentation
    {
        /// <summary>
        /// Returns false without calling native code when the file is null or its native pointer is
        /// null; otherwise it returns the native result.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool addOneFeature(S57FeatureFile s57FeatureFile)
        {
            InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());

            // bRC starts false, so failing either null check falls through to a false result.
            bool bRC = false;
            if (s57FeatureFile != null)
            {
                InterMAPhics.S57FeatureFile* pys57FeatureFile = (s57FeatureFile).getNativeObject();
                if (pys57FeatureFile != null)
                {
                    bRC = CInvokes.dmx(pMyObject, pys57FeatureFile);
                }
            }
            GC.KeepAlive(this);
            return bRC;
        }

        public unsafe S57Information S57Info
        {
            get
            {
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)this.getNativeObject());
                // Each read builds a new S57Information from the native result, so two reads give
                // two separate objects.
                S57Information pyInfo = new S57Information(CInvokes.dmy(pMyObject));
                GC.KeepAlive(this);
                return pyInfo;
            }
        }

        #region Inheritted!!!

        public unsafe string FeatureName
        {
            set
            {
                // The ANSI buffer is allocated before the native pointer is fetched and freed
                // right after the call, so the native side cannot use this pointer once the setter
                // returns.
                sbyte* pySet = (sbyte*)Marshal.StringToHGlobalAnsi(value).ToPointer();
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
                CInvokes.dmz(pMyObject, pySet);
                System.IntPtr IntPtr = new IntPtr(pySet);
                Marshal.FreeHGlobal(IntPtr);
                GC.KeepAlive(this);
            }
            get
            {
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
                // The getter copies the native name into a new managed string rather than holding
                // the native pointer.
                string pyFeatureName = new string(CInvokes.dna(pMyObject));
                GC.KeepAlive(this);
                return pyFeatureName;
            }
        }

        public unsafe int FeatureID
        {
            get
            {
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
                int value = CInvokes.dnb(pMyObject);
                GC.KeepAlive(this);
                return value;
            }
        }
        /// <summary>
        /// The priority is passed through as reported, with no range enforced here.
        /// </summary>
        public unsafe int DisplayPriority
        {
            get
            {
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
                int value = CInvokes.dnc(pMyObject);
                GC.KeepAlive(this);
                return value;
            }
        }

        public unsafe S57FeatureType FeatureType
        {
            get
            {
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
                S57FeatureType pyFeatureType;
                // Seven native portrayal kinds map one-to-one; any other native value reads as
                // S57NoFeature.
                switch (CInvokes.dnd(pMyObject))
                {
                    case InterMAPhics.S57FeatureType.S57PortrayalPoint:
                        pyFeatureType = S57FeatureType.S57Point;
                        break;
                    case InterMAPhics.S57FeatureType.S57PortrayalLine:
                        pyFeatureType = S57FeatureType.S57Line;
                        break;
                    case InterMAPhics.S57FeatureType.S57PortrayalArea:
                        pyFeatureType = S57FeatureType.S57Area;
                        break;
                    case InterMAPhics.S57FeatureType.S57PortrayalPointText:
                        pyFeatureType = S57FeatureType.S57PointText;
                        break;
                    case InterMAPhics.S57FeatureType.S57PortrayalLineText:
                        pyFeatureType = S57FeatureType.S57LineText;
                        break;
                    case InterMAPhics.S57FeatureType.S57PortrayalAreaText:
                        pyFeatureType = S57FeatureType.S57AreaText;
                        break;
                    case InterMAPhics.S57FeatureType.S57PortrayalPoint3D:
                        pyFeatureType = S57FeatureType.S57Point3D;
                        break;
                    default:
                        pyFeatureType = S57FeatureType.S57NoFeature;
                        break;
                }
                GC.KeepAlive(this);
                return pyFeatureType;
            }
        }

        /// <summary>
        /// Values run from 0 to 11 in declaration order, and callback casts them straight to the
        /// native enum. Inserting or reordering members therefore changes which native setting a
        /// call reaches; END_OF_LIST is 11.
        /// </summary>
        public enum MarinerCallbackType
        {
            SAFETY_DEPTH = 0,
            SHALLOW_CONTOUR,
            SAFETY_CONTOUR,
            DEEP_CONTOUR,
            TWO_SHADES,
            SHALLOW_PATTERN,
            SHIPS_OUTLINE,
            DISTANCE_TAGS,
            TIME_TAGS,
            FULL_SECTORS,
            SCALE_SECTORS,
            END_OF_LIST
        }

        #endregion

        public unsafe string DatabaseName
        {
            get
            {
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
                string pyDatabaseName = new string(CInvokes.dne(pMyObject));
                GC.KeepAlive(this);
                return pyDatabaseName;
            }
        }
        public unsafe MapExtent Extent
        {
            get
            {
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
                // Each read wraps the native result in a new MapExtent.
                MapExtent pyExtent = new MapExtent(CInvokes.dnf(pMyObject));
                GC.KeepAlive(this);
                return pyExtent;
            }
        }
        public unsafe bool CallbackExists
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
                // Queries with END_OF_LIST rather than a specific mariner setting; the property
                // takes no argument, so it cannot ask about any one setting.
                bool val = CInvokes.dng(pMyObject, InterMAPhics.S57Feature.MarinerCallbackType.END_OF_LIST);
                GC.KeepAlive(this);
                return val;
            }
        }
        /// <summary>
        /// The overloads differ by value type: callback(SAFETY_DEPTH, 10.0) binds here,
        /// callback(SAFETY_DEPTH, 10) binds to the int version and callback(SHIPS_OUTLINE, true) to
        /// the bool version. Each forwards its value to the native call with the same static type.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool callback(MarinerCallbackType callbackType, double nValue)
        {
            // The enum is converted by numeric cast, so SAFETY_CONTOUR (2) arrives as native value
            // 2.
            bool val = CInvokes.dnh(((InterMAPhics.S57Feature*)getNativeObject()), (InterMAPhics.S57Feature.MarinerCallbackType)callbackType, nValue);
            GC.KeepAlive(this);
            return val;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool callback(MarinerCallbackType callbackType, int nValue)
        {
            bool val = CInvokes.dnh(((InterMAPhics.S57Feature*)getNativeObject()), (InterMAPhics.S57Feature.MarinerCallbackType)callbackType, nValue);
            GC.KeepAlive(this);
            return val;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool callback(MarinerCallbackType callbackType, [MarshalAs(UnmanagedType.U1)] bool bFlag)
        {
            bool val = CInvokes.dnh(((InterMAPhics.S57Feature*)getNativeObject()), (InterMAPhics.S57Feature.MarinerCallbackType)callbackType, bFlag);
            GC.KeepAlive(this);
            return val;
        }

        public unsafe S57MapLayer.ColorType ColorTable
        {
            get
            {
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
                // DAY is the starting value, and the default case also gives DAY, so any native
                // color outside the four known ones reads as DAY.
                S57MapLayer.ColorType pyValue = S57MapLayer.ColorType.DAY;
                switch (CInvokes.dnj(pMyObject))
                {
                    case InterMAPhics.S57MapLayer.ColorType.COLOR_DAY:
                        pyValue = S57MapLayer.ColorType.DAY;
                        break;
                    case InterMAPhics.S57MapLayer.ColorType.COLOR_NIGHT:
                        pyValue = S57MapLayer.ColorType.NIGHT;
                        break;
                    case InterMAPhics.S57MapLayer.ColorType.COLOR_DUSK:
                        pyValue = S57MapLayer.ColorType.DUSK;
                        break;
                    case InterMAPhics.S57MapLayer.ColorType.COLOR_CUSTOM:
                        pyValue = S57MapLayer.ColorType.CUSTOM;
                        break;
                    default:
                        pyValue = S57MapLayer.ColorType.DAY;
                        break;
                }
                GC.KeepAlive(this);
                return pyValue;
            }
            set
            {
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
                // A managed value that matches none of the four cases sends COLOR_DAY.
                InterMAPhics.S57MapLayer.ColorType pyValue = InterMAPhics.S57MapLayer.ColorType.COLOR_DAY;
                switch (value)
                {
                    case S57MapLayer.ColorType.DAY:
                        pyValue = InterMAPhics.S57MapLayer.ColorType.COLOR_DAY;
                        break;
                    case S57MapLayer.ColorType.NIGHT:
                        pyValue = InterMAPhics.S57MapLayer.ColorType.COLOR_NIGHT;
                        break;
                    case S57MapLayer.ColorType.DUSK:
                        pyValue = InterMAPhics.S57MapLayer.ColorType.COLOR_DUSK;
                        break;
                    case S57MapLayer.ColorType.CUSTOM:
                        pyValue = InterMAPhics.S57MapLayer.ColorType.COLOR_CUSTOM;
                        break;
                }
                CInvokes.dni(pMyObject, pyValue);
                GC.KeepAlive(this);
            }
        }
        public unsafe void clearColorTableSetting()
        {
            InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
            CInvokes.dnk(pMyObject);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Read-only here; no setter is exposed for this flag.
        /// </summary>
        public unsafe bool MinMaxViewRangeOverride
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
                bool val = CInvokes.dnl(pMyObject);
                GC.KeepAlive(this);
                return val;
            }
        }
        /// <summary>
        /// This property and the visibility properties after it are direct get and set pairs over
        /// native calls, marshaled as one-byte bools with no managed caching, so each read asks the
        /// native object.
        /// </summary>
        public unsafe bool UseS52SymbolStyles
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
                bool val = CInvokes.dnn(pMyObject);
                GC.KeepAlive(this);
                return val;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
                CInvokes.dnm(pMyObject, value);
                GC.KeepAlive(this);
            }
        }

        public unsafe bool VisibilityOfLabelInformation
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
                bool val = CInvokes.dnp(pMyObject);
                GC.KeepAlive(this);
                return val;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
                CInvokes.dno(pMyObject, value);
                GC.KeepAlive(this);
            }
        }

        public unsafe bool VisibilityOfTextInformation
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
                bool val = CInvokes.dnr(pMyObject);
                GC.KeepAlive(this);
                return val;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
                CInvokes.dnq(pMyObject, value);
                GC.KeepAlive(this);
            }
        }

        public unsafe bool ShallowSoundingVisibility
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
                bool val = CInvokes.dnt(pMyObject);
                GC.KeepAlive(this);
                return val;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
                CInvokes.dns(pMyObject, value);
                GC.KeepAlive(this);
            }
        }
        public unsafe bool DeepSoundingVisibility
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
                bool val = CInvokes.dnv(pMyObject);
                GC.KeepAlive(this);
                return val;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                InterMAPhics.S57Feature* pMyObject = ((InterMAPhics.S57Feature*)getNativeObject());
                CInvokes.dnu(pMyObject, value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Hides the base accessor and returns the S-57 feature pointer type; the cast is not
        /// checked.
        /// </summary>
        public new unsafe InterMAPhics.S57Feature* getNativeObject()
        {
            return (InterMAPhics.S57Feature*)base.getNativeObject();
        }
    }
}
