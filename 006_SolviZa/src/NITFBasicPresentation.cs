/*
 * Binds a native NITF presentation to an NITFSource and turns a failed native bind into an
 * NITFException with the file-open code. The exception type carries an error enum that callers
 * read after catching it.
 */
using System;

namespace SolviZa
{
    public class NITFBasicPresentation : BasicPresentation
    {
        public NITFBasicPresentation()
        {
            // If native creation throws, the partly built object is disposed and the same
            // exception is then rethrown to the caller.
            try
            {
                createNativeObject();
            }
            catch
            {
                this.Dispose(true);
                throw;
            }
        }

        private NITFSource _source;
        public NITFSource Source
        {
            set
            {
                unsafe
                {
                    InterMAPhics.NITFSource* nSource = value.getNativeObject();
                    // The wrapper is stored before the native call, so the getter returns it even
                    // when SetSource reports failure and the exception below is thrown. A null
                    // value throws at getNativeObject before anything is stored.
                    _source = value;
                    bool retval = NativeMethods.cli_NITFBasicPresentation_SetSource(getNativeObject(), nSource);

                    if (retval == false)
                    {
                        NITFException noo = new NITFException();
                        noo.ErrorValue = NITFException.Error.eNITFErrorTypeFileOpen;
                        throw noo;
                    }
                }
                GC.KeepAlive(this);
            }
            get
            {
                return _source;
            }
        }

        unsafe protected InterMAPhics.NITFBasicPresentation* getNativeObject()
        {
            return (InterMAPhics.NITFBasicPresentation*)base.getNativeObject();
        }
    }

    public class NITFException : Exception
    {
        public enum Error
        {
            eNITFErrorTypeUnk,
            eNITFErrorTypeFileOpen,
            eNITFErrorTypeFileRead,
            eNITFErrorTypeFileFormat,
            eNITFErrorTypeFileVersion,
            eNITFErrorTypeFieldValidate,
            eNITFErrorTypeFieldProcess,
            eNITFErrorTypeUnkImage
        };

        private Error _errorValue;
        public Error ErrorValue
        {
            get { return _errorValue; }
            set { _errorValue = value; }
        }

        /// <summary>
        /// Leaves ErrorValue at its default, eNITFErrorTypeUnk, the enum's first member, until a
        /// caller sets it.
        /// </summary>
        public NITFException()
        {
        }
    }

}
