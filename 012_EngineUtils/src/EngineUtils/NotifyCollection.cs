/*
 * An ObservableCollection that also serves as an INotifyCollection.
 */
using System.Collections.ObjectModel;

namespace EngineUtils
{
    public class NotifyCollection<T> : ObservableCollection<T>, INotifyCollection<T>
    {
    }
}
