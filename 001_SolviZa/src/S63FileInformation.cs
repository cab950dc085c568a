using System;
using System.Collections.Generic;
using SolviZa;

namespace SolviZa {
	/// <summary>
	/// S-63 file specific information.
	/// </summary>
	/// <remarks>
	/// The S63FileInformation class is used to hold metadata related to an ENC cell file.
	/// </remarks>
	public class S63FileInformation : S57FileInformation
	{
		/// <summary>
		/// This field hides the base recordList and is never assigned here, so the base lookup
		/// methods do not use it.
		/// </summary>
		private List<S57MetaDataRecord> recordList;
	
		/// <remarks>
		/// Use getNativeObject to get back to the native InterMAPhics type
		/// </remarks>
		/// <param name="source"> Native SDK object that this object encapsulates</param>
        unsafe internal S63FileInformation(InterMAPhics.S57FileInformation *source) 
		{
		    // Same guard as in the base constructor: a failed setNativeObject disposes the
		    // wrapper.
		    bool constructionComplete = false;

		    try
		    {
			    setNativeObject((InterMAPhics.Object*)source);
		        constructionComplete = true;
		    }
		    finally
		    {
		        if (constructionComplete == false)
		            Dispose();
		    }
		}

        /// <summary>
        /// This overload accepts the S-63 native type directly. Both overloads store the pointer
        /// the same way.
        /// </summary>
        unsafe internal S63FileInformation(InterMAPhics.S63FileInformation *source) 
		{
            bool constructionComplete = false;

            try
            {
			    setNativeObject((InterMAPhics.Object*)source);
                constructionComplete = true;
            }
            finally
            {
                if (constructionComplete == false)
                    Dispose();
            }
		}

		
		/// <summary>
		/// Returns the product record validation status
		/// </summary>
		unsafe public int validateProductRecord()
		{
            InterMAPhics.S63FileInformation *currentObject = (InterMAPhics.S63FileInformation *)getNativeObject();
			// A missing native object returns 1, not 0, so callers must not read 1 as coming from
			// native validation.
			if (currentObject == null)
                return 1;

			int iResult = InterMAPhicsCPP.S63FileInformation_S63FileInformation_validateProductRecord(currentObject);

			GC.KeepAlive(this);

			return iResult;
		}
	}

}
