// Stand-in for the native map engine's thunks that the SolviZa wrappers call through Module1
// (peer references, angles and geographic points); the rest are in Generated.cs.
public static unsafe partial class Module1
{
    /// <summary>True when the native object already holds an internal peer reference.</summary>
    public static bool dhb(InterMAPhics.Object* obj, bool internalReference)
    {
        return InterMAPhics.Object.getPeerReference(obj, internalReference ? InterMAPhics.Object.PeerReference.PeerRefInternal : InterMAPhics.Object.PeerReference.Cpp) != null;
    }

    public static void evp(InterMAPhics.Object* obj, void* peer, InterMAPhics.Object.PeerReference kind)
    {
        InterMAPhics.Object.setPeerReference(obj, peer, kind);
    }

    public static double dut(InterMAPhics.Angle* angle)
    {
        return angle->Radians;
    }

    public static double duu(InterMAPhics.GeoPoint* point)
    {
        return point->latitude.Radians;
    }

    public static double duv(InterMAPhics.GeoPoint* point)
    {
        return point->longitude.Radians;
    }
}

public static unsafe partial class Module1
{
    /// <summary>The packed value of a native colour in the format asked for.</summary>
    public static uint dgq(InterMAPhics.Color* color, InterMAPhics.Color.ColorFormat format)
    {
        return dgr(InterMAPhics.Native.Get<uint>(color, "RGBA"), InterMAPhics.Color.ColorFormat.RGBA, format);
    }

    /// <summary>Repacks a colour from one channel order to another; three-channel formats have full alpha.</summary>
    public static uint dgr(uint value, InterMAPhics.Color.ColorFormat from, InterMAPhics.Color.ColorFormat to)
    {
        uint r, g, b, a;
        switch (from)
        {
            case InterMAPhics.Color.ColorFormat.ARGB: a = value >> 24; r = (value >> 16) & 0xFF; g = (value >> 8) & 0xFF; b = value & 0xFF; break;
            case InterMAPhics.Color.ColorFormat.BGRA: b = value >> 24; g = (value >> 16) & 0xFF; r = (value >> 8) & 0xFF; a = value & 0xFF; break;
            case InterMAPhics.Color.ColorFormat.RGB: r = (value >> 16) & 0xFF; g = (value >> 8) & 0xFF; b = value & 0xFF; a = 0xFF; break;
            case InterMAPhics.Color.ColorFormat.BGR: b = (value >> 16) & 0xFF; g = (value >> 8) & 0xFF; r = value & 0xFF; a = 0xFF; break;
            default: r = value >> 24; g = (value >> 16) & 0xFF; b = (value >> 8) & 0xFF; a = value & 0xFF; break;
        }
        switch (to)
        {
            case InterMAPhics.Color.ColorFormat.ARGB: return (a << 24) | (r << 16) | (g << 8) | b;
            case InterMAPhics.Color.ColorFormat.BGRA: return (b << 24) | (g << 16) | (r << 8) | a;
            case InterMAPhics.Color.ColorFormat.RGB: return (r << 16) | (g << 8) | b;
            case InterMAPhics.Color.ColorFormat.BGR: return (b << 16) | (g << 8) | r;
            default: return (r << 24) | (g << 16) | (b << 8) | a;
        }
    }

    /// <summary>No default font is set in the engine.</summary>
    public static InterMAPhics.FontStyle* evz()
    {
        return (InterMAPhics.FontStyle*)InterMAPhics.Native.Get<System.IntPtr>(null, "DefaultFont");
    }

    /// <summary>The stand-in draws with no kernel.</summary>
    public static InterMAPhics.KernelType evs()
    {
        return InterMAPhics.Native.Get<InterMAPhics.KernelType>(null, "KernelType");
    }
}

/// <summary>Free functions of the native engine's namespace.</summary>
public static unsafe partial class D
{
    /// <summary>The fill colour kept on an area, in the format asked for.</summary>
    public static uint GeoArea_getFillColor(void* area, InterMAPhics.Color.ColorFormat format)
    {
        return Module1.dgr(InterMAPhics.Native.Get<uint>(area, "FillColor"), InterMAPhics.Color.ColorFormat.RGBA, format);
    }

    /// <summary>Keeps the fill colour of an area as RGBA.</summary>
    public static void GeoArea_setFillColor(void* area, uint color, InterMAPhics.Color.ColorFormat format)
    {
        InterMAPhics.Native.Set(area, "FillColor", Module1.dgr(color, format, InterMAPhics.Color.ColorFormat.RGBA));
    }
}
