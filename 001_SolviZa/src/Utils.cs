/*
 * Exposes settings of the native map engine as static methods: licence lines, automatic map
 * updates, the default font and size, plugins, debug values, the cache location and library
 * queries. String arguments are copied into unmanaged ANSI buffers, which are freed right after
 * the native call returns. Native enum results are mapped back to the managed enums.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa;

public static class Utils
{
    /// <summary>
    /// Hands the licence lines to the engine; true when it accepts them.
    /// </summary>
    public static bool setLicenseStrings(System.Collections.Generic.List<string> licenseLines)
    {
        // A null list is sent as an empty array rather than as null.
        return InterMAPhics.Licence.setLicenseStrings(licenseLines?.ToArray() ?? new string[0]);
    }

    public enum CacheType
    {
        Http
    }

    public enum KernelType
    {
        KernelUnknown = 0,
        KernelGDI = 1,
        KernelX11 = 2,
        KernelOpenGL = 4
    }

    public static void setAutoMapUpdate([MarshalAs(UnmanagedType.U1)] bool bAutoUpdate)
    {
        Module1.evv(bAutoUpdate);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool getAutoMapUpdate()
    {
        return Module1.ewa();
    }

    public unsafe static void setDefaultFont(FontStyle font)
    {
        // A null font is ignored, so the current default stays in place.
        if (font != null)
        {
            Module1.ewd(font.getNativeObject());
        }
    }

    public unsafe static FontStyle getDefaultFont()
    {
        FontStyle result = null;
        // The result is null when the engine reports no default font; otherwise the pointer is
        // wrapped through FontStyle.getFontStyle.
        InterMAPhics.FontStyle* ptr = Module1.evz();
        if (ptr != null)
        {
            result = FontStyle.getFontStyle(ptr);
        }
        return result;
    }

    public static void setDefaultFontSize(uint size)
    {
        Module1.evy(size);
    }

    public static uint getDefaultFontSize()
    {
        return Module1.ewb();
    }

    public static KernelType getKernelType()
    {
        // Any native kernel value without a case here maps to KernelUnknown.
        return Module1.evs() switch
        {
            InterMAPhics.KernelType.KernelGDI => KernelType.KernelGDI,
            InterMAPhics.KernelType.KernelX11 => KernelType.KernelX11,
            InterMAPhics.KernelType.KernelOpenGL => KernelType.KernelOpenGL,
            _ => KernelType.KernelUnknown,
        };
    }

    [Obsolete("getInterMAPhicsInformation is deprecated please use getLibraryInformation")]
    public static string getInterMAPhicsInformation(string strRequest)
    {
        return getLibraryInformation(strRequest);
    }

    public unsafe static string getLibraryInformation(string strRequest)
    {
        // A null request gives IntPtr.Zero, so evu receives a null pointer, and freeing that zero
        // pointer later does nothing.
        IntPtr ip = Marshal.StringToHGlobalAnsi(strRequest);
        sbyte* p = (sbyte*)(void*)ip;
        sbyte* result = Module1.evu(p);
        IntPtr ip2 = (IntPtr)p;
        // The request buffer is freed before the result is copied into a string; the result
        // pointer comes from evu, not from that buffer.
        Marshal.FreeHGlobal(ip2);
        if (result == null)
        {
            return null;
        }
        return new string(result);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool LoadPlugin(string str)
    {
        IntPtr ip = Marshal.StringToHGlobalAnsi(str);
        // The plugin is loaded with report level None, and the returned flag comes straight from
        // evw.
        bool result = Module1.evw((sbyte*)(void*)ip, InterMAPhics.LoadPluginReportLevel.None);
        Marshal.FreeHGlobal(ip);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool setDebugValue(string name, float value)
    {
        IntPtr ip = Marshal.StringToHGlobalAnsi(name);
        bool result = Module1.ewc((sbyte*)(void*)ip, value);
        Marshal.FreeHGlobal(ip);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool setDebugValue(string name, int value)
    {
        IntPtr ip = Marshal.StringToHGlobalAnsi(name);
        bool result = Module1.ewc((sbyte*)(void*)ip, value);
        Marshal.FreeHGlobal(ip);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static bool setCacheLocation(CacheType cacheType, string path, int limitInBytes)
    {
        IntPtr ip = Marshal.StringToHGlobalAnsi(path);
        sbyte* ptr = (sbyte*)(void*)ip;
        // The int limit is cast unchecked to ulong, so a negative value wraps around: -1 becomes
        // 18446744073709551615.
        bool result = Module1.ewg(InterMAPhics.CacheType.Http, ptr, (ulong)limitInBytes);
        Marshal.FreeHGlobal((IntPtr)ptr);
        // This returns whatever the native call reported.
        return result;
    }
}
