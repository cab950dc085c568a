using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace SolviZa
{
    /// <summary>
    /// Information about a chart or data source
    /// </summary>
    /// <seealso cref="SolviZa!SolviZa.BaseObject" />
    public partial class MapSourceInfo : BaseObject
    {
        /// <summary>
        /// The information of the given map source, read from its native object.
        /// </summary>
        internal unsafe MapSourceInfo(InterMAPhics.MapSourceInfo* nativeInfo)
        {
            setNativeObject(nativeInfo);
        }

        /// <summary>
        /// Only the authority classes nested in this file use this type; nothing shown here reads
        /// or writes the field, so it stays null unless other code assigns it.
        /// </summary>
        internal AuthorityData authority_data = null;
        /// <summary>
        /// Map source
        /// </summary>
		public string Path
        {
            get
            {
                unsafe
                {
                    InterMAPhics.MapSourceInfo* ptr = (InterMAPhics.MapSourceInfo*)getNativeObject();
                    if (ptr == null)
                    {
                        return null;
                    }
                    // The engine returns a pointer to its own buffer, and new string copies it at
                    // once. The managed string must not keep that pointer once the native object
                    // can be released.
                    sbyte* _path = Module1.eoc(ptr);
                    if (_path != null)
                    {
                        string csString = new string(_path);
                        // Keeps this wrapper reachable until the native read and the copy into a
                        // managed string are done, so the native object cannot be finalized while
                        // it is in use.
                        GC.KeepAlive(this);
                        return csString;
                    }
                    else
                    {
                        GC.KeepAlive(this);
                        return null;
                    }
                }
            }

            set
            {
                unsafe
                {
                    // The string is turned into an ANSI copy in unmanaged memory, so characters
                    // outside the current code page are lost or replaced. A null value gives a
                    // zero pointer, and that zero pointer is passed on to the engine.
                    IntPtr ptr2 = Marshal.StringToHGlobalAnsi(value);
                    sbyte* _value = (sbyte*)ptr2.ToPointer();
                    // Unlike the getter, this does not check for a null native object, so the
                    // engine receives whatever pointer is stored.
                    InterMAPhics.Object* _this = base.getNativeObject();
                    Module1.eob((InterMAPhics.MapSourceInfo*)_this, _value);
                    // Frees the unmanaged copy right after the call returns, so the engine must
                    // copy the text rather than keep the pointer.
                    Marshal.FreeHGlobal(ptr2);
                    GC.KeepAlive(this);
                }
            }

        }
        /// <summary>
        /// Map title
        /// </summary>
		public string Title
        {
            get
            {
                unsafe
                {
                    InterMAPhics.MapSourceInfo* ptr = (InterMAPhics.MapSourceInfo*)getNativeObject();
                    if (ptr == null)
                    {
                        return null;
                    }
                    sbyte* title = Module1.eoe(ptr);
                    if (title != null)
                    {
                        string csString = new string(title);
                        GC.KeepAlive(this);
                        return csString;
                    }
                    else
                    {
                        GC.KeepAlive(this);
                        return null;
                    }
                }
            }

            set
            {
                unsafe
                {
                    // Same marshalling as Path: an ANSI copy in unmanaged memory that is freed
                    // straight after the engine call.
                    IntPtr i = Marshal.StringToHGlobalAnsi(value);
                    sbyte* _value = (sbyte*)i.ToPointer();
                    InterMAPhics.Object* _this = base.getNativeObject();
                    Module1.eod((InterMAPhics.MapSourceInfo*)_this, _value);
                    Marshal.FreeHGlobal(i);
                    GC.KeepAlive(this);
                }
            }
        }
        /// <summary>
        /// Map softcopy format
        /// </summary>
        public uint getMapSourceType()
        {
            unsafe
            {
                // Returns 0 when there is no native object. The low 16 bits hold the base source
                // type and the higher bits hold flags. For example, 0x40000 | 10 is S63 combined
                // with the S57 base type, and masking with BaseSourceType (0xFFFF) gives back 10.
                InterMAPhics.MapSourceInfo* _this = (InterMAPhics.MapSourceInfo*)this.getNativeObject();
                if (_this == null)
                    return 0;

                uint __ret = Module1.eec(_this);
                GC.KeepAlive(this);
                return __ret;
            }
        }
        /// <summary>
        /// Map type
        /// </summary>
        public void setMapSourceType(uint type)
        {
            unsafe
            {
                InterMAPhics.MapSourceInfo* _this = (InterMAPhics.MapSourceInfo*)this.getNativeObject();
                // When the native object is missing the value is dropped without any error.
                if (_this != null)
                {
                    Module1.eof(_this, type);
                }
                GC.KeepAlive(this);
            }
        }
        /// <summary>
        /// Map data type (raster, vector or elevation)
        /// </summary>
		public MapDataType DataType
        {
            get
            {
                unsafe
                {
                    InterMAPhics.MapSourceInfo* _this = (InterMAPhics.MapSourceInfo*)this.getNativeObject();
                    if (_this == null)
                        return MapDataType.NoData;

                    // The native and managed enums are mapped case by case rather than cast, so
                    // managed numbers such as 65537 need not match the native ones. Any value not
                    // listed falls back to NoData.
                    InterMAPhics.MapSourceInfo.MapDataType _ret = Module1.eoh(_this);

                    switch (_ret)
                    {
                        case InterMAPhics.MapSourceInfo.MapDataType.NoData:
                            return MapDataType.NoData;
                        case InterMAPhics.MapSourceInfo.MapDataType.RasterARGB:
                            return MapDataType.RasterARGB;
                        case InterMAPhics.MapSourceInfo.MapDataType.RasterL8:
                            return MapDataType.RasterL8;
                        case InterMAPhics.MapSourceInfo.MapDataType.RasterPalette6x6x6:
                            return MapDataType.RasterPalette6x6x6;
                        case InterMAPhics.MapSourceInfo.MapDataType.Elevation:
                            return MapDataType.Elevation;
                        case InterMAPhics.MapSourceInfo.MapDataType.ElevationTerrain:
                            return MapDataType.ElevationTerrain;
                        case InterMAPhics.MapSourceInfo.MapDataType.VectorPoints:
                            return MapDataType.VectorPoints;
                        case InterMAPhics.MapSourceInfo.MapDataType.VectorLines:
                            return MapDataType.VectorLines;
                        case InterMAPhics.MapSourceInfo.MapDataType.VectorAreas:
                            return MapDataType.VectorAreas;
                        case InterMAPhics.MapSourceInfo.MapDataType.VectorText:
                            return MapDataType.VectorText;
                        case InterMAPhics.MapSourceInfo.MapDataType.Elevation32F:
                            return MapDataType.Elevation32F;
                        default:
                            return MapDataType.NoData;
                    }
                }
            }

            set
            {
                unsafe
                {
                    InterMAPhics.MapSourceInfo* _this = (InterMAPhics.MapSourceInfo*)this.getNativeObject();
                    if (_this != null)
                    {
                        // Each managed value is translated to its native member. Values outside
                        // the enum, for example a cast int, are stored as NoData.
                        switch (value)
                        {
                            case MapDataType.NoData:
                                Module1.eog(_this, InterMAPhics.MapSourceInfo.MapDataType.NoData);
                                break;
                            case MapDataType.RasterARGB:
                                Module1.eog(_this, InterMAPhics.MapSourceInfo.MapDataType.RasterARGB);
                                break;
                            case MapDataType.RasterL8:
                                Module1.eog(_this, InterMAPhics.MapSourceInfo.MapDataType.RasterL8);
                                break;
                            case MapDataType.RasterPalette6x6x6:
                                Module1.eog(_this, InterMAPhics.MapSourceInfo.MapDataType.RasterPalette6x6x6);
                                break;
                            case MapDataType.Elevation:
                                Module1.eog(_this, InterMAPhics.MapSourceInfo.MapDataType.Elevation);
                                break;
                            case MapDataType.ElevationTerrain:
                                Module1.eog(_this, InterMAPhics.MapSourceInfo.MapDataType.ElevationTerrain);
                                break;
                            case MapDataType.VectorPoints:
                                Module1.eog(_this, InterMAPhics.MapSourceInfo.MapDataType.VectorPoints);
                                break;
                            case MapDataType.VectorLines:
                                Module1.eog(_this, InterMAPhics.MapSourceInfo.MapDataType.VectorLines);
                                break;
                            case MapDataType.VectorAreas:
                                Module1.eog(_this, InterMAPhics.MapSourceInfo.MapDataType.VectorAreas);
                                break;
                            case MapDataType.VectorText:
                                Module1.eog(_this, InterMAPhics.MapSourceInfo.MapDataType.VectorText);
                                break;
                            case MapDataType.Elevation32F:
                                Module1.eog(_this, InterMAPhics.MapSourceInfo.MapDataType.Elevation32F);
                                break;
                            default:
                                Module1.eog(_this, InterMAPhics.MapSourceInfo.MapDataType.NoData);
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Used to hold data specified in the data source that doesnt already hold a
        /// property name from the InterMAPhics.MapInfo class.
        /// </summary>
		public string MapSourceDescription
        {
            get
            {
                unsafe
                {
                    InterMAPhics.MapSourceInfo* _this = (InterMAPhics.MapSourceInfo*)this.getNativeObject();
                    if (_this == null)
                        return null;

                    // This reads the source description even though the variable name says
                    // otherwise.
                    sbyte* _polygonProjection = Module1.eol(_this);
                    if (_polygonProjection != null)
                    {
                        string csString = new string(_polygonProjection);
                        GC.KeepAlive(this);
                        return csString;
                    }
                    else
                    {
                        GC.KeepAlive(this);
                        return null;
                    }
                }
            }
        }
        /// <summary>
        /// Map scale
        /// </summary>
		public string ScaleInformation
        {
            get
            {
                unsafe
                {
                    InterMAPhics.MapSourceInfo* _this = (InterMAPhics.MapSourceInfo*)this.getNativeObject();
                    if (_this == null)
                        return null;

                    sbyte* _polygonProjection = Module1.eom(_this);
                    if (_polygonProjection != null)
                    {
                        string csString = new string(_polygonProjection);
                        GC.KeepAlive(this);
                        return csString;
                    }
                    else
                    {
                        GC.KeepAlive(this);
                        return null;
                    }
                }
            }
        }
        /// <summary>
        /// Scale at which the map appears at a 1:1 pixel ratio in fractions of a meter
        /// </summary>
        /// <param name="projection">Map projection</param>
        /// <param name="model">Model of the surface of the earth, used to calculate latitude long conversions.</param>
        /// <returns>
        /// Resolution measured as a fraction of a meter.
        /// meters_per_pixel = MapSourceInfo.getResolution(...); fractional_meters_per_pixel = meters_per_pixel.getMeterFraction().
        /// </returns>
        public Meter getResolution(Projection projection, SpheroidModel model)
        {
            // Defaults to tile resolution. Call the overload with
            // MapResolutionType_NativeResolution to get the source's own resolution.
            return getResolution(projection, model, MapResolutionType.MapResolutionType_TileResolution);
        }
        /// <summary>
        /// Number of fields available
        /// </summary>
        /// <returns></returns>
        public int FieldCount
        {
            get
            {
                unsafe
                {
                    InterMAPhics.MapSourceInfo* _this = (InterMAPhics.MapSourceInfo*)this.getNativeObject();
                    if (_this != null)
                    {
                        // Valid indexes for get_FieldName and the FieldType indexer run from 0 to
                        // FieldCount - 1.
                        int __ret = Module1.eoo(_this);
                        GC.KeepAlive(this);
                        return __ret;
                    }
                    else
                    {
                        GC.KeepAlive(this);
                        // A wrapper with no native object reports zero fields, not an error.
                        return 0;
                    }
                }
            }
        }
        /// <summary>
        /// The field's name
        /// </summary>
        /// <param name="index">field index</param>
        /// <returns></returns>
        public string get_FieldName(int index)
        {
            unsafe
            {
                InterMAPhics.MapSourceInfo* _this = (InterMAPhics.MapSourceInfo*)this.getNativeObject();
                if (_this == null)
                    return null;

                // A negative index becomes a very large uint here, and range checking is left to
                // the engine. A null return is passed on to the caller as null.
                sbyte* __ret = Module1.eop(_this, (uint)index);
                if (__ret != null)
                {
                    string csString = new string(__ret);
                    GC.KeepAlive(this);
                    return csString;

                }
                else
                {
                    GC.KeepAlive(this);
                    return null;
                }
            }
        }
        /// <summary>
        /// Return the field's data type (numeric, string)
        /// </summary>
        /// <param name="index">field index</param>
        [IndexerName("FieldType")]
        public Field.DataType this[int index]
        {
            get
            {
                unsafe
                {
                    InterMAPhics.MapSourceInfo* _this = (InterMAPhics.MapSourceInfo*)this.getNativeObject();
                    // A missing native object and an unknown native type both give Empty, so Empty
                    // does not prove that the field exists.
                    if (_this == null)
                    {
                        GC.KeepAlive(this);
                        return Field.DataType.Empty;
                    }
                    // The same uint cast as get_FieldName applies, so negative indexes wrap
                    // around.
                    InterMAPhics.Field.Type _ret = Module1.eoq(_this, (uint)index);

                    switch (_ret)
                    {
                        case InterMAPhics.Field.Type.Empty:
                            return Field.DataType.Empty;
                        case InterMAPhics.Field.Type.String:
                            return Field.DataType.String;
                        case InterMAPhics.Field.Type.Numeric:
                            return Field.DataType.Numeric;
                        default:
                            return Field.DataType.Empty;
                    }
                }
            }
        }
        /// <summary>
        /// Map units of measurement. Specify the view data's units type for
        /// different measurement techniques (DepthAngular for depth
        /// measurements, Angular for positions)
        /// </summary>
        public Dictionary<BaseObject.MeasurementTag, BaseObject.UnitsOfMeasure> MapUnitsOfMeasure
        {
            set
            {
                unsafe
                {
                    // A null dictionary leaves the current units unchanged instead of clearing
                    // them.
                    if (value == null)
                    {
                        GC.KeepAlive(this);
                        return;
                    }
                    // Unlike the other members, this setter does not check for a null native
                    // object before using it.
                    InterMAPhics.MapSourceInfo* _this = (InterMAPhics.MapSourceInfo*)this.getNativeObject();
                    foreach (KeyValuePair<BaseObject.MeasurementTag, BaseObject.UnitsOfMeasure> kv in value)
                    {
                        InterMAPhics.Object.MeasurementTag mt;

                        switch (kv.Key)
                        {
                            case BaseObject.MeasurementTag.Measurement_Units:
                                mt = InterMAPhics.Object.MeasurementTag.Measurement_Units;
                                break;
                            case BaseObject.MeasurementTag.Measurement_Depth:
                                mt = InterMAPhics.Object.MeasurementTag.Measurement_Depth;
                                break;
                            default:
                                // Only Units and Depth tags are sent to the engine; entries with
                                // any other tag are skipped without notice.
                                continue;
                        }

                        InterMAPhics.Object.UnitsOfMeasure uom;

                        switch (kv.Value)
                        {
                            case BaseObject.UnitsOfMeasure.Meters:
                                uom = InterMAPhics.Object.UnitsOfMeasure.Meters;
                                break;
                            case BaseObject.UnitsOfMeasure.Feet:
                                uom = InterMAPhics.Object.UnitsOfMeasure.Feet;
                                break;
                            case BaseObject.UnitsOfMeasure.Fathoms:
                                uom = InterMAPhics.Object.UnitsOfMeasure.Fathoms;
                                break;
                            case BaseObject.UnitsOfMeasure.Statute_Miles:
                                uom = InterMAPhics.Object.UnitsOfMeasure.Statute_Miles;
                                break;
                            case BaseObject.UnitsOfMeasure.Nautical_Miles:
                                uom = InterMAPhics.Object.UnitsOfMeasure.Nautical_Miles;
                                break;
                            case BaseObject.UnitsOfMeasure.U_S__Nautical_Miles:
                                uom = InterMAPhics.Object.UnitsOfMeasure.U_S__Nautical_Miles;
                                break;
                            case BaseObject.UnitsOfMeasure.Arc_Seconds:
                                uom = InterMAPhics.Object.UnitsOfMeasure.Arc_Seconds;
                                break;
                            case BaseObject.UnitsOfMeasure.Arc_Minutes:
                                uom = InterMAPhics.Object.UnitsOfMeasure.Arc_Minutes;
                                break;
                            default:
                                // Units not listed here are skipped, so an entry whose units
                                // cannot be converted leaves the engine's previous setting for
                                // that tag.
                                continue;

                        }

                        // Each pair is applied one at a time, in the dictionary's enumeration
                        // order.
                        Module1.eot(_this, uom, mt);
                    }
                    GC.KeepAlive(this);
                }
            }
        }
        /// <summary>
        /// This method returns an integer where each bit of the integer reflects what local 
        /// caching mode the map source is in.
        /// </summary>
        /// <returns>
        /// 0 = No Local Cache
        /// 1 = Clean Old Cache
        /// 2 = Keep Data In File
        /// 4 = Create Own Folder
        /// 8 = Update Incomplete Cache Data
        /// </returns>
        public int getLocalCacheMode()
        {
            unsafe
            {
                InterMAPhics.MapSourceInfo* _this = (InterMAPhics.MapSourceInfo*)this.getNativeObject();
                if (_this == null)
                    return 0;

                // The result is a bit set of LocalCacheMode values. For example, 6 means
                // KeepDataInFile (2) together with CreateOwnFolder (4).
                int __ret = Module1.eow(_this);
                GC.KeepAlive(this);
                return __ret;
            }
        }
        /// <summary>
        /// This method returns a String indicating the path to the Local Cache Directory
        /// </summary>
		public string getLocalCache()
        {
            string theString = null;
            unsafe
            {
                InterMAPhics.MapSourceInfo* _this = (InterMAPhics.MapSourceInfo*)this.getNativeObject();
                if (_this == null)
                    return theString;

                // Unlike Path and Title, the returned pointer is not checked for null before the
                // string is built.
                theString = new string(Module1.eox(_this));
                GC.KeepAlive(this);
                return theString;
            }

        }
        /// <summary>
        /// Transfer protocol that the source should use to transfer data
        /// </summary>
        public int TransferProtocols
        {
            get
            {
                // Stays 0 when there is no native object.
                int retVal = 0;
                unsafe
                {
                    InterMAPhics.MapSourceInfo* _this = (InterMAPhics.MapSourceInfo*)this.getNativeObject();
                    if (_this != null)
                    {
                        // The value is an int as the engine returns it. TransferProtocolMode lists
                        // 0 for Direct and 1 for TryHTTPFirst.
                        retVal = Module1.epc(_this);
                    }
                    GC.KeepAlive(this);
                }
                return retVal;
            }

            set
            {
                unsafe
                {
                    InterMAPhics.MapSourceInfo* _this = (InterMAPhics.MapSourceInfo*)this.getNativeObject();
                    if (_this != null)
                    {
                        Module1.epb(_this, value);
                    }
                    GC.KeepAlive(this);
                }
            }
        }

        internal unsafe InterMAPhics.MapSourceInfo* getNativeObject()
        {
            // Hides the base method, so callers inside this class get a pointer already typed as
            // the native map source.
            return (InterMAPhics.MapSourceInfo*)base.getNativeObject();
        }
        /// <summary>
        /// This container is used to update a MapSource based on a
        /// list of filepath strings and the associated update type.
        /// 
        /// </summary>
        public struct MapUpdate
        {
            /// <summary>
            /// The path of a file or directory, read according to type.
            /// </summary>
            public string path;
            public MapUpdateType type;

            public MapUpdate(string path, MapUpdateType type)
            {
                this.path = path;
                this.type = type;
            }
        }

        /// <summary>
        /// WebServiceSource specific.
        /// </summary>
        public class WS_Source_Attribute
        {
            public WS_Source_ImageType imageType = WS_Source_ImageType.WS_Source_ImageType_None;
            public bool transparent = false;
            public string id_SRS = null;
        }
        /// <summary>
        /// HTTPS_AuthorityData specific.
        /// </summary>
        public class HTTPS_AuthorityData
        {
            public string fileLocation = null;
            public string userName = null;
            public string password = null;
            public string keys = null;
            public string checkHostNameOnly = null;
            public string formatType = null;
        }
        /// <summary>
        /// S63_Authority specific.
        /// 
        /// </summary>
        public class S63_AuthorityData
        {
            /// <summary>
            /// Holds 1900-01-01 until it is set, as a marker that no GPS time was given.
            /// </summary>
            public DateTime gpsTime = new DateTime(1900, 1, 1);
            public string hardwareID = null;
            public string userPermitFile = null;
            public string userPermitString = null;
            public string manufactureID = null;
            public string manufactureKey = null;
            public string file_SAKey = null;
            public string certificateStore_SAKey = null;
            public List<string> list_cellPermitFiles = null;
            /// <summary>
            /// -1 is the default, distinct from 0 and 1, so "not set" can be told apart from an
            /// explicit choice.
            /// </summary>
            public int allowMultSAKeys = -1;
            // if true, will check the ECS002OH.000 userPermit.txt file name 
			// with the user permit period. The file name will be ECSxxxOH.000
			// where X specifies the month and year of the permit file.
			// Ex, Sept 2023 will be ECS002OH.000
			// Aug 2023 will be ECS001OH.000
			// When False, will not check the file name. However, the certificate will insure
			// that new permits are valid.
			public bool checkPerimtFileName = false;
        }

        /// <summary>
        /// The source and its specified authority data
        /// </summary>
		public class AuthorityData
        {
            public S63_AuthorityData s63_Authority = null;
            public HTTPS_AuthorityData https_Authority = null;

            public AuthorityData()
            {
                // Repeats the field initializers, so both kinds of authority start out absent.
                s63_Authority = null;
                https_Authority = null;
            }

            public S63_AuthorityData AuthorityData_S63
            {
                get
                {
                    return s63_Authority;
                }

                set
                {
                    // Assigning null is ignored, so once an authority has been set it cannot be
                    // cleared through this property; only the public field can clear it.
                    if (value != null)
                    {
                        s63_Authority = value;
                    }
                }
            }

            public HTTPS_AuthorityData AuthorityData_HTTPS
            {
                get
                {
                    return https_Authority;
                }

                set
                {
                    if (value != null)
                    {
                        https_Authority = value;
                    }
                }
            }
        }

        /// <summary>
        /// Map Type
        /// </summary>
		public enum MapSourceType
        {
            /// <summary>
            /// Unknown source
            /// </summary>
            UnknownSource,
            /// <summary>
            /// Raster Product Format
            /// </summary>
            RPF,
            /// <summary>
            /// Vector product format
            /// </summary>
            VPF,
            /// <summary>
            /// Digital aeronautical flight information file
            /// </summary>
            DAFIF,
            /// <summary>
            /// ESRI shape file
            /// </summary>
            EsriShapeFile,
            /// <summary>
            /// Jpeg2000. 
            /// Format for file storage directly downloaded from websites. Uses the 
            /// world file format to specify breadth and depth. Requires authentication.
            /// </summary>
            Jpeg2k,
            /// <summary>
            /// Same ordering rule as above: values follow declaration order, so inserting a member
            /// in the middle renumbers everything after it.
            /// </summary>
            MrSid,
            /// <summary>
            /// TIFF image. File format using a TIF or TIFF extension
            /// </summary> 
            Tiff,
            /// <summary>
            /// DTED
            /// United States Department of Defense single tiled files. Uses a .dt
            /// extension.
            /// </summary>
            DTED,
            /// <summary>
            /// SRTM
            /// HGT files that using latitude/longitude specific file names.
            /// </summary> 
            SRTM,
            /// <summary>
            /// S57 digital files.
            /// </summary>
            S57,
            /// <summary>
            /// Entries without an explicit value count up from UnknownSource = 0, so reordering
            /// them changes the numbers exchanged with getMapSourceType.
            /// </summary>
            ARCS,
            IMAGE_FILE,
            /// <summary>
            /// Web map Service
            /// </summary>
            WMS,
            /// <summary>
            /// Web map tile service. Uses the 
            /// <a href="http://www.opengeospatial.org/standards/wmts">WMTS standard</a>
            /// </summary>
            WMTS,
            /// <summary>
            /// Web Terrain server format
            /// </summary>
            WebTerrain,
            /// <summary>
            /// Custom source for passing in custom objects.
            /// </summary>
            Custom_Source,
            /// <summary>
            /// S102 files
            /// </summary>
            S102,
            /// <summary>
            /// ECRG file. Use gdal with support built in to read STANAG ECRG files
            /// </summary>
            ECRG,
            /// <summary>
            /// S101 files
            /// </summary>
            S101,
            /// <summary>
            /// SDT format = 0x10000,
            /// </summary>
            SDT = 0x10000,
            /// <summary>
            /// S52_Map_Data format
            /// </summary>
            S52 = 0x20000,
            /// <summary>
            /// INTMAP_S63 format
            /// </summary> 
            S63 = 0x40000,
            /// <summary>
            /// Bitmask to extract the source type using a bitwise & between the bit mask and the uint32_t returned by getMapSourceType / setMapSourceType.
            /// </summary>
            BaseSourceType = 0x0000FFFF
        }
        /// <summary>
        /// Specifies the type of raster or vector product
        /// </summary>
		public enum MapDataType
        {
            /// <summary>
            /// The high 16 bits give the category and the low bits the subtype: 65537 = 0x10001
            /// (vector), 131073 = 0x20001 (raster), 196609 = 0x30001 (elevation).
            /// </summary>
            NoData = 0,
            /// <summary>
            /// Vector points
            /// </summary>
            VectorPoints = 65537,
            /// <summary>
            /// Vector lines
            /// </summary>
            VectorLines = 65538,
            /// <summary>
            /// Vector area
            /// </summary>
            VectorAreas = 65539,
            /// <summary>
            /// Vector text
            /// </summary>
            VectorText = 65540,
            /// <summary>
            /// Raster ARGB
            /// </summary>
            RasterARGB = 131073,
            /// <summary>
            /// 8 bit gray scale
            /// </summary>
            RasterL8 = 131074,
            /// <summary>
            /// A palette raster; the 6x6x6 in the name stays as written.
            /// </summary>
            RasterPalette6x6x6 = 131075,
            /// <summary>
            /// Terrain rendering of elevation file
            /// </summary>
            Elevation = 196609,
            /// <summary>
            /// Elevation raster
            /// </summary>
            ElevationTerrain = 196610,
            /// <summary>
            /// 32 bit floating point raster for elevation shading
            /// </summary> 
            Elevation32F = 196611,
            /// <summary>
            /// Names 002's map loading compares a source's data type with, standing for the
            /// engine's own values: no data, a colour raster and the three elevation types.
            /// </summary>
            None = NoData,
            Raster = RasterARGB,
            DigitalTerrainModel0 = Elevation,
            DigitalTerrainModel1 = ElevationTerrain,
            DigitalTerrainModel2 = Elevation32F,
        }
        /// <summary>
        /// Format type used to store the map file downloaded from a web service.
        /// This parameter is ignored when SmallestTiles format is selected.
        /// </summary>
		public enum MapFormatType
        {
            /// <summary>
            /// Version 8 format. If smallest tiles, local caching is selected, this
            /// format will be used to store the data.
            /// </summary>
            Version8 = 0,
            /// <summary>
            /// Version 7 format.
            /// </summary>
            Version7 = 1,
            /// <summary>
            /// GeoTIFF 256 Color Raster.
            /// </summary> 
            GeoTIFF8bit = 2,
            /// <summary>
            /// GeoTIFF 16 million color image.
            /// </summary>
            GeoTIFFTrueColor = 3,
            /// <summary>
            /// Dynamic tiles format. If no local caching is selected, data is 
            /// processed direclty into a tree format optimized for IVCommon visualization.
            /// </summary>
            DynamicTiles = 4,
            /// <summary>
            /// Data is downloading using iSCALE tiling scheme
            /// </summary>
            SmallestTiles = 5,
            /// <summary>
            /// Automatically select the latest map format version
            /// </summary> 
            LatestVersion = 5,
        }

        /// <summary>
        /// use with getResolution function of MapSourceInfo
        /// </summary>
		public enum MapResolutionType
        {
            /// <summary>
            /// Default used by the two-argument getResolution.
            /// </summary>
            MapResolutionType_TileResolution = 0,
            MapResolutionType_NativeResolution = 1,
        }

        /// <summary>
        /// enums used to load data from source property
        /// </summary>
		public enum DataLoadingMode
        {
            /// <summary>
            /// Loads the data in the mode set in the source, uses the downloaded resolution.
            /// </summary>
            DefaultLoadingMode = 0,
            /// <summary>
            /// When selected, it will load the highest resolution information available to the query.
            /// If there is a service to convert the resolution, the selected data set will be displayed
            /// as a rescaled image.
            /// </summary>
            DirectLoad = 1,
            /// <summary>
            /// Customized resolution.
            /// </summary> 
            CustomizedResolution = 2,
        }

        /// <summary>
        /// Used for local caching of tiled map sources. See <!--xref LocalCacheMode-->.
        /// </summary>
        public enum LocalCacheMode
        {
            /// <summary>
            /// All local caching disabled.
            /// </summary>
            LocalCache_none = 0,
            /// <summary>
            /// Old caches will be cleaned once map source is loaded.
            /// </summary>
            LocalCache_cleanOldCache = 1,
            /// <summary>
            /// Once data is processed downloaded x y z tiles, will keep data
            /// in .tree and .vector files for faster loading later
            /// </summary>
            LocalCache_KeepDataInFile = 2,
            /// <summary>
            /// This creates .tree and .vector files containing the path to the .x/.y.z/png or .jpeg directories on the filesystem.
            /// Everytime a new source update is made, such as refreshing an active layer, the engines search for this file, and decides
            /// whether or not it should refresh based on the values inside this file against a current file on your filesystem.
            /// Load data based on maximum zoom level
            /// 
            /// This method of local cache will be less storage efficient, 
            /// but faster as all data will be loaded in the memory.
            /// </summary>
            LocalCache_createOwnFolder = 4,
            /// <summary>
            /// Modifies the cache program to keep only incomplete cached data for future processing.
            /// </summary>
            LocalCache_UpdateIncompleteCacheData = 8
        }

        /// <summary>
        /// MapSource updates applied using UpdateSource
        /// </summary>
        public enum MapUpdateType
        {
            /// <summary>
            /// Values are implicit, starting at 0 for NoUpdate.
            /// </summary>
            NoUpdate,
            LoadFile,
            LoadDirectory,
            Delete
        }

        public enum FeatureSourceLevel
        {
            /// <summary>
            /// Explicit values fix the numbers used across the native boundary.
            /// </summary>
            FullLevel = 0,
            FeatureFile = 1,
        } // feature level

        /// <summary>
        /// Mode for choosing a data source archive out of the possible sources selected from the ArchiveDiscover class.
        /// </summary>
        public enum SourceDiscoveryMode
        {
            /// <summary>
            /// The default discovery mode selects either DiscoveredMap or PossibleMap source depending on the value of m_Merge.
            /// If m_Merge == true, then DiscoveredMap source type. 
            /// If m_Merge = false, then PossibleMap source type.
            /// </summary>
            DefaultDiscoveryMode = 0,
            /// <summary>
            /// Merge all resulting archive map sources found into discoveredMaps.
            /// The discoveredMaps is used when setting MapSourceConfig::showSource here not trying to determine which 
            /// matches best.
            /// </summary>
            MergeMapSource = 1,
            /// <summary>
            /// Check all the map sources returned from the cache for the best match. This
            /// should be used if trying to determine which loaded source matches best.
            /// </summary>
            CheckPossibleSources = 2
        }

        /// <summary>
        /// The protocol used by the MapSource.
        /// </summary>
        public enum TransferProtocolMode
        {
            /// <summary>
            /// Implicit values: Direct is 0 and TryHTTPFirst is 1, matching the int carried by
            /// TransferProtocols.
            /// </summary>
            TransferProtocolMode_Direct,
            TransferProtocolMode_TryHTTPFirst
        }

        /// <summary>
        /// MapSource image ids used for WS source.
        /// </summary>
		public enum WS_Source_ImageType
        {
            /// <summary>
            /// No image attribute
            /// </summary>
            WS_Source_ImageType_None,
            /// <summary>
            /// PNG image
            /// </summary>
            WS_Source_ImageType_PNG,
            /// <summary>
            /// JPEG image
            /// </summary> 
            WS_Source_ImageType_JPEG,
        }
    }
}
