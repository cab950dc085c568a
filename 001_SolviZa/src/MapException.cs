using System;

namespace SolviZa
{
    /// <summary>
    ///     Exception specific to Map and MapSet functions.
    /// </summary>
    public class MapException : Exception
    {
        #region Enumeration

        /// <summary>
        ///		The type of error that occurred in the map or map set.
        /// </summary>
        /// <remarks>
        ///     <para><see cref="NoError"/>indicates nothing has gone wrong.</para>
        ///     
        ///     <para><see cref="FileLoadFailed"/>indicates there was a problem loading a file used by a Map or MapSet, effecting the visibility of that map in the display.</para>
        /// </remarks>
        public enum ErrorType
        {
            /// <summary>
            /// NoError is the first member, so it is the value a new exception holds until
            /// ErrorValue is set.
            /// </summary>
            NoError,
            FileLoadFailed
        };

        #endregion Enumeration

        /// <summary>
        /// No constructor sets this field, so callers assign ErrorValue after creating the
        /// exception.
        /// </summary>
        private ErrorType errorTypeValue;

        #region Public Methods

        /// <summary>
        ///     Gets and sets the error code.
        /// </summary>
        /// <remarks>
        ///		This value describes the source of the error, and gives the user
        ///     information about why something has gone wrong.
        /// </remarks>
        public ErrorType ErrorValue
        {
            get { return errorTypeValue; }
            set { errorTypeValue = value; }
        }

        #endregion Public Methods
    }
}
