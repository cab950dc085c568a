using InterMAPhicsSharp;

namespace SolviZa
{
	/// <summary>
	/// An object that defines the parameters of a custom projection defined by the user.
	/// </summary>
	public class CustomProjection : Projection
	{
		/// <summary>
		/// Allows you to get the native object.
		/// </summary>
		/// <returns>CustomProjection in its native form.</returns>
		internal unsafe InterMAPhics.CustomProjection *getNativeObject()
		{
			// Reinterprets the base pointer. It is correct only for objects built natively as a
			// custom projection.
			return (InterMAPhics.CustomProjection *)base.getNativeObject();
		}
	};
}
