// Thunks into the native engine (stubs/InterMAPhics) that the wrappers call through Module1.
internal partial class Module1
{
    /// <summary>True when the native object already holds an internal peer reference.</summary>
    internal static unsafe bool dhb(InterMAPhics.Object* obj, bool internalReference)
    {
        return InterMAPhics.Object.getPeerReference(obj, internalReference ? InterMAPhics.Object.PeerReference.PeerRefInternal : InterMAPhics.Object.PeerReference.Cpp) != null;
    }

    internal static unsafe void evp(InterMAPhics.Object* obj, void* peer, InterMAPhics.Object.PeerReference kind)
    {
        InterMAPhics.Object.setPeerReference(obj, peer, kind);
    }

    internal static unsafe double dut(InterMAPhics.Angle* angle)
    {
        return angle->Radians;
    }

    internal static unsafe double duu(InterMAPhics.GeoPoint* point)
    {
        return point->latitude.Radians;
    }

    internal static unsafe double duv(InterMAPhics.GeoPoint* point)
    {
        return point->longitude.Radians;
    }
}
