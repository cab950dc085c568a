namespace SolviZa
{
    /// <summary>
    /// Class DisplayPriority is a helper class to define how priority strings are written
    /// </summary>
    public struct DisplayPriority
    {
        /// <summary>
        /// A default-constructed value has both offset and level set to 0.
        /// </summary>
        private int offset;
        private int level;

        /// <summary>
		/// Initializes a new instance of the DisplayPriority structure with the specified offset and level.
        /// </summary>
		/// <param name="offset">Displacement applied to the entire string.</param>
		/// <param name="level">Priority level.</param>
        public DisplayPriority(int offset, int level)
        {
            // Both values are stored as given, unchecked. Negative values are allowed.
            this.offset = offset;
            this.level = level;
        }

        /// <summary>
		/// Gets and sets the displacement applied to the entire string.
        /// </summary>
        public int Offset
        {
            get { return this.offset; }
            set { this.offset = value; }
        }

        /// <summary>
        /// Gets or sets the priority level.
        /// </summary>
        public int Level
        {
            get { return this.level; }
            set { this.level = value; }
        }
    }
}
