/*
 * Conductor with one active item that also keeps a short navigation history. Activate appends the
 * item to the history and makes it active. GoBack drops the newest entry and reactivates the one
 * before it.
 */
using Caliburn.Micro;
using System.Collections.Generic;
using System.Threading;

namespace P1WindowsFoundation.Window
{
    public class ConductorEx<T> : Conductor<T>.Collection.OneActive where T : class
    {
        private LinkedList<T> _history = new LinkedList<T>();
        /// <summary>
        /// When an 11th item is activated, the oldest entry is dropped, so only the latest ten can
        /// be returned to.
        /// </summary>
        private int _maxSize = 10;

        public void Activate(T item)
        {
            _history.AddLast(item);
            while (_history.Count > _maxSize)
            {
                _history.RemoveFirst();
            }

            SetNew(item);
        }

        public void GoBack()
        {
            // Going back needs the current entry plus a previous one; with a single entry, nothing
            // happens.
            if (_history.Count >= 2)
            {
                _history.RemoveLast();
                SetNew(_history.Last.Value);
            }
        }

        private void SetNew(T item)
        {
            var deactivator = ActiveItem as IDeactivate;
            // None of these async calls is awaited. The old item's deactivation is started before
            // the new item is activated.
            deactivator?.DeactivateAsync(false, new CancellationToken());

            this.ActivateItemAsync(item);
            var activator = item as IActivate;
            activator?.ActivateAsync(new CancellationToken());
        }
    }
}
