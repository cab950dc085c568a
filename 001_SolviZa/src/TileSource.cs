using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SolviZa;

namespace SolviZa
{
    /// <summary>
    /// This class provides a container for a tiled maps spatial source file.
    /// </summary>
    public class TileSource : MapSource
    {
        ///<summary>Gets the maps theme name contained by the maps source.</summary>
        public unsafe string ThemeName
        {
            get
            {
                // KeepAlive holds this wrapper until the native string has been copied.
                string themeName_ReturnValue = new string(Module1.efm(getNativeObject()));
                GC.KeepAlive(this);
                return themeName_ReturnValue;
            }
        }

        public unsafe InterMAPhics.TileSource* getNativeObject()
        {
            return (InterMAPhics.TileSource*)base.getNativeObject();
        }
    }

    /// <summary>
    ///   This class provides a container for a tiled (spatial) maps.
    /// </summary>
    public partial class TiledMapSource : TileSource
    {
        /// <summary>
        /// This enum contains definitions of identifier values of available maps types.
        /// </summary>
        public enum MapType
        {
            NoneMap = 0x0000,
            DTEDMap = 0x0010,
            SunshadedMap = 0x0020,
            RPFMap = 0x0040,
            CIBMap = 0x0041,
            CADRGMap = 0x0042,
            ADRGMap = 0x0044,
            J2KMap = 0x0045,
            ARCSMap = 0x0047,
            ImageMap = 0x0046,
            AMLMap = 0x0048,
            NetCDFMap = 0x0049,
            TerrainMap = 0x0080,
            VECTORMap = 0x0100,
            DAFIFMap = 0x0101,
            ESRIMap = 0x0102,
            LabeledVECTORMap = 0x0103,
            S57Map = 0x0200,
        }

        /// <summary>
        ///   Gets or sets the name of the maps.
        /// </summary>
        public unsafe string MapName
        {
            set
            {
                // The string is marshalled to an ANSI copy in unmanaged memory, which is freed
                // straight after the native call. The native side therefore must not keep the
                // pointer.
                sbyte* mapName = (sbyte*)(void*)Marshal.StringToHGlobalAnsi(value);
                Module1.etm(getNativeObject(), mapName);
                IntPtr mapNamePtr = new IntPtr(mapName);
                Marshal.FreeHGlobal(mapNamePtr);
                GC.KeepAlive(this);
            }
            get
            {
                unsafe
                {
                    string mapName_ReturnValue = new string(Module1.etn(getNativeObject()));
                    GC.KeepAlive(this);
                    return mapName_ReturnValue;
                }
            }
        }

        /// <summary>
        ///   Gets map section list, represented as <see cref="MapSection"/> objects.
        /// </summary>
        public List<MapSection> getMapSectionsList()
        {
            // The list is rebuilt on every call, and the field itself is returned rather than a
            // copy.
            refreshMapSectionList();
            return mapSectionReferences;
        }

        /// <summary>
        ///   Gets scale of the maps.
        /// </summary>
        public unsafe string Scale
        {
            get
            {
                string scale_ReturnValue = new string(Module1.etp(getNativeObject()));
                GC.KeepAlive(this);
                return scale_ReturnValue;
            }
        }

        /// <summary>
        ///   Gets the description of the maps.
        /// </summary>
        public unsafe string MapDescription
        {
            get
            {
                string mapDescription_ReturnValue = new string(Module1.etr(getNativeObject()));
                GC.KeepAlive(this);
                return mapDescription_ReturnValue;
            }
        }

        /// <summary>
        ///   Gets the maps type contained by the maps source.
        /// </summary>
        public virtual MapType TypeOfMap
        {
            // The base class reports NoneMap; subclasses override this to report their own type.
            get { return MapType.NoneMap; }
        }

        /// <summary>
        /// Comparison routine. It compares the native objects of two sources.
        /// </summary>
        /// <param name="first">Left object to compare.</param>
        /// <param name="second">Right object to compare.</param>
        /// <returns>The boolean result of comparison.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe static bool operator ==(TiledMapSource first, TiledMapSource second)
        {
            if (first is null)
            {
                return second is null;
            }
            else
            {
                if (second is not null)
                {
                    // Equality here means the same native source, not matching attributes.
                    return first.getNativeObject() == second.getNativeObject() ? true : false;
                }
                return false;
            }
        }

        /// <summary>
        /// Comparison routine. It compares the native objects of two sources.
        /// </summary>
        /// <param name="first">Left object to compare.</param>
        /// <param name="second">Right object to compare.</param>
        /// <returns>The boolean result of comparison.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe static bool operator !=(TiledMapSource first, TiledMapSource second)
        {
            return !(first == second);
        }

        /// <summary>
        /// Method returns a boolean value denoting whether or not the maps source is empty.
        /// </summary>
        /// <returns>Boolean value, true when 'empty', false otherwise.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool isEmpty()
        {
            Boolean empty_ReturnValue = Module1.ets(getNativeObject());
            GC.KeepAlive(this);
            return empty_ReturnValue;
        }

        /// <summary>
        /// Gets or sets the cache detail level of the source. Unknown values map to
        /// the lowest detail level.
        /// </summary>
        public unsafe DetailLevel CacheDetailLevel
        {
            set
            {
                InterMAPhics.DetailLevel detailLevel;
                switch (value)
                {
                    case DetailLevel.Low: detailLevel = InterMAPhics.DetailLevel.DetailLevel_LowDetail; break;
                    case DetailLevel.Medium: detailLevel = InterMAPhics.DetailLevel.DetailLevel_MediumDetail; break;
                    case DetailLevel.High: detailLevel = InterMAPhics.DetailLevel.DetailLevel_HighDetail; break;
                    case DetailLevel.Full: detailLevel = InterMAPhics.DetailLevel.DetailLevel_FullDetail; break;
                    // Any value outside the four defined levels is stored as low detail.
                    default: detailLevel = InterMAPhics.DetailLevel.DetailLevel_LowDetail; break;
                }
                Module1.ett(getNativeObject(), detailLevel);
                GC.KeepAlive(this);
            }
            get
            {
                DetailLevel detailLevel;
                switch (Module1.etu(getNativeObject()))
                {
                    case InterMAPhics.DetailLevel.DetailLevel_LowDetail: detailLevel = DetailLevel.Low; break;
                    case InterMAPhics.DetailLevel.DetailLevel_MediumDetail: detailLevel = DetailLevel.Medium; break;
                    case InterMAPhics.DetailLevel.DetailLevel_HighDetail: detailLevel = DetailLevel.High; break;
                    case InterMAPhics.DetailLevel.DetailLevel_FullDetail: detailLevel = DetailLevel.Full; break;
                    // A native level that is not recognized is read back as Low.
                    default: detailLevel = DetailLevel.Low; break;
                }
                GC.KeepAlive(this);
                return detailLevel;
            }
        }

        public enum DetailLevel
        {
            Low,
            Medium,
            High,
            Full
        }

        public void setParentMapSet(MapSet mapSet)
        {
            // A weak reference, so the parent map set is not kept alive by this source.
            parentMapSet = new WeakReference(mapSet);
        }

        public MapSet getParentMapSet()
        {
            // Returns null if the map set has been collected. It throws if setParentMapSet was
            // never called, because the field is then null.
            MapSet retVal = (MapSet)parentMapSet.Target;
            GC.KeepAlive(this);
            return retVal;
        }

        public unsafe InterMAPhics.TiledMapSource* getNativeObject()
        {
            return (InterMAPhics.TiledMapSource*)base.getNativeObject();
        }

        // ===================================================================================
        // Nonpublic interface section.
        // ===================================================================================

        internal unsafe TiledMapSource(InterMAPhics.TiledMapSource* nativeSrc)
        {
            // If setNativeObject throws, the wrapper is disposed before the exception escapes the
            // constructor.
            Boolean bObjectSet = false;
            try
            {
                setNativeObject((InterMAPhics.Object*)nativeSrc);
                bObjectSet = true;

            }
            finally
            {
                if (!bObjectSet)
                {
                    Dispose(true);
                }
            }
        }

        protected TiledMapSource()
        {
        }

        private protected List<MapSection> mapSectionReferences;

        /// <summary>
        /// Brings the section list up to date with the native source; the engine stand-in reads
        /// no sections, so the known ones stay.
        /// </summary>
        private void refreshMapSectionList()
        {
            if (mapSectionReferences == null)
                mapSectionReferences = new List<MapSection>();
        }
        private protected WeakReference parentMapSet;

        protected override void cleanUp()
        {
        }
    }
}
