namespace P1WindowsFoundation.FileNameBuilder.Segments
{
    /// <summary>
    /// This class stores values applicable both to CounterFreeTextSegment and CounterSegment
    /// </summary>    
    public static class CounterConstants
    {
        /// <summary>
        /// The counter is zero-padded to this width (format D6), so 1 appears as 000001.
        /// </summary>
        public const int CounterLength = 6;
        public const int CounterStartValue = 1;
        public static readonly string CounterStringFormat = "D" + CounterLength;
        public const string ValidationRegexpString = "^[0-9]+$";
        public const int ToolTipDuration = 15000;
    }  
}
