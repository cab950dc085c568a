using System;
using System.Collections.Generic;
using SolviZa;

namespace SolviZa {
/// <summary>
/// Class for holding S-57 meta data information.
/// </summary>
/// <remarks>
/// The S-57 meta data holds information about the cell.
/// </remarks>
public class S57MetaDataRecord : BaseObject
{

	/// <remarks>
	/// Use getNativeObject to get back to the native InterMAPhics type
	/// </remarks>
	/// <param name="nativeSource"> Native SDK object that this object encapsulates</param>
    unsafe internal S57MetaDataRecord(InterMAPhics.S57MetaDataRecord *nativeSource )
	{
	    // Same construction guard as the other wrappers.
	    bool constructionComplete = false;

	    try
	    {
	        setNativeObject((InterMAPhics.Object*)nativeSource );
	        constructionComplete = true;
	    }
	    finally
	    {
	        if (constructionComplete == false)
	            Dispose();
	    }
	}
	
	/// <summary>
	/// Get the numbers of subfields associated with the meta data.
	/// </summary>
	/// <term>Returns</term>
	/// The number of subfields contained in the meta data.
	unsafe public int getNumberOfSubfields()
	{
		InterMAPhics.S57MetaDataRecord *currentObject = (InterMAPhics.S57MetaDataRecord *)getNativeObject();
	
		// A wrapper with no native object reports zero subfields.
		if (currentObject == null)
			return 0;

		int iResult = InterMAPhicsCPP.S57MetaDataRecord_S57MetaDataRecord_getNumberOfSubfields(currentObject);

		GC.KeepAlive(this);
		return iResult;
	}
	
	/// <summary>
	/// Get the name of the meta data record as specified in 2.8.3, list item 31.
	/// </summary>
	/// <term>Remarks</term>
	/// The four bytes corresponding to item 31 of 2.8.3, List item 31, Page 16. 
	/// This name is a three letter description of the feature such as EXTMETAPUB_RC and 
	/// corresponds to the following (see 2.8.3, List item 31, Page 16).
	/// <b>VERSION</b> = Object label/code of the type described for the cell edition. There is no sample here.
	/// <b>EDT (EDTN)</b> = Edition field = YYYYMMDD (EDTN) (UTC).
	/// <br /><b>FORMAT</b> = PART_DESCRIPTOR.XX where XX is the section identifier letter
	///	<br /><br />
	/// For example, if the value in the subfield is Revision = 200003211330, that means that this
	/// edition of the cell was produced March 21st, 2000 at 13:30 UTC. For the file format, the
	/// "XX" is replaced by information about the format.  You can ignore that because the toolkit
	/// will take care of it for you. There should not be a trailing '\0'
	/// <term>Returns</term>
	/// The name of the meta data record as specified in 2.8.3, list item 31.
	unsafe public String getRecordName()
	{
		InterMAPhics.S57MetaDataRecord *currentObject = (InterMAPhics.S57MetaDataRecord *)getNativeObject();
	
		if (currentObject == null)
			return null;

		String pszResult = new String(InterMAPhicsCPP.S57MetaDataRecord_S57MetaDataRecord_getRecordName(currentObject));

		GC.KeepAlive(this);
		return pszResult;
	}
	
	/// <summary>
	/// Get the tag of the meta data record as specified in 2.8.3, list item 31.
	/// </summary>
	/// <remarks>
	/// The four bytes corresponding to item 31 of 2.8.3, List item 31, Page 16. 
	/// <br /><br />
	/// This tag is usually a four letter descriptor of the record:<br />
	/// EXTMETAPUB_RC	<br />
	/// EXTDATETIME_RC	<br />
	/// EXTREFCOL_RC	<br />
	/// EXTMETAVAL_RC	<br />
	/// This tag corresponds to the following (see 2.8.3, List item 31, Page 16). 
	/// </remarks>
	/// <summary>
	/// <term> Returns</term>
	/// The tag of the meta data record as specified in 2.8.3, list item 31.
	/// </summary>
	unsafe public String getRecordTag()
	{
		InterMAPhics.S57MetaDataRecord *currentObject = (InterMAPhics.S57MetaDataRecord *)getNativeObject();
	
		if (currentObject == null)
			return null;

		// getMetaDataRecord compares this tag with the requested name.
		String pszResult = new String(InterMAPhicsCPP.S57MetaDataRecord_S57MetaDataRecord_getRecordTag(currentObject));

		GC.KeepAlive(this);
		return pszResult;
	}
}

}
