/*
 * Labels the four edges of a footprint, A through D.
 */
namespace ObvoNo.Model.Geo
{
    public enum FootprintEdge
    {
        A,
        B,
        C,
        D
    }
}
