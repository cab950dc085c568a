/*
 * Immutable pair of an enabled flag and a value, always replaced whole when either part changes.
 */
namespace DalveRix.DataObjects
{
    public readonly struct Available<T>
    {
        public Available(bool isEnabled, T data)
        {
            IsEnabled = isEnabled;
            Data = data;
        }

        public bool IsEnabled { get; }

        public T Data { get; }
    }
}
