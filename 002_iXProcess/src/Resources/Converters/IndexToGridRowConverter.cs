/*
 * Gives an even grid row, 2*(index/k): index 7 with k 3 gives 4.
 */
namespace iXProcess.Resources.Converters
{ 
    public sealed class IndexToGridRowConverter : IndexToGridCoordinateConverter<IndexToGridRowConverter>
    {
        protected override int Convert(int index, int k) => 2*(index / k);
    }
}
