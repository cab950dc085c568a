using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolviZa {
/// <summary>
/// S-57 file specific information. 
/// </summary>
/// <remarks>
/// The S57FileInformation class is used to hold metadata for an ENC cell file.
/// </remarks>
public partial class S57FileInformation : BaseObject
{
	/// <summary>
	/// Filled lazily by getMetaDataRecords the first time getMetaDataRecord finds it empty, and
	/// kept for later lookups.
	/// </summary>
	private List<S57MetaDataRecord> recordList;
	
	/// <remarks>
	/// Use getNativeObject to get back to the native InterMAPhics type
	/// </remarks>
	/// <param name="source"> Native SDK object that this object encapsulates</param>

	unsafe internal S57FileInformation(InterMAPhics.S57FileInformation *source ) 
	{
	    // The flag is set only as the last step of the try, so the finally block can tell a throw
	    // from a normal exit.
	    bool constructionComplete = false;

	    try
	    {
	        setNativeObject((InterMAPhics.Object*)source);
		    recordList = new List<S57MetaDataRecord>();

	        constructionComplete = true;
	    }
	    finally
	    {
	        // Any exception before the flag is set releases the half-built wrapper through Dispose
	        // instead of leaving it alive.
	        if (constructionComplete == false)
	            Dispose();
	    }
	}
	
	/// <summary>
	/// Get the name of the file.
	/// </summary>
	/// <term> Remarks</term>
	/// Returns a string specifying the name of the file.
	/// <returns>Returns the file name.</returns>
	unsafe public String getFileName()
	{
		InterMAPhics.S57FileInformation *currentObject = (InterMAPhics.S57FileInformation *)getNativeObject();
	
		// A wrapper with no native object answers null rather than calling into native code with a
		// null pointer.
		if (currentObject == null)
			return null;

		String pszResult = new String(InterMAPhicsCPP.S57FileInformation_S57FileInformation_getFileName(currentObject));

		// Keeps this wrapper reachable until the native call has returned, so a finalizer cannot
		// free the native object while it is still being read.
		GC.KeepAlive(this);
		return pszResult;
	}
	
	/// <summary>
	/// Get the comment of the file, if it exist.
	/// </summary>
	/// <remarks>
	/// Returns the comment of the file, if it exist.
	/// </remarks>
	/// <summary>
	/// <term> Returns</term>
	/// The file comment.
	/// </summary>
	unsafe public String getComment()
	{
		InterMAPhics.S57FileInformation *currentObject = (InterMAPhics.S57FileInformation *)getNativeObject();
	
		if (currentObject == null)
			return null;

		String pszResult = new String(InterMAPhicsCPP.S57FileInformation_S57FileInformation_getComment(currentObject));

		GC.KeepAlive(this);
		return pszResult;
	}
	
	/// <summary>
	/// Checks if the file is used for s-57 navigational purpose.
	/// </summary>
	/// <term> Returns</term>
	/// True if used for s57 navigational purpose, false if used for INT1 purpose
	/// though files are stored in s-57 format.
	[return: MarshalAs(UnmanagedType.U1)]
	unsafe public bool usingS57NavigationalPurpose()
	{
		InterMAPhics.S57FileInformation *currentObject = (InterMAPhics.S57FileInformation *)getNativeObject();
	
		// With no native object this reports true, the navigational case, not false.
		if (currentObject == null)
			return true;

		bool bResult = InterMAPhicsCPP.S57FileInformation_S57FileInformation_usingS57NavigationalPurpose(currentObject);

		GC.KeepAlive(this);
		return bResult;
	}
	
	/// <summary>
	/// Get the navigational purpose of the file, if any specified.
	/// </summary>
	/// <remarks>
	/// Files need to be properly authenticated (either via IVC or encrypted narrative file...)
	/// in order to view data appropriately.
	/// </remarks>
	/// <summary>
	/// <term> Returns</term>
	/// A string specifying the navigational purpose.
	/// </summary>
	unsafe public String getNavigationalPurpose()
	{
		InterMAPhics.S57FileInformation *currentObject = (InterMAPhics.S57FileInformation *)getNativeObject();
	
		if (currentObject == null)
			return null;

		String pszResult = new String(InterMAPhicsCPP.S57FileInformation_S57FileInformation_getNavigationalPurpose(currentObject));

		GC.KeepAlive(this);
		return pszResult;
	}
	
	/// <summary>
	/// Get the navigational purpose ID of the file as specified S-57
	/// spec (2.8.3, list item 31, Page 16).
	/// </summary>
unsafe public uint getNavigationalPurposeID()
	{
		InterMAPhics.S57FileInformation *currentObject = (InterMAPhics.S57FileInformation *)getNativeObject();
	
		// Zero is also what a wrapper with no native object returns, so it cannot be told apart
		// from a real ID of zero.
		if (currentObject == null)
			return 0;

		uint result = InterMAPhicsCPP.S57FileInformation_S57FileInformation_getNavigationalPurposeID(currentObject);

		GC.KeepAlive(this);
		return result;
	}
	
	/// <summary>
	/// Get the number of meta data records in the file.
	/// </summary>
	/// <remarks>
	/// Returns the number of meta data records in this cell.
	/// <summary>
	/// <term> Returns</term>
	/// Number of meta data records in this cell.
	/// </summary>
	unsafe public int getNumberOfMetaDataRecords()
	{
		InterMAPhics.S57FileInformation *currentObject = (InterMAPhics.S57FileInformation *)getNativeObject();
	
		if (currentObject == null)
			return 0;

		int iResult = InterMAPhicsCPP.S57FileInformation_S57FileInformation_getNumberOfMetaDataRecords(currentObject);

		GC.KeepAlive(this);
		return iResult;
	}

	/// <summary>
	/// Gets the meta data record, associated with the the specified record tag
	/// if present else returns null.
	/// </summary>
	/// <remarks>
	/// Returns the requested Meta Data Record Field if present in the cell.
	/// </remarks>
	/// <summary>
	/// <term> Returns</term>
	/// If found, returns the meta data record and null otherwise.
	/// </summary>
	/// <param name="tagName">Record tag to be searched for.</param>
	public S57MetaDataRecord getMetaDataRecord(String tagName)
	{

		// An empty list starts the load, so a cell with no records at all repeats the load on
		// every call.
		if (recordList.Count == 0)
		{
			getMetaDataRecords();
		}

		
		foreach (S57MetaDataRecord metaDataRecord in recordList)
		{
			// The tag is matched with ordinal string equality, which is case sensitive. The first
			// record that matches wins.
			if (metaDataRecord.getRecordTag() == tagName)
				return metaDataRecord;
		}

		return null;
	}
}

}
