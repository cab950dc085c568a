/*
 * Handles one item of type T; contravariance lets a visitor of a base type serve derived items.
 */
namespace EngineUtils
{
    public interface IVisitor<in T>
	{
        void Visit(T item);
    }
}
