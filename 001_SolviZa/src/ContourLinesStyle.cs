using InterMAPhicsSharp;

namespace SolviZa
{
    /// <summary>
    /// Manages contour lines.
    /// </summary>
    public class ContourLinesStyle : BaseObject
    {
        /// <summary>
		/// Get the native object.
        /// </summary>
		internal unsafe InterMAPhics.ContourLines *getNativeObject()
		{
			// Returns the native type ContourLines even though this class is named
			// ContourLinesStyle.
			return (InterMAPhics.ContourLines *)base.getNativeObject();
		}
    }
}
