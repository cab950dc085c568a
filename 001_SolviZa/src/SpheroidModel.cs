using System;
using System.Runtime.InteropServices;

namespace SolviZa {
/// <summary>
/// The SpheroidModel class is used by the MapSurface to control the
/// calculations performed to perspective projections of the world.
/// </summary>
public partial class SpheroidModel : BaseObject
{

	/// <summary>
	///  All the known spheroid models
	/// </summary>
    public enum SpheroidModelType
    {
        /// <summary>
        /// The numbers are cast straight from the native type value, so they must match the native
        /// enum exactly.
        /// </summary>
        SpheroidModelAiry                  = 0,
        SpheroidModelAustralianNational    = 1,
        SpheroidModelBessel                = 2,
        SpheroidModelClarke1866            = 3,
        SpheroidModelClarke1880            = 4,
        SpheroidModelEverest               = 5,
        SpheroidModelGRS1980               = 6,
        SpheroidModelHough                 = 7,
        SpheroidModelInternational1909     = 8,
        SpheroidModelKrassovsky            = 9,
        SpheroidModelMercury1960           = 10,
        SpheroidModelModifiedAiry          = 11,
        SpheroidModelModifiedEverest       = 12,
        SpheroidModelModifiedMercury1968   = 13,
        SpheroidModelNewInternational1967  = 14,
        SpheroidModelSoutheastAsia         = 15,
        SpheroidModelSphereModel           = 16,
        SpheroidModelWGS66                 = 17,
        SpheroidModelWGS72                 = 18,
        SpheroidModelWGS84                 = 19
    };

		/// <summary>
		/// Set from the native type when a wrapper is built through getSpheroidModel.
		/// </summary>
		internal SpheroidModelType _type;

		/// <remarks>
		/// Use getNativeObject to get back to the native InterMAPhics type
		/// </remarks>
		/// <param name="model"> Native SDK object that this object encapsulates</param>
        unsafe internal SpheroidModel(InterMAPhics.SpheroidModel *model )
        {
            // Same construction guard as the other wrappers.
            bool constructionComplete = false;

            try
            {
                setNativeObject((InterMAPhics.Object*)model );
                constructionComplete = true;
            }
            finally
            {
                if (constructionComplete == false)
                    Dispose();
            }
        }

		/// <summary>
		/// Overloaded == operator for the base managed object.
		/// </summary>
		/// <term>Remarks</term>
		/// The == operator compares the native objects.
		/// <br /><br />
		/// True if the managed objects are the same.
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public static bool operator ==(SpheroidModel first, SpheroidModel second)
        {
            // The casts to object force a reference null check, so the overloaded operator does
            // not call itself.
            if ((object)first == null && (object)second == null)
                return true;

            if ((object)first == null || (object)second == null)
                return false;

            // Two non-null models are equal when native isEqual says so, even if they are
            // different wrappers.
            return InterMAPhicsCPP.SpheroidModel_SpheroidModel_isEqual ((InterMAPhics.SpheroidModel*)first.getNativeObject (), (InterMAPhics.SpheroidModel*)second.getNativeObject ());
        }

		[return: MarshalAs(UnmanagedType.U1)]
        public static bool operator !=(SpheroidModel first, SpheroidModel second)
        {
            // Defined as the negation of ==, so the null rules stay the same.
            return !(first == second);
        }

		/// <summary>
		/// The internal type of the spheroid model. This can be used to know what
		/// type of model the object actually represents since this is a base class.
		/// </summary>
 		public SpheroidModelType TypeOfSpheroidModel
		{
			get { return _type; }
		}

		unsafe public new InterMAPhics.SpheroidModel *getNativeObject()
		{
			return (InterMAPhics.SpheroidModel *)base.getNativeObject();
		}

		unsafe static internal SpheroidModel getSpheroidModel(InterMAPhics.SpheroidModel *spheroidModelNative)
		{
			// Builds the wrapper only from the native type number. The native pointer itself is
			// not stored.
			return new SpheroidModel((SpheroidModelType)InterMAPhicsCPP.SpheroidModel_SpheroidModel_type(spheroidModelNative));
		}
}

}
