/*
 * Carries an image error category as an exception. A native image error becomes an ErrorType value
 * either through the KernelError setter or through ThrowImageError, which builds the exception,
 * sets ErrorValue and throws it.
 */
using InterMAPhics;
namespace SolviZa
{

    public class ImageException : System.Exception
    {
        /// <summary>
        /// Initializes new ImageException instance
        /// </summary>
        public ImageException()
            : base()
        {
        }
        public enum ErrorType : int
        {
            NoError =               0,
            InvalidParameter =      4,
            InvalidImageType =      8,
            FileNotFound =          0xA,
            UnsupportedBitDepth =   0x24,
            InvalidBitmapFile =     0x27,
            BitmapTooLarge =        0x28
        }
        /// <summary>
        /// Setter accepts integer value of error returned from native code.
        /// </summary>
        public int KernelError
        {
            set
            {
                // Only the values 4 and 8 change the error type. Setting 0 or any other value
                // leaves the current type as it was, so setting 5 on a new instance keeps NoError.
                switch (value)
                {
                    // No Error
                    case 0:
                        break;
                    // Invalid Parameter
                    case 4:
                        errorTypeValue = ErrorType.InvalidParameter;
                        break;
                    // Invalid Image Type
                    case 8:
                        errorTypeValue = ErrorType.InvalidImageType;
                        break;
                }
            }
        }

        /// <summary>
        /// Gets or sets the error type of this exception.
        /// </summary>
        public ErrorType ErrorValue
        {
            get
            {
                return this.errorTypeValue;
            }
            set
            {
                this.errorTypeValue = value;
            }
        }
 
        /// <summary>
        /// Starts at NoError, the enum's zero value, and stays there until one of the mappings sets
        /// it.
        /// </summary>
        private ErrorType errorTypeValue;

        /// <summary>
        /// Always throws. A native error outside the four handled cases is thrown with ErrorValue
        /// left at NoError.
        /// </summary>
        internal static void ThrowImageError(InterMAPhics.ImageStruct.Error nativeErrorVal)
        {
            ImageException _imageError = new ImageException();

            switch (nativeErrorVal)
            {
                // IMAGE_LOADFAIL is reported as FileNotFound.
                case InterMAPhics.ImageStruct.Error.IMAGE_LOADFAIL:
                    _imageError.ErrorValue = ErrorType.FileNotFound;
                    break;
                case InterMAPhics.ImageStruct.Error.IMAGE_UNSUPPORTED_BIT_DEPTH:
                    _imageError.ErrorValue = ErrorType.UnsupportedBitDepth;
                    break;
                case InterMAPhics.ImageStruct.Error.IMAGE_BITMAP_CORRUPT:
                    _imageError.ErrorValue = ErrorType.InvalidBitmapFile;
                    break;
                case InterMAPhics.ImageStruct.Error.IMAGE_BITMAP_TOO_LARGE:
                    _imageError.ErrorValue = ErrorType.BitmapTooLarge;
                    break;
            }
            // The caller never gets control back from this method in the normal way.
            throw _imageError;
        }
    }
}
