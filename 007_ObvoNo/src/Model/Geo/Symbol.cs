using global::System.Diagnostics.CodeAnalysis;


namespace ObvoNo.Model.Geo
{
    /// <summary>
    /// Symbol with common characters used in C# code.
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1401:Fields should be private", Justification = "Users will be using this like symbol.Degree")]
    public static class Symbol
    {
        /// <summary>
        /// The degree sign.
        /// </summary>
        public const char Degree = '\xB0';
    }
}
