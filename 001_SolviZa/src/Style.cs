using System;

namespace SolviZa
{
    /// <summary>
    /// Style is a pure virtual abstract base class (PVABC),
    /// which means that it is an interface.  Each
    /// derived class implements an attribute which specifies the style of a particular
    /// user interface element.
    /// </summary>
    public abstract class Style : BaseObject
    {
        /// <summary>
        /// Concrete styles report one of these values. The values are implicit, starting at 0.
        /// </summary>
        public enum StyleType
        {
            StyleTypeNone,
            StyleTypeMap,
            StyleType_System,
            StyleType_System_S52
        };

        /// <summary>
        /// Returns the type of the style.
        /// </summary>
        public abstract StyleType Type
        {
            get;
        }

		/// <summary>
		/// Gets filter expression.
		/// </summary>
		/// <value>A filter expression.</value>
		public unsafe Expression Filter
		{
			get
			{
				// Always returns a new Expression wrapper, even when the native filter pointer is
				// null.
				InterMAPhics.Expression* v = InterMAPhicsSharp.Style.imStyleGetFilter((InterMAPhics.Style*)base.getNativeObject ());
				GC.KeepAlive(this);
				return (new Expression(v));
			}
			set
			{
				// A null value throws NullReferenceException. A wrapper holding a null native
				// pointer leaves the filter unchanged.
				InterMAPhics.Expression* nativeExpression = value.getNativeObject();
				if (nativeExpression != null)
				{
	                InterMAPhicsSharp.Style.imStyleSetFilter((InterMAPhics.Style*)base.getNativeObject (), nativeExpression);
				}
				GC.KeepAlive(this);
			}
		}

        /// <summary>
		/// A value indicating whether the Portrayal corresponding to the style element
        /// should be displayed when the map is rendered.
        /// </summary>
        /// <value>Gets or sets the visibility.</value>
        public unsafe bool Visibility
        {
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                // The native bool is marshalled as a single byte.
                bool result = InterMAPhicsSharp.Style.imStyleIsVisible((InterMAPhics.Style*)base.getNativeObject ());
                GC.KeepAlive(this);
                return result;
            }
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                InterMAPhicsSharp.Style.imStyleSetVisible((InterMAPhics.Style*)base.getNativeObject (), value);
                GC.KeepAlive(this);
            }
        }
		
		internal unsafe InterMAPhics.Style *getNativeObject()
		{
			return (InterMAPhics.Style *)base.getNativeObject();
		}

        public Style()
        {
        }

        public enum VerticalAlignment
        {
            Top = 0,
            Middle = 1,
            Bottom = 2
        };

        public enum HorizontalAlignment
        {
            Left = 0,
            Center = 1,
            Right = 2
        };
    }

}
