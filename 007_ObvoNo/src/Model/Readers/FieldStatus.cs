/*
 * Records whether a field was set; NotSet is zero, the default.
 */
namespace ObvoNo.Model.Readers
{
    public enum FieldStatus
    {
        NotSet = 0,
        WasSet = 1 << 0,
    }
}
