using System;

namespace SolviZa
{
    /// <summary>
    /// Label is a pure virtual abstract base class (PVABC),
    /// which means that it is an interface.  Each
    /// derived class implements a specialized form of a label.  The two types of labels
    /// currently supported are StringLabel and MarkerLabel.
    /// The MarkerLabel is used to place appropriate glyphs to indicate the locations of special objects.  A StringLabel is used to
    /// display textual information.
    /// </summary>
    public abstract class Label : BaseObject
    {
        /// <summary>
		/// Supported types of labels.
        /// </summary>
        public enum LabelType
        {
            /// <summary>
            /// Each concrete label returns one of these fixed values from Type.
            /// </summary>
            String = 0,
            Marker = 1,
        };
					
		/// <summary>
		/// Returns Label type as LabelType.
		/// </summary>
		/// <returns>LabelType Type</returns>
		public abstract LabelType Type
        {
            get;
        }
		
		/// <summary>
		/// Get the native object.
		/// </summary>
		/// <returns>Label.</returns>
		internal unsafe InterMAPhics.Label *getNativeObject()
		{
			// Valid only for native objects derived from Label.
			return (InterMAPhics.Label *)base.getNativeObject();
		}

		public Label()
		{
		}
    }
}
