namespace SolviZa
{
    /// <summary>
    /// Constructors of WorldExtent: the corners are sorted by setCorners.
    /// </summary>
    public partial class WorldExtent
    {
        public WorldExtent()
        {
            lowerLeft = new CartesianPoint();
            upperRight = new CartesianPoint();
        }

        public WorldExtent(WorldPoint firstCorner, WorldPoint secondCorner) : this()
        {
            setCorners(firstCorner, secondCorner);
        }
    }
}
