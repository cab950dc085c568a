/*
 * Wraps native map-rendering objects in managed classes so they can be driven from .NET. Most
 * classes reach their native object through a `getNativeObject` that casts the base pointer to the
 * matching native type, then forward property reads, writes and calls to `Module1` functions or
 * `Native.Set`, each followed by `GC.KeepAlive`. Container `add` overloads register the child with
 * `addDisplayObject` first and then pass both native pointers to one `Module1` function per
 * container class. `Source` properties store the managed `MapSource` wrapper alongside the native
 * setting. Strings cross the boundary as zero-terminated byte pointers, copied into managed
 * strings on the way out and marshaled into a temporary ANSI buffer on the way in.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


#nullable disable
namespace SolviZa
{
    /// <summary>
    /// Both add overloads follow the same two steps: managed registration through
    /// `addDisplayObject`, then `Module1.dkq` with this object's native pointer and the child's.
    /// </summary>
    public class GeoPresentation : Presentation2D
    {
        public unsafe void add(WorldGroup container)
        {
            // Managed registration comes before the native call; every add overload in this file
            // keeps that order.
            this.addDisplayObject(container);
            Module1.dkq(this.getNativeObject(), container.getNativeObject());
            // Keeps this wrapper reachable until the native call has returned, so the garbage
            // collector cannot finalize it while its native pointer is still in use; the same call
            // ends most members below.
            GC.KeepAlive(this);
        }
        public unsafe void add(WorldPrimitive primitive)
        {
            this.addDisplayObject(primitive);
            Module1.dkq(this.getNativeObject(), primitive.getNativeObject());
            GC.KeepAlive(this);
        }
        /// <summary>
        /// `new` hides the base method rather than overriding it, so a caller holding a
        /// `Presentation2D` reference gets the base version. The pointer cast is not checked at run
        /// time.
        /// </summary>
        public unsafe new InterMAPhics.GeoPresentation* getNativeObject()
        {
            return (InterMAPhics.GeoPresentation*)base.getNativeObject();
        }
    }
    /// <summary>
    /// Its members are declared `new`, so they hide any same-named base members and are reached
    /// only through a `GeoPresentation3D`-typed reference.
    /// </summary>
    public class GeoPresentation3D : Presentation3D
    {
        public unsafe new bool TerrainRelative
        {
            // Marks the bool as a one-byte value for marshaling; the setter below carries the same
            // marking on its parameter.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool result = Module1.dkx(this.getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Module1.dkw(this.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }
        /// <summary>
        /// The enum value is passed to and from the native side unchanged, with no range check.
        /// </summary>
        public unsafe new InterMAPhics.ScreenObjectBillboardMode ScreenBillboardMode
        {
            get
            {
                InterMAPhics.ScreenObjectBillboardMode result = Module1.dkz(this.getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                Module1.dky(this.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }
        public unsafe new InterMAPhics.GeoPresentation3D* getNativeObject()
        {
            return (InterMAPhics.GeoPresentation3D*)base.getNativeObject();
        }
    }
    /// <summary>
    /// Holds two parallel colour tables indexed by cube entry 0 to 215; this class only reads the
    /// cube table but both reads and writes the transform table.
    /// </summary>
    public class RasterColorList : DisplayObject
    {
        /// <summary>
        /// This class only reads this array, in `getRasterCubeColor`.
        /// </summary>
        internal uint[] rgbCubeColor;
        /// <summary>
        /// Written by `setRasterColor`, read per entry by `getRasterTransformColor` and handed out
        /// whole by `getRasterTransformColors`.
        /// </summary>
        internal uint[] rgbTransformColor;
        public void setRasterColor(int rgbCubeEntry, Color transformColor)
        {
            checked
            {
                // The packed value is read before the index check, so an out-of-range index still
                // reads the colour but stores nothing.
                uint rgba = transformColor.RGBA;
                // Casting to `uint` folds the negative check into one comparison: -1 becomes
                // 4294967295 and fails, so only 0 through 215 are written and any other index is
                // silently ignored.
                if ((uint)rgbCubeEntry <= 215u)
                {
                    this.rgbTransformColor[rgbCubeEntry] = rgba;
                }
            }
        }
        public Color getRasterCubeColor(int rgbCubeEntry)
        {
            // An index outside 0 to 215 returns this all-zero colour instead of throwing, so
            // callers cannot tell it apart from an entry that really holds zero.
            Color color = new Color(0, 0, 0, 0);
            if ((uint)rgbCubeEntry <= 215u)
            {
                color.RGBA = this.rgbCubeColor[rgbCubeEntry];
            }
            GC.KeepAlive(this);
            return color;
        }
        public Color getRasterTransformColor(int rgbCubeEntry)
        {
            Color color = new Color(0, 0, 0, 0);
            if ((uint)rgbCubeEntry <= 215u)
            {
                color.RGBA = this.rgbTransformColor[rgbCubeEntry];
            }
            GC.KeepAlive(this);
            return color;
        }
        /// <summary>
        /// Returns the stored array itself, so writes through the returned array change what
        /// `getRasterTransformColor` later reports.
        /// </summary>
        public uint[] getRasterTransformColors()
        {
            return this.rgbTransformColor;
        }
    }
    public partial class Map : DisplayObject
    {
        /// <summary>
        /// Backs `Source`, holding the managed wrapper for as long as this map refers to it.
        /// </summary>
        internal MapSource currentMapSource;
        internal MapSet parentMapSet;
        /// <summary>
        /// Read by `RasterColors`; nothing in this class assigns it, so it stays null unless other
        /// code sets it.
        /// </summary>
        internal RasterColorList colorListInternal;
        public unsafe MapSource Source
        {
            get
            {
                return this.currentMapSource;
            }
            set
            {
                this.currentMapSource = value;
                // A null source becomes a null native pointer, which converts to `IntPtr.Zero`;
                // the native property is set by the name "Source" rather than through a `Module1`
                // function.
                InterMAPhics.Native.Set(this.getNativeObject(), "Source", (IntPtr)((value != null) ? value.getNativeObject() : null));
                GC.KeepAlive(this);
            }
        }

        public unsafe void clear()
        {
            Module1.eax(this.getNativeObject());
            GC.KeepAlive(this);
        }
        /// <summary>
        /// The native side works with a signed int, so values are cast in both directions. In an
        /// unchecked context 4294967295u goes out as -1 and -1 comes back as 4294967295u, so every
        /// value round-trips bit for bit.
        /// </summary>
        public unsafe uint Intensity
        {
            get
            {
                int result = Module1.ebc(this.getNativeObject());
                GC.KeepAlive(this);
                return (uint)result;
            }
            set
            {
                Module1.eay(this.getNativeObject(), (int)value);
                GC.KeepAlive(this);
            }
        }

        public unsafe byte Alpha
        {
            get
            {
                byte result = Module1.ebd(this.getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                Module1.eaz(this.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe void restoreColor()
        {
            Module1.ebb(this.getNativeObject());
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Returns the stored list as is, with no native call.
        /// </summary>
        public RasterColorList RasterColors
        {
            get
            {
                return this.colorListInternal;
            }
        }

        public unsafe float Saturation
        {
            get
            {
                float result = Module1.ebi(this.getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                Module1.ebh(this.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe float Brightness
        {
            get
            {
                float result = Module1.ebk(this.getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                Module1.ebj(this.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe float Contrast
        {
            get
            {
                float result = Module1.ebm(this.getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                Module1.ebl(this.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe bool RasterCompression
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool result = Module1.ebo(this.getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Module1.ebn(this.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe bool Pickability
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool result = Module1.ebq(this.getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Module1.ebp(this.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe int Priority
        {
            get
            {
                int result = Module1.ebs(this.getNativeObject());
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                Module1.ebr(this.getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public new unsafe InterMAPhics.Map* getNativeObject()
        {
            return (InterMAPhics.Map*)base.getNativeObject();
        }
        /// <summary>
        /// Assigning null through the setter clears both the managed field and the native "Source"
        /// setting, and it runs before the base cleanup so that native call comes first.
        /// </summary>
        protected override void cleanUp()
        {
            this.Source = null;
            base.cleanUp();
        }
    }
    public partial class Terrain : DisplayObject
    {
        /// <summary>
        /// Backs `Source` the same way as in `Map`, but the native side is set through
        /// `Module1.efj` instead of by property name.
        /// </summary>
        internal MapSource currentMapSource;
        public unsafe MapSource Source
        {
            set
            {
                this.currentMapSource = value;
                // A null value passes a null native pointer.
                Module1.efj(this.getNativeObject(), (value != null) ? value.getNativeObject() : null);
                GC.KeepAlive(this);
            }
            get
            {
                return this.currentMapSource;
            }
        }
        public new unsafe InterMAPhics.Terrain* getNativeObject()
        {
            return (InterMAPhics.Terrain*)base.getNativeObject();
        }
        /// <summary>
        /// Lets code in the assembly attach a native object of the general object type; no cast to
        /// the terrain type is done here.
        /// </summary>
        internal unsafe void setNativeTerrainObject(InterMAPhics.Object* obj)
        {
            base.setNativeObject(obj);
        }
    }
    /// <summary>
    /// All three overloads pass the child's native pointer to the same `Module1.dlb`, differing
    /// only in the managed type accepted.
    /// </summary>
    public class MapGroup : Container
    {
        public unsafe void add(MapGroup group)
        {
            this.addDisplayObject(group);
            Module1.dlb(this.getNativeObject(), group.getNativeObject());
            GC.KeepAlive(this);
        }
        public unsafe void add(Terrain terrain)
        {
            this.addDisplayObject(terrain);
            Module1.dlb(this.getNativeObject(), terrain.getNativeObject());
            GC.KeepAlive(this);
        }
        public unsafe void add(Map map)
        {
            this.addDisplayObject(map);
            Module1.dlb(this.getNativeObject(), map.getNativeObject());
            GC.KeepAlive(this);
        }
        public new unsafe InterMAPhics.MapGroup* getNativeObject()
        {
            return (InterMAPhics.MapGroup*)base.getNativeObject();
        }
    }
    public partial class MapPresentation : Container
    {
        internal MapSource currentMapSource;
        /// <summary>
        /// The managed reference is kept together with the native setting, as Terrain does.
        /// </summary>
        public unsafe MapSource Source
        {
            get
            {
                return this.currentMapSource;
            }
            set
            {
                this.currentMapSource = value;
                InterMAPhics.Native.Set(this.getNativeObject(), "Source", (IntPtr)((value != null) ? value.getNativeObject() : null));
                GC.KeepAlive(this);
            }
        }
        /// <summary>
        /// Unlike `MapGroup.add`, a null argument is skipped without error, though `GC.KeepAlive`
        /// still runs.
        /// </summary>
        public unsafe new void add(MapGroup group)
        {
            if (group != null)
            {
                this.addDisplayObject(group);
                Module1.dli(this.getNativeObject(), group.getNativeObject());
            }
            GC.KeepAlive(this);
        }
        public unsafe new void add(Map map)
        {
            if (map != null)
            {
                this.addDisplayObject(map);
                Module1.dli(this.getNativeObject(), map.getNativeObject());
            }
            GC.KeepAlive(this);
        }
        public new unsafe InterMAPhics.MapPresentation* getNativeObject()
        {
            return (InterMAPhics.MapPresentation*)base.getNativeObject();
        }
    }
    public partial class MapLayer : Container
    {
        /// <summary>
        /// Each new layer creates its own native object through `Native.Create` and attaches it
        /// immediately.
        /// </summary>
        public unsafe MapLayer()
        {
            setNativeObject(InterMAPhics.Native.Create());
        }

        /// <summary>
        /// Declared with default numbering, so None is 0, TileCache 1 and LayerCache 2.
        /// </summary>
        public enum CacheMode
        {
            None,
            TileCache,
            LayerCache
        }
        internal MapSource currentMapSource;
        /// <summary>
        /// Every add overload here checks for null, registers the child and passes it to
        /// `Module1.dld`, so one native function receives layers, presentations, groups, tiles,
        /// terrains and maps alike.
        /// </summary>
        public unsafe new void add(MapLayer layer)
        {
            if (layer != null)
            {
                this.addDisplayObject(layer);
                Module1.dld(this.getNativeObject(), layer.getNativeObject());
            }
            GC.KeepAlive(this);
        }
        public unsafe void add(MapPresentation presentation)
        {
            if (presentation != null)
            {
                this.addDisplayObject(presentation);
                Module1.dld(this.getNativeObject(), presentation.getNativeObject());
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Callers still compile but receive a warning pointing them to the `MapPresentation`
        /// overload; the body behaves like the other overloads.
        /// </summary>
        [Obsolete("Please use add(MapPresentation^ presentation)")]
        public unsafe void add(MapGroup group)
        {
            if (group != null)
            {
                this.addDisplayObject(group);
                Module1.dld(this.getNativeObject(), group.getNativeObject());
            }
            GC.KeepAlive(this);
        }

        public unsafe void add(OGC3DTile tile)
        {
            if (tile != null)
            {
                this.addDisplayObject(tile);
                Module1.dld(this.getNativeObject(), tile.getNativeObject());
            }
            GC.KeepAlive(this);
        }

        public unsafe void add(Terrain terrain)
        {
            if (terrain != null)
            {
                this.addDisplayObject(terrain);
                Module1.dld(this.getNativeObject(), terrain.getNativeObject());
            }
            GC.KeepAlive(this);
        }
        public unsafe void add(Map map)
        {
            if (map != null)
            {
                this.addDisplayObject(map);
                Module1.dld(this.getNativeObject(), map.getNativeObject());
            }
            GC.KeepAlive(this);
        }
        public unsafe void update()
        {
            Module1.dle(this.getNativeObject());
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Nothing on the managed side pairs this with `unlockData`; each call is forwarded as is.
        /// </summary>
        public unsafe void lockData()
        {
            Module1.dlf(this.getNativeObject());
            GC.KeepAlive(this);
        }
        public unsafe void unlockData()
        {
            Module1.dlg(this.getNativeObject());
            GC.KeepAlive(this);
        }
        public new unsafe InterMAPhics.MapLayer* getNativeObject()
        {
            return (InterMAPhics.MapLayer*)base.getNativeObject();
        }
    }

    /// <summary>
    /// Reads a field's metadata and value from its native object; no member here writes to the
    /// field.
    /// </summary>
    public class Field : BaseObject
    {
        public enum DataType
        {
            Empty,
            Numeric,
            String
        }

        public enum FormatType
        {
            FormatNull,
            FormatInt32,
            FormatFloat64,
            FormatUTF8
        }

        public unsafe DataType Type
        {
            get
            {
                // Only the string and numeric native types are mapped by name; every other native
                // value, including any unknown one, reports `Empty`.
                switch (Module1.eab(this.getNativeObject()))
                {
                    case InterMAPhics.Field.Type.stringType:
                        return DataType.String;
                    case InterMAPhics.Field.Type.numericType:
                        return DataType.Numeric;
                    default:
                        return DataType.Empty;
                }
            }
        }
        public unsafe FormatType Format
        {
            get
            {
                // Any native format other than the three named ones, including unknown values,
                // reports `FormatNull`.
                switch (Module1.eac(this.getNativeObject()))
                {
                    case InterMAPhics.Field.Format.FormatInt32:
                        return FormatType.FormatInt32;
                    case InterMAPhics.Field.Format.FormatFloat64:
                        return FormatType.FormatFloat64;
                    case InterMAPhics.Field.Format.FormatUTF8:
                        return FormatType.FormatUTF8;
                    default:
                        return FormatType.FormatNull;
                }
            }
        }
        public unsafe string Name
        {
            get
            {
                // The native pointer is copied into a managed string only when it is not null, and
                // a null pointer yields a null string. `Description`, `AsString` and
                // `getFeatureName` follow the same pattern.
                sbyte* ptr = Module1.ead(this.getNativeObject());
                GC.KeepAlive(this);
                if (ptr != null)
                {
                    return new string(ptr);
                }
                return null;
            }
        }
        public unsafe string Description
        {
            get
            {
                sbyte* ptr = Module1.eae(this.getNativeObject());
                GC.KeepAlive(this);
                if (ptr != null)
                {
                    return new string(ptr);
                }
                return null;
            }
        }
        public unsafe string AsString()
        {
            sbyte* ptr = Module1.eaf(this.getNativeObject());
            GC.KeepAlive(this);
            if (ptr != null)
            {
                return new string(ptr);
            }
            return null;
        }
        public unsafe int AsInt()
        {
            int result = Module1.eah(this.getNativeObject());
            GC.KeepAlive(this);
            return result;
        }
        public unsafe double AsDouble()
        {
            double result = Module1.eag(this.getNativeObject());
            GC.KeepAlive(this);
            return result;
        }
        internal unsafe InterMAPhics.Field* getNativeObject()
        {
            return (InterMAPhics.Field*)base.getNativeObject();
        }
    }

    public partial class MapDataRecord : BaseObject
    {
        /// <summary>
        /// The success flag from the native call is marshaled as one byte and returned unchanged.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool setID(int recordID)
        {
            bool result = Module1.eby(this.getNativeObject(), recordID);
            GC.KeepAlive(this);
            return result;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool setFeatureName(string name)
        {
            bool result2;
            if (name != null)
            {
                // The name is copied into an unmanaged ANSI buffer because the native function
                // takes a byte pointer.
                IntPtr intPtr = Marshal.StringToHGlobalAnsi(name);
                sbyte* nativeName = (sbyte*)(void*)intPtr;
                bool result = Module1.ebz(this.getNativeObject(), nativeName);
                // The buffer is freed straight after the call, so the native side can use that
                // pointer only during the call.
                Marshal.FreeHGlobal(intPtr);
                result2 = result;
            }
            else
            {
                // A null name passes a null pointer, with no buffer allocated or freed.
                bool result = Module1.ebz(this.getNativeObject(), null);
                result2 = result;
            }
            GC.KeepAlive(this);
            return result2;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool setFeatureID(uint featureID)
        {
            bool result = Module1.eca(this.getNativeObject(), featureID);
            GC.KeepAlive(this);
            return result;
        }
        /// <summary>
        /// Forwards to the two-argument overload, passing false as the second argument.
        /// </summary>
        public int addPrimitives(List<GeoPoint> positions)
        {
            return this.addPrimitives(positions, false);
        }
        public unsafe int clearPrimitives()
        {
            int result = Module1.ece(this.getNativeObject());
            GC.KeepAlive(this);
            return result;
        }
        public unsafe int clearAttributes()
        {
            int result = Module1.ecf(this.getNativeObject());
            GC.KeepAlive(this);
            return result;
        }
        public unsafe string getFeatureName()
        {
            sbyte* ptr = Module1.ecg(this.getNativeObject());
            GC.KeepAlive(this);
            if (ptr != null)
            {
                return new string(ptr);
            }
            return null;
        }
        public unsafe int getFeatureID()
        {
            int result = Module1.ech(this.getNativeObject());
            GC.KeepAlive(this);
            return result;
        }
        public unsafe int getID()
        {
            int result = Module1.eci(this.getNativeObject());
            GC.KeepAlive(this);
            return result;
        }
        internal unsafe MapDataRecord(InterMAPhics.MapDataRecord* native)
        {
            // Becomes true only once `setNativeObject` has returned. If it throws, the finally
            // block sees false, disposes the partly built object and the exception still
            // propagates to the caller.
            bool attached = false;
            try
            {
                this.setNativeObject((InterMAPhics.Object*)native);
                attached = true;
            }
            finally
            {
                if (!attached)
                {
                    // Disposal runs only on the failure path; on success this object keeps its
                    // native pointer.
                    base.Dispose(true);
                }
            }
        }
        internal unsafe InterMAPhics.MapDataRecord* getNativeObject()
        {
            return (InterMAPhics.MapDataRecord*)base.getNativeObject();
        }
    }
}
