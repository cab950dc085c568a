using InterMAPhicsSharp;

namespace SolviZa
{  
	/// <summary>
	/// An object that stores angle-based projection parameters.
	/// </summary>
	public class AngledProjection : Projection
	{
        ///<summary>This internal field is used to cache the type.</summary>
        internal AngledProjectionType _angledProjectionType;
	    	
		/// <summary>
		/// Enums the projection types.
		/// </summary>
	    public enum AngledProjectionType
        {
            ProjectionAlbers,
            ProjectionEquidistantConicB,
            ProjectionLambertConformal
        };
	
        /// <summary>Returns an enumerated value for the projection's type.</summary>
        public virtual AngledProjectionType TypeOfAngledProjection
        {
            // Returns the cached field, so it reflects what was stored at wrap time, not a live
            // native query.
            get { return _angledProjectionType; }
        }
        
		public unsafe InterMAPhics.Projection* getNativeObject()
		{
			return (InterMAPhics.Projection *)base.getNativeObject();
		}
	};
}
