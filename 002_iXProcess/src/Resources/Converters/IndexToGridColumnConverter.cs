/*
 * Gives a grid column as index modulo k: index 7 with k 3 gives 1.
 */
namespace iXProcess.Resources.Converters
{
    public sealed class IndexToGridColumnConverter : IndexToGridCoordinateConverter<IndexToGridColumnConverter>
    {
        protected override int Convert(int index, int k) => index % k;
    }
}
