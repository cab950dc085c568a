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
        /// The wrapper attached to a native label, given as its address; null when it has none.
        /// </summary>
        internal static unsafe Label getLabel(long nativeLabel)
        {
            if (nativeLabel == 0)
                return null;
            void* peer = InterMAPhics.Object.getPeerReference((InterMAPhics.Object*)nativeLabel, InterMAPhics.Object.PeerReference.PeerRefInternal);
            return peer != null ? System.Runtime.InteropServices.GCHandle.FromIntPtr((IntPtr)peer).Target as Label : null;
        }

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
