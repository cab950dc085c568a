/*
 * Lets an object be handed a visitor of type T through Accept.
 */
namespace EngineUtils
{
    public interface ICanBeVisited<in T>
	{
		void Accept(T visitor);
    }
}
