/*
 * Abstract base with a protected constructor, so only subclasses instantiate it.
 */
namespace SolviZa
{
	public abstract class Extent
	{
		protected Extent()
		{
		}
	}
}
