using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace SolviZa {
/// <summary>

/// <remarks> 

/// S-63 data set that organizes S57 files (ENC cells) together and allows their decryption.
/// </remarks>

/// </summary>

public partial class S63DataSet : S57DataSet
{
		/// <summary>
		/// Sets the filename and opens the file.
		/// </summary>
		/// <remarks>
		/// The file name is the file that contains the permit filename and the SA HW ID. The shortcut
		/// method is used if certain methods (IVC, NarrativeFile, etc) contain that file information
		/// and it was stored as a preference or system wide properties. The shortcut method will automatically
		/// store that file name with that security code message.
		/// </remarks>
		/// <param name="fileName">The file name to set.</param>
		/// <returns>True if the file name was set successfully.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool setFileName(String fileName)
		{
            // Passing 0 as the second argument gives the same result as the two-argument overload
            // called with 0.
            return setFileName(fileName, 0);
		}
		
		/// <summary>
		/// Sets the filename from a list of files.
		/// </summary>
		/// <remarks>
		/// Sets the filenames and adds cells to the DataSet object based on the file list.  To check if a given cell was
		/// discovered in this function, use the isMissingFilename() function.<br/><br/>
		/// The file name is the file that contains the permit filename and the SA HW ID. The shortcut
		/// method is used if certain methods (IVC, NarrativeFile, etc) contain that file information
		/// and it was stored as a preference or system wide properties. The shortcut method will automaticall
		/// store that file name with that security code message.
		/// </remarks>
		/// <param name="strFiles">Vector holding the list of file names to be set.</param>
		/// <returns>List of files in list that could not be opened.</returns>
virtual public List<String> setFileList(List<String> strFiles)
		{
            // Returns the names from the list that could not be opened. It forwards with 0, as
            // setFileName does.
            return setFileList(strFiles, 0);
		}
		
		/// <summary>
		/// Fills a vector with FileInformation for each cell that intersects the areaOfInterest.
		/// </summary>
		/// <remarks>
		/// Fills a vector with FileInformation objects for each cell in this DataSet object that intersects
		/// the specified area of interest. This method is a simpler alternative to "fillPoints" method and can be used
		/// if only the cell corners are needed and not all the points.
		/// </remarks>
		/// <param name="s63FileInfoList">[OUT] Vector of S63FileInformation objects.</param>
		/// <param name="areaOfInterest"> Source MapExtent.</param>
		/// <param name="navigationalPurposeID">Navigational purpose of cell to load.  Use 0 to load cells regardless of their navigational pupose.</param>
		virtual public int getS63FileInformationList(List<S63FileInformation> s63FileInfoList, MapExtent areaOfInterest, int navigationalPurposeID)
		{
            // A null output list returns 0 without touching the native data set.
            if (s63FileInfoList == null)
			    return 0;

            return copyS63FileInformationList(s63FileInfoList, areaOfInterest, navigationalPurposeID);
		}
		
		/// <summary>
		/// Fills a list with FileInformation for each cell that intersects the areaOfInterest.
		/// </summary>
		/// <remarks>
		/// Fills a list with FileInformation objects for each cell in this DataSet object that intersects
		/// the specified area of interest. This method is a simpler alternative to "fillPoints" method and can be used
		/// if only the cell corners are needed and not all the points.
		/// </remarks>
		/// <param name="areaOfInterest"> Source MapExtent.</param>
		/// <param name="navigationalPurposeID">Navigational purpose of cell to load.  Use 0 to load cells regardless of their navigational pupose.</param>
		virtual public List<S63FileInformation> getS63FileInformationList(MapExtent areaOfInterest, int navigationalPurposeID)
		{
            List<S63FileInformation> fileInfoList = new List<S63FileInformation>();
            // The count that copy returns is dropped here, so callers learn the result only from
            // the size of the list.
            copyS63FileInformationList(fileInfoList, areaOfInterest, navigationalPurposeID);

            return fileInfoList;

		}

		/// <summary>
		/// Fills a list with FileInformation for each cell that intersects the areaOfInterest.
		/// </summary>
		/// <remarks>
		/// Fills a list with FileInformation objects for each cell in this DataSet object that intersects
		/// the specified area of interest. This method is a simpler alternative to "fillPoints" method and can be used
		/// if only the cell corners are needed and not all the points.
		/// </remarks>
		/// <param name="areaOfInterest"> Source MapExtent.</param>
		virtual public List<S63FileInformation> getS63FileInformationList(MapExtent areaOfInterest)
		{
            // A navigational purpose of 0 means cells are loaded whatever their purpose.
            return getS63FileInformationList(areaOfInterest, 0);	
		}

		/// <summary>
		/// Sets the current GPS time (UTC) received from the GPS unit associated with 
		/// the SA subsystem.
		/// </summary>
		/// <remarks>
		/// The caller is responsible
		/// to query the GPS and set this time in the S-63 Data Set (SDK).  This method implements
		/// establishingAuthoritativeTime() from the IVC spec and should be called before
		/// calling executeIVC() every session.
		/// </remarks>
		/// <param name="currTime">The current GMT time as reported by the GPS sensor.</param>
		unsafe public void setGPSTime(System.DateTime currTime)
		{
			// With no native object the time is dropped without any error.
			InterMAPhics.S63DataSet* currentObject = (InterMAPhics.S63DataSet*) getNativeObject ();

			if (currentObject != null)
			{
                // This epoch has DateTimeKind.Unspecified, so the subtraction ignores the Kind of
                // currTime. A local time passed in is therefore counted as if it were UTC.
                DateTime unixEpoch = new DateTime(1970, 1, 1);
                TimeSpan diff = currTime - unixEpoch;

                // Convert.ToUInt32 rounds to the nearest second, and throws OverflowException for
                // times before 1970 or after about 2106. For example, 1970-01-02 00:00:00.6 gives
                // 86401.
                uint seconds = Convert.ToUInt32(diff.TotalSeconds);

				InterMAPhicsCPP.S63DataSet_S63DataSet_setGPSTime (currentObject, seconds);
            }

			GC.KeepAlive(this);
		}

        /// <summary>
        /// Processes permit file for future SAs.
        /// </summary>
        /// <param name="filename">The permit filename.</param>
        /// <returns>Returns a list of all errors that occured with the permit file.  Key = error code, value = error string.</returns>
        public List<KeyValuePair<int, String>> addCellPermitFile(String filename)
        {
            // By default the permit file is processed with the flag set to false.
            return addCellPermitFile(filename, false);

        }

        /// <summary>
        /// Sets the state 'allow multiple SA keys'.  False by default.
        /// </summary>
        /// <param name="bAllowMultSAKeys">Allow Multiple SA keys if true, do not allow if false.</param>
        unsafe public void setMultipleSAKeys([MarshalAs(UnmanagedType.U1)]bool bAllowMultSAKeys)
        {
			InterMAPhics.S63DataSet* currentObject = (InterMAPhics.S63DataSet*) getNativeObject ();
            if (currentObject != null)
            {
				InterMAPhicsCPP.S63DataSet_S63DataSet_setMultipleSAKeys (currentObject, bAllowMultSAKeys);
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Gets the state 'allow multiple SA keys'.
        /// </summary>
        /// <returns>True if multiple SA keys are allowed.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool getMultipleSAKeys()
        {
			InterMAPhics.S63DataSet* currentObject = (InterMAPhics.S63DataSet*) getNativeObject ();
            // False is also what comes back when there is no native object, the same as "not
            // allowed".
            bool bMultSASetting = false;

            if (currentObject != null)
            {
				bMultSASetting = InterMAPhicsCPP.S63DataSet_S63DataSet_getMultipleSAKeys (currentObject);
            }

            GC.KeepAlive(this);

            return bMultSASetting;
        }

        /// <summary>Returns the SA of the SA you are using. </summary>
        /// <remarks>It must be called after Set All encrypted ENCs</remarks>
        /// <returns>Return the SA of the SA you are using</returns>
        public String getSAPublicKey()
        {
            // Forwards null to the overload that takes one argument.
            return getSAPublicKey(null);

        }

        /// <summary>Returns the file the SA of the SA you are using is written to. </summary>
        /// <remarks>It must be called after Set All encrypted ENCs</remarks>
        /// <returns>Return the SA of the SA you are using</returns>
        public String getSAPublicKeyFile()
        {
            return getSAPublicKeyFile(null);

        }

        /// <summary>
        /// Gets an error string for a particular error code.
        /// </summary>
        /// <remarks>
        /// Gets a detailed error string based on a variety of query parameters.
        /// </remarks>
        /// <term> Remarks</term>
        /// This method is called to obtain a detailed string for a particular error code that was returned by GetErrorCodes.
        /// <param name="errorCode">The error code to get detailed information about.</param>
        /// <returns>The error string for the particular error.</returns>
        static public String getErrorString(int errorCode)
        {
            // Static call, so no native object is needed. The second argument is null.
            return getErrorString(errorCode, null);

        }


    } // public class S63DataSet 


} // namespace SolviZa 
