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
