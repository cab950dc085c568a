/*
 * Rates how much a field matters; Optional and Essential use separate bits.
 */
namespace ObvoNo.Model.Readers
{
    public enum FieldRelevance
    {
        None = 0,
        Optional = 1 << 0,
        Essential = 1 << 1,
    }
}
