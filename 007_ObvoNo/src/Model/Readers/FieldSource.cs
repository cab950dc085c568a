namespace ObvoNo.Model.Readers
{
    /// <summary>
    /// Originating data source of the GeoPoint field.
    /// </summary>
    public enum FieldSource
    {
        /// <summary>
        /// Bit flags for which entity supplied a field.
        /// </summary>
        None = 0, // Unset
        SourceEntity1 = 1 << 0, // Entity 1
        SourceEntity2 = 1 << 1, // Entity 2
    }
}
