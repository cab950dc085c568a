// Stand-in for the native map engine's entry points and object types that the SolviZa wrappers call.
// Generated from the call sites: each native object is a block whose values are kept under the name of
// the wrapper member that sets them, so getters return what was set; nothing is rendered or read from map files.
#pragma warning disable CS0108, CS0169, CS0649, CS8500, CS0282
using System.Runtime.InteropServices;
using InterMAPhics;
public static unsafe partial class CInvokes
{
    // DAFIFMapSource.cs:72
    public static sbyte* ekn(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "LibraryName");
    }
    // DAFIFMapSource.cs:85
    public static void* eko(void* a0)
    {
        return (void*)Native.Child(a0, "AvailableAttributesList");
    }
    // DAFIFMapSource.cs:94
    public static sbyte* ekr(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "Expression");
    }
    // DAFIFMapSource.cs:104
    public static bool ekq(void* a0, sbyte* a1)
    {
        Native.Set(a0, "Expression", Native.Text((sbyte*)a1));
        return Native.Get<bool>(a0, "Expression");
    }
    // DAFIFMapSource.cs:128
    public static global::InterMAPhics.DAFIFFeatureType eks(void* a0)
    {
        return Native.Get<global::InterMAPhics.DAFIFFeatureType>(a0, "FeatureType");
    }
    // DAFIFMapSource.cs:158
    public static sbyte* ekt(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "FeatureDescription");
    }
    // DAFIFMapSource.cs:172
    public static global::InterMAPhics.LineStyle* ekv(void* a0)
    {
        return (global::InterMAPhics.LineStyle*)Native.Child(a0, "MapLineStyle");
    }
    // DAFIFMapSource.cs:187
    public static global::InterMAPhics.FillStyle* eky(void* a0)
    {
        return (global::InterMAPhics.FillStyle*)Native.Child(a0, "MapFillStyle");
    }
    // DAFIFMapSource.cs:200
    public static global::InterMAPhics.Symbol* ekx(void* a0)
    {
        return (global::InterMAPhics.Symbol*)Native.Child(a0, "MapSymbol");
    }
    // DAFIFMapSource.cs:214
    public static uint ela(void* a0)
    {
        return Native.Get<uint>(a0, "FontSize");
    }
    // DAFIFMapSource.cs:225
    public static uint eld(void* a0)
    {
        return Native.Get<uint>(a0, "SymbolSize");
    }
    // DAFIFMapSource.cs:236
    public static uint ekw(void* a0)
    {
        return Native.Get<uint>(a0, "LineWidth");
    }
    // S57Feature.cs:21
    public static bool dmx(void* a0, void* a1)
    {
        return Native.Get<bool>(a0, "addOneFeature");
    }
    // S57Feature.cs:35
    public static string dmy(void* a0)
    {
        return Native.Get<string>(a0, "S57Info");
    }
    // S57Feature.cs:51
    public static void dmz(void* a0, sbyte* a1)
    {
        Native.Set(a0, "FeatureName", Native.Text((sbyte*)a1));
    }
    // S57Feature.cs:59
    public static sbyte* dna(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "FeatureName");
    }
    // S57Feature.cs:70
    public static int dnb(void* a0)
    {
        return Native.Get<int>(a0, "FeatureID");
    }
    // S57Feature.cs:80
    public static int dnc(void* a0)
    {
        return Native.Get<int>(a0, "DisplayPriority");
    }
    // S57Feature.cs:94
    public static global::InterMAPhics.S57FeatureType dnd(void* a0)
    {
        return Native.Get<global::InterMAPhics.S57FeatureType>(a0, "FeatureType");
    }
    // S57Feature.cs:157
    public static sbyte* dne(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "DatabaseName");
    }
    // S57Feature.cs:167
    public static global::InterMAPhics.GeoExtent* dnf(void* a0)
    {
        return (global::InterMAPhics.GeoExtent*)Native.Child(a0, "Extent");
    }
    // S57Feature.cs:179
    public static bool dng(void* a0, global::InterMAPhics.S57Feature.MarinerCallbackType a1)
    {
        // The callback type a1 is ignored, so every type reports the one CallbackExists value of
        // a0, where the engine answers for the type asked about.
        return Native.Get<bool>(a0, "CallbackExists");
    }
    // S57Feature.cs:189
    public static bool dnh(void* a0, global::InterMAPhics.S57Feature.MarinerCallbackType a1, double a2)
    {
        // Neither the callback type a1 nor the value a2 is used or stored; only the callback value
        // of a0 comes back, where the engine hands a2 to the callback of type a1.
        return Native.Get<bool>(a0, "callback");
    }
    // S57Feature.cs:196
    public static bool dnh(void* a0, global::InterMAPhics.S57Feature.MarinerCallbackType a1, int a2)
    {
        // As in the double overload, the type and the int value are dropped.
        return Native.Get<bool>(a0, "callback");
    }
    // S57Feature.cs:203
    public static bool dnh(void* a0, global::InterMAPhics.S57Feature.MarinerCallbackType a1, bool a2)
    {
        // As in the other overloads, the type and the bool value are dropped.
        return Native.Get<bool>(a0, "callback");
    }
    // S57Feature.cs:215
    public static global::InterMAPhics.S57MapLayer.ColorType dnj(void* a0)
    {
        return Native.Get<global::InterMAPhics.S57MapLayer.ColorType>(a0, "ColorTable");
    }
    // S57Feature.cs:257
    public static void dni(void* a0, global::InterMAPhics.S57MapLayer.ColorType a1)
    {
        Native.Set(a0, "ColorTable", a1);
    }
    // S57Feature.cs:268
    public static void dnk(void* a0)
    {
        Native.Set(a0, "dnk", true);
    }
    // S57Feature.cs:277
    public static bool dnl(void* a0)
    {
        return Native.Get<bool>(a0, "MinMaxViewRangeOverride");
    }
    // S57Feature.cs:292
    public static bool dnn(void* a0)
    {
        return Native.Get<bool>(a0, "UseS52SymbolStyles");
    }
    // S57Feature.cs:300
    public static void dnm(void* a0, bool a1)
    {
        Native.Set(a0, "UseS52SymbolStyles", a1);
    }
    // S57Feature.cs:311
    public static bool dnp(void* a0)
    {
        return Native.Get<bool>(a0, "VisibilityOfLabelInformation");
    }
    // S57Feature.cs:319
    public static void dno(void* a0, bool a1)
    {
        Native.Set(a0, "VisibilityOfLabelInformation", a1);
    }
    // S57Feature.cs:330
    public static bool dnr(void* a0)
    {
        return Native.Get<bool>(a0, "VisibilityOfTextInformation");
    }
    // S57Feature.cs:338
    public static void dnq(void* a0, bool a1)
    {
        Native.Set(a0, "VisibilityOfTextInformation", a1);
    }
    // S57Feature.cs:349
    public static bool dnt(void* a0)
    {
        return Native.Get<bool>(a0, "ShallowSoundingVisibility");
    }
    // S57Feature.cs:357
    public static void dns(void* a0, bool a1)
    {
        Native.Set(a0, "ShallowSoundingVisibility", a1);
    }
    // S57Feature.cs:367
    public static bool dnv(void* a0)
    {
        return Native.Get<bool>(a0, "DeepSoundingVisibility");
    }
    // S57Feature.cs:375
    public static void dnu(void* a0, bool a1)
    {
        Native.Set(a0, "DeepSoundingVisibility", a1);
    }
    // LabeledVectorMap.cs:25
    public static bool ear(void* a0)
    {
        return Native.Get<bool>(a0, "DisplayLabelEnabled");
    }
    // LabeledVectorMap.cs:34
    public static void ean(void* a0, bool a1)
    {
        Native.Set(a0, "DisplayLabelEnabled", a1);
    }
    // LabeledVectorMap.cs:54
    public static void eao(void* a0, void* a1)
    {
        Native.Set(a0, "LabelSymbol", (global::System.IntPtr)a1);
    }
    // LabeledVectorMap.cs:60
    public static global::InterMAPhics.Symbol* eat(void* a0)
    {
        return (global::InterMAPhics.Symbol*)Native.Child(a0, "LabelSymbol");
    }
    // LabeledVectorMap.cs:73
    public static int eau(void* a0)
    {
        return Native.Get<int>(a0, "LabelSymbolSize");
    }
    // LabeledVectorMap.cs:89
    public static void eal(void* a0, int a1)
    {
        Native.Set(a0, "LabelSymbolSize", a1);
    }
    // LabeledVectorMap.cs:101
    public static global::InterMAPhics.LabeledVectorMap.LabelIntervalLevel eas(void* a0)
    {
        return Native.Get<global::InterMAPhics.LabeledVectorMap.LabelIntervalLevel>(a0, "LabelInterval");
    }
    // LabeledVectorMap.cs:135
    public static void eap(void* a0, global::InterMAPhics.LabeledVectorMap.LabelIntervalLevel a1)
    {
        Native.Set(a0, "LabelInterval", a1);
    }
    // TiledTerrainMapSource.cs:15
    public static sbyte* etz(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "ProductLevel");
    }
    // TiledTerrainMapSource.cs:29
    public static bool eua(void* a0)
    {
        return Native.Get<bool>(a0, "Build3DModel");
    }
    // TiledTerrainMapSource.cs:39
    public static void eub(void* a0, bool a1)
    {
        Native.Set(a0, "Build3DModel", a1);
    }
    // DAFIFMapSource.cs:85
    public static dynamic cri(void* a0)
    {
        return Native.Get<object>(a0, "AvailableAttributesList");
    }
}
public static unsafe partial class CLI_IVCUtil
{
    // WorldMesh.cs:35
    public static dynamic getMeshGroups(void* a0)
    {
        return Native.Get<object>(a0, "MeshGroups");
    }
}
public static unsafe partial class CppMethods
{
    // OpenGLAdapter.cs:46
    public static void* @new(ulong a0)
    {
        return (void*)Native.Alloc((ulong)a0);
    }
}
public static unsafe partial class D
{
    // GeoImage.cs:29
    public static sbyte* GeoImage_getFileName(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "FileName");
    }
    // GeoImage.cs:119
    public static global::InterMAPhics.Color.ColorFormat GeoImage_getRawDataFormat(void* a0)
    {
        return Native.Get<global::InterMAPhics.Color.ColorFormat>(a0, "RawDataFormat");
    }
    // GeoImage.cs:148
    public static void GeoImage_unloadImage(void* a0)
    {
        // Only a flag under the method's own name is set; nothing tied to the image is released,
        // as unloading in the engine would do.
        Native.Set(a0, "GeoImage_unloadImage", true);
    }
    // GeoImage.cs:163
    public static void GeoImage_setTransparentColor(void* a0, uint a1)
    {
        Native.Set(a0, "TransparentColor", a1);
    }
    // GeoImage.cs:178
    public static void GeoImage_setTransparentPixelColor(void* a0, uint a1)
    {
        Native.Set(a0, "PixelAsTransparent", a1);
    }
    // GeoImage.cs:186
    public static void GeoImage_clearTransparentPixel(void* a0)
    {
        // Only this method's own flag is set; the TransparentColor and PixelAsTransparent values
        // stored by the two setters above stay in place instead of being cleared.
        Native.Set(a0, "GeoImage_clearTransparentPixel", true);
    }
    // GeoImage.cs:195
    public static byte GeoImage_getIntensity(void* a0)
    {
        return Native.Get<byte>(a0, "Intensity");
    }
    // GeoImage.cs:200
    public static void GeoImage_setIntensity(void* a0, byte a1)
    {
        Native.Set(a0, "Intensity", a1);
    }
    // GeoImage.cs:211
    public static byte GeoImage_getAlpha(void* a0)
    {
        return Native.Get<byte>(a0, "Alpha");
    }
    // GeoImage.cs:216
    public static void GeoImage_setAlpha(void* a0, byte a1)
    {
        Native.Set(a0, "Alpha", a1);
    }
    // GeoImage.cs:226
    public static bool GeoImage_getPremultiplyAlpha(void* a0)
    {
        return Native.Get<bool>(a0, "PremultiplyAlpha");
    }
    // GeoImage.cs:235
    public static void GeoImage_setPremultiplyAlpha(void* a0, bool a1)
    {
        Native.Set(a0, "PremultiplyAlpha", a1);
    }
    // GeoImage.cs:245
    public static void GeoImage_restoreColor(void* a0)
    {
        // Sets its own flag only; the Intensity and Alpha values stored on the block stay as they
        // were instead of being restored.
        Native.Set(a0, "GeoImage_restoreColor", true);
    }
}
public static unsafe partial class DynamicMemory
{
    // GeoImage.cs:82
    public static sbyte* New(ulong a0)
    {
        // The size a0 is ignored: each call reads the one BitmapFromMemory entry of the null
        // block, so callers share it instead of each getting a fresh buffer of a0 bytes from the
        // engine.
        return (sbyte*)Native.AnsiString(null, "BitmapFromMemory");
    }
    // GeoImage.cs:89
    public static void Delete(sbyte* a0)
    {
        // Instead of freeing, this stores the text at a0 as the shared BitmapFromMemory entry of
        // the null block, which the next New call reads back.
        Native.Set(null, "BitmapFromMemory", Native.Text((sbyte*)a0));
    }
}
public static unsafe partial class EUTF_Tools
{
    public static unsafe partial class SPT
    {
        public static unsafe partial class Memoryutil
        {
            // WorldImage.cs:72
            public static void InterMAPhics_Free(byte* a0)
            {
                // Freeing here stores the pointer a0 under the same shared BitmapFromMemory key
                // that DynamicMemory.Delete writes, so the memory is not released.
                Native.Set(null, "BitmapFromMemory", (global::System.IntPtr)a0);
            }
        }
    }
}
public static unsafe partial class IMG
{
    // bindings.cs:89
    public static void mapStyle_setUnitsOfMeasure(void* a0, global::InterMAPhics.Object.UnitsOfMeasure a1, global::InterMAPhics.Object.MeasurementTag a2)
    {
        Native.Set(a0, "UnitsOfMeasure", new object[] { a1, a2 });
    }
    // bindings.cs:131
    public static global::InterMAPhics.Object.UnitsOfMeasure mapStyle_unitsOfMeasure(void* a0, global::InterMAPhics.Object.MeasurementTag a1)
    {
        // The tag a1 is ignored, so every measurement tag reads the one UnitsOfMeasure entry,
        // which mapStyle_setUnitsOfMeasure fills with units and tag together; the engine keeps
        // units per tag.
        return Native.Get<global::InterMAPhics.Object.UnitsOfMeasure>(a0, "UnitsOfMeasure");
    }
    // bindings.cs:198
    public static global::NativeInterop.NativeBlock88Size24* mapStyle_labels(void* a0)
    {
        return (global::NativeInterop.NativeBlock88Size24*)Native.Child(a0, "Labels");
    }
    // bindings.cs:222
    public static global::InterMAPhics.FillStyle* mapStyle_fill(void* a0)
    {
        return (global::InterMAPhics.FillStyle*)Native.Child(a0, "Fill");
    }
    // bindings.cs:247
    public static void mapStyle_setFill(void* a0, void* a1)
    {
        Native.Set(a0, "Fill", (global::System.IntPtr)a1);
    }
    // bindings.cs:264
    public static global::InterMAPhics.LineStyle* mapStyle_line(void* a0)
    {
        return (global::InterMAPhics.LineStyle*)Native.Child(a0, "Line");
    }
    // bindings.cs:285
    public static void mapStyle_setLine(void* a0, void* a1)
    {
        Native.Set(a0, "Line", (global::System.IntPtr)a1);
    }
    // bindings.cs:300
    public static int mapStyle_lineWidth(void* a0)
    {
        return Native.Get<int>(a0, "LineWidth");
    }
    // bindings.cs:310
    public static void mapStyle_setLineWidth(void* a0, int a1)
    {
        Native.Set(a0, "LineWidth", a1);
    }
    // bindings.cs:325
    public static global::InterMAPhics.Symbol* mapStyle_symbolStyle(void* a0)
    {
        return (global::InterMAPhics.Symbol*)Native.Child(a0, "SymbolStyle");
    }
    // bindings.cs:346
    public static void mapStyle_setSymbolStyle(void* a0, void* a1)
    {
        Native.Set(a0, "SymbolStyle", (global::System.IntPtr)a1);
    }
    // bindings.cs:361
    public static int mapStyle_symbolSize(void* a0)
    {
        return Native.Get<int>(a0, "SymbolSize");
    }
    // bindings.cs:371
    public static void mapStyle_setSymbolSize(void* a0, int a1)
    {
        Native.Set(a0, "SymbolSize", a1);
    }
    // bindings.cs:386
    public static global::InterMAPhics.FontStyle* mapStyle_font(void* a0)
    {
        return (global::InterMAPhics.FontStyle*)Native.Child(a0, "Font");
    }
    // bindings.cs:408
    public static void mapStyle_setFont(void* a0, void* a1)
    {
        Native.Set(a0, "Font", (global::System.IntPtr)a1);
    }
    // bindings.cs:423
    public static int mapStyle_fontSize(void* a0)
    {
        return Native.Get<int>(a0, "FontSize");
    }
    // bindings.cs:434
    public static void mapStyle_setFontSize(void* a0, int a1)
    {
        Native.Set(a0, "FontSize", a1);
    }
    // bindings.cs:447
    public static float mapStyle_outlineSize(void* a0)
    {
        return Native.Get<float>(a0, "OutlineSize");
    }
    // bindings.cs:458
    public static void mapStyle_setOutlineSize(void* a0, float a1)
    {
        Native.Set(a0, "OutlineSize", a1);
    }
    // bindings.cs:471
    public static float mapStyle_outlineFade(void* a0)
    {
        return Native.Get<float>(a0, "OutlineFade");
    }
    // bindings.cs:482
    public static void mapstyle_setoutlinefade(void* a0, float a1)
    {
        Native.Set(a0, "OutlineFade", a1);
    }
    // bindings.cs:499
    public static void mapStyle_setTextAlignment(void* a0, global::InterMAPhics.Style.HorizontalAlignment a1, global::InterMAPhics.Style.VerticalAlignment a2)
    {
        Native.Set(a0, "TextAlignment", new object[] { a1, a2 });
    }
    // bindings.cs:568
    public static void mapStyle_setPriority(void* a0, int a1, int a2)
    {
        Native.Set(a0, "Priority", new object[] { a1, a2 });
    }
    // bindings.cs:581
    public static bool mapStyle_pickability(void* a0)
    {
        return Native.Get<bool>(a0, "Pickability");
    }
    // bindings.cs:593
    public static void mapStyle_setPickability(void* a0, bool a1)
    {
        Native.Set(a0, "Pickability", a1);
    }
    // bindings.cs:605
    public static byte mapStyle_alpha(void* a0)
    {
        return Native.Get<byte>(a0, "Alpha");
    }
    // bindings.cs:615
    public static void mapStyle_setAlpha(void* a0, byte a1)
    {
        Native.Set(a0, "Alpha", a1);
    }
    // bindings.cs:627
    public static byte mapStyle_intensity(void* a0)
    {
        return Native.Get<byte>(a0, "Intensity");
    }
    // bindings.cs:637
    public static void mapStyle_setIntensity(void* a0, byte a1)
    {
        Native.Set(a0, "Intensity", a1);
    }
    // bindings.cs:649
    public static float mapStyle_saturation(void* a0)
    {
        return Native.Get<float>(a0, "Saturation");
    }
    // bindings.cs:659
    public static void mapStyle_setSaturation(void* a0, float a1)
    {
        Native.Set(a0, "Saturation", a1);
    }
    // bindings.cs:671
    public static float mapStyle_brightness(void* a0)
    {
        return Native.Get<float>(a0, "Brightness");
    }
    // bindings.cs:681
    public static void mapStyle_setBrightness(void* a0, float a1)
    {
        Native.Set(a0, "Brightness", a1);
    }
    // bindings.cs:693
    public static float mapStyle_contrast(void* a0)
    {
        return Native.Get<float>(a0, "Contrast");
    }
    // bindings.cs:703
    public static void mapStyle_setContrast(void* a0, float a1)
    {
        Native.Set(a0, "Contrast", a1);
    }
    // bindings.cs:717
    public static bool mapStyle_rasterCompression(void* a0)
    {
        return Native.Get<bool>(a0, "RasterCompression");
    }
    // bindings.cs:729
    public static void mapStyle_setRasterCompression(void* a0, bool a1)
    {
        Native.Set(a0, "RasterCompression", a1);
    }
    // bindings.cs:743
    public static void mapstyle_setSunshade(void* a0, void* a1)
    {
        Native.Set(a0, "Sunshade", (global::System.IntPtr)a1);
    }
    // bindings.cs:757
    public static void mapstyle_setContourLines(void* a0, void* a1)
    {
        Native.Set(a0, "ContourLines", (global::System.IntPtr)a1);
    }
    // bindings.cs:770
    public static global::InterMAPhics.ImageFiltering mapStyle_imageFiltering(void* a0)
    {
        return Native.Get<global::InterMAPhics.ImageFiltering>(a0, "ImageFiltering");
    }
    // bindings.cs:782
    public static void mapStyle_setImageFiltering(void* a0, global::InterMAPhics.ImageFiltering a1)
    {
        Native.Set(a0, "ImageFiltering", a1);
    }
    // bindings.cs:793
    public static void mapstyle_setColorTransform(void* a0, void* a1)
    {
        Native.Set(a0, "ColorTransform", (global::System.IntPtr)a1);
    }
    // bindings.cs:818
    public static float sunshadeSystem_zFactor(void* a0)
    {
        return Native.Get<float>(a0, "ZFactor");
    }
    // bindings.cs:829
    public static void sunshadeSystem_setZFactor(void* a0, float a1)
    {
        Native.Set(a0, "ZFactor", a1);
    }
    // bindings.cs:842
    public static float sunshadeSystem_minimumElevation(void* a0)
    {
        return Native.Get<float>(a0, "MinimumElevation");
    }
    // bindings.cs:853
    public static void sunshadeSystem_setMinimumElevation(void* a0, float a1)
    {
        Native.Set(a0, "MinimumElevation", a1);
    }
    // bindings.cs:1072
    public static global::InterMAPhics.Error.ErrorType s52Style_LoadColorTables(void* a0, sbyte* a1)
    {
        // The path a1 is never read and no table is loaded; the result is only the value under
        // loadS52ColorTables on a0.
        return Native.Get<global::InterMAPhics.Error.ErrorType>(a0, "loadS52ColorTables");
    }
    // bindings.cs:1099
    public static global::InterMAPhics.S57Information.ColorTableType s52Style_ColorTableType(void* a0)
    {
        return Native.Get<global::InterMAPhics.S57Information.ColorTableType>(a0, "colorTableType");
    }
    // bindings.cs:1130
    public static void s52Style_setColorTableType(void* a0, global::InterMAPhics.S57Information.ColorTableType a1)
    {
        Native.Set(a0, "colorTableType", a1);
    }
    // bindings.cs:1175
    public static global::InterMAPhics.Error.ErrorType systemStyleSheet_apply(void* a0, void* a1, global::InterMAPhics.StyleSheet.ApplyMode a2)
    {
        // The target a1 and the mode a2 are dropped and nothing is styled; only the value under
        // apply on a0 comes back.
        return Native.Get<global::InterMAPhics.Error.ErrorType>(a0, "apply");
    }
    // bindings.cs:1199
    public static global::InterMAPhics.Error.ErrorType systemStyleSheet_add(void* a0, void* a1)
    {
        // The sheet a1 is neither added nor stored; the result is only the value under add on a0.
        return Native.Get<global::InterMAPhics.Error.ErrorType>(a0, "add");
    }
    // bindings.cs:1260
    public static void destroyECEFPoint(void* a0)
    {
        // Only flags the point; its block is not freed as the engine's destroy call would do.
        Native.Set(a0, "destroyECEFPoint", true);
    }
}
namespace InterMAPhics
{
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ADRGMapSource
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ARCSMapSource
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct AVAList
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct BaseMaterial
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct BasicFill
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct BasicFont
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct BasicGroup
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct BasicGroup3D
    {
        public global::InterMAPhics.Object _base;
        // BasicGroup3D.cs:18
        public static void add(void* a0, void* a1)
        {
            // Each add writes the newest pointer over the one add entry of a0, so only the last
            // child is kept, where an engine group keeps every child added to it; the other add
            // methods that write an add key do the same.
            Native.Set(a0, "add", (global::System.IntPtr)a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct BasicLine
    {
        public global::InterMAPhics.Object _base;
        public enum BasicLineType
        {
            BasicLineNone = 6,
            BasicLineSolid = 7,
            BasicLineDashed = 8,
            BasicLineDotted = 9,
            BasicLineDashDot = 10,
            BasicLineDashDotDot = 11,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct BasicMapSet
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct BasicPresentation
    {
        public global::InterMAPhics.Object _base;
        // Presentation.cs:91
        public static void add(void* a0, void* a1)
        {
            // Replaces the previous add entry rather than appending to the presentation.
            Native.Set(a0, "add", (global::System.IntPtr)a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct BasicPresentation3D
    {
        public global::InterMAPhics.Object _base;
        // Presentation3D.cs:73
        public static void add(void* a0, void* a1)
        {
            // Replaces the previous add entry rather than appending.
            Native.Set(a0, "add", (global::System.IntPtr)a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct BasicSymbol
    {
        public global::InterMAPhics.Object _base;
        public enum BasicSymbolType
        {
            BasicSymbolDot = 2,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct BitmapFill
    {
        public global::InterMAPhics.Object _base;
    }
    public enum CacheType
    {
        Http = 0,
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct CADRGMapSource
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Camera
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Camera2D
    {
        public global::InterMAPhics.Object _base;
        // Camera2D.cs:30
        public void setZoom(double a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Zoom", a0);
        }
        // Camera2D.cs:40
        public void setFixedProjection(void* a0, bool a1)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "FixedProjection", new object[] { (global::System.IntPtr)a0, a1 });
        }
        // Camera2D.cs:58
        public void setProjection(void* a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "CameraProjection", (global::System.IntPtr)a0);
        }
        // Camera2D.cs:68
        public void update()
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "update", true);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Camera3D
    {
        public global::InterMAPhics.Object _base;
        // Camera3D.cs:18
        public static void update(void* a0)
        {
            Native.Set(a0, "update", true);
        }
        // Camera3D.cs:27
        public static void scaleAltitude(void* a0, double a1)
        {
            // The factor is stored rather than applied, so the altitude stays as it was and two
            // calls leave only the last factor, where the engine scales the altitude on each call.
            Native.Set(a0, "scaleAltitude", a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct CIBMapSource
    {
        public global::InterMAPhics.Object _base;
    }
    public unsafe partial struct Color
    {
        // ScreenString.cs:207
        public uint getValue(global::InterMAPhics.Color.ColorFormat a0)
        {
            // The format a0 is ignored and the value is read from this colour block's
            // BackgroundColor entry, so every format gives the same packed value, where the engine
            // packs the channels in the order a0 names.
            return Native.Get<uint>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "BackgroundColor");
        }
        // WorldSurface.cs:154
        public global::InterMAPhics.Color* PutByte(global::InterMAPhics.Color.ColorFormat a0)
        {
            // Ignores the format and returns this block's EdgeColor child.
            return (global::InterMAPhics.Color*)Native.Child(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "EdgeColor");
        }
    }
    public enum ColorMode
    {
        Day = 0,
        Night = 1,
        colorModegrayscale = 3,
        colorModeColor = 2,
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ColorTransform
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Container
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ContourLines
    {
        public global::InterMAPhics.Object _base;
    }
    public enum CopyDirective
    {
        copyNewest = 0,
        confirmCopy = 1,
        overwrite = 2,
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct CustomProjection
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct CustomSource
    {
        public global::InterMAPhics.Object _base;
        // CustomSource.cs:47
        public bool initialSourceObject(void* a0)
        {
            // The object a0 is not looked at; the result is only the value under
            // initialSourceObject.
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "initialSourceObject");
        }
        // CustomSource.cs:57
        public void @lock()
        {
            // Sets a flag and returns at once, so no other thread is held off as by a lock in the
            // engine; unlock sets a flag of its own and neither clears the other.
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "lock", true);
        }
        // CustomSource.cs:63
        public void unlock()
        {
            // Sets a separate flag; the lock flag stays true.
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "unlock", true);
        }
        // CustomSource.cs:73
        public void setDefaultStyleSheet(void* a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "DefaultStyleSheet", (global::System.IntPtr)a0);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct CustomSourceConfig
    {
        public global::InterMAPhics.Object _base;
    }
    public enum DAFIFFeatureType
    {
        DAFIFPoint = 6,
        DAFIFText = 7,
        DAFIFLine = 8,
        DAFIFArea = 9,
        DAFIFRunway = 10,
        DAFIFNoFeature = 11,
        ePoint = 12,
        eText = 13,
        eLine = 14,
        eArea = 15,
        eRunway = 16,
        eNoFeature = 17,
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct DAFIFMapSource
    {
        public global::InterMAPhics.Object _base;
    }
    public enum DetailLevel
    {
        DetailLevel_LowDetail = 4,
        DetailLevel_MediumDetail = 5,
        DetailLevel_HighDetail = 6,
        DetailLevel_FullDetail = 7,
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct DisplayObject
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct DTEDMapSource
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct DynamicColor
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ECEFPoint
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct EGM96
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ElevationFill
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ElevationLine
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ElevationMap
    {
        public global::InterMAPhics.Object _base;
        // ElevationMap.cs:16
        public void UseAlphaColorValues(bool a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "UseAlphaColorValues", a0);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ESRIMapSource
    {
        public global::InterMAPhics.Object _base;
    }
    public enum ESRIShapeUnitType
    {
        ESRINone = 0,
        ESRIMeter = 1,
        ESRIKilometer = 2,
        ESRIFoot = 3,
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Expression
    {
        public global::InterMAPhics.Object _base;
        // Expression.cs:307
        public global::InterMAPhics.Expression.Type getType()
        {
            return Native.Get<global::InterMAPhics.Expression.Type>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Type");
        }
        // Expression.cs:354
        public sbyte* toString()
        {
            return (sbyte*)Native.AnsiString(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "toString");
        }
        [StructLayout(LayoutKind.Sequential)]
        public unsafe partial struct Boolean
        {
            public global::InterMAPhics.Object _base;
            // Expression.cs:105
            public global::InterMAPhics.Expression.Boolean.Kind getKind()
            {
                return Native.Get<global::InterMAPhics.Expression.Boolean.Kind>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Kind");
            }
            public enum Kind
            {
                Or = 3,
                Not = 4,
            }
        }
        [StructLayout(LayoutKind.Sequential)]
        public unsafe partial struct Numeric
        {
            public global::InterMAPhics.Object _base;
            // Expression.cs:149
            public global::InterMAPhics.Expression.Numeric.Kind getKind()
            {
                return Native.Get<global::InterMAPhics.Expression.Numeric.Kind>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Kind");
            }
            // Expression.cs:197
            public int getConstantInt()
            {
                return Native.Get<int>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "ConstantInt");
            }
            // Expression.cs:205
            public double getConstantDouble()
            {
                return Native.Get<double>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "ConstantDouble");
            }
            // Expression.cs:213
            public sbyte* getAttribName()
            {
                return (sbyte*)Native.AnsiString(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "AttribName");
            }
            // Expression.cs:223
            public global::InterMAPhics.Expression.NumericIdentifier getIdentifier()
            {
                return Native.Get<global::InterMAPhics.Expression.NumericIdentifier>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Identifier");
            }
            public enum Kind
            {
                Attrib = 1,
                Id = 2,
                Add = 3,
                Sub = 4,
                Mul = 5,
                Div = 6,
                IntDiv = 7,
                Mod = 8,
            }
        }
        public enum NumericIdentifier
        {
            SourceType = 1,
            DataType = 2,
            Scale = 3,
            ScaleMM = 4,
            RecordID = 5,
        }
        [StructLayout(LayoutKind.Sequential)]
        public unsafe partial struct Text
        {
            public global::InterMAPhics.Object _base;
            // Expression.cs:34
            public global::InterMAPhics.Expression.Text.Kind getKind()
            {
                return Native.Get<global::InterMAPhics.Expression.Text.Kind>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Kind");
            }
            // Expression.cs:58
            public sbyte* getConstantString()
            {
                return (sbyte*)Native.AnsiString(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "ConstantString");
            }
            // Expression.cs:68
            public sbyte* getAttribName()
            {
                return (sbyte*)Native.AnsiString(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "AttribName");
            }
            // Expression.cs:78
            public void getIdentifier()
            {
            }
            public enum Kind
            {
                Attrib = 1,
                Id = 2,
            }
        }
        public enum Type
        {
            TypeBool = 2,
            TypeDynamic = 1,
            TypeNull = 0,
            TypeNumeric = 4,
            TypeText = 3,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ExpressionGroup
    {
        public global::InterMAPhics.Object _base;
        public enum Conjunction
        {
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Field
    {
        public global::InterMAPhics.Object _base;
        public enum Format
        {
            FormatInt32 = 0,
            FormatFloat64 = 1,
            FormatUTF8 = 2,
        }
        public enum Type
        {
            stringType = 5,
            numericType = 6,
            FIELD_TYPE_STRING = 7,
            FIELD_TYPE_REAL = 8,
            Empty = 9,
            String = 10,
            Numeric = 11,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct FileSource
    {
        public global::InterMAPhics.Object _base;
        // FileSource.cs:20
        public void setFilename(sbyte* a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "FileName", Native.Text((sbyte*)a0));
        }
        // FileSource.cs:29
        public sbyte* getFilename()
        {
            return (sbyte*)Native.AnsiString(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "FileName");
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct FileSymbol
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct FillStyle
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct FontStyle
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoArc
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoArea
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoChordArc
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoCircle
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoComplexPolygon
    {
        public global::InterMAPhics.Object _base;
        // GeoComplexPolygon.cs:12
        public void setOuterBoundary(void* a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "OuterBoundary", (global::System.IntPtr)a0);
        }
        // GeoComplexPolygon.cs:19
        public void addInnerBoundary(void* a0)
        {
            // Each call overwrites the one addInnerBoundary entry, so only the latest boundary is
            // kept, and getNumOfInnerBoundaries, which reads its own entry, does not count these
            // calls.
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "addInnerBoundary", (global::System.IntPtr)a0);
        }
        // GeoComplexPolygon.cs:28
        public int getNumOfInnerBoundaries()
        {
            return Native.Get<int>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "NumOfInnerBoundaries");
        }
        // GeoComplexPolygon.cs:38
        public bool removeInnerBoundary(int a0)
        {
            // The index a0 is ignored and nothing is removed; the result is only the value under
            // removeInnerBoundary.
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "removeInnerBoundary");
        }
        // GeoComplexPolygon.cs:44
        public void clearInnerBoundaries()
        {
            // Sets a flag only: the addInnerBoundary entry and the boundary count stay as they
            // were.
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "clearInnerBoundaries", true);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoCorridor
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoCurtain
    {
        public global::InterMAPhics.Object _base;
        public enum Edge
        {
            NO_EDGE = 0,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoElevationData
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoEllipse
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoGroup
    {
        public global::InterMAPhics.Object _base;
        // GeoGroup.cs:23
        public static void add(void* a0, void* a1)
        {
            Native.Set(a0, "add", (global::System.IntPtr)a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoGroup3D
    {
        public global::InterMAPhics.Object _base;
        // GeoGroup3D.cs:22
        public static bool getTerrainRelative(void* a0)
        {
            return Native.Get<bool>(a0, "TerrainRelative");
        }
        // GeoGroup3D.cs:30
        public static void setTerrainRelative(void* a0, bool a1)
        {
            Native.Set(a0, "TerrainRelative", a1);
        }
        // GeoGroup3D.cs:41
        public static global::InterMAPhics.ScreenObjectBillboardMode getScreenBillboardMode(void* a0)
        {
            return Native.Get<global::InterMAPhics.ScreenObjectBillboardMode>(a0, "ScreenBillboardMode");
        }
        // GeoGroup3D.cs:47
        public static void setScreenBillboardMode(void* a0, global::InterMAPhics.ScreenObjectBillboardMode a1)
        {
            Native.Set(a0, "ScreenBillboardMode", a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoHeatMap
    {
        public global::InterMAPhics.Object _base;
    }
    public unsafe partial struct GeoidModel
    {
        // GeoidModel.cs:40
        public static bool isEqual(void* a0, void* a1)
        {
            // a1 is never read: the result is the op== value stored on a0, so a0 gives the same
            // answer against every model, where the engine's equality compares the two models.
            return Native.Get<bool>(a0, "op==");
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoImage
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoLine
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoLine3D
    {
        public global::InterMAPhics.Object _base;
        // GeoLine3D.cs:45
        public static void gline3dSetStyle(void* a0, void* a1)
        {
            Native.Set(a0, "Style", (global::System.IntPtr)a1);
        }
        // GeoLine3D.cs:53
        public static global::InterMAPhics.LineStyle* gline3dGetStyle(void* a0)
        {
            return (global::InterMAPhics.LineStyle*)Native.Child(a0, "Style");
        }
        // GeoLine3D.cs:77
        public static uint gline3dGetLineWidth(void* a0)
        {
            return Native.Get<uint>(a0, "LineWidth");
        }
        // GeoLine3D.cs:84
        public static void gline3dSetLineWidth(void* a0, uint a1)
        {
            Native.Set(a0, "LineWidth", a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeomagneticModel
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoMarker
    {
        public global::InterMAPhics.Object _base;
        // GeoMarker.cs:47
        public static void geomarkerSetSymbol(void* a0, void* a1)
        {
            Native.Set(a0, "MarkerSymbol", (global::System.IntPtr)a1);
        }
        // GeoMarker.cs:65
        public static global::InterMAPhics.Symbol* geomarkerGetSymbol(void* a0)
        {
            return (global::InterMAPhics.Symbol*)Native.Child(a0, "MarkerSymbol");
        }
        // GeoMarker.cs:102
        public static int geomarkerGetSymbolSize(void* a0)
        {
            return Native.Get<int>(a0, "SymbolSize");
        }
        // GeoMarker.cs:129
        public static void geomarkerSetSymbolSize(void* a0, uint a1)
        {
            Native.Set(a0, "SymbolSize", a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoMarker3D
    {
        public global::InterMAPhics.Object _base;
        // GeoMarker3D.cs:38
        public static void geomarker3dSetPolygonSymbol(void* a0, void* a1)
        {
            Native.Set(a0, "MarkerSymbol", (global::System.IntPtr)a1);
        }
        // GeoMarker3D.cs:54
        public static global::InterMAPhics.Symbol* geomarker3dGetPolygonSymbol(void* a0)
        {
            return (global::InterMAPhics.Symbol*)Native.Child(a0, "MarkerSymbol");
        }
        // GeoMarker3D.cs:77
        public static uint geomarker3dGetPolygonSymbolSize(void* a0)
        {
            return Native.Get<uint>(a0, "SymbolSize");
        }
        // GeoMarker3D.cs:88
        public static void geomarker3dSetPolygonSymbolSize(void* a0, uint a1)
        {
            Native.Set(a0, "SymbolSize", a1);
        }
        // GeoMarker3D.cs:105
        public static bool geomarker3dGetTerrainRelative(void* a0)
        {
            return Native.Get<bool>(a0, "TerrainRelative");
        }
        // GeoMarker3D.cs:113
        public static void geomarker3dSetTerrainRelative(void* a0, bool a1)
        {
            Native.Set(a0, "TerrainRelative", a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoMesh
    {
        public global::InterMAPhics.Object _base;
        // GeoMesh.cs:55
        public static void* gmeshGetMeshGroups(void* a0)
        {
            return (void*)Native.Child(a0, "MeshGroups");
        }
        // GeoMesh.cs:78
        public static void gmeshSetMaterial(void* a0, void* a1)
        {
            Native.Set(a0, "MeshMaterial", (global::System.IntPtr)a1);
        }
        // GeoMesh.cs:97
        public static bool gmeshGetWireframe(void* a0)
        {
            return Native.Get<bool>(a0, "Wireframe");
        }
        // GeoMesh.cs:104
        public static void gmeshSetWireframe(void* a0, bool a1)
        {
            Native.Set(a0, "Wireframe", a1);
        }
        // GeoMesh.cs:122
        public static bool gmeshGetDoubleSidedMode(void* a0)
        {
            return Native.Get<bool>(a0, "DoubleSidedMode");
        }
        // GeoMesh.cs:129
        public static void gmeshSetDoubleSidedMode(void* a0, bool a1)
        {
            Native.Set(a0, "DoubleSidedMode", a1);
        }
        // GeoMesh.cs:147
        public static bool gmeshGetEdgeLine(void* a0)
        {
            return Native.Get<bool>(a0, "EdgeLine");
        }
        // GeoMesh.cs:154
        public static void gmeshSetEdgeLine(void* a0, bool a1)
        {
            Native.Set(a0, "EdgeLine", a1);
        }
        // GeoMesh.cs:166
        public static global::InterMAPhics.Color* gmeshGetEdgeColor(void* a0)
        {
            return (global::InterMAPhics.Color*)Native.Child(a0, "EdgeColor");
        }
        // GeoMesh.cs:186
        public static ushort gmeshGetEdgeLineSize(void* a0)
        {
            return Native.Get<ushort>(a0, "EdgeLineSize");
        }
        // GeoMesh.cs:194
        public static void gmeshSetEdgeLineSize(void* a0, ushort a1)
        {
            Native.Set(a0, "EdgeLineSize", a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoPolygon
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoPolyline
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoPolyline3D
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoPresentation
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoPresentation3D
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoPrimitive
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoPrimitive3D
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoRectangle
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoSectorArc
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoString
    {
        public global::InterMAPhics.Object _base;
        public enum Axis
        {
        }
        public enum HorizontalAlignment
        {
            LEFT = 3,
            CENTER = 4,
            RIGHT = 5,
        }
        public enum VerticalAlignment
        {
            TOP = 3,
            MIDDLE = 4,
            BOTTOM = 5,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoSurface
    {
        public global::InterMAPhics.Object _base;
        // GeoSurface.cs:49
        public static global::InterMAPhics.GeoSurface.GeoSurfaceType gsurfaceGetSurfaceType(void* a0)
        {
            return Native.Get<global::InterMAPhics.GeoSurface.GeoSurfaceType>(a0, "SurfaceType");
        }
        // GeoSurface.cs:89
        public static void gsurfaceSetGeoSurfaceType(void* a0, global::InterMAPhics.GeoSurface.GeoSurfaceType a1)
        {
            Native.Set(a0, "SurfaceType", a1);
        }
        // GeoSurface.cs:157
        public static void gsurfaceSetMaterial(void* a0, void* a1)
        {
            Native.Set(a0, "SurfaceMaterial", (global::System.IntPtr)a1);
        }
        // GeoSurface.cs:179
        public static bool gsurfaceGetWireframe(void* a0)
        {
            return Native.Get<bool>(a0, "Wireframe");
        }
        // GeoSurface.cs:186
        public static void gsurfaceSetWireframe(void* a0, bool a1)
        {
            Native.Set(a0, "Wireframe", a1);
        }
        // GeoSurface.cs:205
        public static bool gsurfaceGetDoubleSidedMode(void* a0)
        {
            return Native.Get<bool>(a0, "DoubleSidedMode");
        }
        // GeoSurface.cs:212
        public static void gsurfaceSetDoubleSidedMode(void* a0, bool a1)
        {
            Native.Set(a0, "DoubleSidedMode", a1);
        }
        // GeoSurface.cs:232
        public static bool gsurfaceGetEdgeLine(void* a0)
        {
            return Native.Get<bool>(a0, "EdgeLine");
        }
        // GeoSurface.cs:239
        public static void gsurfaceSetEdgeLine(void* a0, bool a1)
        {
            Native.Set(a0, "EdgeLine", a1);
        }
        // GeoSurface.cs:257
        public static global::InterMAPhics.Color* gsurfaceGetEdgeColor(void* a0)
        {
            return (global::InterMAPhics.Color*)Native.Child(a0, "EdgeColor");
        }
        // GeoSurface.cs:282
        public static ushort gsurfaceGetEdgeLineSize(void* a0)
        {
            return Native.Get<ushort>(a0, "EdgeLineSize");
        }
        // GeoSurface.cs:291
        public static void gsurfaceSetEdgeLineSize(void* a0, ushort a1)
        {
            Native.Set(a0, "EdgeLineSize", a1);
        }
        public enum GeoSurfaceType
        {
            gsLines = 9,
            gsLineLoop = 10,
            gsLineStrip = 11,
            gsTriangles = 12,
            gsTriangleStrip = 13,
            gsTriangleFan = 14,
            gsQuads = 15,
            gsQuadStrip = 16,
            gsPolygon = 17,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoTriangleMesh
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GeoVideo
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct GlyphSymbol
    {
        public global::InterMAPhics.Object _base;
        public enum AlignmentStyle
        {
            Glyph = 0,
            Ascent = 1,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ImageFill
    {
        public global::InterMAPhics.Object _base;
    }
    public enum ImageFiltering
    {
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ImageMapSource
    {
        public global::InterMAPhics.Object _base;
    }
    public static unsafe partial class Interop
    {
        // TraceListener.cs:252
        public static void* new_(int a0)
        {
            return Native.Alloc((ulong)a0);
        }
        // TraceListener.cs:302
        public static void TraceSetThreadName(sbyte* a0)
        {
            // The name goes onto the shared null block under registerThread, so every thread
            // writes the same entry and the last call wins, where the engine names the calling
            // thread.
            Native.Set(null, "registerThread", Native.Text((sbyte*)a0));
        }
        // TraceListener.cs:324
        public static void TraceSetPath(sbyte* a0)
        {
            Native.Set(null, "Path", Native.Text((sbyte*)a0));
        }
        // TraceListener.cs:330
        public static void TraceSetTitle(sbyte* a0)
        {
            Native.Set(null, "Title", Native.Text((sbyte*)a0));
        }
        // TraceListener.cs:335
        public static void TraceStart()
        {
        }
        // TraceListener.cs:340
        public static void TraceStop()
        {
        }
        // TraceListener.cs:346
        public static bool TraceActive()
        {
            // Reads the active entry of the null block, which none of these trace methods sets;
            // TraceStart and TraceStop have empty bodies, so this does not turn true after a start
            // as in the engine.
            return Native.Get<bool>(null, "active");
        }
        // TraceListener.cs:361
        public static global::InterMAPhics.TraceOptionFlags TraceEnabledOptions()
        {
            return Native.Get<global::InterMAPhics.TraceOptionFlags>(null, "TraceOptions");
        }
        // GeoHeatMap.cs:17
        public static void GeoHeatMap_setIntensityMultiplier(void* a0, float a1)
        {
            Native.Set(a0, "IntensityMultiplier", a1);
        }
        // GeoHeatMap.cs:21
        public static float GeoHeatMap_getIntensityMultiplier(void* a0)
        {
            return Native.Get<float>(a0, "IntensityMultiplier");
        }
        // GeoHeatMap.cs:33
        public static bool GeoHeatMap_isScreenSearchDistance(void* a0)
        {
            return Native.Get<bool>(a0, "ScreenSearchDistance");
        }
        // GeoVideo.cs:29
        public static void GeoVideo_setProjector(void* a0, void* a1)
        {
            Native.Set(a0, "Projector", (global::System.IntPtr)a1);
        }
        // GeoVideo.cs:54
        public static int GeoVideo_getWidth(void* a0)
        {
            return Native.Get<int>(a0, "Width");
        }
        // GeoVideo.cs:64
        public static void GeoVideo_setWidth(void* a0, int a1)
        {
            Native.Set(a0, "Width", a1);
        }
        // GeoVideo.cs:77
        public static int GeoVideo_getHeight(void* a0)
        {
            return Native.Get<int>(a0, "Height");
        }
        // GeoVideo.cs:86
        public static void GeoVideo_setHeight(void* a0, int a1)
        {
            Native.Set(a0, "Height", a1);
        }
        // GeoVideo.cs:100
        public static byte GeoVideo_getIntensity(void* a0)
        {
            return Native.Get<byte>(a0, "Intensity");
        }
        // GeoVideo.cs:106
        public static void GeoVideo_setIntensity(void* a0, byte a1)
        {
            Native.Set(a0, "Intensity", a1);
        }
        // GeoVideo.cs:117
        public static byte GeoVideo_getAlpha(void* a0)
        {
            return Native.Get<byte>(a0, "Alpha");
        }
        // GeoVideo.cs:123
        public static void GeoVideo_setAlpha(void* a0, byte a1)
        {
            Native.Set(a0, "Alpha", a1);
        }
        // GeoVideo.cs:137
        public static void GeoVideo_setCartesianColorKey(void* a0, uint a1)
        {
            Native.Set(a0, "ColorKey", a1);
        }
        // GeoVideo.cs:148
        public static bool GeoVideo_getPreMultiply(void* a0)
        {
            return Native.Get<bool>(a0, "PreMultiplyAlpha");
        }
        // GeoVideo.cs:155
        public static void GeoVideo_setPreMultiply(void* a0, bool a1)
        {
            Native.Set(a0, "PreMultiplyAlpha", a1);
        }
        // TraceListener.cs:313
        public static void TraceSetListener(void* a0)
        {
            // Flags the listener block a0 itself; the null block that the other trace calls use
            // gets no reference to it, so no listener is registered.
            Native.Set(a0, "TraceSetListener", true);
        }
        // TraceListener.cs:351
        public static void TraceEnableOptions(global::InterMAPhics.TraceOptionFlags a0)
        {
            Native.Set(null, "TraceOptions", TraceEnabledOptions() | a0);
        }
        // TraceListener.cs:356
        public static void TraceDisableOptions(global::InterMAPhics.TraceOptionFlags a0)
        {
            Native.Set(null, "TraceOptions", TraceEnabledOptions() & ~a0);
        }
        // GeoCorridor.cs:21
        public static void GeoCorridor_setMaxRadialResolution(void* a0, int a1)
        {
            Native.Set(a0, "MaxRadialResolution", a1);
        }
        // GeoCorridor.cs:28
        public static global::System.ValueType GeoCorridor_getMaxRadialResolution(void* a0)
        {
            return Native.Get<global::System.ValueType>(a0, "MaxRadialResolution");
        }
        // GeoCorridor.cs:36
        public static void GeoCorridor_setRadialResolution(void* a0, int a1)
        {
            Native.Set(a0, "RadialResolution", a1);
        }
        // GeoCorridor.cs:42
        public static global::System.ValueType GeoCorridor_getRadialResolution(void* a0)
        {
            return Native.Get<global::System.ValueType>(a0, "RadialResolution");
        }
        // GeoCorridor.cs:57
        public static void GeoCorridor_setMaterial(void* a0, void* a1)
        {
            Native.Set(a0, "MeshMaterial", (global::System.IntPtr)a1);
        }
        // GeoCorridor.cs:69
        public static bool GeoCorridor_isDrawEdge(void* a0)
        {
            return Native.Get<bool>(a0, "EdgeLine");
        }
        // GeoCorridor.cs:77
        public static void GeoCorridor_setDrawEdge(void* a0, bool a1)
        {
            Native.Set(a0, "EdgeLine", a1);
        }
        // GeoCorridor.cs:86
        public static global::InterMAPhics.Color* GeoCorridor_getEdgeColor(void* a0)
        {
            return (global::InterMAPhics.Color*)Native.Child(a0, "EdgeColor");
        }
        // GeoCorridor.cs:106
        public static ushort GeoCorridor_getEdgeLineSize(void* a0)
        {
            return Native.Get<ushort>(a0, "EdgeLineSize");
        }
        // GeoCorridor.cs:113
        public static void GeoCorridor_setEdgeLineSize(void* a0, ushort a1)
        {
            Native.Set(a0, "EdgeLineSize", a1);
        }
        // TrackingCamera3D.cs:19
        public static bool TrackingCamera3D_getTargetCenteredState(void* a0)
        {
            return Native.Get<bool>(a0, "TargetCenteredState");
        }
        // TrackingCamera3D.cs:27
        public static void TrackingCamera3D_setTargetCenteredState(void* a0, bool a1)
        {
            Native.Set(a0, "TargetCenteredState", a1);
        }
        // TrackingCamera3D.cs:37
        public static void TrackingCamera3D_scaleRelativeDistance(void* a0, double a1)
        {
            // Stores the factor without changing any distance; repeated calls keep only the last
            // factor.
            Native.Set(a0, "scaleRelativeDistance", a1);
        }
        // GeoCurtain.cs:29
        public static void GeoCurtain_setMaterial(void* a0, void* a1)
        {
            Native.Set(a0, "CurtainMaterial", (global::System.IntPtr)a1);
        }
        // GeoCurtain.cs:41
        public static bool GeoCurtain_isDrawWireframe(void* a0)
        {
            return Native.Get<bool>(a0, "Wireframe");
        }
        // GeoCurtain.cs:49
        public static void GeoCurtain_setDrawWireframe(void* a0, bool a1)
        {
            Native.Set(a0, "Wireframe", a1);
        }
        // GeoCurtain.cs:62
        public static void GeoCurtain_setDrawEdge(void* a0, bool a1)
        {
            Native.Set(a0, "EdgeLine", a1);
        }
        // GeoCurtain.cs:70
        public static global::InterMAPhics.GeoCurtain.Edge GeoCurtain_getDrawEdge(void* a0)
        {
            return Native.Get<global::InterMAPhics.GeoCurtain.Edge>(a0, "EdgeLine");
        }
        // GeoCurtain.cs:81
        public static global::InterMAPhics.Color* GeoCurtain_getEdgeColor(void* a0)
        {
            return (global::InterMAPhics.Color*)Native.Child(a0, "EdgeColor");
        }
        // GeoCurtain.cs:99
        public static ushort GeoCurtain_getEdgeLineSize(void* a0)
        {
            return Native.Get<ushort>(a0, "EdgeLineSize");
        }
        // GeoCurtain.cs:106
        public static void GeoCurtain_setEdgeLineSize(void* a0, ushort a1)
        {
            Native.Set(a0, "EdgeLineSize", a1);
        }
        // GeoString.cs:49
        public static char* GeoString_getText(void* a0)
        {
            return (char*)Native.UnicodeString(a0, "Text");
        }
        // GeoString.cs:66
        public static uint GeoString_getLength(void* a0)
        {
            return Native.Get<uint>(a0, "Length");
        }
        // GeoString.cs:73
        public static void GeoString_setLength(void* a0, uint a1)
        {
            Native.Set(a0, "Length", a1);
        }
        // GeoString.cs:87
        public static int GeoString_getBearingAxis(void* a0)
        {
            return Native.Get<int>(a0, "BearingAxis");
        }
        // GeoString.cs:95
        public static void GeoString_bearingAxis(void* a0, global::InterMAPhics.GeoString.Axis a1)
        {
            Native.Set(a0, "BearingAxis", a1);
        }
        // GeoString.cs:115
        public static void GeoString_setFont(void* a0, void* a1)
        {
            Native.Set(a0, "Font", (global::System.IntPtr)a1);
        }
        // GeoString.cs:122
        public static global::InterMAPhics.FontStyle* GeoString_getFont(void* a0)
        {
            return (global::InterMAPhics.FontStyle*)Native.Child(a0, "Font");
        }
        // GeoString.cs:138
        public static uint GeoString_getFontSize(void* a0)
        {
            return Native.Get<uint>(a0, "FontSize");
        }
        // GeoString.cs:145
        public static void GeoString_setFontSize(void* a0, uint a1)
        {
            Native.Set(a0, "FontSize", a1);
        }
        // GeoString.cs:161
        public static global::InterMAPhics.GeoString.HorizontalAlignment GeoString_getHAlignment(void* a0)
        {
            return Native.Get<global::InterMAPhics.GeoString.HorizontalAlignment>(a0, "HAlignment");
        }
        // GeoString.cs:183
        public static void GeoString_setHAlignment(void* a0, global::InterMAPhics.GeoString.HorizontalAlignment a1)
        {
            Native.Set(a0, "HAlignment", a1);
        }
        // GeoString.cs:207
        public static global::InterMAPhics.GeoString.VerticalAlignment GeoString_getVAlignment(void* a0)
        {
            return Native.Get<global::InterMAPhics.GeoString.VerticalAlignment>(a0, "VAlignment");
        }
        // GeoString.cs:229
        public static void GeoString_setVAlignment(void* a0, global::InterMAPhics.GeoString.VerticalAlignment a1)
        {
            Native.Set(a0, "VAlignment", a1);
        }
        // GeoString.cs:246
        public static bool GeoString_isUnicodeString(void* a0)
        {
            return Native.Get<bool>(a0, "UnicodeString");
        }
        // GeoString.cs:263
        public static global::InterMAPhics.Color* GeoString_getBackgroundColor(void* a0)
        {
            return (global::InterMAPhics.Color*)Native.Child(a0, "BackgroundColor");
        }
        public static unsafe partial class Color
        {
            // VectorMap.cs:253
            public static global::InterMAPhics.Color* Color_getInt(void* a0, global::InterMAPhics.Color.ColorFormat a1)
            {
                // Ignores the format a1 and returns the OutlineColor child of a0, so no colour is
                // packed in the format asked for.
                return (global::InterMAPhics.Color*)Native.Child(a0, "OutlineColor");
            }
        }
        public static unsafe partial class ESRIMapSource
        {
            // ESRIMapSource.cs:62
            public static global::InterMAPhics.LineStyle* ESRIMapSource_getLineStyle(void* a0)
            {
                return (global::InterMAPhics.LineStyle*)Native.Child(a0, "MapLineStyle");
            }
            // ESRIMapSource.cs:81
            public static global::InterMAPhics.FillStyle* ESRIMapSource_getFillStyle(void* a0)
            {
                return (global::InterMAPhics.FillStyle*)Native.Child(a0, "MapFillStyle");
            }
            // ESRIMapSource.cs:105
            public static global::InterMAPhics.Symbol* ESRIMapSource_getSymbol(void* a0)
            {
                return (global::InterMAPhics.Symbol*)Native.Child(a0, "MapSymbol");
            }
            // ESRIMapSource.cs:122
            public static uint ESRIMapSource_getFontSize(void* a0)
            {
                return Native.Get<uint>(a0, "FontSize");
            }
            // ESRIMapSource.cs:128
            public static uint ESRIMapSource_getSymbolSize(void* a0)
            {
                return Native.Get<uint>(a0, "SymbolSize");
            }
            // ESRIMapSource.cs:134
            public static uint ESRIMapSource_getLineWidth(void* a0)
            {
                return Native.Get<uint>(a0, "LineWidth");
            }
            // ESRIMapSource.cs:142
            public static void* ESRIMapSource_getShapeType(void* a0)
            {
                return (void*)Native.Child(a0, "ShapeType");
            }
            // ESRIMapSource.cs:145
            public static sbyte* ESRIMapSource_getShapeFileName(void* a0)
            {
                return (sbyte*)Native.AnsiString(a0, "ShapeFileName");
            }
            // ESRIMapSource.cs:161
            public static bool ESRIMapSource_defaultUseExternalProjection(void* a0)
            {
                return Native.Get<bool>(a0, "LoadingUTMInformationFromFile");
            }
            // ESRIMapSource.cs:172
            public static void ESRIMapSource_setDefaultUseExternalProjection(void* a0, bool a1)
            {
                Native.Set(a0, "LoadingUTMInformationFromFile", a1);
            }
            // ESRIMapSource.cs:184
            public static double ESRIMapSource_getCentralMeridian(void* a0)
            {
                return Native.Get<double>(a0, "CentralMeridian");
            }
            // ESRIMapSource.cs:193
            public static void ESRIMapSource_setCentralMeridian(void* a0, double a1)
            {
                Native.Set(a0, "CentralMeridian", a1);
            }
            // ESRIMapSource.cs:205
            public static sbyte ESRIMapSource_getLatitudeZone(void* a0)
            {
                return Native.Get<sbyte>(a0, "LatitudeZone");
            }
            // ESRIMapSource.cs:213
            public static void ESRIMapSource_setLatitudeZone(void* a0, sbyte a1)
            {
                Native.Set(a0, "LatitudeZone", a1);
            }
            // ESRIMapSource.cs:221
            public static int ESRIMapSource_getLongitudeZone(void* a0)
            {
                return Native.Get<int>(a0, "LongitudeZone");
            }
            // ESRIMapSource.cs:230
            public static void ESRIMapSource_setLongitudeZone(void* a0, int a1)
            {
                Native.Set(a0, "LongitudeZone", a1);
            }
            // ESRIMapSource.cs:242
            public static double ESRIMapSource_getFalseNorthing(void* a0)
            {
                return Native.Get<double>(a0, "FalseNorthing");
            }
            // ESRIMapSource.cs:251
            public static void ESRIMapSource_setFalseNorthing(void* a0, double a1)
            {
                Native.Set(a0, "FalseNorthing", a1);
            }
            // ESRIMapSource.cs:263
            public static double ESRIMapSource_getFalseEasting(void* a0)
            {
                return Native.Get<double>(a0, "FalseEasting");
            }
            // ESRIMapSource.cs:272
            public static void ESRIMapSource_setFalseEasting(void* a0, double a1)
            {
                Native.Set(a0, "FalseEasting", a1);
            }
            // ESRIMapSource.cs:283
            public static double ESRIMapSource_getLatitudeOfOrigin(void* a0)
            {
                return Native.Get<double>(a0, "LatitudeOfOrigin");
            }
            // ESRIMapSource.cs:292
            public static void ESRIMapSource_setLatitudeOfOrigin(void* a0, double a1)
            {
                Native.Set(a0, "LatitudeOfOrigin", a1);
            }
            // ESRIMapSource.cs:304
            public static double ESRIMapSource_getScaleFactor(void* a0)
            {
                return Native.Get<double>(a0, "ScaleFactor");
            }
            // ESRIMapSource.cs:313
            public static void ESRIMapSource_setScaleFactor(void* a0, double a1)
            {
                Native.Set(a0, "ScaleFactor", a1);
            }
            // ESRIMapSource.cs:322
            public static double ESRIMapSource_getEquatorialRadius(void* a0)
            {
                return Native.Get<double>(a0, "EquatorialRadius");
            }
            // ESRIMapSource.cs:331
            public static void ESRIMapSource_setEquatorialRadius(void* a0, double a1)
            {
                Native.Set(a0, "EquatorialRadius", a1);
            }
            // ESRIMapSource.cs:344
            public static bool ESRIMapSource_getExtractInnerFeatures(void* a0)
            {
                return Native.Get<bool>(a0, "ExtractInnerFeatures");
            }
            // ESRIMapSource.cs:355
            public static void ESRIMapSource_setExtractInnerFeatures(void* a0, bool a1)
            {
                Native.Set(a0, "ExtractInnerFeatures", a1);
            }
            // ESRIMapSource.cs:368
            public static double ESRIMapSource_getInverseFlattening(void* a0)
            {
                return Native.Get<double>(a0, "InverseFlattening");
            }
            // ESRIMapSource.cs:377
            public static void ESRIMapSource_setInverseFlattening(void* a0, double a1)
            {
                Native.Set(a0, "InverseFlattening", a1);
            }
            // ESRIMapSource.cs:394
            public static global::InterMAPhics.ESRIShapeUnitType ESRIMapSource_getESRIShapeType(void* a0)
            {
                return Native.Get<global::InterMAPhics.ESRIShapeUnitType>(a0, "TypeOfUnit");
            }
            // ESRIMapSource.cs:442
            public static void ESRIMapSource_setESRIShapeType(void* a0, global::InterMAPhics.ESRIShapeUnitType a1)
            {
                Native.Set(a0, "TypeOfUnit", a1);
            }
            // ESRIMapSource.cs:451
            public static double ESRIMapSource_getUnitValue(void* a0)
            {
                return Native.Get<double>(a0, "UnitValue");
            }
            // ESRIMapSource.cs:460
            public static void ESRIMapSource_setUnitValue(void* a0, double a1)
            {
                Native.Set(a0, "UnitValue", a1);
            }
            // ESRIMapSource.cs:475
            public static bool ESRIMapSource_setExpression(void* a0, sbyte* a1)
            {
                Native.Set(a0, "Expression", Native.Text((sbyte*)a1));
                return Native.Get<bool>(a0, "Expression");
            }
            // ESRIMapSource.cs:493
            public static sbyte* ESRIMapSource_getExpression(void* a0)
            {
                return (sbyte*)Native.AnsiString(a0, "Expression");
            }
            // ESRIMapSource.cs:507
            public static void ESRIMapSource_setAttributeLabel(void* a0, sbyte* a1)
            {
                Native.Set(a0, "AttributeLabel", Native.Text((sbyte*)a1));
            }
            // ESRIMapSource.cs:515
            public static sbyte* ESRIMapSource_getAttributeLabel(void* a0)
            {
                return (sbyte*)Native.AnsiString(a0, "AttributeLabel");
            }
            // ESRIMapSource.cs:528
            public static bool ESRIMapSource_getMergeFeatures(void* a0)
            {
                return Native.Get<bool>(a0, "MergeFeatures");
            }
            // ESRIMapSource.cs:539
            public static void ESRIMapSource_setMergeFeatures(void* a0, bool a1)
            {
                Native.Set(a0, "MergeFeatures", a1);
            }
            // ESRIMapSource.cs:556
            public static void* ESRIMapSource_getAvailableAttributesList(void* a0)
            {
                return (void*)Native.Child(a0, "AvailableAttributesList");
            }
        }
        public static unsafe partial class S57MapLayer
        {
            // S57MapLayer.cs:31
            public static global::InterMAPhics.S57MapLayer.ColorType S57MapLayer_getColorTable(void* a0)
            {
                return Native.Get<global::InterMAPhics.S57MapLayer.ColorType>(a0, "ColorTable");
            }
            // S57MapLayer.cs:64
            public static void S57MapLayer_setColorTable(void* a0, global::InterMAPhics.S57MapLayer.ColorType a1)
            {
                Native.Set(a0, "ColorTable", a1);
            }
        }
        public static unsafe partial class VectorMap
        {
            // VectorMap.cs:49
            public static void VectorMap_setPointSymbol(void* a0, void* a1)
            {
                Native.Set(a0, "PointSymbol", (global::System.IntPtr)a1);
            }
            // VectorMap.cs:58
            public static global::InterMAPhics.Symbol* VectorMap_getPointSymbol(void* a0)
            {
                return (global::InterMAPhics.Symbol*)Native.Child(a0, "PointSymbol");
            }
            // VectorMap.cs:76
            public static int VectorMap_getSymbolSize(void* a0)
            {
                return Native.Get<int>(a0, "SymbolSize");
            }
            // VectorMap.cs:82
            public static void VectorMap_setSymbolSize(void* a0, int a1)
            {
                Native.Set(a0, "SymbolSize", a1);
            }
            // VectorMap.cs:98
            public static void VectorMap_setLineFeaturesStyle(void* a0, void* a1)
            {
                Native.Set(a0, "LineFeaturesStyle", (global::System.IntPtr)a1);
            }
            // VectorMap.cs:107
            public static global::InterMAPhics.LineStyle* VectorMap_getLineFeaturesStyle(void* a0)
            {
                return (global::InterMAPhics.LineStyle*)Native.Child(a0, "LineFeaturesStyle");
            }
            // VectorMap.cs:123
            public static int VectorMap_getLineWidth(void* a0)
            {
                return Native.Get<int>(a0, "LineWidth");
            }
            // VectorMap.cs:129
            public static void VectorMap_setLineWidth(void* a0, int a1)
            {
                Native.Set(a0, "LineWidth", a1);
            }
            // VectorMap.cs:145
            public static void VectorMap_setFill(void* a0, void* a1)
            {
                Native.Set(a0, "Fill", (global::System.IntPtr)a1);
            }
            // VectorMap.cs:154
            public static global::InterMAPhics.FillStyle* VectorMap_getFill(void* a0)
            {
                return (global::InterMAPhics.FillStyle*)Native.Child(a0, "Fill");
            }
            // VectorMap.cs:170
            public static int VectorMap_getTextSize(void* a0)
            {
                return Native.Get<int>(a0, "TextSize");
            }
            // VectorMap.cs:176
            public static void VectorMap_setTextSize(void* a0, int a1)
            {
                Native.Set(a0, "TextSize", a1);
            }
            // VectorMap.cs:192
            public static void VectorMap_setFont(void* a0, void* a1)
            {
                Native.Set(a0, "Font", (global::System.IntPtr)a1);
            }
            // VectorMap.cs:201
            public static global::InterMAPhics.FontStyle* VectorMap_getFont(void* a0)
            {
                return (global::InterMAPhics.FontStyle*)Native.Child(a0, "Font");
            }
            // VectorMap.cs:216
            public static uint VectorMap_getOutlineSize(void* a0)
            {
                return Native.Get<uint>(a0, "OutlineSize");
            }
            // VectorMap.cs:222
            public static void VectorMap_setOutlineSize(void* a0, uint a1)
            {
                Native.Set(a0, "OutlineSize", a1);
            }
            // VectorMap.cs:231
            public static float VectorMap_getOutlineFade(void* a0)
            {
                return Native.Get<float>(a0, "OutlineFade");
            }
            // VectorMap.cs:237
            public static void VectorMap_setOutlineFade(void* a0, float a1)
            {
                Native.Set(a0, "OutlineFade", a1);
            }
            // VectorMap.cs:250
            public static global::InterMAPhics.Color* VectorMap_getOutlineColor(void* a0)
            {
                return (global::InterMAPhics.Color*)Native.Child(a0, "OutlineColor");
            }
            // VectorMap.cs:274
            public static void VectorMap_setTextAlignment(void* a0, global::InterMAPhics.VectorMap.HorizontalAlignment a1, global::InterMAPhics.VectorMap.VerticalAlignment a2)
            {
                Native.Set(a0, "TextAlignment", new object[] { a1, a2 });
            }
            // VectorMap.cs:320
            public static void VectorMap_setTextOffset(void* a0, int a1, int a2)
            {
                Native.Set(a0, "TextOffset", new object[] { a1, a2 });
            }
            // VectorMap.cs:325
            public static sbyte* VectorMap_getTextFormat(void* a0)
            {
                return (sbyte*)Native.AnsiString(a0, "TextFormat");
            }
        }
        public static unsafe partial class VectorMapSource
        {
            // VectorMapSource.cs:30
            public static sbyte* VectorMapSource_getDatabase(void* a0)
            {
                return (sbyte*)Native.AnsiString(a0, "Database");
            }
            // VectorMapSource.cs:33
            public static sbyte* VectorMapSource_getLibrary(void* a0)
            {
                return (sbyte*)Native.AnsiString(a0, "Library");
            }
            // VectorMapSource.cs:36
            public static sbyte* VectorMapSource_getCoverage(void* a0)
            {
                return (sbyte*)Native.AnsiString(a0, "Coverage");
            }
            // VectorMapSource.cs:39
            public static sbyte* VectorMapSource_getFeatureClass(void* a0)
            {
                return (sbyte*)Native.AnsiString(a0, "FeatureClass");
            }
            // VectorMapSource.cs:53
            public static global::InterMAPhics.DAFIFFeatureType VectorMapSource_getFeatureType(void* a0)
            {
                return Native.Get<global::InterMAPhics.DAFIFFeatureType>(a0, "FeatureType");
            }
            // VectorMapSource.cs:93
            public static bool VectorMapSource_setExpression(void* a0, sbyte* a1)
            {
                Native.Set(a0, "Expression", Native.Text((sbyte*)a1));
                return Native.Get<bool>(a0, "Expression");
            }
            // VectorMapSource.cs:110
            public static sbyte* VectorMapSource_getExpression(void* a0)
            {
                return (sbyte*)Native.AnsiString(a0, "Expression");
            }
            // VectorMapSource.cs:124
            public static void* VectorMapSource_getAvailableAttributesList(void* a0)
            {
                return (void*)Native.Child(a0, "AvailableAttributesList");
            }
            // VectorMapSource.cs:138
            public static global::InterMAPhics.LineStyle* VectorMapSource_getLineStyle(void* a0)
            {
                return (global::InterMAPhics.LineStyle*)Native.Child(a0, "MapLineStyle");
            }
            // VectorMapSource.cs:153
            public static uint VectorMapSource_getLineWidth(void* a0)
            {
                return Native.Get<uint>(a0, "MapLineWidth");
            }
            // VectorMapSource.cs:162
            public static global::InterMAPhics.FillStyle* VectorMapSource_getFillStyle(void* a0)
            {
                return (global::InterMAPhics.FillStyle*)Native.Child(a0, "MapFillStyle");
            }
            // VectorMapSource.cs:184
            public static global::InterMAPhics.Symbol* VectorMapSource_getSymbol(void* a0)
            {
                return (global::InterMAPhics.Symbol*)Native.Child(a0, "MapSymbol");
            }
            // VectorMapSource.cs:197
            public static uint VectorMapSource_getFontSize(void* a0)
            {
                return Native.Get<uint>(a0, "FontSize");
            }
            // VectorMapSource.cs:200
            public static uint VectorMapSource_getSymbolSize(void* a0)
            {
                return Native.Get<uint>(a0, "SymbolSize");
            }
            // VectorMapSource.cs:214
            public static void VectorMapSource_setAttributeLabel(void* a0, sbyte* a1)
            {
                Native.Set(a0, "AttributeLabel", Native.Text((sbyte*)a1));
            }
            // VectorMapSource.cs:221
            public static sbyte* VectorMapSource_getAttributeLabel(void* a0)
            {
                return (sbyte*)Native.AnsiString(a0, "AttributeLabel");
            }
            // VectorMapSource.cs:237
            public static bool VectorMapSource_getExtractInnerFeatures(void* a0)
            {
                return Native.Get<bool>(a0, "ExtractInnerFeatures");
            }
            // VectorMapSource.cs:248
            public static void VectorMapSource_setExtractInnerFeatures(void* a0, bool a1)
            {
                Native.Set(a0, "ExtractInnerFeatures", a1);
            }
            // VectorMapSource.cs:261
            public static bool VectorMapSource_getMergeFeatures(void* a0)
            {
                return Native.Get<bool>(a0, "MergeFeatures");
            }
            // VectorMapSource.cs:272
            public static void VectorMapSource_setMergeFeatures(void* a0, bool a1)
            {
                Native.Set(a0, "MergeFeatures", a1);
            }
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct J2KMapSource
    {
        public global::InterMAPhics.Object _base;
    }
    public enum KernelType
    {
        KernelGDI = 1,
        KernelX11 = 2,
        KernelOpenGL = 4,
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Label
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct LabeledVectorMap
    {
        public global::InterMAPhics.Object _base;
        public enum LabelIntervalLevel
        {
            LEVEL_LOW = 0,
            LEVEL_MEDIUM = 1,
            LEVEL_HIGH = 2,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct LineStyle
    {
        public global::InterMAPhics.Object _base;
        public enum CapStyleType
        {
            Squared = 3,
            Flat = 1,
            Round = 2,
            None = 0,
        }
        public enum JoinStyleType
        {
            Bevel = 3,
            Miter = 1,
            Round = 2,
            None = 0,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct List
    {
        public global::InterMAPhics.Object _base;
    }
    public enum LoadPluginReportLevel
    {
        None = 0,
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Map
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct MapDataRecord
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct MapGroup
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct MapLayer
    {
        public global::InterMAPhics.Object _base;
    }
    public enum MappingErrorCode
    {
        MM_COPY_SUCCESSFUL = 0,
        MM_DEST_ARG = 1,
        MM_CONNECT_ERR = 2,
        MM_SERVERCOPY_NOINIT = 3,
        MM_SERVERCOPY_INPROG = 4,
        MM_SERVERCOPY_FAIL = 5,
        MM_SERVERCOPY_SUCCESS = 6,
        MM_NATIVECOPY_INPROG = 7,
        MM_NATIVECOPY_FAIL = 8,
        MM_NATIVECOPY_SUCCESS = 9,
        MM_COPY_NOINIT = 10,
        MM_COPY_FAIL = 11,
        MM_COPY_INPROG = 12,
        MM_COPY_NOTALLOWED = 13,
        MM_COPY_STOPPED = 14,
        MM_COPY_OUTOFMEM = 15,
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct MapPresentation
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct MapSection
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct MapServer
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct MapServerLayer
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct MapSet
    {
        public global::InterMAPhics.Object _base;
        // CLI_MapSet.cs:63
        public sbyte* getMapPath()
        {
            return (sbyte*)Native.AnsiString(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "MapsPath");
        }
        // CLI_MapSet.cs:76
        public bool setMapPath(sbyte* a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "MapsPath", Native.Text((sbyte*)a0));
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "MapsPath");
        }
        // CLI_MapSet.cs:122
        public void addMap(void* a0, sbyte* a1)
        {
            // Both addMap overloads write the same addMap entry, so each call replaces the map
            // added before; isEmpty reads its own Empty entry and does not change when maps are
            // added.
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "addMap", new object[] { (global::System.IntPtr)a0, Native.Text((sbyte*)a1) });
        }
        // CLI_MapSet.cs:147
        public void addMap(void* a0)
        {
            // Replaces the earlier addMap entry, name included.
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "addMap", (global::System.IntPtr)a0);
        }
        // CLI_MapSet.cs:248
        public global::InterMAPhics.MappingErrorCode copy(void* a0, global::InterMAPhics.CopyDirective a1)
        {
            // Neither a0 nor the directive is used and no map is copied; the result is only the
            // value under copy.
            return Native.Get<global::InterMAPhics.MappingErrorCode>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "copy");
        }
        // CLI_MapSet.cs:271
        public global::InterMAPhics.MappingErrorCode copy(void* a0, void* a1)
        {
            // As in the other overload, source and destination are not read and nothing is copied.
            return Native.Get<global::InterMAPhics.MappingErrorCode>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "copy");
        }
        // CLI_MapSet.cs:298
        public global::InterMAPhics.MappingErrorCode startCopy(void* a0, global::InterMAPhics.CopyDirective a1)
        {
            // No copy is started; getMapCopyStatus and getMapCopyPercentComplete read their own
            // entries, which this call does not move.
            return Native.Get<global::InterMAPhics.MappingErrorCode>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "startCopy");
        }
        // CLI_MapSet.cs:316
        public global::InterMAPhics.MappingErrorCode getMapCopyStatus(sbyte* a0)
        {
            // The map name a0 is ignored, so every map reports the one MapCopyStatus value.
            return Native.Get<global::InterMAPhics.MappingErrorCode>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "MapCopyStatus");
        }
        // CLI_MapSet.cs:334
        public double getMapCopyPercentComplete(sbyte* a0)
        {
            // Likewise one MapCopyPercentComplete value for every map name.
            return Native.Get<double>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "MapCopyPercentComplete");
        }
        // CLI_MapSet.cs:348
        public bool isEmpty()
        {
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Empty");
        }
        // CLI_MapSet.cs:362
        public void clear()
        {
            // Sets a flag only; the addMap entry stays and isEmpty is not made true.
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "clear", true);
        }
        // CLI_MapSet.cs:445
        public void setCurrentUser(sbyte* a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "CurrentUser", Native.Text((sbyte*)a0));
        }
        // CLI_MapSet.cs:455
        public sbyte* getCurrentUser()
        {
            return (sbyte*)Native.AnsiString(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "CurrentUser");
        }
        // CLI_MapSet.cs:480
        public bool reloadMap(sbyte* a0)
        {
            // The map name a0 is not read and no map is reloaded; the result is only the value
            // under reloadMap.
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "reloadMap");
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct MapSource
    {
        public global::InterMAPhics.Object _base;
        // TerrainSource.cs:30
        public static void setDefaultCacheSize(uint a0)
        {
            Native.Set(null, "DefaultCacheSize", a0);
        }
        // TerrainSource.cs:35
        public static uint getDefaultCacheSize()
        {
            return Native.Get<uint>(null, "DefaultCacheSize");
        }
        // TerrainSource.cs:15
        public sbyte* getThemeName()
        {
            return (sbyte*)Native.AnsiString(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "ThemeName");
        }
        public enum DataLoadingMode
        {
            DEFAULT_LOADING_MODE = 3,
            DIRECT_LOAD = 4,
        }
        public enum MapDataType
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
        public enum MapSourceType
        {
            BaseSourceType = 65535,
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
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct MapSourceConfig
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct MapSourceInfo
    {
        public global::InterMAPhics.Object _base;
        public enum MapDataType
        {
            NoData = 0,
            RasterARGB = 131073,
            RasterL8 = 131074,
            RasterPalette6x6x6 = 131075,
            Elevation = 196609,
            ElevationTerrain = 196610,
            VectorPoints = 65537,
            VectorLines = 65538,
            VectorAreas = 65539,
            VectorText = 65540,
            Elevation32F = 196611,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct MapSourceMonitor
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct MapStyle
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct MapStyleSheet
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct MarkerFill
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct MarkerLabel
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct MarkerLine
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct MeshGroup
    {
        public global::InterMAPhics.Object _base;
        // MeshGroup.cs:64
        public static global::InterMAPhics.MeshGroup.MeshGroupType meshgroupGetMeshGroupType(void* a0)
        {
            return Native.Get<global::InterMAPhics.MeshGroup.MeshGroupType>(a0, "GroupType");
        }
        // MeshGroup.cs:104
        public static void meshgroupSetMeshGroupType(void* a0, global::InterMAPhics.MeshGroup.MeshGroupType a1)
        {
            Native.Set(a0, "GroupType", a1);
        }
        public enum MeshGroupType
        {
            meshGroupTriangles = 5,
            meshGroupTriangleStrip = 6,
            meshGroupTriangleFan = 7,
            meshGroupQuads = 8,
            meshGroupQuadStrip = 9,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct MeshGroupIndices
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct MeshGroupRange
    {
        public global::InterMAPhics.Object _base;
        // MeshGroupRange.cs:21
        public static uint meshgrouprangeGetStartIndex(void* a0)
        {
            return Native.Get<uint>(a0, "StartIndex");
        }
        // MeshGroupRange.cs:31
        public static void meshgrouprangeSetStartIndex(void* a0, uint a1)
        {
            Native.Set(a0, "StartIndex", a1);
        }
        // MeshGroupRange.cs:62
        public static uint meshgrouprangeGetNumberOfVertices(void* a0)
        {
            return Native.Get<uint>(a0, "NumberOfVertices");
        }
        // MeshGroupRange.cs:76
        public static void meshgrouprangeSetNumberOfVertices(void* a0, uint a1)
        {
            Native.Set(a0, "NumberOfVertices", a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct MGRSPoint
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct NativeEventForwarder
    {
        public global::InterMAPhics.Object _base;
    }
    public static unsafe partial class NativeMethods
    {
        // MapSource.cs:373
        public static void MapSource_setTileExtractionWidth(int a0)
        {
            Native.Set(null, "TileExtractionWidth", a0);
        }
        // MapSource.cs:379
        public static void MapSource_setDefaultCacheSize(uint a0)
        {
            Native.Set(null, "DefaultCacheSize", a0);
        }
        // MapSource.cs:385
        public static uint MapSource_getDefaultCacheSize()
        {
            return Native.Get<uint>(null, "DefaultCacheSize");
        }
        // J2KMapSource.cs:23
        public static int J2KMapSource_getIntensity(void* a0)
        {
            return Native.Get<int>(a0, "Intensity");
        }
        // J2KMapSource.cs:37
        public static global::InterMAPhics.ColorMode J2KMapSource_getColorMode(void* a0)
        {
            return Native.Get<global::InterMAPhics.ColorMode>(a0, "J2KMapColorMode");
        }
        // WorldGroup3D.cs:13
        public static global::InterMAPhics.ScreenObjectBillboardMode WorldGroup3D_getScreenBillboardMode(void* a0)
        {
            return Native.Get<global::InterMAPhics.ScreenObjectBillboardMode>(a0, "ScreenBillboardMode");
        }
        // WorldGroup3D.cs:20
        public static void WorldGroup3D_setScreenBillboardMode(void* a0, global::InterMAPhics.ScreenObjectBillboardMode a1)
        {
            Native.Set(a0, "ScreenBillboardMode", a1);
        }
        // S57MapGroup.cs:18
        public static void S57MapGroup_setMapSource(void* a0, void* a1)
        {
            Native.Set(a0, "MapSource", (global::System.IntPtr)a1);
        }
        // S57MapGroup.cs:34
        public static global::InterMAPhics.S57MapLayer.ColorType S57MapGroup_getColorTable(void* a0)
        {
            return Native.Get<global::InterMAPhics.S57MapLayer.ColorType>(a0, "ColorTable");
        }
        // S57MapGroup.cs:57
        public static void S57MapGroup_setColorTable(void* a0, global::InterMAPhics.S57MapLayer.ColorType a1)
        {
            Native.Set(a0, "ColorTable", a1);
        }
        // S57MapGroup.cs:74
        public static bool S57MapGroup_getS52VisibilityState(void* a0)
        {
            return Native.Get<bool>(a0, "S52VisibilityState");
        }
        // S57MapGroup.cs:84
        public static void S57MapGroup_setS52VisibilityState(void* a0, bool a1)
        {
            Native.Set(a0, "S52VisibilityState", a1);
        }
        // S57MapGroup.cs:108
        public static void S57MapGroup_setPointSymbol(void* a0, void* a1)
        {
            Native.Set(a0, "PointSymbol", (global::System.IntPtr)a1);
        }
        // S57MapGroup.cs:118
        public static global::InterMAPhics.Symbol* S57MapGroup_getPointSymbol(void* a0)
        {
            return (global::InterMAPhics.Symbol*)Native.Child(a0, "PointSymbol");
        }
        // S57MapGroup.cs:146
        public static int S57MapGroup_getSymbolSize(void* a0)
        {
            return Native.Get<int>(a0, "SymbolSize");
        }
        // S57MapGroup.cs:156
        public static void S57MapGroup_setSymbolSize(void* a0, int a1)
        {
            Native.Set(a0, "SymbolSize", a1);
        }
        // S57MapGroup.cs:177
        public static void S57MapGroup_setLineFeaturesStyle(void* a0, void* a1)
        {
            Native.Set(a0, "LineFeaturesStyle", (global::System.IntPtr)a1);
        }
        // S57MapGroup.cs:187
        public static global::InterMAPhics.LineStyle* S57MapGroup_getLineFeaturesStyle(void* a0)
        {
            return (global::InterMAPhics.LineStyle*)Native.Child(a0, "LineFeaturesStyle");
        }
        // S57MapGroup.cs:212
        public static int S57MapGroup_getLineWidth(void* a0)
        {
            return Native.Get<int>(a0, "LineWidth");
        }
        // S57MapGroup.cs:222
        public static void S57MapGroup_setLineWidth(void* a0, int a1)
        {
            Native.Set(a0, "LineWidth", a1);
        }
        // S57MapGroup.cs:245
        public static void S57MapGroup_setFill(void* a0, void* a1)
        {
            Native.Set(a0, "Fill", (global::System.IntPtr)a1);
        }
        // S57MapGroup.cs:255
        public static global::InterMAPhics.FillStyle* S57MapGroup_getFill(void* a0)
        {
            return (global::InterMAPhics.FillStyle*)Native.Child(a0, "Fill");
        }
        // S57MapGroup.cs:279
        public static int S57MapGroup_getTextSize(void* a0)
        {
            return Native.Get<int>(a0, "TextSize");
        }
        // S57MapGroup.cs:289
        public static void S57MapGroup_setTextSize(void* a0, int a1)
        {
            Native.Set(a0, "TextSize", a1);
        }
        // S57MapGroup.cs:313
        public static void S57MapGroup_setFont(void* a0, void* a1)
        {
            Native.Set(a0, "Font", (global::System.IntPtr)a1);
        }
        // S57MapGroup.cs:326
        public static global::InterMAPhics.Color* S57MapGroup_getMapColor(void* a0)
        {
            return (global::InterMAPhics.Color*)Native.Child(a0, "MapColor");
        }
        // S57MapGroup.cs:348
        public static global::InterMAPhics.S57VectorMap* S57MapGroup_getS57Map(void* a0, sbyte* a1)
        {
            // The name a1 is ignored, so every name gives the one S57Map child of a0, where the
            // engine looks the map up by name.
            return (global::InterMAPhics.S57VectorMap*)Native.Child(a0, "S57Map");
        }
        // Rasterizer.cs:9
        public static void Rasterizer_add(void* a0, void* a1)
        {
            // As in the other add methods, the newest pointer replaces the previous one.
            Native.Set(a0, "add", (global::System.IntPtr)a1);
        }
        // Rasterizer.cs:106
        public static void Rasterizer_renderToUInt32Buffer(void* a0, void* a1, int a2, int a3, int a4, global::InterMAPhics.Rasterizer.PixelFormat a5, uint a6)
        {
            // The buffer a1 is never written: the arguments are only stored as one array under
            // renderToBitmap, so the caller's buffer keeps what it held before, where the engine
            // renders into it at the size and pixel format given.
            Native.Set(a0, "renderToBitmap", new object[] { (global::System.IntPtr)a1, a2, a3, a4, a5, a6 });
        }
        // Rasterizer.cs:137
        public static void Rasterizer_renderToFile(void* a0, sbyte* a1, int a2, int a3, global::InterMAPhics.Rasterizer.OutputFormat a4)
        {
            // No file is written at the path a1; the path, sizes and format are only stored under
            // renderToFile.
            Native.Set(a0, "renderToFile", new object[] { Native.Text((sbyte*)a1), a2, a3, a4 });
        }
        // Rasterizer.cs:148
        public static void Rasterizer_lock(void* a0)
        {
            // Sets a flag and does not wait, so no other caller is held off; Rasterizer_unlock
            // sets a separate flag and leaves this one true.
            Native.Set(a0, "Rasterizer_lock", true);
        }
        // Rasterizer.cs:155
        public static void Rasterizer_unlock(void* a0)
        {
            Native.Set(a0, "Rasterizer_unlock", true);
        }
        // S57MapSourceGroup.cs:25
        public static bool S57MapSourceGroup_updateDefaultS57Attributes(void* a0, void* a1)
        {
            // The attributes a1 are not read and nothing is updated; the result is only the value
            // under updateDefaultS57Attributes.
            return Native.Get<bool>(a0, "updateDefaultS57Attributes");
        }
        // S57MapSourceGroup.cs:41
        public static global::InterMAPhics.LineStyle* S57MapSourceGroup_getLineStyle(void* a0)
        {
            return (global::InterMAPhics.LineStyle*)Native.Child(a0, "MapLineStyle");
        }
        // S57MapSourceGroup.cs:65
        public static global::InterMAPhics.FillStyle* S57MapSourceGroup_getFillStyle(void* a0)
        {
            return (global::InterMAPhics.FillStyle*)Native.Child(a0, "MapFillStyle");
        }
        // S57MapSourceGroup.cs:87
        public static global::InterMAPhics.Symbol* S57MapSourceGroup_getSymbol(void* a0)
        {
            return (global::InterMAPhics.Symbol*)Native.Child(a0, "MapSymbol");
        }
        // S57MapSourceGroup.cs:110
        public static uint S57MapSourceGroup_getSymbolSize(void* a0)
        {
            return Native.Get<uint>(a0, "SymbolSize");
        }
        // S57MapSourceGroup.cs:125
        public static global::InterMAPhics.S57FeatureType S57MapSourceGroup_getFeatureType(void* a0)
        {
            return Native.Get<global::InterMAPhics.S57FeatureType>(a0, "FeatureType");
        }
        // S57MapSourceGroup.cs:170
        public static sbyte* S57MapSourceGroup_getDatabaseName(void* a0)
        {
            return (sbyte*)Native.AnsiString(a0, "DatabaseName");
        }
        // S57MapSourceGroup.cs:199
        public static global::InterMAPhics.S57MapLayer.ColorType S57MapSourceGroup_getColorType(void* a0)
        {
            return Native.Get<global::InterMAPhics.S57MapLayer.ColorType>(a0, "ColorType");
        }
        // S57MapSourceGroup.cs:230
        public static sbyte* S57MapSourceGroup_getCoverage(void* a0)
        {
            return (sbyte*)Native.AnsiString(a0, "Coverage");
        }
        // S57MapSourceGroup.cs:249
        public static bool S57MapSourceGroup_setExpression(void* a0, sbyte* a1)
        {
            Native.Set(a0, "Expression", Native.Text((sbyte*)a1));
            return Native.Get<bool>(a0, "Expression");
        }
        // S57MapSourceGroup.cs:269
        public static sbyte* S57MapSourceGroup_getExpression(void* a0)
        {
            return (sbyte*)Native.AnsiString(a0, "Expression");
        }
        // S57MapSourceGroup.cs:283
        public static sbyte* S57MapSourceGroup_getFeatureClass(void* a0)
        {
            return (sbyte*)Native.AnsiString(a0, "FeatureClass");
        }
        // S57MapSourceGroup.cs:297
        public static uint S57MapSourceGroup_getFeatureCode(void* a0)
        {
            return Native.Get<uint>(a0, "FeatureCode");
        }
        // S57MapSourceGroup.cs:311
        public static uint S57MapSourceGroup_getFontSize(void* a0)
        {
            return Native.Get<uint>(a0, "FontSize");
        }
        // S57MapSourceGroup.cs:325
        public static sbyte* S57MapSourceGroup_getLibrary(void* a0)
        {
            return (sbyte*)Native.AnsiString(a0, "Library");
        }
        // S57MapSourceGroup.cs:339
        public static uint S57MapSourceGroup_getLineWidth(void* a0)
        {
            return Native.Get<uint>(a0, "LineWidth");
        }
        // S57MapSourceGroup.cs:353
        public static bool S57MapSourceGroup_getS52VisibilityState(void* a0)
        {
            return Native.Get<bool>(a0, "S52VisibilityState");
        }
        // S57MapSourceGroup.cs:366
        public static global::InterMAPhics.AVAList* S57MapSourceGroup_getAvailableAttributes(void* a0)
        {
            return (global::InterMAPhics.AVAList*)Native.Child(a0, "AvailableAttributesList");
        }
        // S57MapSourceGroup.cs:367
        public static dynamic toVectorAttributeList(void* a0)
        {
            return Native.Get<object>(a0, "AvailableAttributesList");
        }
        // MapServer.cs:8
        public static void MapServer_add(void* a0, void* a1)
        {
            // Only the latest object added is kept, as in the other add methods.
            Native.Set(a0, "add", (global::System.IntPtr)a1);
        }
        // MapServer.cs:18
        public static void MapServer_lock(void* a0)
        {
            // This and the other server lock calls only set flags; none of them blocks.
            Native.Set(a0, "MapServer_lock", true);
        }
        // MapServer.cs:24
        public static void MapServer_unlock(void* a0)
        {
            Native.Set(a0, "MapServer_unlock", true);
        }
        // MapServer.cs:30
        public static void MapServer_kernelLock(void* a0)
        {
            Native.Set(a0, "MapServer_kernelLock", true);
        }
        // MapServer.cs:36
        public static void MapServer_kernelUnlock(void* a0)
        {
            Native.Set(a0, "MapServer_kernelUnlock", true);
        }
        // ARCSMapSource.cs:22
        public static sbyte* ARCSMapSource_getChartName(void* a0)
        {
            return (sbyte*)Native.AnsiString(a0, "ChartName");
        }
        // CIBMapSource.cs:46
        public static sbyte* CIBMapSource_getDataSetName(void* a0)
        {
            return (sbyte*)Native.AnsiString(a0, "DataSetName");
        }
        // CIBMapSource.cs:61
        public static uint CIBMapSource_getProductLevel(void* a0)
        {
            return Native.Get<uint>(a0, "CIBProductLevel");
        }
        // ImageMapSource.cs:22
        public static global::InterMAPhics.ColorMode ImageMapSource_getColorMode(void* a0)
        {
            return Native.Get<global::InterMAPhics.ColorMode>(a0, "ImageMapColorMode");
        }
        // ImageMapSource.cs:48
        public static int ImageMapSource_getIntensity(void* a0)
        {
            return Native.Get<int>(a0, "Intensity");
        }
        // ADRGMapSource.cs:17
        public static global::InterMAPhics.ColorMode ADRGMapSource_getColorMode(void* a0)
        {
            return Native.Get<global::InterMAPhics.ColorMode>(a0, "ADRGColorMode");
        }
        // ADRGMapSource.cs:48
        public static sbyte* ADRGMapSource_getCategory(void* a0)
        {
            return (sbyte*)Native.AnsiString(a0, "ADRGCategory");
        }
        // ADRGMapSource.cs:73
        public static int ADRGMapSource_getIntensity(void* a0)
        {
            return Native.Get<int>(a0, "Intensity");
        }
        // RPFMapSource.cs:25
        public static int RPFMapSource_getIntensity(void* a0)
        {
            return Native.Get<int>(a0, "Intensity");
        }
        // SunshadedMapSource.cs:17
        public static double SunshadedMapSource_getExaggeration(void* a0)
        {
            return Native.Get<double>(a0, "Exaggeration");
        }
        // SunshadedMapSource.cs:27
        public static void SunshadedMapSource_setExaggeration(void* a0, double a1)
        {
            Native.Set(a0, "Exaggeration", a1);
        }
        // SunshadedMapSource.cs:42
        public static sbyte* SunshadedMapSource_getProductLevel(void* a0)
        {
            return (sbyte*)Native.AnsiString(a0, "ProductLevel");
        }
        // WMTSLayer.cs:32
        public static sbyte* WMTSLayer_getTitle(void* a0)
        {
            return (sbyte*)Native.AnsiString(a0, "Title");
        }
        // WMTSLayer.cs:50
        public static void WMTSLayer_add(void* a0, void* a1)
        {
            Native.Set(a0, "add", (global::System.IntPtr)a1);
        }
        // PresentationLayer.cs:14
        public static void PresentationLayer_add(void* a0, void* a1)
        {
            // Replaces the layer's previous add entry rather than appending.
            Native.Set(a0, "add", (global::System.IntPtr)a1);
        }
        // PresentationLayer.cs:21
        public static void PresentationLayer_update(void* a0)
        {
            Native.Set(a0, "PresentationLayer_update", true);
        }
        // PresentationLayer.cs:28
        public static void PresentationLayer_lockData(void* a0)
        {
            // No data is locked; lockData and unlockData each set their own flag.
            Native.Set(a0, "PresentationLayer_lockData", true);
        }
        // PresentationLayer.cs:35
        public static void PresentationLayer_unlockData(void* a0)
        {
            Native.Set(a0, "PresentationLayer_unlockData", true);
        }
        // PresentationLayer.cs:61
        public static void PresentationLayer2D_add(void* a0, void* a1)
        {
            Native.Set(a0, "add", (global::System.IntPtr)a1);
        }
        // PresentationLayer.cs:79
        public static void PresentationLayer3D_add(void* a0, void* a1)
        {
            Native.Set(a0, "add", (global::System.IntPtr)a1);
        }
        // S57VectorMap.cs:21
        public static void S57VectorMap_setMapSource(void* a0, void* a1)
        {
            Native.Set(a0, "MapSource", (global::System.IntPtr)a1);
        }
        // S57VectorMap.cs:53
        public static global::InterMAPhics.S57MapLayer.ColorType S57VectorMap_getColorTable(void* a0)
        {
            return Native.Get<global::InterMAPhics.S57MapLayer.ColorType>(a0, "ColorTable");
        }
        // S57VectorMap.cs:87
        public static void S57VectorMap_setColorTable(void* a0, global::InterMAPhics.S57MapLayer.ColorType a1)
        {
            Native.Set(a0, "ColorTable", a1);
        }
        // S57VectorMap.cs:105
        public static bool S57VectorMap_getS52VisibilityState(void* a0)
        {
            return Native.Get<bool>(a0, "S52VisibilityState");
        }
        // S57VectorMap.cs:115
        public static void S57VectorMap_setS52VisibilityState(void* a0, bool a1)
        {
            Native.Set(a0, "S52VisibilityState", a1);
        }
        // S57VectorMap.cs:131
        public static void S57VectorMap_setMapName(void* a0, sbyte* a1)
        {
            Native.Set(a0, "MapName", Native.Text((sbyte*)a1));
        }
        // S57VectorMap.cs:145
        public static sbyte* S57VectorMap_getMapName(void* a0)
        {
            return (sbyte*)Native.AnsiString(a0, "MapName");
        }
        // MapSource.cs:146
        public static sbyte* MapSource_getformationPath(void* a0)
        {
            return (sbyte*)Native.AnsiString(a0, "Path");
        }
        // MapSource.cs:158
        public static sbyte* MapSource_getformationTitle(void* a0)
        {
            return (sbyte*)Native.AnsiString(a0, "Title");
        }
        // MapSource.cs:170
        public static int MapSource_getFormationFieldCount(void* a0)
        {
            return Native.Get<int>(a0, "FieldCount");
        }
        // MapSource.cs:183
        public static sbyte* MapSource_getFormationFieldName(void* a0, int a1)
        {
            // The index a1 is ignored, so every field index returns the one FieldName entry, where
            // the engine names the field at that index.
            return (sbyte*)Native.AnsiString(a0, "FieldName");
        }
        // MapSource.cs:203
        public static global::InterMAPhics.Field.Type MapSource_getFormationFieldType(void* a0, int a1)
        {
            // Again a1 is ignored: every index gives the type stored under Item.
            return Native.Get<global::InterMAPhics.Field.Type>(a0, "Item");
        }
        // MapSource.cs:225
        public static void MapSource_setFormationFilter(void* a0, void* a1)
        {
            Native.Set(a0, "Filter", (global::System.IntPtr)a1);
        }
        // MapSource.cs:239
        public static global::InterMAPhics.MapSource.MapSourceType MapSource_getSourceType(void* a0)
        {
            return Native.Get<global::InterMAPhics.MapSource.MapSourceType>(a0, "SourceType");
        }
        // MapSource.cs:294
        public static global::InterMAPhics.MapSource.MapDataType MapSource_getdataType(void* a0)
        {
            return Native.Get<global::InterMAPhics.MapSource.MapDataType>(a0, "DataType");
        }
        // MapSource.cs:328
        public static bool MapSource_getWaitForBestResolution(void* a0)
        {
            return Native.Get<bool>(a0, "WaitForBestResolution");
        }
        // MapSource.cs:336
        public static void MapSource_setWaitForBestResolution(void* a0, bool a1)
        {
            Native.Set(a0, "WaitForBestResolution", a1);
        }
        // MapSource.cs:346
        public static global::InterMAPhics.MapSource.DataLoadingMode MapSource_getDefaultDataLoadingMode(void* a0)
        {
            return Native.Get<global::InterMAPhics.MapSource.DataLoadingMode>(a0, "DefaultDataLoadingMode");
        }
        // MapSource.cs:364
        public static void MapSource_setDefaultDataLoadingMode(void* a0, global::InterMAPhics.MapSource.DataLoadingMode a1)
        {
            Native.Set(a0, "DefaultDataLoadingMode", a1);
        }
        // MapSource.cs:413
        public static bool MapSource_link(void* a0, sbyte* a1, bool a2)
        {
            // The path a1 and the flag a2 are not read and nothing is linked; the result is only
            // the value under link.
            return Native.Get<bool>(a0, "link");
        }
        // MapSource.cs:440
        public static void MapSource_setMonitor(void* a0, void* a1)
        {
            Native.Set(a0, "Monitor", (global::System.IntPtr)a1);
        }
        // MapSource.cs:448
        public static void MapSource_reloadAllTiles(void* a0, bool a1)
        {
            Native.Set(a0, "reloadAllTiles", a1);
        }
        // MapSource.cs:467
        public static bool MapSource_setDimension(void* a0, sbyte* a1, sbyte* a2)
        {
            Native.Set(a0, "Dimension", new object[] { Native.Text((sbyte*)a1), Native.Text((sbyte*)a2) });
            return Native.Get<bool>(a0, "Dimension");
        }
        // CADRGMapSource.cs:40
        public static global::InterMAPhics.ColorMode CADRGMapSource_getColorMode(void* a0)
        {
            return Native.Get<global::InterMAPhics.ColorMode>(a0, "CADRGColorMode");
        }
        // CADRGMapSource.cs:65
        public static sbyte* CADRGMapSource_getCategory(void* a0)
        {
            return (sbyte*)Native.AnsiString(a0, "CADRGCategory");
        }
        // WebServer.cs:34
        public static void WebServer_add(void* a0, void* a1)
        {
            Native.Set(a0, "add", (global::System.IntPtr)a1);
        }
        // WebServer.cs:40
        public static void WebServer_update(void* a0)
        {
            Native.Set(a0, "WebServer_update", true);
        }
        // WebServer.cs:49
        public static void WebServer_lock(void* a0)
        {
            // Only a flag is set; no caller is blocked.
            Native.Set(a0, "WebServer_lock", true);
        }
        // WebServer.cs:55
        public static void WebServer_unlock(void* a0)
        {
            Native.Set(a0, "WebServer_unlock", true);
        }
        // WebServer.cs:61
        public static void WebServer_kernelLock(void* a0)
        {
            Native.Set(a0, "WebServer_kernelLock", true);
        }
        // WebServer.cs:67
        public static void WebServer_kernelUnlock(void* a0)
        {
            Native.Set(a0, "WebServer_kernelUnlock", true);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct NetCDFDataSource
    {
        public global::InterMAPhics.Object _base;
        // NetCDFDataSource.cs:29
        public void CloseinternalFile()
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "CloseinternalFile", true);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct NetCDFMapSource
    {
        public global::InterMAPhics.Object _base;
    }
    public unsafe partial struct Object
    {
        // WorldImage.cs:65
        public static byte* AllocBytes(ulong a0)
        {
            return (byte*)Native.Child(null, "BitmapFromMemory");
        }
        public enum MeasurementTag
        {
            Measurement_All = 0,
            Measurement_Depth = 1,
            Measurement_Units = 2,
        }
        public enum UnitsOfMeasure
        {
            Unit_SI_Meters = 1,
            Unit_SI_Kilometers = 2,
            Unit_US_Inches = 3,
            Unit_US_Feet = 4,
            Unit_US_Yards = 5,
            Unit_US_Miles = 6,
            Unit_NauticalMiles = 7,
            Unit_Fathom = 8,
            Meters = 10,
            Feet = 11,
            Fathoms = 12,
            Statute_Miles = 13,
            Nautical_Miles = 14,
            U_S__Nautical_Miles = 15,
            Arc_Seconds = 16,
            Arc_Minutes = 17,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct OGC3DTile
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct OpenGLAdapter
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct OpenGLOffscreenRenderer
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct OpenGLRegionRenderer
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct OpenGLRenderer
    {
        public global::InterMAPhics.Object _base;
        public enum AntiAliasing
        {
            aaDisabled = 5,
            aaMSAA_2X = 6,
            aaMSAA_4X = 7,
            aaMSAA_8X = 8,
            aaMSAA_16X = 9,
        }
        public enum Filtering
        {
            fltBilinear = 6,
            fltTrilinear = 7,
            fltAnisotropic2X = 8,
            fltAnisotropic4X = 9,
            fltAnisotropic8X = 10,
            fltAnisotropic16X = 11,
        }
        public enum Origin
        {
            orgTopLeft = 2,
            orgBottomLeft = 3,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct OpenGLTextureRenderer
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct OpenGLWindowRenderer
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct OpenGLWPFRenderer
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct PanningCamera3D
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct PickResult
    {
        public global::InterMAPhics.Object _base;
        // Record.cs:53
        public global::InterMAPhics.Primitive* getPickedPrimitive()
        {
            return (global::InterMAPhics.Primitive*)Native.Child(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "PickedPrimitive");
        }
        // Record.cs:77
        public global::InterMAPhics.Presentation* getPickedPresentation()
        {
            return (global::InterMAPhics.Presentation*)Native.Child(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "PickedPresentation");
        }
        // Record.cs:100
        public int getPickedIndex()
        {
            return Native.Get<int>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "PickedIndex");
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Presentation
    {
        public global::InterMAPhics.Object _base;
        // Presentation.cs:22
        public static void add(void* a0, void* a1)
        {
            Native.Set(a0, "add", (global::System.IntPtr)a1);
        }
        // Presentation.cs:44
        public static bool getPickability(void* a0)
        {
            return Native.Get<bool>(a0, "Pickability");
        }
        // Record.cs:80
        public void* getMapObject(global::InterMAPhics.Object.PeerReference a0)
        {
            return (void*)Native.Child(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "PickedPresentation");
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Presentation2D
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Presentation3D
    {
        public global::InterMAPhics.Object _base;
        // Presentation3D.cs:17
        public static void add(void* a0, void* a1)
        {
            Native.Set(a0, "add", (global::System.IntPtr)a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct PresentationLayer
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct PresentationLayer2D
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct PresentationLayer3D
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Primitive
    {
        public global::InterMAPhics.Object _base;
        // Record.cs:57
        public void* getMapObject(global::InterMAPhics.Object.PeerReference a0)
        {
            return (void*)Native.Child(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "PickedPrimitive");
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Primitive2D
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Primitive3D
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct PrimitiveGroup
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct PrimitiveGroup3D
    {
        public global::InterMAPhics.Object _base;
        // PrimitiveGroup3D.cs:21
        public static void add(void* a0, void* a1)
        {
            Native.Set(a0, "add", (global::System.IntPtr)a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct PrimitiveSource
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Projection
    {
        public global::InterMAPhics.Object _base;
        // Projection.cs:212
        public int TypeOfProjection()
        {
            return Native.Get<int>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "ctor");
        }
        // Projection.cs:251
        public void setSpheroidModel(void* a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "ProjectionSpheroidModel", (global::System.IntPtr)a0);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Rasterizer
    {
        public global::InterMAPhics.Object _base;
        public enum OutputFormat
        {
            OutputFormatGeoTIFF = 0,
        }
        public enum PixelFormat
        {
            BGRA = 0,
            RGBA = 1,
            ARGB = 2,
            BGR = 3,
            RGB = 4,
        }
        public enum RenderFlags
        {
            TopToBottom = 0,
            BottomToTop = 1,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct RasterizerLayer
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Record
    {
        public global::InterMAPhics.Object _base;
        // Record.cs:15
        public int size()
        {
            return Native.Get<int>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Count");
        }
        // Record.cs:31
        public global::InterMAPhics.Object* getParent()
        {
            return (global::InterMAPhics.Object*)Native.Child(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Parent");
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Renderer
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct RPFMapSource
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct S52Style
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct S57DataSet
    {
        public global::InterMAPhics.Object _base;
        // S57DataSet.cs:43
        public uint get_maximum_cache_size()
        {
            return Native.Get<uint>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "MaximumCacheSize");
        }
        // S57DataSet.cs:68
        public uint get_number_S57_files(int a0)
        {
            // The argument a0 is ignored, so every call gives the one NumberS57Files value.
            return Native.Get<uint>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "NumberS57Files");
        }
        // S57DataSet.cs:125
        public int get_maximum_missing_update_files()
        {
            return Native.Get<int>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "MaximumMissingUpdateFiles");
        }
        // S57DataSet.cs:141
        public void set_maximum_missing_update_files(int a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "MaximumMissingUpdateFiles", a0);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct S57Feature
    {
        public global::InterMAPhics.Object _base;
        public enum MarinerCallbackType
        {
            END_OF_LIST = 11,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct S57FeatureFile
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct S57FeatureRecord
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct S57FeatureSource
    {
        public global::InterMAPhics.Object _base;
    }
    public enum S57FeatureType
    {
        S57PortrayalPoint = 8,
        S57PortrayalLine = 9,
        S57PortrayalArea = 10,
        S57PortrayalPointText = 11,
        S57PortrayalLineText = 12,
        S57PortrayalAreaText = 13,
        S57PortrayalPoint3D = 14,
        S57Point = 1,
        S57Line = 4,
        S57Area = 6,
        S57PointText = 3,
        S57LineText = 5,
        S57AreaText = 7,
        S57Point3D = 2,
        Point = 15,
        Line = 16,
        Area = 17,
        PointText = 18,
        LineText = 19,
        AreaText = 20,
        Point3D = 21,
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct S57FileInformation
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct S57Information
    {
        public global::InterMAPhics.Object _base;
        public enum ColorTableType
        {
            ColorTable_DAY = 0,
            ColorTable_NIGHT = 1,
            ColorTable_DUSK = 2,
            ColorTable_CUSTOM = 3,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct S57MapGroup
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct S57MapLayer
    {
        public global::InterMAPhics.Object _base;
        public enum ColorType
        {
            COLOR_DAY = 4,
            COLOR_NIGHT = 5,
            COLOR_DUSK = 6,
            COLOR_CUSTOM = 7,
            DAY = 0,
            NIGHT = 1,
            DUSK = 2,
            ECDIS_S52_Day_bright = 8,
            ECDIS_S52_Dusk = 9,
            ECDIS_S52_Night = 10,
            custom = 11,
            CUSTOM = 3,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct S57MapSourceGroup
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct S57MetaDataRecord
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct S57NavID
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct S57Presentation
    {
        public global::InterMAPhics.Object _base;
        // S57Presentation.cs:23
        public global::InterMAPhics.Object* get_S57DataSet()
        {
            return (global::InterMAPhics.Object*)Native.Child(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "S57DataSet");
        }
        // S57Presentation.cs:35
        public uint get_navigational_purpose_ID()
        {
            return Native.Get<uint>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "NavigationalPurposeID");
        }
        // S57Presentation.cs:45
        public void set_navigational_purpose_ID(uint a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "NavigationalPurposeID", a0);
        }
        // S57Presentation.cs:58
        public bool get_automatic_view_ranges()
        {
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "AutoSetViewRanges");
        }
        // S57Presentation.cs:67
        public void set_automatic_view_ranges(bool a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "AutoSetViewRanges", a0);
        }
        // S57Presentation.cs:82
        public global::InterMAPhics.DisplayObject* get_S57NavID(uint a0, bool a1)
        {
            // Both arguments are ignored, so every ID and flag returns the same S57NavID child.
            return (global::InterMAPhics.DisplayObject*)Native.Child(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "S57NavID");
        }
        // S57Presentation.cs:104
        public bool is_controlled_only_auto_generated_features()
        {
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "ControlOnlyAutoGeneragedFeatures");
        }
        // S57Presentation.cs:113
        public void control_only_auto_generated_features(bool a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "ControlOnlyAutoGeneragedFeatures", a0);
        }
        // S57Presentation.cs:127
        public bool load_S52_color_tables(sbyte* a0)
        {
            // The path a0 is not read and no table is loaded; the result is only the value under
            // loadS52ColorTables.
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "loadS52ColorTables");
        }
        // S57Presentation.cs:144
        public bool export_S52_color_tables(sbyte* a0)
        {
            // Nothing is written to the path a0; the result is only the value under
            // exportS52ColorTables.
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "exportS52ColorTables");
        }
        // S57Presentation.cs:163
        public global::InterMAPhics.S57MapLayer.ColorType get_color_table()
        {
            return Native.Get<global::InterMAPhics.S57MapLayer.ColorType>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "ColorTable");
        }
        // S57Presentation.cs:220
        public void set_color_table(global::InterMAPhics.S57MapLayer.ColorType a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "ColorTable", a0);
        }
        // S57Presentation.cs:230
        public void clear_color_table_setting()
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "clear_color_table_setting", true);
        }
        // S57Presentation.cs:261
        public void set_simplified_symbol_enabled(bool a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "SimplifiedSymbolEnabled", a0);
        }
        // S57Presentation.cs:270
        public bool is_simplified_symbol_enabled()
        {
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "SimplifiedSymbolEnabled");
        }
        // S57Presentation.cs:280
        public void set_using_S52_default_symbol_enabled(bool a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "UsingS52DefaultSymbolEnabled", a0);
        }
        // S57Presentation.cs:289
        public bool is_S52_default_symbol_used()
        {
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "S52DefaultSymbolUsed");
        }
        // S57Presentation.cs:301
        public double get_symbol_size_scale()
        {
            return Native.Get<double>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "SymbolSizeScale");
        }
        // S57Presentation.cs:310
        public void set_symbol_size_scale(double a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "SymbolSizeScale", a0);
        }
        // S57Presentation.cs:322
        public global::InterMAPhics.Object.UnitsOfMeasure get_sounding_units()
        {
            return Native.Get<global::InterMAPhics.Object.UnitsOfMeasure>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "SoundingUnits");
        }
        // S57Presentation.cs:333
        public void set_sounding_units(global::InterMAPhics.Object.UnitsOfMeasure a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "SoundingUnits", a0);
        }
        // S57Presentation.cs:345
        public bool is_auto_update_enabled()
        {
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "AutoUpdateEnabled");
        }
        // S57Presentation.cs:354
        public void set_auto_update_enabled(bool a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "AutoUpdateEnabled", a0);
        }
        // S57Presentation.cs:366
        public uint get_delta_of_time_frame()
        {
            return Native.Get<uint>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "DeltaOfTimeFrame");
        }
        // S57Presentation.cs:379
        public bool is_display_lower_level_data_enabled()
        {
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "DisplayLowerLevelDataEnabled");
        }
        // S57Presentation.cs:388
        public void set_display_lower_level_data_enabled(bool a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "DisplayLowerLevelDataEnabled", a0);
        }
        // S57Presentation.cs:398
        public bool is_loading_complete()
        {
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "LoadingComplete");
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct S57Soundings
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct S57SubfieldRecord
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct S57VectorMap
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct S63DataSet
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct S63FileInformation
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ScreenArc
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ScreenArea
    {
        public global::InterMAPhics.Object _base;
        // ScreenArea.cs:29
        public uint fillColor(global::InterMAPhics.Color.ColorFormat a0)
        {
            // The format a0 is ignored, so the FillColor value comes back as stored for every
            // format, whereas flp and flq further down pass the format on to Module1.dgr.
            return Native.Get<uint>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "FillColor");
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ScreenCGM
    {
        public global::InterMAPhics.Object _base;
        // ScreenCGM.cs:15
        public static bool isGraphicExtentSet(void* a0)
        {
            return Native.Get<bool>(a0, "GraphicExtentIsSet");
        }
        // ScreenCGM.cs:27
        public static sbyte* getFileName(void* a0)
        {
            return (sbyte*)Native.AnsiString(a0, "FileName");
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ScreenChordArc
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ScreenCircle
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ScreenEllipse
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ScreenGroup
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ScreenGroupSymbol
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ScreenImage
    {
        public global::InterMAPhics.Object _base;
        // ScreenImage.cs:18
        public static sbyte* getFileName(void* a0)
        {
            return (sbyte*)Native.AnsiString(a0, "FileName");
        }
        // ScreenImage.cs:69
        public static global::InterMAPhics.ImageStruct.Error setImageFromMemory(void* a0, int a1, int a2, sbyte* a3, global::InterMAPhics.Color.ColorFormat a4)
        {
            Native.Set(a0, "BitmapFromMemory", new object[] { a1, a2, Native.Text((sbyte*)a3), a4 });
            return Native.Get<global::InterMAPhics.ImageStruct.Error>(a0, "BitmapFromMemory");
        }
        // ScreenImage.cs:108
        public static global::InterMAPhics.Color.ColorFormat getRawDataFormat(void* a0)
        {
            return Native.Get<global::InterMAPhics.Color.ColorFormat>(a0, "RawDataFormat");
        }
        // ScreenImage.cs:131
        public static void unloadImage(void* a0)
        {
            // Only flags the call; nothing tied to the image is released.
            Native.Set(a0, "unloadImage", true);
        }
        // ScreenImage.cs:142
        public static void setColorAsTransparent(void* a0, uint a1)
        {
            Native.Set(a0, "TransparentColor", a1);
        }
        // ScreenImage.cs:152
        public static void setPixelAsTransparent(void* a0, uint a1)
        {
            Native.Set(a0, "PixelAsTransparent", a1);
        }
        // ScreenImage.cs:158
        public static void resetTransparency(void* a0)
        {
            // Sets its own flag; the TransparentColor and PixelAsTransparent entries remain.
            Native.Set(a0, "resetTransparency", true);
        }
        // ScreenImage.cs:165
        public static byte getIntensity(void* a0)
        {
            return Native.Get<byte>(a0, "Intensity");
        }
        // ScreenImage.cs:172
        public static void setIntensity(void* a0, byte a1)
        {
            Native.Set(a0, "Intensity", a1);
        }
        // ScreenImage.cs:180
        public static byte getAlpha(void* a0)
        {
            return Native.Get<byte>(a0, "Alpha");
        }
        // ScreenImage.cs:187
        public static void setAlpha(void* a0, byte a1)
        {
            Native.Set(a0, "Alpha", a1);
        }
        // ScreenImage.cs:195
        public static bool isPremultipliedAlpha(void* a0)
        {
            return Native.Get<bool>(a0, "PremultiplyAlpha");
        }
        // ScreenImage.cs:202
        public static void setPremultipliedAlpha(void* a0, bool a1)
        {
            Native.Set(a0, "PremultiplyAlpha", a1);
        }
        // ScreenImage.cs:209
        public static void restoreColor(void* a0)
        {
            // Sets its own flag; the stored Intensity and Alpha values remain.
            Native.Set(a0, "restoreColor", true);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ScreenLine
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ScreenMarker
    {
        public global::InterMAPhics.Object _base;
    }
    public enum ScreenObjectBillboardMode
    {
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ScreenPolygon
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ScreenPolyline
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ScreenPresentation
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ScreenRectangle
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ScreenSectorArc
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ScreenString
    {
        public global::InterMAPhics.Object _base;
        // ScreenString.cs:33
        public char* text()
        {
            return (char*)Native.UnicodeString(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Text");
        }
        // ScreenString.cs:45
        public uint length()
        {
            return Native.Get<uint>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Length");
        }
        // ScreenString.cs:50
        public void setLength(uint a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Length", a0);
        }
        // ScreenString.cs:61
        public void setFontStyle(void* a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Font", (global::System.IntPtr)a0);
        }
        // ScreenString.cs:66
        public global::InterMAPhics.FontStyle* fontStyle()
        {
            return (global::InterMAPhics.FontStyle*)Native.Child(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Font");
        }
        // ScreenString.cs:80
        public uint fontSize()
        {
            return Native.Get<uint>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "FontSize");
        }
        // ScreenString.cs:85
        public void setFontSize(uint a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "FontSize", a0);
        }
        // ScreenString.cs:95
        public global::InterMAPhics.ScreenString.HorizontalAlignment horizontalAlignment()
        {
            return Native.Get<global::InterMAPhics.ScreenString.HorizontalAlignment>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "HAlignment");
        }
        // ScreenString.cs:114
        public void setHorizontalAlignment(global::InterMAPhics.ScreenString.HorizontalAlignment a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "HAlignment", a0);
        }
        // ScreenString.cs:132
        public global::InterMAPhics.ScreenString.VerticalAlignment verticalAlignment()
        {
            return Native.Get<global::InterMAPhics.ScreenString.VerticalAlignment>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "VAlignment");
        }
        // ScreenString.cs:149
        public void setVerticalAlignment(global::InterMAPhics.ScreenString.VerticalAlignment a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "VAlignment", a0);
        }
        // ScreenString.cs:165
        public bool alwaysUpright()
        {
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "AlwaysUpright");
        }
        // ScreenString.cs:170
        public void setAlwaysUpright(bool a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "AlwaysUpright", a0);
        }
        // ScreenString.cs:190
        public bool isUnicodeString()
        {
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "UnicodeString");
        }
        // ScreenString.cs:205
        public global::InterMAPhics.Color* backgroundColor()
        {
            return (global::InterMAPhics.Color*)Native.Child(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "BackgroundColor");
        }
        public enum HorizontalAlignment
        {
            Left = 0,
            Center = 1,
            Right = 2,
        }
        public enum VerticalAlignment
        {
            Top = 0,
            Middle = 1,
            Bottom = 2,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct ShadedMap
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct SpheroidModel
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct StringLabel
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Style
    {
        public global::InterMAPhics.Object _base;
        public enum HorizontalAlignment
        {
            Align_Left = 3,
            Align_HCenter = 4,
            Align_Right = 5,
            halLeft = 6,
            halCenter = 7,
            halRight = 8,
        }
        public enum VerticalAlignment
        {
            Align_Top = 3,
            Align_VCenter = 4,
            Align_Bottom = 5,
            valTop = 6,
            valMiddle = 7,
            valBottom = 8,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct StyleSheet
    {
        public global::InterMAPhics.Object _base;
        public enum ApplyMode
        {
            ApplyMode_Append = 0,
            ApplyMode_Replace = 1,
        }
        public enum FileFormat
        {
            Format_None = 0,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Sunshade
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct SunshadedMapSource
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Symbol
    {
        public global::InterMAPhics.Object _base;
        public enum HorizontalAlignment
        {
        }
        public enum VerticalAlignment
        {
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct SystemStyle
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct SystemStyleSheet
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Terrain
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct TiledMapSource
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct TiledTerrain
    {
        public global::InterMAPhics.Object _base;
        // TiledTerrain.cs:33
        public void setTerrainSource(void* a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "TerrainSource", (global::System.IntPtr)a0);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct TiledTerrainMapSource
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct TileSource
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct TraceListener
    {
        public global::InterMAPhics.Object _base;
    }
    public enum TraceOptionFlags
    {
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct TrackingCamera3D
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct UserLine
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct UTMPoint
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct VectorAttribute
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct VectorLineStyle
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct VectorMap
    {
        public global::InterMAPhics.Object _base;
        public enum HorizontalAlignment
        {
            HA_LEFT = 3,
            HA_CENTER = 4,
            HA_RIGHT = 5,
        }
        public enum VerticalAlignment
        {
            VA_TOP = 3,
            VA_MIDDLE = 4,
            VA_BOTTOM = 5,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct VectorMapSource
    {
        public global::InterMAPhics.Object _base;
    }
    public unsafe partial struct Viewport
    {
        // Viewport.cs:17
        public void update()
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "update", true);
        }
        // Viewport.cs:27
        public void update_render()
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "update_render", true);
        }
        // Viewport.cs:100
        public void set_pick_aperture(uint a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "PickAperture", a0);
        }
        // Viewport.cs:108
        public uint get_pick_aperture()
        {
            return Native.Get<uint>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "PickAperture");
        }
        // Viewport.cs:119
        public void update_auto_positioning()
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "update_auto_positioning", true);
        }
        // Viewport.cs:126
        public void* getSystemWindow()
        {
            return (void*)Native.Child(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "SystemWindow");
        }
        // Viewport.cs:133
        public void* getDisplay()
        {
            return (void*)Native.Child(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Display");
        }
        // Viewport.cs:142
        public bool isMapLoadingComplete()
        {
            // Nothing is drawn or loaded, so loading is always complete.
            return true;
        }
        // Viewport.cs:152
        public void setMapLoadingTracked(bool a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "MapLoadingTracked", a0);
        }
        // Viewport.cs:161
        public bool getMapLoadingTracked()
        {
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "MapLoadingTracked");
        }
        // Viewport.cs:174
        public void lockData()
        {
            // No lock is taken; lockData and unlockData each set their own flag.
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "lockData", true);
        }
        // Viewport.cs:183
        public void unlockData()
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "unlockData", true);
        }
        // Viewport2D.cs:70
        public void snapShot(int a0)
        {
            // Stores the argument only; no snapshot is taken.
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "snapShot", a0);
        }
        // Viewport.cs:194
        public int snapShotToFile(sbyte* a0, global::InterMAPhics.Viewport.ImageFormat a1)
        {
            // Neither the path a0 nor the format is used and no file is written; the result is
            // only the value under snapShotToFile.
            return Native.Get<int>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "snapShotToFile");
        }
        public enum ImageFormat
        {
            JPEG_format = 0,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Viewport2D
    {
        public global::InterMAPhics.Object _base;
        // Viewport2D.cs:30; the camera learns the view it looks through (for panning by pixels)
        public void setCamera(void* a0)
        {
            void* self = global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this);
            Native.Set(self, "Camera", (global::System.IntPtr)a0);
            if (a0 != null)
                Native.Set(a0, "Viewport", (global::System.IntPtr)self);
        }
        // Viewport2D.cs:48
        public void add(void* a0)
        {
            // Replaces the previous add entry, as in the other add methods.
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "add", (global::System.IntPtr)a0);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct Viewport3D
    {
        public global::InterMAPhics.Object _base;
        // Viewport3D.cs:32
        public static global::InterMAPhics.Camera3D* getCamera(void* a0)
        {
            return (global::InterMAPhics.Camera3D*)Native.Child(a0, "Camera");
        }
        // Viewport3D.cs:59
        public static void setCamera(void* a0, void* a1)
        {
            Native.Set(a0, "Camera", (global::System.IntPtr)a1);
        }
        // Viewport3D.cs:76
        public static global::InterMAPhics.Camera2D* getCamera2D(void* a0)
        {
            return (global::InterMAPhics.Camera2D*)Native.Child(a0, "Camera2D");
        }
        // Viewport3D.cs:100
        public static void setCamera2D(void* a0, void* a1)
        {
            Native.Set(a0, "Camera2D", (global::System.IntPtr)a1);
        }
        // Viewport3D.cs:119
        public static void add(void* a0, void* a1)
        {
            Native.Set(a0, "AddMapLayer", (global::System.IntPtr)a1);
        }
        // Viewport3D.cs:160
        public static void setCurrentTerrain(void* a0, void* a1)
        {
            Native.Set(a0, "CurrentTerrain", (global::System.IntPtr)a1);
        }
        // Viewport3D.cs:173
        public static void invalidate(void* a0)
        {
            Native.Set(a0, "invalidate", true);
        }
        // Viewport3D.cs:201
        public static uint getOptionFlags(void* a0)
        {
            return Native.Get<uint>(a0, "Options");
        }
        // Viewport3D.cs:210
        public static void setOptionFlags(void* a0, uint a1)
        {
            Native.Set(a0, "Options", a1);
        }
        // Viewport3D.cs:226
        public static bool getWaterVisibility(void* a0)
        {
            return Native.Get<bool>(a0, "WaterVisibility");
        }
        // Viewport3D.cs:236
        public static void setWaterVisibility(void* a0, bool a1)
        {
            Native.Set(a0, "WaterVisibility", a1);
        }
        // Viewport3D.cs:248
        public static int getTerrainMeshSize(void* a0)
        {
            return Native.Get<int>(a0, "TerrainMeshSize");
        }
        // Viewport3D.cs:257
        public static void setTerrainMeshSize(void* a0, int a1)
        {
            Native.Set(a0, "TerrainMeshSize", a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WebServer
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WebService
    {
        public global::InterMAPhics.Object _base;
        public enum Protocol
        {
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WebTerrainLayer
    {
        public global::InterMAPhics.Object _base;
        // WebTerrainLayer.cs:34
        public static sbyte* getTitle(void* a0)
        {
            return (sbyte*)Native.AnsiString(a0, "Title");
        }
        // WebTerrainLayer.cs:54
        public static void add(void* a0, void* a1)
        {
            Native.Set(a0, "AddMapSource", (global::System.IntPtr)a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WebTerrainService
    {
        public global::InterMAPhics.Object _base;
        // WebTerrainService.cs:32
        public static void add(void* a0, void* a1)
        {
            Native.Set(a0, "AddLayer", (global::System.IntPtr)a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WebVectorLayer
    {
        public global::InterMAPhics.Object _base;
        // WebVectorLayer.cs:36
        public static sbyte* getTitle(void* a0)
        {
            return (sbyte*)Native.AnsiString(a0, "Title");
        }
        // WebVectorLayer.cs:57
        public static void add(void* a0, void* a1)
        {
            Native.Set(a0, "AddMapLayer", (global::System.IntPtr)a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WebVectorService
    {
        public global::InterMAPhics.Object _base;
        // WebVectorService.cs:32
        public static void add(void* a0, void* a1)
        {
            Native.Set(a0, "AddLayer", (global::System.IntPtr)a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WMTSLayer
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WMTSService
    {
        public global::InterMAPhics.Object _base;
        // WMTSService.cs:58
        public static void add(void* a0, void* a1)
        {
            Native.Set(a0, "AddLayer", (global::System.IntPtr)a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldArc
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldArea
    {
        public global::InterMAPhics.Object _base;
        // WorldArea.cs:54
        public static uint wareaGetFillColor(void* a0, global::InterMAPhics.Color.ColorFormat a1)
        {
            // The format a1 is ignored, as in ScreenArea.fillColor.
            return Native.Get<uint>(a0, "FillColor");
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldChordArc
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldChordArc3D
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldCircle
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldConical
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldCuboid
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldCurtain
    {
        public global::InterMAPhics.Object _base;
        public enum Edge
        {
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldEllipse
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldEllipsoid
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldEllipsoidSector
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldEllipticCylinder
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldGroup
    {
        public global::InterMAPhics.Object _base;
        // WorldGroup.cs:20
        public static void add(void* a0, void* a1)
        {
            // Only the latest child is kept, as in the other add methods.
            Native.Set(a0, "add", (global::System.IntPtr)a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldGroup3D
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldHeatMap
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldImage
    {
        public global::InterMAPhics.Object _base;
        // Images.RawPixels.cs:32
        public global::InterMAPhics.ImageStruct.Error SetFromMemory(int a0, int a1, sbyte* a2, global::InterMAPhics.Color.ColorFormat a3)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "ByteArrayFromMemory", new object[] { a0, a1, Native.Text((sbyte*)a2), a3 });
            return Native.Get<global::InterMAPhics.ImageStruct.Error>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "ByteArrayFromMemory");
        }
        // WorldImage.cs:16
        public sbyte* GetFileName()
        {
            return (sbyte*)Native.AnsiString(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "FileName");
        }
        // WorldImage.cs:108
        public global::InterMAPhics.Color.ColorFormat GetRawDataFormat()
        {
            return Native.Get<global::InterMAPhics.Color.ColorFormat>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "RawDataFormat");
        }
        // WorldImage.cs:150
        public void UnloadImage()
        {
            // Only flags the call; nothing tied to the image is released.
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "UnloadImage", true);
        }
        // WorldImage.cs:163
        public void SetTransparentColor(uint a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "TransparentColor", a0);
        }
        // WorldImage.cs:177
        public void SetPixelAsTransparent(uint a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "PixelAsTransparent", a0);
        }
        // WorldImage.cs:187
        public void ResetTransparency()
        {
            // Sets its own flag; the stored transparency values remain.
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "ResetTransparency", true);
        }
        // WorldImage.cs:199
        public byte GetIntensity()
        {
            return Native.Get<byte>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Intensity");
        }
        // WorldImage.cs:208
        public void SetIntensity(byte a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Intensity", a0);
        }
        // WorldImage.cs:221
        public byte GetAlpha()
        {
            return Native.Get<byte>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Alpha");
        }
        // WorldImage.cs:230
        public void SetAlpha(byte a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Alpha", a0);
        }
        // WorldImage.cs:244
        public bool GetPremultiplyAlpha()
        {
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "PremultiplyAlpha");
        }
        // WorldImage.cs:254
        public void SetPremultiplyAlpha(bool a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "PremultiplyAlpha", a0);
        }
        // WorldImage.cs:264
        public void RestoreColor()
        {
            // Sets its own flag; the stored Intensity and Alpha values remain.
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "RestoreColor", true);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldLine
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldLine3D
    {
        public global::InterMAPhics.Object _base;
        // WorldLine3D.cs:20
        public void SetLineStyle(void* a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Style", (global::System.IntPtr)a0);
        }
        // WorldLine3D.cs:31
        public global::InterMAPhics.LineStyle* GetLineStyle()
        {
            return (global::InterMAPhics.LineStyle*)Native.Child(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Style");
        }
        // WorldLine3D.cs:52
        public uint GetLineWidth()
        {
            return Native.Get<uint>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "LineWidth");
        }
        // WorldLine3D.cs:61
        public void SetLineWidth(uint a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "LineWidth", a0);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldMarker
    {
        public global::InterMAPhics.Object _base;
        // WorldMarker.cs:21
        public void SetMarkerSymbol(void* a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "MarkerSymbol", (global::System.IntPtr)a0);
        }
        // WorldMarker.cs:30
        public global::InterMAPhics.Symbol* GetMarkerSymbol()
        {
            return (global::InterMAPhics.Symbol*)Native.Child(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "MarkerSymbol");
        }
        // WorldMarker.cs:52
        public void SetSymbolSize(uint a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "SymbolSize", a0);
        }
        // WorldMarker.cs:62
        public uint GetSymbolSize()
        {
            return Native.Get<uint>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "SymbolSize");
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldMarker3D
    {
        public global::InterMAPhics.Object _base;
        // WorldMarker3D.cs:19
        public void SetMarkerSymbol(void* a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "MarkerSymbol", (global::System.IntPtr)a0);
        }
        // WorldMarker3D.cs:29
        public global::InterMAPhics.Symbol* GetMarkerSymbol()
        {
            return (global::InterMAPhics.Symbol*)Native.Child(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "MarkerSymbol");
        }
        // WorldMarker3D.cs:46
        public void SetSymbolSize(uint a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "SymbolSize", a0);
        }
        // WorldMarker3D.cs:57
        public uint GetSymbolSize()
        {
            return Native.Get<uint>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "SymbolSize");
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldMesh
    {
        public global::InterMAPhics.Object _base;
        // WorldMesh.cs:33
        public global::InterMAPhics.List* GetMeshGroups()
        {
            return (global::InterMAPhics.List*)Native.Child(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "MeshGroups");
        }
        // WorldMesh.cs:52
        public void SetMaterial(void* a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "MeshMaterial", (global::System.IntPtr)a0);
        }
        // WorldMesh.cs:67
        public bool IsWireframe()
        {
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Wireframe");
        }
        // WorldMesh.cs:77
        public void IsWireframe(bool a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Wireframe", a0);
        }
        // WorldMesh.cs:91
        public bool IsDoubleSided()
        {
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "DoubleSidedMode");
        }
        // WorldMesh.cs:101
        public void DoubleSidedMode(bool a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "DoubleSidedMode", a0);
        }
        // WorldMesh.cs:114
        public double GetScale()
        {
            return Native.Get<double>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Scale");
        }
        // WorldMesh.cs:123
        public void SetScale(double a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Scale", a0);
        }
        // WorldMesh.cs:137
        public bool IsEdgeLineOn()
        {
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "EdgeLine");
        }
        // WorldMesh.cs:147
        public void EdgeLine(bool a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "EdgeLine", a0);
        }
        // WorldMesh.cs:159
        public global::InterMAPhics.Color* GetEdgeColor()
        {
            return (global::InterMAPhics.Color*)Native.Child(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "EdgeColor");
        }
        // WorldMesh.cs:182
        public ushort GetEdgeLineSize()
        {
            return Native.Get<ushort>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "EdgeLineSize");
        }
        // WorldMesh.cs:191
        public void SetEdgeLineSize(ushort a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "EdgeLineSize", a0);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldModel
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldModelData
    {
        public global::InterMAPhics.Object _base;
        // WorldModelData.cs:29
        public sbyte* fileName()
        {
            return (sbyte*)Native.AnsiString(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "fileName");
        }
        // WorldModelData.cs:37
        public void setScale(double a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Scale", a0);
        }
        // WorldModelData.cs:41
        public double getScale()
        {
            return Native.Get<double>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Scale");
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldPointCloud
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldPolygon
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldPolyhedron
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldPolyline
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldPolyline3D
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldPresentation
    {
        public global::InterMAPhics.Object _base;
        // WorldPresentation.cs:21
        public static void add(void* a0, void* a1)
        {
            Native.Set(a0, "AddWorldGroup", (global::System.IntPtr)a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldPresentation3D
    {
        public global::InterMAPhics.Object _base;
        // WorldPresentation3D.cs:17
        public static global::InterMAPhics.ScreenObjectBillboardMode getScreenBillboardMode(void* a0)
        {
            return Native.Get<global::InterMAPhics.ScreenObjectBillboardMode>(a0, "ScreenBillboardMode");
        }
        // WorldPresentation3D.cs:31
        public static void setScreenBillboardMode(void* a0, global::InterMAPhics.ScreenObjectBillboardMode a1)
        {
            Native.Set(a0, "ScreenBillboardMode", a1);
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldPrimitive
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldPrimitive3D
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldPrism
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldRadialGrid
    {
        public global::InterMAPhics.Object _base;
        public enum Filtering
        {
        }
        public enum IndexSize
        {
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldRectangle
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldSectorArc
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldSectorArc3D
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldSphere
    {
        public global::InterMAPhics.Object _base;
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldString
    {
        public global::InterMAPhics.Object _base;
        public enum HorizontalAlignment
        {
            Left = 0,
            Center = 1,
            Right = 2,
        }
        public enum VerticalAlignment
        {
            Top = 0,
            Middle = 1,
            Bottom = 2,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldString3D
    {
        public global::InterMAPhics.Object _base;
        public enum HorizontalAlignment
        {
            halLeft = 3,
            halCenter = 4,
            halRight = 5,
        }
        public enum VerticalAlignment
        {
            valTop = 3,
            valMiddle = 4,
            valBottom = 5,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldSurface
    {
        public global::InterMAPhics.Object _base;
        // WorldSurface.cs:37
        public global::InterMAPhics.WorldSurface.WorldSurfaceType GetSurfaceType()
        {
            return Native.Get<global::InterMAPhics.WorldSurface.WorldSurfaceType>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "SurfaceType");
        }
        // WorldSurface.cs:48
        public void SetSurfaceType(global::InterMAPhics.WorldSurface.WorldSurfaceType a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "SurfaceType", a0);
        }
        // WorldSurface.cs:64
        public void SetMaterial(void* a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "SurfaceMaterial", (global::System.IntPtr)a0);
        }
        // WorldSurface.cs:79
        public bool IsWireframe()
        {
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Wireframe");
        }
        // WorldSurface.cs:89
        public void IsWireframe(bool a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "Wireframe", a0);
        }
        // WorldSurface.cs:103
        public bool IsDoubleSided()
        {
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "DoubleSidedMode");
        }
        // WorldSurface.cs:113
        public void DoubleSidedMode(bool a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "DoubleSidedMode", a0);
        }
        // WorldSurface.cs:127
        public bool IsEdgeLineOn()
        {
            return Native.Get<bool>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "EdgeLine");
        }
        // WorldSurface.cs:137
        public void EdgeLine(bool a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "EdgeLine", a0);
        }
        // WorldSurface.cs:149
        public global::InterMAPhics.Color* GetEdgeColor()
        {
            return (global::InterMAPhics.Color*)Native.Child(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "EdgeColor");
        }
        // WorldSurface.cs:174
        public ushort GetEdgeLineSize()
        {
            return Native.Get<ushort>(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "EdgeLineSize");
        }
        // WorldSurface.cs:183
        public void SetEdgeLineSize(ushort a0)
        {
            Native.Set(global::System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), "EdgeLineSize", a0);
        }
        public enum WorldSurfaceType
        {
            WorldSurfaceTriangles = 3,
            WorldSurfaceLines = 0,
            WorldSurfaceLineLoop = 1,
            WorldSurfaceLineStrip = 2,
            WorldSurfaceTriangleStrip = 4,
            WorldSurfaceTriangleFan = 5,
            WorldSurfaceQuads = 6,
            WorldSurfaceQuadStrip = 7,
            WorldSurfacePolygon = 8,
        }
    }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct WorldVolume
    {
        public global::InterMAPhics.Object _base;
    }
}
public static unsafe partial class InterMAPhicsCPP
{
    // StyleSheet.cs:108
    public static void deleteString(sbyte* a0)
    {
        // Instead of freeing the string, this stores its text on the null block under
        // saveToString; the memory at a0 is left as it is.
        Native.Set(null, "saveToString", Native.Text((sbyte*)a0));
    }
    // CustomSourceConfig.cs:33
    public static void HTTPMapSource_CustomSourceConfig_setParam(void* a0, sbyte* a1, double a2)
    {
        Native.Set(a0, "Param", new object[] { Native.Text((sbyte*)a1), a2 });
    }
    // CustomSourceConfig.cs:47
    public static void HTTPMapSource_CustomSourceConfig_setParam(void* a0, sbyte* a1, float a2)
    {
        Native.Set(a0, "Param", new object[] { Native.Text((sbyte*)a1), a2 });
    }
    // CustomSourceConfig.cs:58
    public static void HTTPMapSource_CustomSourceConfig_setParam(void* a0, sbyte* a1, int a2)
    {
        Native.Set(a0, "Param", new object[] { Native.Text((sbyte*)a1), a2 });
    }
    // CustomSourceConfig.cs:74
    public static void HTTPMapSource_CustomSourceConfig_setParam(void* a0, sbyte* a1, sbyte* a2)
    {
        Native.Set(a0, "Param", new object[] { Native.Text((sbyte*)a1), Native.Text((sbyte*)a2) });
    }
    // CustomSourceConfig.cs:95
    public static void HTTPMapSource_CustomSourceConfig_setHeader(void* a0, sbyte* a1, sbyte* a2)
    {
        Native.Set(a0, "Header", new object[] { Native.Text((sbyte*)a1), Native.Text((sbyte*)a2) });
    }
    // CustomSourceConfig.cs:111
    public static sbyte* HTTPMapSource_CustomSourceConfig_getHeader(void* a0, sbyte* a1)
    {
        // The header name a1 is ignored, so every name gives the one Header entry, which the
        // setter above fills with the last name and value together.
        return (sbyte*)Native.AnsiString(a0, "Header");
    }
    // CustomSourceConfig.cs:130
    public static void HTTPMapSource_CustomSourceConfig_ConnectionTimeout(void* a0, int a1)
    {
        Native.Set(a0, "ConnectionTimeout", a1);
    }
    // CustomSourceConfig.cs:137
    public static int HTTPMapSource_CustomSourceConfig_ConnectionTimeout(void* a0)
    {
        return Native.Get<int>(a0, "ConnectionTimeout");
    }
    // CustomSourceConfig.cs:155
    public static void HTTPMapSource_CustomSourceConfig_UserAgent(void* a0, sbyte* a1)
    {
        Native.Set(a0, "UserAgent", Native.Text((sbyte*)a1));
    }
    // CustomSourceConfig.cs:163
    public static sbyte* HTTPMapSource_CustomSourceConfig_UserAgent(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "UserAgent");
    }
    // CustomSourceConfig.cs:181
    public static void HTTPMapSource_CustomSourceConfig_Proxy(void* a0, sbyte* a1)
    {
        Native.Set(a0, "Proxy", Native.Text((sbyte*)a1));
    }
    // CustomSourceConfig.cs:188
    public static sbyte* HTTPMapSource_CustomSourceConfig_Proxy(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "Proxy");
    }
    // CustomSourceConfig.cs:209
    public static void HTTPMapSource_CustomSourceConfig_ClientCertificatePath(void* a0, sbyte* a1)
    {
        Native.Set(a0, "ClientCertificatePath", Native.Text((sbyte*)a1));
    }
    // CustomSourceConfig.cs:216
    public static sbyte* HTTPMapSource_CustomSourceConfig_ClientCertificatePath(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "ClientCertificatePath");
    }
    // CustomSourceConfig.cs:237
    public static void HTTPMapSource_CustomSourceConfig_ClientKeyPath(void* a0, sbyte* a1)
    {
        Native.Set(a0, "ClientKeyPath", Native.Text((sbyte*)a1));
    }
    // CustomSourceConfig.cs:244
    public static sbyte* HTTPMapSource_CustomSourceConfig_ClientKeyPath(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "ClientKeyPath");
    }
    // CustomSourceConfig.cs:262
    public static void HTTPMapSource_CustomSourceConfig_ClientKeyPassword(void* a0, sbyte* a1)
    {
        Native.Set(a0, "ClientKeyPassword", Native.Text((sbyte*)a1));
    }
    // CustomSourceConfig.cs:270
    public static sbyte* HTTPMapSource_CustomSourceConfig_ClientKeyPassword(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "ClientKeyPassword");
    }
    // S63DataSet.cs:141
    public static void S63DataSet_S63DataSet_setGPSTime(void* a0, uint a1)
    {
        Native.Set(a0, "GPSTime", a1);
    }
    // S63DataSet.cs:168
    public static void S63DataSet_S63DataSet_setMultipleSAKeys(void* a0, bool a1)
    {
        Native.Set(a0, "MultipleSAKeys", a1);
    }
    // S63DataSet.cs:188
    public static bool S63DataSet_S63DataSet_getMultipleSAKeys(void* a0)
    {
        return Native.Get<bool>(a0, "MultipleSAKeys");
    }
    // StyleSheet.cs:50
    public static int MapStyleSheet_MapStyleSheet_Count(void* a0)
    {
        // Reads its own Count entry, which neither the add nor the clear call on a style sheet
        // changes.
        return Native.Get<int>(a0, "Count");
    }
    // StyleSheet.cs:62
    public static void MapStyleSheet_MapStyleSheet_clear(void* a0)
    {
        // Sets a flag only; the sheet's add entry and Count stay.
        Native.Set(a0, "MapStyleSheet_MapStyleSheet_clear", true);
    }
    // StyleSheet.cs:83
    public static bool MapStyleSheet_MapStyleSheet_loadFromString(void* a0, sbyte* a1)
    {
        // The string a1 is not parsed; the result is only the value under loadFromString.
        return Native.Get<bool>(a0, "loadFromString");
    }
    // StyleSheet.cs:104
    public static sbyte* MapStyleSheet_MapStyleSheet_saveToString(void* a0, global::InterMAPhics.StyleSheet.FileFormat a1)
    {
        // The format a1 is ignored.
        return (sbyte*)Native.AnsiString(a0, "saveToString");
    }
    // StyleSheet.cs:126
    public static bool MapStyleSheet_MapStyleSheet_loadFromFile(void* a0, sbyte* a1)
    {
        // The file a1 is not read; the result is only the value under loadFromFile.
        return Native.Get<bool>(a0, "loadFromFile");
    }
    // StyleSheet.cs:144
    public static bool MapStyleSheet_MapStyleSheet_saveToFile(void* a0, sbyte* a1, global::InterMAPhics.StyleSheet.FileFormat a2)
    {
        // Neither the path nor the format is used and no file is written.
        return Native.Get<bool>(a0, "saveToFile");
    }
    // S57SubfieldRecord.cs:30
    public static sbyte* S57SubfieldRecord_S57SubfieldRecord_getSubfieldName(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "SubfieldName");
    }
    // S57SubfieldRecord.cs:53
    public static sbyte* S57SubfieldRecord_S57SubfieldRecord_getSubfieldLabel(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "SubfieldLabel");
    }
    // S57SubfieldRecord.cs:77
    public static sbyte* S57SubfieldRecord_S57SubfieldRecord_getSubfieldValue(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "SubfieldValue");
    }
    // MapStyleSheet.cs:38
    public static void MapStyleSheet_MapStyleSheet_apply(void* a0, void* a1, global::InterMAPhics.StyleSheet.ApplyMode a2)
    {
        // Unlike systemStyleSheet_apply, this records the target and mode under apply, yet nothing
        // is styled.
        Native.Set(a0, "apply", new object[] { (global::System.IntPtr)a1, a2 });
    }
    // MapStyleSheet.cs:158
    public static void MapStyleSheet_MapStyleSheet_add(void* a0, void* a1)
    {
        // Only the latest style added is kept, as in the other add methods.
        Native.Set(a0, "add", (global::System.IntPtr)a1);
    }
    // S57FileInformation.cs:62
    public static sbyte* S57FileInformation_S57FileInformation_getFileName(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "FileName");
    }
    // S57FileInformation.cs:87
    public static sbyte* S57FileInformation_S57FileInformation_getComment(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "Comment");
    }
    // S57FileInformation.cs:108
    public static bool S57FileInformation_S57FileInformation_usingS57NavigationalPurpose(void* a0)
    {
        return Native.Get<bool>(a0, "usingS57NavigationalPurpose");
    }
    // S57FileInformation.cs:132
    public static sbyte* S57FileInformation_S57FileInformation_getNavigationalPurpose(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "NavigationalPurpose");
    }
    // S57FileInformation.cs:151
    public static uint S57FileInformation_S57FileInformation_getNavigationalPurposeID(void* a0)
    {
        return Native.Get<uint>(a0, "NavigationalPurposeID");
    }
    // S57FileInformation.cs:173
    public static int S57FileInformation_S57FileInformation_getNumberOfMetaDataRecords(void* a0)
    {
        return Native.Get<int>(a0, "NumberOfMetaDataRecords");
    }
    // S57MetaDataRecord.cs:49
    public static int S57MetaDataRecord_S57MetaDataRecord_getNumberOfSubfields(void* a0)
    {
        return Native.Get<int>(a0, "NumberOfSubfields");
    }
    // S57MetaDataRecord.cs:79
    public static sbyte* S57MetaDataRecord_S57MetaDataRecord_getRecordName(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "RecordName");
    }
    // S57MetaDataRecord.cs:110
    public static sbyte* S57MetaDataRecord_S57MetaDataRecord_getRecordTag(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "RecordTag");
    }
    // S57Soundings.cs:26
    public static global::InterMAPhics.Object.UnitsOfMeasure S57Soundings_S57Soundings_soundingUnits(void* a0)
    {
        return Native.Get<global::InterMAPhics.Object.UnitsOfMeasure>(a0, "SoundingUnits");
    }
    // S57Soundings.cs:35
    public static void S57Soundings_S57Soundings_setSoundingUnits(void* a0, global::InterMAPhics.Object.UnitsOfMeasure a1)
    {
        Native.Set(a0, "SoundingUnits", a1);
    }
    // SpheroidModel.cs:89
    public static bool SpheroidModel_SpheroidModel_isEqual(void* a0, void* a1)
    {
        return Native.Get<bool>(a0, "op==");
    }
    // S63FileInformation.cs:74
    public static int S63FileInformation_S63FileInformation_validateProductRecord(void* a0)
    {
        return Native.Get<int>(a0, "validateProductRecord");
    }
    // NetCDFMapSource.cs:21
    public static global::InterMAPhics.ColorMode NetCDFMapSource_NetCDFMapSource_NetCDFColorMode(void* a0)
    {
        return Native.Get<global::InterMAPhics.ColorMode>(a0, "NetCDFColorMode");
    }
    // NetCDFMapSource.cs:53
    public static int NetCDFMapSource_NetCDFMapSource_Intensity(void* a0)
    {
        return Native.Get<int>(a0, "Intensity");
    }
    // NetCDFMapSource.cs:80
    public static void NetCDFMapSource_NetCDFMapSource_setNoDataValue(void* a0, bool a1, double a2)
    {
        Native.Set(a0, "NoDataValue", new object[] { a1, a2 });
    }
    // NetCDFMapSource.cs:101
    public static bool NetCDFMapSource_NetCDFMapSource_hasNoDataValue(void* a0)
    {
        // Reads an entry that NetCDFMapSource_NetCDFMapSource_setNoDataValue never writes, since
        // that setter stores its flag and value together under NoDataValue, so setting a no-data
        // value does not make this true as in the engine.
        return Native.Get<bool>(a0, "hasNoDataValue");
    }
    // NetCDFMapSource.cs:121
    public static double NetCDFMapSource_NetCDFMapSource_getNoDataValue(void* a0)
    {
        return Native.Get<double>(a0, "NoDataValue");
    }
}
namespace InterMAPhicsSharp
{
    public static unsafe partial class ColorTransform
    {
        // ColorTransform.cs:24
        public static float imColorTransformGetScaleRed(void* a0)
        {
            return Native.Get<float>(a0, "ScaleRed");
        }
        // ColorTransform.cs:35
        public static void imColorTransformSetScaleRed(void* a0, float a1)
        {
            Native.Set(a0, "ScaleRed", a1);
        }
        // ColorTransform.cs:50
        public static float imColorTransformGetScaleGreen(void* a0)
        {
            return Native.Get<float>(a0, "ScaleGreen");
        }
        // ColorTransform.cs:59
        public static void imColorTransformSetScaleGreen(void* a0, float a1)
        {
            Native.Set(a0, "ScaleGreen", a1);
        }
        // ColorTransform.cs:74
        public static float imColorTransformGetScaleBlue(void* a0)
        {
            return Native.Get<float>(a0, "ScaleBlue");
        }
        // ColorTransform.cs:83
        public static void imColorTransformSetScaleBlue(void* a0, float a1)
        {
            Native.Set(a0, "ScaleBlue", a1);
        }
    }
    public static unsafe partial class ExpressionGroup
    {
        // ExpressionGroup.cs:23
        public static void imExpressionGroupPush_back(void* a0, void* a1)
        {
            // Each push_back overwrites the one push_back entry, so only the last expression is
            // kept; imExpressionGroupCount reads its own count entry, which does not grow.
            Native.Set(a0, "push_back", (global::System.IntPtr)a1);
        }
        // ExpressionGroup.cs:33
        public static void imExpressionGroupClear(void* a0)
        {
            // Sets a flag only; the push_back entry and the count stay.
            Native.Set(a0, "imExpressionGroupClear", true);
        }
        // ExpressionGroup.cs:45
        public static ulong imExpressionGroupCount(void* a0)
        {
            return Native.Get<ulong>(a0, "count");
        }
        // ExpressionGroup.cs:68
        public static void imExpressionGroupSetConjunctionType(void* a0, global::InterMAPhics.ExpressionGroup.Conjunction a1)
        {
            Native.Set(a0, "ConjunctionType", a1);
        }
        // ExpressionGroup.cs:82
        public static int imExpressionGroupGetConjunctionType(void* a0)
        {
            return Native.Get<int>(a0, "ConjunctionType");
        }
    }
    public static unsafe partial class MarkerLabel
    {
        // MarkerLabel.cs:34
        public static void imMarkerLabelSetSymbolStyle(void* a0, void* a1)
        {
            Native.Set(a0, "SymbolStyle", (global::System.IntPtr)a1);
        }
        // MarkerLabel.cs:43
        public static global::InterMAPhics.Symbol* imMarkerLabelGetSymbolStyle(void* a0)
        {
            return (global::InterMAPhics.Symbol*)Native.Child(a0, "SymbolStyle");
        }
        // MarkerLabel.cs:59
        public static int imMarkerLabelGetSymbolSize(void* a0)
        {
            return Native.Get<int>(a0, "SymbolSize");
        }
        // MarkerLabel.cs:66
        public static void imMarkerLabelSetSymbolSize(void* a0, int a1)
        {
            Native.Set(a0, "SymbolSize", a1);
        }
    }
    public static unsafe partial class OpenGLRegionRenderer
    {
        // OpenGLRegionRenderer.cs:15
        public static void imOpenGLRegionRendererSetSurfaceSize(void* a0, int a1, int a2)
        {
            Native.Set(a0, "SurfaceSize", new object[] { a1, a2 });
        }
    }
    public static unsafe partial class OpenGLRenderer
    {
        // OpenGLRenderer.cs:54
        public static void imOpenGLSetAntiAliasing(void* a0, global::InterMAPhics.OpenGLRenderer.AntiAliasing a1)
        {
            Native.Set(a0, "AntiAliasing", a1);
        }
        // OpenGLRenderer.cs:100
        public static void imOpenGLSetFiltering(void* a0, global::InterMAPhics.OpenGLRenderer.Filtering a1)
        {
            Native.Set(a0, "Filtering", a1);
        }
        // OpenGLRenderer.cs:123
        public static void imOpenGLSetOrigin(void* a0, global::InterMAPhics.OpenGLRenderer.Origin a1)
        {
            Native.Set(a0, "Origin", a1);
        }
    }
    public static unsafe partial class OpenGLTextureRenderer
    {
        // OpenGLTextureRenderer.cs:19
        public static void imOpenGLTextureRendererSetTexture(void* a0, uint a1)
        {
            Native.Set(a0, "Texture", a1);
        }
    }
    public static unsafe partial class OpenGLWindowRenderer
    {
        // OpenGLWindowRenderer.cs:20
        public static void imOpenGLWindowRendererSetWindow(void* a0, ulong* a1)
        {
            Native.Set(a0, "Window", (global::System.IntPtr)a1);
        }
        // OpenGLWindowRenderer.cs:32
        public static void imOpenGLWindowRendererSetDisplay(void* a0, void* a1)
        {
            Native.Set(a0, "Display", (global::System.IntPtr)a1);
        }
        // OpenGLWindowRenderer.cs:46
        public static void imOpenGLWindowRendererSetDisplayName(void* a0, sbyte* a1)
        {
            Native.Set(a0, "DisplayName", Native.Text((sbyte*)a1));
        }
    }
    public static unsafe partial class OpenGLWPFRenderer
    {
        // OpenGLWPFRenderer.cs:14
        public static bool imOpenGLWPFRendererTryEnableInterop(void* a0)
        {
            return Native.Get<bool>(a0, "tryEnableInterop");
        }
        // OpenGLWPFRenderer.cs:21
        public static void imOpenGLWPFRendererDisableInterop(void* a0)
        {
            Native.Set(a0, "imOpenGLWPFRendererDisableInterop", true);
        }
        // OpenGLWPFRenderer.cs:31
        public static int imOpenGLWPFRendererGetBackBuffer(void* a0)
        {
            return Native.Get<int>(a0, "BackBuffer");
        }
    }
    public static unsafe partial class StringLabel
    {
        // StringLabel.cs:39
        public static void imStringLabelSetFont(void* a0, void* a1)
        {
            Native.Set(a0, "Font", (global::System.IntPtr)a1);
        }
        // StringLabel.cs:50
        public static global::InterMAPhics.FontStyle* imStringLabelGetFont(void* a0)
        {
            return (global::InterMAPhics.FontStyle*)Native.Child(a0, "Font");
        }
        // StringLabel.cs:68
        public static int imStringLabelGetFontSize(void* a0)
        {
            return Native.Get<int>(a0, "FontSize");
        }
        // StringLabel.cs:74
        public static void imStringLabelSetFontSize(void* a0, int a1)
        {
            Native.Set(a0, "FontSize", a1);
        }
        // StringLabel.cs:83
        public static float imStringLabelGetOutlineSize(void* a0)
        {
            return Native.Get<float>(a0, "OutlineSize");
        }
        // StringLabel.cs:89
        public static void imStringLabelSetOutlineSize(void* a0, float a1)
        {
            Native.Set(a0, "OutlineSize", a1);
        }
        // StringLabel.cs:98
        public static float imStringLabelGetOutlineFade(void* a0)
        {
            return Native.Get<float>(a0, "OutlineFade");
        }
        // StringLabel.cs:104
        public static void imStringLabelSetOutlineFade(void* a0, float a1)
        {
            Native.Set(a0, "OutlineFade", a1);
        }
        // StringLabel.cs:118
        public static void imStringLabelSetAlignment(void* a0, global::InterMAPhics.Style.HorizontalAlignment a1, global::InterMAPhics.Style.VerticalAlignment a2)
        {
            Native.Set(a0, "TextAlignment", new object[] { a1, a2 });
        }
    }
    public static unsafe partial class Style
    {
        // Style.cs:42
        public static global::InterMAPhics.Expression* imStyleGetFilter(void* a0)
        {
            return (global::InterMAPhics.Expression*)Native.Child(a0, "Filter");
        }
        // Style.cs:53
        public static void imStyleSetFilter(void* a0, void* a1)
        {
            Native.Set(a0, "Filter", (global::System.IntPtr)a1);
        }
        // Style.cs:70
        public static bool imStyleIsVisible(void* a0)
        {
            return Native.Get<bool>(a0, "Visibility");
        }
        // Style.cs:77
        public static void imStyleSetVisible(void* a0, bool a1)
        {
            Native.Set(a0, "Visibility", a1);
        }
    }
    public static unsafe partial class WorldString3D
    {
        // WorldString3D.cs:21
        public static char* imWorldString3DGetText(void* a0)
        {
            return (char*)Native.UnicodeString(a0, "Text");
        }
        // WorldString3D.cs:47
        public static uint imWorldString3DGetLength(void* a0)
        {
            return Native.Get<uint>(a0, "Length");
        }
        // WorldString3D.cs:56
        public static void imWorldString3DSetLength(void* a0, uint a1)
        {
            Native.Set(a0, "Length", a1);
        }
        // WorldString3D.cs:70
        public static global::InterMAPhics.FontStyle* imWorldString3DGetFont(void* a0)
        {
            return (global::InterMAPhics.FontStyle*)Native.Child(a0, "Font");
        }
        // WorldString3D.cs:91
        public static void imWorldString3DSetFont(void* a0, void* a1)
        {
            Native.Set(a0, "Font", (global::System.IntPtr)a1);
        }
        // WorldString3D.cs:104
        public static uint imWorldString3DGetFontSize(void* a0)
        {
            return Native.Get<uint>(a0, "FontSize");
        }
        // WorldString3D.cs:113
        public static void imWorldString3DSetFontSize(void* a0, uint a1)
        {
            Native.Set(a0, "FontSize", a1);
        }
        // WorldString3D.cs:140
        public static global::InterMAPhics.WorldString3D.HorizontalAlignment imWorldString3DGetHAlignment(void* a0)
        {
            return Native.Get<global::InterMAPhics.WorldString3D.HorizontalAlignment>(a0, "HAlignment");
        }
        // WorldString3D.cs:169
        public static void imWorldString3DSetHAlignment(void* a0, global::InterMAPhics.WorldString3D.HorizontalAlignment a1)
        {
            Native.Set(a0, "HAlignment", a1);
        }
        // WorldString3D.cs:191
        public static global::InterMAPhics.WorldString3D.VerticalAlignment imWorldString3DGetVAlignment(void* a0)
        {
            return Native.Get<global::InterMAPhics.WorldString3D.VerticalAlignment>(a0, "VAlignment");
        }
        // WorldString3D.cs:219
        public static void imWorldString3DSetVAlignment(void* a0, global::InterMAPhics.WorldString3D.VerticalAlignment a1)
        {
            Native.Set(a0, "VAlignment", a1);
        }
        // WorldString3D.cs:244
        public static bool imWorldString3DIsUnicodeString(void* a0)
        {
            return Native.Get<bool>(a0, "UnicodeString");
        }
    }
}
public static unsafe partial class Module1
{
    // CLI_QUAVOMEX.cs:16
    public static void* @new(ulong a0)
    {
        return (void*)Native.Alloc((ulong)a0);
    }
    // CLI_QUAVOMEX.cs:31
    public static void delete(void* a0, ulong a1)
    {
        Native.Free(a0);
    }
    // Utils.cs:32
    public static void evv(bool a0)
    {
        Native.Set(null, "AutoMapUpdate", a0);
    }
    // Utils.cs:38
    public static bool ewa()
    {
        return Native.Get<bool>(null, "AutoMapUpdate");
    }
    // Utils.cs:64
    public static void evy(uint a0)
    {
        Native.Set(null, "DefaultFontSize", a0);
    }
    // Utils.cs:69
    public static uint ewb()
    {
        return Native.Get<uint>(null, "DefaultFontSize");
    }
    // Utils.cs:97
    public static sbyte* evu(sbyte* a0)
    {
        return (sbyte*)Native.AnsiString(null, "LibraryInformation");
    }
    // Utils.cs:122
    public static bool ewc(sbyte* a0, float a1)
    {
        Native.Set(null, "DebugValue", new object[] { Native.Text((sbyte*)a0), a1 });
        return Native.Get<bool>(null, "DebugValue");
    }
    // Utils.cs:131
    public static bool ewc(sbyte* a0, int a1)
    {
        Native.Set(null, "DebugValue", new object[] { Native.Text((sbyte*)a0), a1 });
        return Native.Get<bool>(null, "DebugValue");
    }
    // TileSource.cs:19
    public static sbyte* efm(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "ThemeName");
    }
    // TileSource.cs:72
    public static void etm(void* a0, sbyte* a1)
    {
        Native.Set(a0, "MapName", Native.Text((sbyte*)a1));
    }
    // TileSource.cs:81
    public static sbyte* etn(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "MapName");
    }
    // TileSource.cs:106
    public static sbyte* etp(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "Scale");
    }
    // TileSource.cs:119
    public static sbyte* etr(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "MapDescription");
    }
    // TileSource.cs:177
    public static bool ets(void* a0)
    {
        return Native.Get<bool>(a0, "Empty");
    }
    // TileSource.cs:200
    public static void ett(void* a0, global::InterMAPhics.DetailLevel a1)
    {
        Native.Set(a0, "CacheDetailLevel", a1);
    }
    // TileSource.cs:206
    public static global::InterMAPhics.DetailLevel etu(void* a0)
    {
        return Native.Get<global::InterMAPhics.DetailLevel>(a0, "CacheDetailLevel");
    }
    // S57Information.cs:121
    public static int ezi(void* a0)
    {
        return Native.Get<int>(a0, "ctor");
    }
    // S57Information.cs:122
    public static sbyte* ezj(void* a0)
    {
        Native.Init(a0);
        return (sbyte*)a0;
    }
    // S57Information.cs:131
    public static global::InterMAPhics.S57FeatureType ezk(void* a0)
    {
        return Native.Get<global::InterMAPhics.S57FeatureType>(a0, "ctor");
    }
    // S57Information.cs:142
    public static sbyte* ezl(void* a0)
    {
        Native.Init(a0);
        return (sbyte*)a0;
    }
    // S57Information.cs:150
    public static global::InterMAPhics.GeoExtent* ezm(void* a0)
    {
        Native.Init(a0);
        return (global::InterMAPhics.GeoExtent*)a0;
    }
    // S57Information.cs:153
    public static uint ezn(void* a0)
    {
        return Native.Get<uint>(a0, "ctor");
    }
    // S57Information.cs:154
    public static int ezo(void* a0)
    {
        return Native.Get<int>(a0, "ctor");
    }
    // WorldVolume.cs:29
    public static void gev(void* a0, void* a1)
    {
        Native.Set(a0, "ShapeMaterial", (global::System.IntPtr)a1);
    }
    // WorldVolume.cs:40
    public static bool gey(void* a0)
    {
        return Native.Get<bool>(a0, "Wireframe");
    }
    // WorldVolume.cs:46
    public static void gex(void* a0, bool a1)
    {
        Native.Set(a0, "Wireframe", a1);
    }
    // WorldVolume.cs:54
    public static bool gcg(void* a0)
    {
        return Native.Get<bool>(a0, "DoubleSidedMode");
    }
    // WorldVolume.cs:59
    public static void gcf(void* a0, bool a1)
    {
        Native.Set(a0, "DoubleSidedMode", a1);
    }
    // WorldVolume.cs:67
    public static bool gfc(void* a0)
    {
        return Native.Get<bool>(a0, "EdgeLine");
    }
    // WorldVolume.cs:72
    public static void gfb(void* a0, bool a1)
    {
        Native.Set(a0, "EdgeLine", a1);
    }
    // WorldVolume.cs:83
    public static global::InterMAPhics.Color* gfe(void* a0)
    {
        return (global::InterMAPhics.Color*)Native.Child(a0, "EdgeColor");
    }
    // WorldVolume.cs:96
    public static ushort gfg(void* a0)
    {
        return Native.Get<ushort>(a0, "EdgeLineSize");
    }
    // WorldVolume.cs:101
    public static void gff(void* a0, ushort a1)
    {
        Native.Set(a0, "EdgeLineSize", a1);
    }
    // MapSection.cs:50
    public static sbyte* eno(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "Producer");
    }
    // MapSection.cs:63
    public static sbyte* enp(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "Version");
    }
    // MapSection.cs:76
    public static sbyte* enq(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "VolumeName");
    }
    // MapSection.cs:89
    public static sbyte* enr(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "FileSystemName");
    }
    // MapSection.cs:102
    public static sbyte* ens(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "VolumeSerialNumber");
    }
    // MapSection.cs:117
    public static long ent(void* a0)
    {
        return Native.Get<long>(a0, "CreatedDate");
    }
    // MapSection.cs:131
    public static long enu(void* a0)
    {
        return Native.Get<long>(a0, "ModifiedDate");
    }
    // MapSection.cs:145
    public static sbyte* env(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "ModifiedBy");
    }
    // ScreenMarker.cs:27
    public static void fox(void* a0, void* a1)
    {
        Native.Set(a0, "MarkerSymbol", (global::System.IntPtr)a1);
    }
    // ScreenMarker.cs:34
    public static global::InterMAPhics.Symbol* foy(void* a0)
    {
        return (global::InterMAPhics.Symbol*)Native.Child(a0, "MarkerSymbol");
    }
    // ScreenMarker.cs:55
    public static void foz(void* a0, uint a1)
    {
        Native.Set(a0, "SymbolSize", a1);
    }
    // ScreenMarker.cs:63
    public static uint fpa(void* a0)
    {
        return Native.Get<uint>(a0, "SymbolSize");
    }
    // ScreenMarker.cs:161
    public static bool dhs(void* a0, void* a1)
    {
        // a1 is ignored; the result is the op== value of a0 alone, so a0 matches every other point
        // or none.
        return Native.Get<bool>(a0, "op==");
    }
    // ScreenMarker.cs:245
    public static bool dhu(void* a0, void* a1)
    {
        // As in dhs, one answer for every a1.
        return Native.Get<bool>(a0, "op==");
    }
    // ScreenMarker.cs:296
    public static void djl(void* a0, void* a1, void* a2)
    {
        // Records the two pointers under moveAhead without reordering anything; djs and dju read
        // Front and Back entries that these moves never change.
        Native.Set(a0, "moveAhead", new object[] { (global::System.IntPtr)a1, (global::System.IntPtr)a2 });
    }
    // ScreenMarker.cs:319
    public static void djm(void* a0, void* a1, void* a2)
    {
        Native.Set(a0, "moveBehind", new object[] { (global::System.IntPtr)a1, (global::System.IntPtr)a2 });
    }
    // ScreenMarker.cs:337
    public static void djn(void* a0, void* a1)
    {
        // Stores the pointer under bringToFront; the Front entry read by djx and djs is not
        // updated.
        Native.Set(a0, "bringToFront", (global::System.IntPtr)a1);
    }
    // ScreenMarker.cs:354
    public static void djo(void* a0, void* a1)
    {
        Native.Set(a0, "sendToBack", (global::System.IntPtr)a1);
    }
    // ScreenMarker.cs:371
    public static void djp(void* a0, void* a1)
    {
        Native.Set(a0, "raise", (global::System.IntPtr)a1);
    }
    // ScreenMarker.cs:388
    public static void djq(void* a0, void* a1)
    {
        Native.Set(a0, "lower", (global::System.IntPtr)a1);
    }
    // ScreenMarker.cs:407
    public static void djr(void* a0, void* a1)
    {
        // Stores the pointer under remove; nothing is taken out of a0.
        Native.Set(a0, "remove", (global::System.IntPtr)a1);
    }
    // ScreenMarker.cs:426
    public static int djx(void* a0)
    {
        return Native.Get<int>(a0, "Front");
    }
    // ScreenMarker.cs:444
    public static nint djs(void* a0)
    {
        return Native.Get<nint>(a0, "Front");
    }
    // ScreenMarker.cs:478
    public static nint dju(void* a0)
    {
        return Native.Get<nint>(a0, "Back");
    }
    // ScreenMarker.cs:495
    public static void djw(void* a0)
    {
        Native.Set(a0, "djw", true);
    }
    // ScreenMarker.cs:534
    public static bool djy(void* a0)
    {
        return Native.Get<bool>(a0, "Empty");
    }
    // ScreenMarker.cs:557
    public static uint dka(void* a0)
    {
        return Native.Get<uint>(a0, "AutoControls");
    }
    // ScreenMarker.cs:575
    public static void djz(void* a0, uint a1)
    {
        Native.Set(a0, "AutoControls", a1);
    }
    // ScreenMarker.cs:676
    public static void dmd(void* a0, void* a1)
    {
        // Only the latest object added is kept, as in the other add methods.
        Native.Set(a0, "add", (global::System.IntPtr)a1);
    }
    // ScreenMarker.cs:719
    public static double dme(void* a0)
    {
        return Native.Get<double>(a0, "Scale");
    }
    // ScreenMarker.cs:731
    public static void dmf(void* a0, float a1)
    {
        Native.Set(a0, "Orientation", a1);
    }
    // ScreenMarker.cs:737
    public static float dmg(void* a0)
    {
        return Native.Get<float>(a0, "Orientation");
    }
    // ScreenMarker.cs:810
    public static void dih(void* a0, void* a1)
    {
        Native.Set(a0, "ScreenGroup", (global::System.IntPtr)a1);
    }
    // ScreenMarker.cs:820
    public static void dii(void* a0, sbyte* a1)
    {
        Native.Set(a0, "SymbolID", Native.Text((sbyte*)a1));
    }
    // ScreenMarker.cs:831
    public static sbyte* dij(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "SymbolID");
    }
    // ScreenMarker.cs:843
    public static uint dil(void* a0)
    {
        return Native.Get<uint>(a0, "SymbolSize");
    }
    // ScreenMarker.cs:872
    public static void dje(void* a0, void* a1)
    {
        Native.Set(a0, "add", (global::System.IntPtr)a1);
    }
    // WorldString.cs:33
    public static char* gcq(void* a0)
    {
        return (char*)Native.UnicodeString(a0, "Text");
    }
    // WorldString.cs:46
    public static uint gcs(void* a0)
    {
        return Native.Get<uint>(a0, "Length");
    }
    // WorldString.cs:51
    public static void gcr(void* a0, uint a1)
    {
        Native.Set(a0, "Length", a1);
    }
    // WorldString.cs:59
    public static global::InterMAPhics.FontStyle* gcu(void* a0)
    {
        return (global::InterMAPhics.FontStyle*)Native.Child(a0, "Font");
    }
    // WorldString.cs:80
    public static void gct(void* a0, void* a1)
    {
        Native.Set(a0, "Font", (global::System.IntPtr)a1);
    }
    // WorldString.cs:90
    public static uint gcw(void* a0)
    {
        return Native.Get<uint>(a0, "FontSize");
    }
    // WorldString.cs:95
    public static void gcv(void* a0, uint a1)
    {
        Native.Set(a0, "FontSize", a1);
    }
    // WorldString.cs:108
    public static global::InterMAPhics.WorldString.HorizontalAlignment gcy(void* a0)
    {
        return Native.Get<global::InterMAPhics.WorldString.HorizontalAlignment>(a0, "HAlignment");
    }
    // WorldString.cs:135
    public static void gcx(void* a0, global::InterMAPhics.WorldString.HorizontalAlignment a1)
    {
        Native.Set(a0, "HAlignment", a1);
    }
    // WorldString.cs:163
    public static global::InterMAPhics.WorldString.VerticalAlignment gda(void* a0)
    {
        return Native.Get<global::InterMAPhics.WorldString.VerticalAlignment>(a0, "VAlignment");
    }
    // WorldString.cs:189
    public static void gcz(void* a0, global::InterMAPhics.WorldString.VerticalAlignment a1)
    {
        Native.Set(a0, "VAlignment", a1);
    }
    // WorldString.cs:212
    public static bool gdd(void* a0)
    {
        return Native.Get<bool>(a0, "AlwaysUpright");
    }
    // WorldString.cs:217
    public static void gdc(void* a0, bool a1)
    {
        Native.Set(a0, "AlwaysUpright", a1);
    }
    // WorldString.cs:234
    public static bool gdb(void* a0)
    {
        return Native.Get<bool>(a0, "UnicodeString");
    }
    // WorldString.cs:249
    public static global::InterMAPhics.Color* gdf(void* a0)
    {
        return (global::InterMAPhics.Color*)Native.Child(a0, "BackgroundColor");
    }
    // CLI_QUAVOMEX.cs:24
    public static global::InterMAPhics.UTMPoint* gsg(void* a0, void* a1)
    {
        Native.Init(a0);
        Native.Copy(a0, a1);
        return (global::InterMAPhics.UTMPoint*)a0;
    }
    // CLI_QUAVOMEX.cs:64
    public static global::InterMAPhics.UTMPoint* gsg(void* a0)
    {
        Native.Init(a0);
        return (global::InterMAPhics.UTMPoint*)a0;
    }
    // CLI_QUAVOMEX.cs:81
    public static sbyte* gsj(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "UTMZone");
    }
    // CLI_QUAVOMEX.cs:95
    public static bool gss(void* a0, void* a1)
    {
        return Utm.equal(a0, a1);
    }
    // CLI_QUAVOMEX.cs:112
    public static bool gst(void* a0, void* a1)
    {
        // a1 is ignored, so a0 is either less than every point or less than none, which gives no
        // usable order for sorting, where the engine's comparison ranks the two points.
        return Native.Get<bool>(a0, "op_LessThan");
    }
    // CLI_QUAVOMEX.cs:139
    public static void gsh(void* a0)
    {
        Native.Set(a0, "gsh", true);
    }
    // CLI_QUAVOMEX.cs:188
    public static global::InterMAPhics.MGRSPoint* grv(void* a0, void* a1)
    {
        Native.Init(a0);
        Native.Copy(a0, a1);
        return (global::InterMAPhics.MGRSPoint*)a0;
    }
    // CLI_QUAVOMEX.cs:222
    public static global::InterMAPhics.MGRSPoint* grv(void* a0)
    {
        Native.Init(a0);
        return (global::InterMAPhics.MGRSPoint*)a0;
    }
    // CLI_QUAVOMEX.cs:282
    public static sbyte* grx(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "MGRSString");
    }
    // MapSourceConfig.cs:35
    public static void eeh(void* a0, void* a1)
    {
        Native.Set(a0, "Monitor", (global::System.IntPtr)a1);
    }
    // WorldPolyhedron.cs:26
    public static double fzv(void* a0)
    {
        return Native.Get<double>(a0, "TopRatio");
    }
    // WorldPolyhedron.cs:31
    public static void fzu(void* a0, double a1)
    {
        Native.Set(a0, "TopRatio", a1);
    }
    // SolviZa.cs:19
    public static void dkq(void* a0, void* a1)
    {
        Native.Set(a0, "add", (global::System.IntPtr)a1);
    }
    // SolviZa.cs:44
    public static bool dkx(void* a0)
    {
        return Native.Get<bool>(a0, "TerrainRelative");
    }
    // SolviZa.cs:51
    public static void dkw(void* a0, bool a1)
    {
        Native.Set(a0, "TerrainRelative", a1);
    }
    // SolviZa.cs:59
    public static global::InterMAPhics.ScreenObjectBillboardMode dkz(void* a0)
    {
        return Native.Get<global::InterMAPhics.ScreenObjectBillboardMode>(a0, "ScreenBillboardMode");
    }
    // SolviZa.cs:65
    public static void dky(void* a0, global::InterMAPhics.ScreenObjectBillboardMode a1)
    {
        Native.Set(a0, "ScreenBillboardMode", a1);
    }
    // SolviZa.cs:149
    public static void eax(void* a0)
    {
        Native.Set(a0, "eax", true);
    }
    // SolviZa.cs:160
    public static int ebc(void* a0)
    {
        return Native.Get<int>(a0, "Intensity");
    }
    // SolviZa.cs:166
    public static void eay(void* a0, int a1)
    {
        Native.Set(a0, "Intensity", a1);
    }
    // SolviZa.cs:175
    public static byte ebd(void* a0)
    {
        return Native.Get<byte>(a0, "Alpha");
    }
    // SolviZa.cs:181
    public static void eaz(void* a0, byte a1)
    {
        Native.Set(a0, "Alpha", a1);
    }
    // SolviZa.cs:188
    public static void ebb(void* a0)
    {
        Native.Set(a0, "ebb", true);
    }
    // SolviZa.cs:204
    public static float ebi(void* a0)
    {
        return Native.Get<float>(a0, "Saturation");
    }
    // SolviZa.cs:210
    public static void ebh(void* a0, float a1)
    {
        Native.Set(a0, "Saturation", a1);
    }
    // SolviZa.cs:219
    public static float ebk(void* a0)
    {
        return Native.Get<float>(a0, "Brightness");
    }
    // SolviZa.cs:225
    public static void ebj(void* a0, float a1)
    {
        Native.Set(a0, "Brightness", a1);
    }
    // SolviZa.cs:234
    public static float ebm(void* a0)
    {
        return Native.Get<float>(a0, "Contrast");
    }
    // SolviZa.cs:240
    public static void ebl(void* a0, float a1)
    {
        Native.Set(a0, "Contrast", a1);
    }
    // SolviZa.cs:250
    public static bool ebo(void* a0)
    {
        return Native.Get<bool>(a0, "RasterCompression");
    }
    // SolviZa.cs:257
    public static void ebn(void* a0, bool a1)
    {
        Native.Set(a0, "RasterCompression", a1);
    }
    // SolviZa.cs:267
    public static bool ebq(void* a0)
    {
        return Native.Get<bool>(a0, "Pickability");
    }
    // SolviZa.cs:274
    public static void ebp(void* a0, bool a1)
    {
        Native.Set(a0, "Pickability", a1);
    }
    // SolviZa.cs:283
    public static int ebs(void* a0)
    {
        return Native.Get<int>(a0, "Priority");
    }
    // SolviZa.cs:289
    public static void ebr(void* a0, int a1)
    {
        Native.Set(a0, "Priority", a1);
    }
    // SolviZa.cs:322
    public static void efj(void* a0, void* a1)
    {
        Native.Set(a0, "Source", (global::System.IntPtr)a1);
    }
    // SolviZa.cs:348
    public static void dlb(void* a0, void* a1)
    {
        Native.Set(a0, "add", (global::System.IntPtr)a1);
    }
    // SolviZa.cs:386
    public static void dli(void* a0, void* a1)
    {
        Native.Set(a0, "add", (global::System.IntPtr)a1);
    }
    // SolviZa.cs:427
    public static void dld(void* a0, void* a1)
    {
        Native.Set(a0, "add", (global::System.IntPtr)a1);
    }
    // SolviZa.cs:481
    public static void dle(void* a0)
    {
        Native.Set(a0, "dle", true);
    }
    // SolviZa.cs:489
    public static void dlf(void* a0)
    {
        Native.Set(a0, "dlf", true);
    }
    // SolviZa.cs:494
    public static void dlg(void* a0)
    {
        Native.Set(a0, "dlg", true);
    }
    // SolviZa.cs:528
    public static global::InterMAPhics.Field.Type eab(void* a0)
    {
        return Native.Get<global::InterMAPhics.Field.Type>(a0, "Type");
    }
    // SolviZa.cs:544
    public static global::InterMAPhics.Field.Format eac(void* a0)
    {
        return Native.Get<global::InterMAPhics.Field.Format>(a0, "Format");
    }
    // SolviZa.cs:566
    public static sbyte* ead(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "Name");
    }
    // SolviZa.cs:579
    public static sbyte* eae(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "Description");
    }
    // SolviZa.cs:590
    public static sbyte* eaf(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "AsString");
    }
    // SolviZa.cs:600
    public static int eah(void* a0)
    {
        return Native.Get<int>(a0, "AsInt");
    }
    // SolviZa.cs:606
    public static double eag(void* a0)
    {
        return Native.Get<double>(a0, "AsDouble");
    }
    // SolviZa.cs:621
    public static bool eby(void* a0, int a1)
    {
        Native.Set(a0, "ID", a1);
        return Native.Get<bool>(a0, "ID");
    }
    // SolviZa.cs:638
    public static bool ebz(void* a0, sbyte* a1)
    {
        Native.Set(a0, "FeatureName", Native.Text((sbyte*)a1));
        return Native.Get<bool>(a0, "FeatureName");
    }
    // SolviZa.cs:644
    public static bool ebz(void* a0, void* a1)
    {
        Native.Set(a0, "FeatureName", (global::System.IntPtr)a1);
        return Native.Get<bool>(a0, "FeatureName");
    }
    // SolviZa.cs:653
    public static bool eca(void* a0, uint a1)
    {
        Native.Set(a0, "FeatureID", a1);
        return Native.Get<bool>(a0, "FeatureID");
    }
    // SolviZa.cs:666
    public static int ece(void* a0)
    {
        (Native.Get<global::System.Collections.IList>(a0, "Primitives"))?.Clear();
        return 0;
    }
    // SolviZa.cs:672
    public static int ecf(void* a0)
    {
        (Native.Get<global::System.Collections.IList>(a0, "Attributes"))?.Clear();
        return 0;
    }
    // SolviZa.cs:678
    public static sbyte* ecg(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "FeatureName");
    }
    // SolviZa.cs:688
    public static int ech(void* a0)
    {
        return Native.Get<int>(a0, "FeatureID");
    }
    // SolviZa.cs:694
    public static int eci(void* a0)
    {
        return Native.Get<int>(a0, "ID");
    }
    // WorldCurtain.cs:27
    public static void fta(void* a0, void* a1)
    {
        Native.Set(a0, "CurtainMaterial", (global::System.IntPtr)a1);
    }
    // WorldCurtain.cs:38
    public static bool ftd(void* a0)
    {
        return Native.Get<bool>(a0, "Wireframe");
    }
    // WorldCurtain.cs:44
    public static void ftc(void* a0, bool a1)
    {
        Native.Set(a0, "Wireframe", a1);
    }
    // WorldCurtain.cs:52
    public static void fte(void* a0, bool a1)
    {
        Native.Set(a0, "EdgeLine", a1);
    }
    // WorldCurtain.cs:58
    public static global::InterMAPhics.WorldCurtain.Edge ftf(void* a0)
    {
        return Native.Get<global::InterMAPhics.WorldCurtain.Edge>(a0, "EdgeLine");
    }
    // WorldCurtain.cs:71
    public static global::InterMAPhics.Color* fth(void* a0)
    {
        return (global::InterMAPhics.Color*)Native.Child(a0, "EdgeColor");
    }
    // WorldCurtain.cs:84
    public static ushort ftj(void* a0)
    {
        return Native.Get<ushort>(a0, "EdgeLineSize");
    }
    // WorldCurtain.cs:89
    public static void fti(void* a0, ushort a1)
    {
        Native.Set(a0, "EdgeLineSize", a1);
    }
    // WorldCurtain.cs:101
    public static bool ftl(void* a0)
    {
        return Native.Get<bool>(a0, "RenderWithQuads");
    }
    // WorldCurtain.cs:107
    public static void ftk(void* a0, bool a1)
    {
        Native.Set(a0, "RenderWithQuads", a1);
    }
    // WorldModel.cs:23
    public static sbyte* fyv(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "FileName");
    }
    // WorldModel.cs:32
    public static double fyz(void* a0)
    {
        return Native.Get<double>(a0, "Scale");
    }
    // WorldModel.cs:37
    public static void fyy(void* a0, double a1)
    {
        Native.Set(a0, "Scale", a1);
    }
    // WorldModel.cs:51
    public static void fzb(void* a0, void* a1)
    {
        Native.Set(a0, "ModelMaterial", (global::System.IntPtr)a1);
    }
    // WorldModel.cs:61
    public static bool fzf(void* a0)
    {
        return Native.Get<bool>(a0, "DoubleSided");
    }
    // WorldModel.cs:66
    public static void fze(void* a0, bool a1)
    {
        Native.Set(a0, "DoubleSided", a1);
    }
    // WorldModel.cs:84
    public static void fzd(void* a0, void* a1)
    {
        Native.Set(a0, "attachModelData", (global::System.IntPtr)a1);
    }
    // WorldHeatMap.cs:17
    public static void fvl(void* a0, float a1)
    {
        Native.Set(a0, "IntensityMultiplier", a1);
    }
    // WorldHeatMap.cs:21
    public static float fvm(void* a0)
    {
        return Native.Get<float>(a0, "IntensityMultiplier");
    }
    // WorldHeatMap.cs:26
    public static bool fvq(void* a0)
    {
        return Native.Get<bool>(a0, "ScreenSearchDistance");
    }
    // DTEDMapSource.cs:15
    public static sbyte* elf(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "ProductLevel");
    }
    // Property.cs:88
    public static sbyte* djc(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "FileName");
    }
    // Property.cs:135
    public static void flp(void* a0, void* a1)
    {
        Native.Set(a0, "PrimitiveColor", (global::System.IntPtr)a1);
    }
    // Property.cs:145
    public static void flp(void* a0, uint a1, global::InterMAPhics.Color.ColorFormat a2)
    {
        Native.Set(a0, "PrimitiveColor", Module1.dgr(a1, a2, global::InterMAPhics.Color.ColorFormat.RGBA));
    }
    // Property.cs:160
    public static uint flq(void* a0, global::InterMAPhics.Color.ColorFormat a1)
    {
        return Module1.dgr(Native.Get<uint>(a0, "PrimitiveColor"), global::InterMAPhics.Color.ColorFormat.RGBA, a1);
    }
    // Property.cs:175
    public static void flr(void* a0, float a1)
    {
        Native.Set(a0, "PrimitiveOutlineFade", a1);
    }
    // Property.cs:181
    public static float fls(void* a0)
    {
        return Native.Get<float>(a0, "PrimitiveOutlineFade");
    }
    // Property.cs:204
    public static global::InterMAPhics.Color* flu(void* a0)
    {
        return (global::InterMAPhics.Color*)Native.Child(a0, "PrimitiveOutlineColor");
    }
    // DisplayObject.cs:16
    public static int exx(void* a0)
    {
        return Native.Get<int>(a0, "DisplayOrder");
    }
    // DisplayObject.cs:22
    public static void exw(void* a0, int a1)
    {
        Native.Set(a0, "DisplayOrder", a1);
    }
    // DisplayObject.cs:51
    public static bool exy(void* a0)
    {
        return Native.Get<bool>(a0, "Primitive");
    }
    // DisplayObject.cs:66
    public static sbyte* exz(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "PrimitiveID");
    }
    // WorldPointCloud.cs:146
    public static void fzm(void* a0, float a1)
    {
        Native.Set(a0, "ParticleSize", a1);
    }
    // WorldPointCloud.cs:150
    public static float fzn(void* a0)
    {
        return Native.Get<float>(a0, "ParticleSize");
    }
    // VectorAttribute.cs:44
    public static sbyte* eud(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "AttributeName");
    }
    // VectorAttribute.cs:57
    public static sbyte* eue(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "AttributeDescription");
    }
    // VectorAttribute.cs:72
    public static int euf(void* a0)
    {
        return Native.Get<int>(a0, "NumberOfValues");
    }
    // VectorAttribute.cs:84
    public static void* eug(void* a0)
    {
        return (void*)Native.Child(a0, "ListOfAttributeValues");
    }
    // VectorAttribute.cs:94
    public static void* euh(void* a0)
    {
        return (void*)Native.Child(a0, "ListOfValueDescriptions");
    }
    // WorldRadialGrid.cs:20
    public static int gal(void* a0)
    {
        return Native.Get<int>(a0, "Azimuths");
    }
    // WorldRadialGrid.cs:27
    public static int gam(void* a0)
    {
        return Native.Get<int>(a0, "Azimuths");
    }
    // WorldRadialGrid.cs:50
    public static int gar(void* a0)
    {
        return Native.Get<int>(a0, "SizeOfIndex");
    }
    // WorldRadialGrid.cs:54
    public static void gaq(void* a0, global::InterMAPhics.WorldRadialGrid.IndexSize a1)
    {
        Native.Set(a0, "SizeOfIndex", a1);
    }
    // WorldRadialGrid.cs:62
    public static byte gat(void* a0)
    {
        return Native.Get<byte>(a0, "Alpha");
    }
    // WorldRadialGrid.cs:67
    public static void gas(void* a0, byte a1)
    {
        Native.Set(a0, "Alpha", a1);
    }
    // WorldRadialGrid.cs:75
    public static byte gav(void* a0)
    {
        return Native.Get<byte>(a0, "maxSamplingDistance");
    }
    // WorldRadialGrid.cs:82
    public static byte gaw(void* a0)
    {
        return Native.Get<byte>(a0, "maxSamplingDistance");
    }
    // WorldRadialGrid.cs:104
    public static int gay(void* a0)
    {
        return Native.Get<int>(a0, "filtering");
    }
    // WorldRadialGrid.cs:108
    public static void gax(void* a0, global::InterMAPhics.WorldRadialGrid.Filtering a1)
    {
        Native.Set(a0, "filtering", a1);
    }
    // WorldRadialGrid.cs:121
    public static byte* gbd(void* a0, int a1)
    {
        // The index a1 is ignored; every index returns the one AzimuthData child.
        return (byte*)Native.Child(a0, "AzimuthData");
    }
    // WorldRadialGrid.cs:126
    public static ulong gbb(void* a0)
    {
        return Native.Get<ulong>(a0, "AzimuthData");
    }
    // WorldRadialGrid.cs:132
    public static int gbc(void* a0)
    {
        return Native.Get<int>(a0, "AzimuthData");
    }
    // WorldRadialGrid.cs:158
    public static void gbe(void* a0, int a1, bool a2)
    {
        Native.Set(a0, "AzimuthData", new object[] { a1, a2 });
    }
    // MapSourceInfo.cs:43
    public static sbyte* eoc(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "Path");
    }
    // MapSourceInfo.cs:73
    public static void eob(void* a0, sbyte* a1)
    {
        Native.Set(a0, "Path", Native.Text((sbyte*)a1));
    }
    // MapSourceInfo.cs:96
    public static sbyte* eoe(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "Title");
    }
    // MapSourceInfo.cs:120
    public static void eod(void* a0, sbyte* a1)
    {
        Native.Set(a0, "Title", Native.Text((sbyte*)a1));
    }
    // MapSourceInfo.cs:140
    public static uint eec(void* a0)
    {
        return Native.Get<uint>(a0, "MapSourceType");
    }
    // MapSourceInfo.cs:156
    public static void eof(void* a0, uint a1)
    {
        Native.Set(a0, "MapSourceType", a1);
    }
    // MapSourceInfo.cs:177
    public static global::InterMAPhics.MapSourceInfo.MapDataType eoh(void* a0)
    {
        return Native.Get<global::InterMAPhics.MapSourceInfo.MapDataType>(a0, "DataType");
    }
    // MapSourceInfo.cs:221
    public static void eog(void* a0, global::InterMAPhics.MapSourceInfo.MapDataType a1)
    {
        Native.Set(a0, "DataType", a1);
    }
    // MapSourceInfo.cs:277
    public static sbyte* eol(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "MapSourceDescription");
    }
    // MapSourceInfo.cs:305
    public static sbyte* eom(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "ScaleInformation");
    }
    // MapSourceInfo.cs:350
    public static int eoo(void* a0)
    {
        return Native.Get<int>(a0, "FieldCount");
    }
    // MapSourceInfo.cs:378
    public static sbyte* eop(void* a0, uint a1)
    {
        // The index a1 is ignored; every index gives the one FieldName entry.
        return (sbyte*)Native.AnsiString(a0, "FieldName");
    }
    // MapSourceInfo.cs:414
    public static global::InterMAPhics.Field.Type eoq(void* a0, uint a1)
    {
        // Likewise every index gives the type stored under Item.
        return Native.Get<global::InterMAPhics.Field.Type>(a0, "Item");
    }
    // MapSourceInfo.cs:507
    public static void eot(void* a0, global::InterMAPhics.Object.UnitsOfMeasure a1, global::InterMAPhics.Object.MeasurementTag a2)
    {
        Native.Set(a0, "MapUnitsOfMeasure", new object[] { a1, a2 });
    }
    // MapSourceInfo.cs:534
    public static int eow(void* a0)
    {
        return Native.Get<int>(a0, "LocalCacheMode");
    }
    // MapSourceInfo.cs:553
    public static sbyte* eox(void* a0)
    {
        return (sbyte*)Native.AnsiString(a0, "LocalCache");
    }
    // MapSourceInfo.cs:575
    public static int epc(void* a0)
    {
        return Native.Get<int>(a0, "TransferProtocols");
    }
    // MapSourceInfo.cs:589
    public static void epb(void* a0, int a1)
    {
        Native.Set(a0, "TransferProtocols", a1);
    }
    // Utils.cs:46
    public static void ewd(void* a0)
    {
        Native.Set(a0, "ewd", true);
    }
    // Utils.cs:113
    public static bool evw(sbyte* a0, global::InterMAPhics.LoadPluginReportLevel a1)
    {
        // The plugin path and report level are not used and no plugin is loaded; the result is
        // only the value under LoadPlugin on the null block.
        return Native.Get<bool>(null, "LoadPlugin");
    }
    // Utils.cs:143
    public static bool ewg(global::InterMAPhics.CacheType a0, sbyte* a1, ulong a2)
    {
        Native.Set(null, "CacheLocation", new object[] { a0, Native.Text((sbyte*)a1), a2 });
        // Always true whatever the arguments, so a cache location the engine would refuse still
        // reports success here.
        return true;
    }
    // VectorAttribute.cs:84
    public static global::System.Collections.Generic.List<string> ctg(void* a0)
    {
        return Native.Get<global::System.Collections.Generic.List<string>>(a0, "ListOfAttributeValues");
    }
    // WorldRadialGrid.cs:27
    public static void gak(void* a0, int a1, int a2)
    {
        Native.Set(a0, "Azimuths", new object[] { a1, a2 });
    }
    // WorldRadialGrid.cs:82
    public static void gau(void* a0, byte a1, byte a2)
    {
        Native.Set(a0, "maxSamplingDistance", new object[] { a1, a2 });
    }
}
public static unsafe partial class NativeInterop
{
    [StructLayout(LayoutKind.Sequential)]
    public unsafe partial struct NativeBlock88Size24
    {
        public global::InterMAPhics.Object _base;
    }
}
public static unsafe partial class PointerUtil
{
    // GeoMesh.cs:55
    public static dynamic convert(void* a0)
    {
        return Native.Get<object>(a0, "MeshGroups");
    }
}
public static unsafe partial class Utilities
{
    // ESRIMapSource.cs:142
    public static int ConvertEsriShapeType(void* a0)
    {
        return Native.Get<int>(a0, "ShapeType");
    }
    // ESRIMapSource.cs:556
    public static dynamic apvecto2List(void* a0)
    {
        return Native.Get<object>(a0, "AvailableAttributesList");
    }
    // VectorMapSource.cs:124
    public static dynamic apvector2List(void* a0)
    {
        return Native.Get<object>(a0, "AvailableAttributesList");
    }
}
