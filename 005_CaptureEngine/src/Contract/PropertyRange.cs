/*
 * Holds an immutable minimum and maximum for a property, plus a flag telling callers whether those
 * bounds apply.
 */
namespace CaptureEngine.Contract
{
    public readonly struct PropertyRange<T>
    {
        public PropertyRange(bool isValid, T minValue, T maxValue)
        {
            (IsValid, MinValue, MaxValue) = (isValid, minValue, maxValue);
        }

        public bool IsValid { get; }
        public T MinValue { get; }
        public T MaxValue { get; }
    }
}
