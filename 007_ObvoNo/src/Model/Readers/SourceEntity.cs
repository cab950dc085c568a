namespace ObvoNo.Model.Readers
{
    /// <summary>
    /// Originating data source of the GeoPoint field.
    /// </summary>
    public enum SourceEntity
    {
        None = 0, // Unset
        Unknown = 1, // Unknown
        P1ImageLog = 2, // Image Log file
        IgiEoLog = 3, // EO Log file
        ImageMeta = 4, // Image Meta file
        Calculated = 5,

        // IF you add something, make sure there is a case in SetDataUpdatedSource.
    }
}
