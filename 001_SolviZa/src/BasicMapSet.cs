/*
 * Exposes a map set's stored native pointer typed as a native basic map set.
 */
using System.Runtime;
using System.Runtime.CompilerServices;


namespace SolviZa
{
	public class BasicMapSet : MapSet
	{
		new unsafe public InterMAPhics.BasicMapSet* getNativeObject()
		{
			return (InterMAPhics.BasicMapSet*)((BaseObject)this).getNativeObject();
		}


	}
}
