using System;
using SolviZa;

namespace SolviZa {
/// <summary>
/// Class for holding S-57 meta data subfield information.
/// </summary>
/// <term>Remarks</term>
/// The S-57 meta data subfield holds information about the subfield.
public class S57SubfieldRecord : BaseObject
{

	/// <summary>
	/// Get the subfield's name.  See section 7.5 in S-57 reference.
	/// </summary>
	/// <term>Remarks</term>
	/// Get the name of the subfield.
	/// <term>Returns</term>
	/// The name of the subfield.
	unsafe public String SubfieldName
	{
		get
		{
			InterMAPhics.S57SubfieldRecord *currentObject = (InterMAPhics.S57SubfieldRecord *)getNativeObject();

			// Returns null when there is no native object, as the other getters do.
			if (currentObject == null)
				return null;

			String pszResult = new String(InterMAPhicsCPP.S57SubfieldRecord_S57SubfieldRecord_getSubfieldName(currentObject));

			GC.KeepAlive(this);
			return pszResult;
		}
	}

	/// <summary>
	/// Get the subfield's label.
	/// </summary>
	/// <term>Remarks</term>
	/// Get the label of the subfield.
	/// <term>Returns</term>
	/// The label of the subfield..
	unsafe public String SubfieldLabel
	{
		get
		{
			InterMAPhics.S57SubfieldRecord *currentObject = (InterMAPhics.S57SubfieldRecord *)getNativeObject();

			if (currentObject == null)
				return null;

			String pszResult = new String(InterMAPhicsCPP.S57SubfieldRecord_S57SubfieldRecord_getSubfieldLabel(currentObject));

			GC.KeepAlive(this);
			return pszResult;
		}
	}

	/// <summary>
	/// Get the subfield's value.
	/// </summary>
	/// <term>Remarks</term>
	/// Get the value of the subfield as a string.
	/// <term>Returns</term>
	/// The subfield value.
	unsafe public String SubfieldValue
	{
		get
		{
			InterMAPhics.S57SubfieldRecord *currentObject = (InterMAPhics.S57SubfieldRecord *)getNativeObject();

			if (currentObject == null)
				return null;

			// The value is always given back as a string, whatever the type of the subfield.
			String pszResult = new String(InterMAPhicsCPP.S57SubfieldRecord_S57SubfieldRecord_getSubfieldValue(currentObject));

			GC.KeepAlive(this);
			return pszResult;
		}
	}

} // public class S57SubfieldRecord : BaseObject

}
