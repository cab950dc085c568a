/*
 * Wraps a native map source. Each member fetches the native pointer, calls one native function and
 * converts enums or strings between managed and native form. Most members call GC.KeepAlive so the
 * wrapper stays reachable until the native call returns. Enum getters translate by name, one
 * comparison at a time, and fall back to a default when no case matches. Strings go out as ANSI
 * copies in unmanaged memory that are freed after the call, and several short overloads forward to
 * fuller ones by passing null for the last argument.
 */
using System.Runtime.InteropServices;

namespace SolviZa
{
	public partial class MapSource : BaseObject
	{
		public enum DataLoadingMode : int
		{
			DefaultLoadingMode = 0,
			DirectLoad = 1,
		}


		[return: MarshalAs(UnmanagedType.U1)]
		public delegate bool ExtractionProgressFeedback(float percent);


		public enum FeatureSourceLevel : int
		{
			FullLevel = 0,
			FeatureFile = 1,
		}


		/// <summary>
		/// The DataType getter maps native values onto these members by name, not by their numeric
		/// values.
		/// </summary>
		public enum MapDataType : int
		{
			NoData = 0,
			VectorPoints = 65537,
			VectorLines = 65538,
			VectorAreas = 65539,
			VectorText = 65540,
			RasterARGB = 131073,
			RasterL8 = 131074,
			RasterPalette6x6x6 = 131075,
			Elevation = 196609,
			ElevationTerrain = 196610,
			Elevation32F = 196611,
		}


		public enum MapFormatType : int
		{
			Version8 = 0,
			Version7 = 1,
			GeoTIFF8bit = 2,
			GeoTIFFTrueColor = 3,
			DynamicTiles = 4,
			SmallestTiles = 5,
			/// <summary>
			/// LatestVersion shares the value 5 with SmallestTiles, so the two compare equal and
			/// cannot be told apart once stored.
			/// </summary>
			LatestVersion = 5,
		}


		public enum MapSourceType : int
		{
			UnknownSource = 0,
			RPF = 1,
			VPF = 2,
			DAFIF = 3,
			EsriShapeFile = 4,
			Jpeg2k = 5,
			MrSid = 6,
			Tiff = 7,
			DTED = 8,
			SRTM = 9,
			S57 = 10,
			ARCS = 11,
			IMAGE_FILE = 12,
			WMS = 13,
			WMTS = 14,
			WebTerrain = 15,
			Custom_Source = 16,
			S102 = 17,
			ECRG = 18,
			S101 = 19,
			SDT = 65536,
			S52 = 131072,
			S63 = 262144,
			BaseSourceType = 65535,
		}


		protected MapSource()
		{
		}

		internal SolviZa.MapSource m_featureParent;
		internal System.Collections.Generic.List<SolviZa.MapSource> m_features;
		// Holds the monitor passed to the engine so it stays referenced while the engine uses it.
		private SolviZa.MapSourceMonitor m_Monitor;

		/// <summary>
		/// Adopts an existing native pointer. If setNativeObject throws, the flag stays false and
		/// the finally block disposes the base before the exception continues.
		/// </summary>
		internal unsafe MapSource(InterMAPhics.MapSource* source)
		{
			bool _flag_Created = false;
			try
			{
				this.setNativeObject((InterMAPhics.Object*)source);
				_flag_Created = true;
			}
			finally
			{
				if (!_flag_Created)
				{
					base.Dispose(true);
				}
			}
		}


		[System.Obsolete("Please use getFeatureSources", false)]
		public System.Collections.Generic.List<SolviZa.MapSource> getFeatures()
		{
			return getFeatureSources(FeatureSourceLevel.FullLevel);
		}


		public System.Collections.Generic.List<SolviZa.MapSource> getFeatureSources()
		{
			return getFeatureSources(FeatureSourceLevel.FullLevel);
		}


		[System.Obsolete("Please use  property of SourceInformation", false)]
		public unsafe string Path
		{
			get
			{
				// The managed copy of the native characters is made while the wrapper is still
				// kept alive, so the returned string does not depend on the native buffer
				// afterwards.
				string __result = new string(InterMAPhics.NativeMethods.MapSource_getformationPath(getNativeObject()));
				System.GC.KeepAlive(this);
				return __result;
			}
		}


		[System.Obsolete("Please use  property of SourceInformation", false)]
		public unsafe string Title
		{
			get
			{
				string __result = new string(InterMAPhics.NativeMethods.MapSource_getformationTitle(getNativeObject()));
				System.GC.KeepAlive(this);
				return __result;
			}
		}


		[System.Obsolete("Please use  property of SourceInformation", false)]
		public unsafe int FieldCount
		{
			get
			{
				int __result = InterMAPhics.NativeMethods.MapSource_getFormationFieldCount(getNativeObject());
				System.GC.KeepAlive(this);
				return __result;
			}
		}


		/// <summary>
		/// Returns null rather than throwing when the native call yields a null pointer for that
		/// index. The index range is left to the native side.
		/// </summary>
		public unsafe string get_FieldName(int index)
		{
			string __result;
			sbyte* __r = InterMAPhics.NativeMethods.MapSource_getFormationFieldName(getNativeObject(), index);
			if (__r != null)
			{
				__result = new string(__r);
			}
			else
			{
				__result = null;
			}
			System.GC.KeepAlive(this);
			return __result;
		}


		/// <summary>
		/// IndexerName makes this indexer appear as FieldType to languages that expose indexers as
		/// named properties. Only the native string and real types map to String and Numeric; every
		/// other native type becomes Empty.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("FieldType")]
		[System.Obsolete("Please use getFeatureSources", false)]
		public unsafe Field.DataType this[int index]
		{
			get
			{
				InterMAPhics.Field.Type __r = InterMAPhics.NativeMethods.MapSource_getFormationFieldType(getNativeObject(), index);
				if (__r == InterMAPhics.Field.Type.FIELD_TYPE_STRING)
				return SolviZa.Field.DataType.String;
				if (__r == InterMAPhics.Field.Type.FIELD_TYPE_REAL)
				return SolviZa.Field.DataType.Numeric;
				return SolviZa.Field.DataType.Empty;
			}
		}


		/// <summary>
		/// This property is write-only. The native filter is set only when the expression yields a
		/// non-null native pointer; otherwise the call is skipped with no error.
		/// </summary>
		public unsafe SolviZa.Expression Filter
		{
			set
			{
				InterMAPhics.Expression* tmp0 = value.getNativeObject();
				if (tmp0 != null)
				{
					InterMAPhics.NativeMethods.MapSource_setFormationFilter(getNativeObject(), tmp0);
				}
				System.GC.KeepAlive(this);
			}
		}


		[System.Obsolete("Please use  property of SourceInformation", false)]
		public unsafe SolviZa.MapSource.MapSourceType SourceType
		{
			get
			{
				// Compares the native value with each named native member in turn and returns the
				// managed member of the same name. For example, native WMTS returns
				// MapSourceType.WMTS. Any unmatched value, including native UnknownSource, ends at
				// UnknownSource.
				InterMAPhics.MapSource.MapSourceType __r = InterMAPhics.NativeMethods.MapSource_getSourceType(getNativeObject());
				if (__r == InterMAPhics.MapSource.MapSourceType.BaseSourceType)
				return SolviZa.MapSource.MapSourceType.BaseSourceType;
				if (__r == InterMAPhics.MapSource.MapSourceType.RPF)
				return SolviZa.MapSource.MapSourceType.RPF;
				if (__r == InterMAPhics.MapSource.MapSourceType.VPF)
				return SolviZa.MapSource.MapSourceType.VPF;
				if (__r == InterMAPhics.MapSource.MapSourceType.DAFIF)
				return SolviZa.MapSource.MapSourceType.DAFIF;
				if (__r == InterMAPhics.MapSource.MapSourceType.EsriShapeFile)
				return SolviZa.MapSource.MapSourceType.EsriShapeFile;
				if (__r == (InterMAPhics.MapSource.MapSourceType.Jpeg2k))
				return SolviZa.MapSource.MapSourceType.Jpeg2k;
				if (__r == (InterMAPhics.MapSource.MapSourceType.MrSid))
				return SolviZa.MapSource.MapSourceType.MrSid;
				if (__r == (InterMAPhics.MapSource.MapSourceType.Tiff))
				return SolviZa.MapSource.MapSourceType.Tiff;
				if (__r == (InterMAPhics.MapSource.MapSourceType.DTED))
				return SolviZa.MapSource.MapSourceType.DTED;
				if (__r == (InterMAPhics.MapSource.MapSourceType.SRTM))
				return SolviZa.MapSource.MapSourceType.SRTM;
				if (__r == (InterMAPhics.MapSource.MapSourceType.S57))
				return SolviZa.MapSource.MapSourceType.S57;
				if (__r == InterMAPhics.MapSource.MapSourceType.ARCS)
				return SolviZa.MapSource.MapSourceType.ARCS;
				if (__r == InterMAPhics.MapSource.MapSourceType.IMAGE_FILE)
				return SolviZa.MapSource.MapSourceType.IMAGE_FILE;
				if (__r == InterMAPhics.MapSource.MapSourceType.WMS)
				return SolviZa.MapSource.MapSourceType.WMS;
				if (__r == InterMAPhics.MapSource.MapSourceType.WMTS)
				return SolviZa.MapSource.MapSourceType.WMTS;
				if (__r == InterMAPhics.MapSource.MapSourceType.WebTerrain)
				return SolviZa.MapSource.MapSourceType.WebTerrain;
				if (__r == InterMAPhics.MapSource.MapSourceType.Custom_Source)
				return SolviZa.MapSource.MapSourceType.Custom_Source;
				if (__r == (InterMAPhics.MapSource.MapSourceType.S102))
				return SolviZa.MapSource.MapSourceType.S102;
				if (__r == (InterMAPhics.MapSource.MapSourceType.ECRG))
				return SolviZa.MapSource.MapSourceType.ECRG;
				if (__r == (InterMAPhics.MapSource.MapSourceType.S101))
				return SolviZa.MapSource.MapSourceType.S101;
				if (__r == InterMAPhics.MapSource.MapSourceType.SDT)
				return SolviZa.MapSource.MapSourceType.SDT;
				if (__r == (InterMAPhics.MapSource.MapSourceType.S52))
				return SolviZa.MapSource.MapSourceType.S52;
				if (__r == InterMAPhics.MapSource.MapSourceType.S63)
				return SolviZa.MapSource.MapSourceType.S63;
				return SolviZa.MapSource.MapSourceType.UnknownSource;
			}
		}


		[System.Obsolete("Please use  property of SourceInformation", false)]
		public unsafe SolviZa.MapSource.MapDataType DataType
		{
			get
			{
				// Uses the same name-by-name translation. NoData is returned both for native
				// NoData and for any value no case matches.
				InterMAPhics.MapSource.MapDataType __r = InterMAPhics.NativeMethods.MapSource_getdataType(getNativeObject());
				if (__r == (InterMAPhics.MapSource.MapDataType.NoData))
				return SolviZa.MapSource.MapDataType.NoData;
				if (__r == (InterMAPhics.MapSource.MapDataType.VectorPoints))
				return SolviZa.MapSource.MapDataType.VectorPoints;
				if (__r == (InterMAPhics.MapSource.MapDataType.VectorLines))
				return SolviZa.MapSource.MapDataType.VectorLines;
				if (__r == InterMAPhics.MapSource.MapDataType.VectorAreas)
				return SolviZa.MapSource.MapDataType.VectorAreas;
				if (__r == (InterMAPhics.MapSource.MapDataType.VectorText))
				return SolviZa.MapSource.MapDataType.VectorText;
				if (__r == InterMAPhics.MapSource.MapDataType.RasterARGB)
				return SolviZa.MapSource.MapDataType.RasterARGB;
				if (__r == InterMAPhics.MapSource.MapDataType.RasterL8)
				return SolviZa.MapSource.MapDataType.RasterL8;
				if (__r == (InterMAPhics.MapSource.MapDataType.RasterPalette6x6x6))
				return SolviZa.MapSource.MapDataType.RasterPalette6x6x6;
				if (__r == InterMAPhics.MapSource.MapDataType.Elevation)
				return SolviZa.MapSource.MapDataType.Elevation;
				if (__r == (InterMAPhics.MapSource.MapDataType.ElevationTerrain))
				return SolviZa.MapSource.MapDataType.ElevationTerrain;
				if (__r == InterMAPhics.MapSource.MapDataType.Elevation32F)
				return SolviZa.MapSource.MapDataType.Elevation32F;
				return SolviZa.MapSource.MapDataType.NoData;
			}
		}


		public unsafe bool WaitForBestResolution
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// The value passes straight through to and from the native side, with one-byte
				// boolean marshalling on both accessors.
				bool __result = InterMAPhics.NativeMethods.MapSource_getWaitForBestResolution(getNativeObject());
				System.GC.KeepAlive(this);
				return __result;
			}

			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				InterMAPhics.NativeMethods.MapSource_setWaitForBestResolution(getNativeObject(), value);
				System.GC.KeepAlive(this);
			}
		}


		public unsafe SolviZa.MapSource.DataLoadingMode DefaultDataLoadingMode
		{
			get
			{
				// A native mode other than the two named ones reads back as DefaultLoadingMode.
				InterMAPhics.MapSource.DataLoadingMode __r = InterMAPhics.NativeMethods.MapSource_getDefaultDataLoadingMode(getNativeObject());
				if (__r == (InterMAPhics.MapSource.DataLoadingMode.DEFAULT_LOADING_MODE))
				return SolviZa.MapSource.DataLoadingMode.DefaultLoadingMode;
				if (__r == (InterMAPhics.MapSource.DataLoadingMode.DIRECT_LOAD))
				return SolviZa.MapSource.DataLoadingMode.DirectLoad;
				return SolviZa.MapSource.DataLoadingMode.DefaultLoadingMode;
			}

			set
			{
				InterMAPhics.MapSource.DataLoadingMode __value;
				// A managed value outside the two named members, such as a cast integer 7, is sent
				// as the native default mode.
				if (value == SolviZa.MapSource.DataLoadingMode.DefaultLoadingMode)
				__value = InterMAPhics.MapSource.DataLoadingMode.DEFAULT_LOADING_MODE;
				else if (value == SolviZa.MapSource.DataLoadingMode.DirectLoad)
				__value = (InterMAPhics.MapSource.DataLoadingMode.DIRECT_LOAD);
				else
				__value = InterMAPhics.MapSource.DataLoadingMode.DEFAULT_LOADING_MODE;
				InterMAPhics.NativeMethods.MapSource_setDefaultDataLoadingMode(getNativeObject(), __value);
				System.GC.KeepAlive(this);
			}
		}


		[System.Obsolete("This function has been disabled", false)]
		public static void setTileExtractionWidth(int tilePixelWidth)
		{
			InterMAPhics.NativeMethods.MapSource_setTileExtractionWidth(tilePixelWidth);
		}


		/// <summary>
		/// This method is static, so no instance or KeepAlive is involved; cacheSize is handed to
		/// the native default as given.
		/// </summary>
		public static void setDefaultCacheSize(uint cacheSize)
		{
			InterMAPhics.NativeMethods.MapSource_setDefaultCacheSize(cacheSize);
		}


		public static uint getDefaultCacheSize()
		{
			return InterMAPhics.NativeMethods.MapSource_getDefaultCacheSize();
		}


		/// <summary>
		/// extract, copy and queryDataRecords here each delegate to their fuller overload with null
		/// as the final argument.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool extract(string location, SolviZa.ExtractionParams @params)
		{
			return extract(location, @params, null);
		}


		[return: MarshalAs(UnmanagedType.U1)]
		public bool copy(string location)
		{
			return copy(location, null);
		}


		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool link(string location)
		{
			System.IntPtr ptrToNativelocation;
			// location is copied to a null-terminated ANSI buffer, passed to the native link with
			// true as the third argument, and the buffer is freed afterwards.
			ptrToNativelocation = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(location);
			bool __result;
			sbyte* locationstring = (sbyte*)(void*)ptrToNativelocation;
			__result = InterMAPhics.NativeMethods.MapSource_link(getNativeObject(), locationstring, true);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrToNativelocation);
			System.GC.KeepAlive(this);
			return __result;
		}


		public System.Collections.Generic.List<SolviZa.MapDataRecord> queryDataRecords(SolviZa.ExtractionParams @params)
		{
			return queryDataRecords(@params, null);
		}


		public unsafe SolviZa.MapSourceMonitor Monitor
		{
			// A null value sends a null native pointer and also sets m_Monitor to null, so the
			// previous monitor is no longer held.
			set
			{
				InterMAPhics.MapSourceMonitor* tmp0;
				if (value != null)
				{
					tmp0 = value.getNativeObject();
				}
				else
				{
					tmp0 = null;
				}
				InterMAPhics.NativeMethods.MapSource_setMonitor(getNativeObject(), tmp0);
				m_Monitor = value;
				System.GC.KeepAlive(this);
			}
		}


		public unsafe void reloadAllTiles([MarshalAs(UnmanagedType.U1)] bool recurse)
		{
			// recurse is passed through with one-byte marshalling; what it reaches is decided
			// natively.
			InterMAPhics.NativeMethods.MapSource_reloadAllTiles(getNativeObject(), recurse);
			System.GC.KeepAlive(this);
		}


		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool setDimension(string name, string value)
		{
			System.IntPtr ptrToNativename;
			System.IntPtr ptrToNativevalue;
			bool __result = false;
			// Returns false without any native call when name is null. A null value becomes a null
			// pointer, since StringToHGlobalAnsi returns IntPtr.Zero for null. Both buffers are
			// freed after the call.
			if (name != null)
			{
				ptrToNativename = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(name);
				sbyte* namestring = (sbyte*)(void*)ptrToNativename;
				ptrToNativevalue = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value);
				sbyte* valuestring = (sbyte*)(void*)ptrToNativevalue;
				__result = InterMAPhics.NativeMethods.MapSource_setDimension(getNativeObject(), namestring, valuestring);
				System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrToNativename);
				System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrToNativevalue);
			}
			System.GC.KeepAlive(this);
			return __result;
		}


		internal new unsafe InterMAPhics.MapSource* getNativeObject()
		{
			// Casts the BaseObject pointer to the MapSource type. Calling through base reaches
			// BaseObject's method rather than recursing into this hiding one.
			return (InterMAPhics.MapSource*)base.getNativeObject();
		}
	}
}
