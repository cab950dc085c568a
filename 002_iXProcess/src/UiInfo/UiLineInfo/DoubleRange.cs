/*
 * Immutable pair of double bounds, built only through two factory methods: one takes explicit min
 * and max, the other takes a min plus a width. Width is computed on each read as Max minus Min.
 */
namespace iXProcess.UiInfo.UiLineInfo
{
    public readonly struct DoubleRange
    {
        public double Min { get; }
        public double Max { get; }
        public double Width { get => Max - Min; }


        private DoubleRange(double min, double max)
        {
            var minValue = min;
            var maxValue = max;
            Min = minValue;
            Max = maxValue;

        }

        public static DoubleRange FromMinAndMax(double min, double max)
        {
            return new DoubleRange(min, max);
        }

        /// <summary>
        /// No ordering check is made, so min 5 with width -2 yields the range [5, 3].
        /// </summary>
        public static DoubleRange FromMinAndWidth(double min, double width)
        {
            return new DoubleRange(min, min + width);
        }

        public override string ToString()
        {
            return $"[{Min}, {Max}]";
        }

    }
}
