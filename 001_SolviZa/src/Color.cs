/*
 * Holds a colour as one 32-bit value packed in RGBA order and converts it to and from channel
 * bytes and other pixel layouts. Every constructor and setter sends its input through Module1.dgr
 * with RGBA as the target format. getColor sends the stored value back out with a chosen target
 * format. The two Translate methods map between the managed and native format enums, falling back
 * to BGRA for unmatched values.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa;

public class Color
{
    public enum ColorFormat
    {
        BGRA,
        RGBA,
        ARGB,
        BGR,
        RGB
    }

    /// <summary>
    /// Red sits in the top byte and alpha in the low byte, which is the layout Blue and Alpha read
    /// by shifting.
    /// </summary>
    internal uint rgbaValue;

    /// <summary>
    /// BGRA and any value outside the listed cases map to native BGRA. The constructors below cast
    /// the enum by number instead of calling this.
    /// </summary>
    public static InterMAPhics.Color.ColorFormat TranslateFromCLIColorFormat(ColorFormat srcFormat)
    {
        return srcFormat switch
        {
            ColorFormat.RGBA => InterMAPhics.Color.ColorFormat.RGBA,
            ColorFormat.ARGB => InterMAPhics.Color.ColorFormat.ARGB,
            ColorFormat.BGR => InterMAPhics.Color.ColorFormat.BGR,
            ColorFormat.RGB => InterMAPhics.Color.ColorFormat.RGB,
            _ => InterMAPhics.Color.ColorFormat.BGRA,
        };
    }

    public static ColorFormat TranslateToCLIColorFormat(InterMAPhics.Color.ColorFormat srcFormat)
    {
        return srcFormat switch
        {
            InterMAPhics.Color.ColorFormat.RGBA => ColorFormat.RGBA,
            InterMAPhics.Color.ColorFormat.ARGB => ColorFormat.ARGB,
            InterMAPhics.Color.ColorFormat.BGR => ColorFormat.BGR,
            InterMAPhics.Color.ColorFormat.RGB => ColorFormat.RGB,
            _ => ColorFormat.BGRA,
        };
    }

    /// <summary>
    /// BGR and RGB give 3 bytes per pixel; every other value, including out-of-range ones, gives 4.
    /// </summary>
    public static uint numberOfBytes(ColorFormat pixelFormat)
    {
        return pixelFormat switch
        {
            ColorFormat.BGR => 3u,
            ColorFormat.RGB => 3u,
            _ => 4u,
        };
    }

    /// <summary>
    /// The packed value of a native colour in the given format.
    /// </summary>
    internal static unsafe uint getIvcColor(InterMAPhics.Color* nativeColor, InterMAPhics.Color.ColorFormat format)
    {
        return Module1.dgq(nativeColor, format);
    }

    internal unsafe Color(InterMAPhics.Color* nativeColor)
    {
        rgbaValue = Module1.dgq(nativeColor, InterMAPhics.Color.ColorFormat.RGBA);
    }

    public Color(byte red, byte green, byte blue, byte alpha)
    {
        // Each byte is shifted up eight bits before the next is ORed in, so red 0x12, green 0x34,
        // blue 0x56 and alpha 0x78 pack to 0x12345678.
        uint color32bit = (uint)(((red << 8) | green) << 8 | blue) << 8 | alpha;
        rgbaValue = Module1.dgr(color32bit, InterMAPhics.Color.ColorFormat.RGBA, InterMAPhics.Color.ColorFormat.RGBA);
    }

    public Color(byte red, byte green, byte blue)
    {
        // Alpha is fixed at 0xFF, so red 0x12, green 0x34 and blue 0x56 pack to 0x123456FF.
        uint color32bit = (uint)(((red << 8) | green) << 8 | blue) << 8 | 0xFF;
        rgbaValue = Module1.dgr(color32bit, InterMAPhics.Color.ColorFormat.RGBA, InterMAPhics.Color.ColorFormat.RGBA);
    }

    public Color(uint color32bit, ColorFormat format)
    {
        rgbaValue = Module1.dgr(color32bit, (InterMAPhics.Color.ColorFormat)format, InterMAPhics.Color.ColorFormat.RGBA);
    }

    public Color(uint value)
    {
        rgbaValue = Module1.dgr(value, InterMAPhics.Color.ColorFormat.RGBA, InterMAPhics.Color.ColorFormat.RGBA);
    }

    public Color()
    {
        // All four channels are 255, packed as 0xFFFFFFFF.
        rgbaValue = uint.MaxValue;
    }

    public uint RGBA
    {
        get
        {
            uint result = Module1.dgr(rgbaValue, InterMAPhics.Color.ColorFormat.RGBA, InterMAPhics.Color.ColorFormat.RGBA);
            GC.KeepAlive(this);
            return result;
        }
        set
        {
            rgbaValue = Module1.dgr(value, InterMAPhics.Color.ColorFormat.RGBA, InterMAPhics.Color.ColorFormat.RGBA);
        }
    }

    public void setColor(byte red, byte green, byte blue, byte alpha)
    {
        uint color32bit = (uint)(((red << 8) | green) << 8 | blue) << 8 | alpha;
        rgbaValue = Module1.dgr(color32bit, InterMAPhics.Color.ColorFormat.RGBA, InterMAPhics.Color.ColorFormat.RGBA);
    }

    public void setColor(uint color32bit, ColorFormat format)
    {
        rgbaValue = Module1.dgr(color32bit, (InterMAPhics.Color.ColorFormat)format, InterMAPhics.Color.ColorFormat.RGBA);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool operator ==(Color first, Color second)
    {
        // The object casts force a reference comparison so this operator does not call itself. Two
        // nulls are equal, and a null is never equal to a non-null.
        if ((object)first == null)
        {
            return (object)second == null;
        }
        if ((object)second != null)
        {
            // Two distinct instances with the same packed value compare equal.
            return first.rgbaValue == second.rgbaValue;
        }
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool operator !=(Color first, Color second)
    {
        return (byte)(!(first == second) ? 1 : 0) != 0;
    }

    public uint getColor(ColorFormat format)
    {
        uint result = Module1.dgr(rgbaValue, InterMAPhics.Color.ColorFormat.RGBA, (InterMAPhics.Color.ColorFormat)format);
        GC.KeepAlive(this);
        return result;
    }

    /// <summary>
    /// Bits 8 to 15 of the RGBA value; for 0x12345678 this gives 0x56.
    /// </summary>
    public byte Blue => (byte)(rgbaValue >> 8);

    /// <summary>
    /// The low byte; for 0x12345678 this gives 0x78.
    /// </summary>
    public byte Alpha => (byte)rgbaValue;
}
