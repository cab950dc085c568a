/*
 * Turns a read-only observable collection's change notifications into DataEventNoCopy events that
 * carry the added, removed and current items. A new subscriber first receives a snapshot in which
 * all current items count as added. Each later change reaches every subscriber through the
 * CollectionChanged handler, which is detached on dispose.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace EngineUtils
{
    public sealed class CollectionChangedArgs<T>
    {
        /// <summary>
        /// Snapshot for a new subscriber: Removed is empty, and Added and Current share one copied
        /// list.
        /// </summary>
        public CollectionChangedArgs(IEnumerable<T> current)
        {
            var addedAll = current.ToList(); // Copy here because we don't know if this collection is mutable or not
            Added = addedAll;
            Removed = new List<T>();
            Current = addedAll;
        }

        public CollectionChangedArgs(IEnumerable<T> current, NotifyCollectionChangedEventArgs args)
        {
            // A null NewItems or OldItems becomes an empty list, and OfType drops any item that is
            // not of type T.
            Added = args.NewItems == null ? new List<T>() : args.NewItems.OfType<T>();
            Removed = args.OldItems == null ? new List<T>() : args.OldItems.OfType<T>();
            // Not copied, so Current shows the collection as it is when enumerated.
            Current = current;
        }

        public IEnumerable<T> Added { get; }
        public IEnumerable<T> Removed { get; }
        public IEnumerable<T> Current { get; }
    }

    public sealed class DataEventForCollection<T> : DataEventNoCopy<CollectionChangedArgs<T>>
    {
        private readonly IReadOnlyNotifyCollection<T> _collection;

        public DataEventForCollection(string name, IReadOnlyNotifyCollection<T> collection, TaskScheduler notifyContext)
            : base(name, notifyContext)
        {
            _collection = collection;
            _collection.CollectionChanged += OnCollectionChanged;
        }

        protected override void NotifyCurrent(int subscriptionKey)
        {
            NotifyOne(new CollectionChangedArgs<T>(_collection), subscriptionKey);
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var args = new CollectionChangedArgs<T>(_collection, e);
            NotifyAll(args);
        }

        protected override void DisposeManagedResources()
        {
            base.DisposeManagedResources();

            _collection.CollectionChanged -= OnCollectionChanged;
        }
    }
}
