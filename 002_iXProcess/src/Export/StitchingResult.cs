using P1.ImageSdk;

namespace iXProcess.Export
{
    /// <summary>
    /// Outcome of one stitching run; only one of Image or Calibration is filled depending on the
    /// method, so check which is set before use.
    /// </summary>
    public class StitchingResult
    {
        //depending on method either used;
        // bitmap used for pyramid mode
        public IBitmapImage Image { get; set; }

        public StitcherResult Result { get; set; }

        //depending on method either used;
        //byte[] used for raw case
        public byte[] Calibration { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Plain settable flags, not derived from Result; whoever fills the object keeps them
        /// consistent.
        /// </summary>
        public bool HasError { get; set; }

        public bool HasWarning { get; set; }

        public string GetMessageFromResult { get;set; }

    }
}
