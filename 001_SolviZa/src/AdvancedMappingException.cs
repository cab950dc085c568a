using System;

namespace SolviZa
{
	/// <summary>
    /// AdvancedMappingException contains error information for MapSets.
    /// </summary>
    public class AdvancedMappingException : System.Exception
    {
 		#region Data
        /// <summary>
        /// Backing field for ErrorValue. It holds the enum's zero value until it is set.
        /// </summary>
        public AdvancedMappingReturnCode _errorValue;
        #endregion
        #region Member Methods
        #region Public Methods

        /// <summary>
        ///Gets and sets the error code.
        /// </summary>
        /// <remarks>
		///If ErrorValue is not equal to NoError then an error has occurred.
        /// </remarks>
        ///
        public AdvancedMappingReturnCode ErrorValue
        {
            get { return _errorValue; }
            set { _errorValue = value; }
		}
        #endregion // Public Methods
        #endregion // Member Methods
    }
}
