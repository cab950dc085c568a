/*
 * Chooses whether points are revealed by list index or by event id.
 */
namespace ObvoNo.Model
{
    public enum PointRevealMode
    {
        ByIndex = 0,
        ByEventId = 1
    }

}
