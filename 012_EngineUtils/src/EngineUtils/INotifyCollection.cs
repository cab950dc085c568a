using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace EngineUtils
{
    /// <summary>
    /// A read-only list that reports its changes; covariant so a collection of a derived type can be
    /// handed out as a collection of its base.
    /// </summary>
    public interface IReadOnlyNotifyCollection<out T> : IReadOnlyList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
    }

    /// <summary>
    /// A list that reports its changes.
    /// </summary>
    public interface INotifyCollection<T> : IList<T>, IReadOnlyNotifyCollection<T>
    {
    }
}
