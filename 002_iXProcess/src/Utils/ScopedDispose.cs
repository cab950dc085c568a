/*
 * Collects disposable objects and disposes them together, in the order they were added, when the
 * container itself is disposed; a second Dispose does nothing.
 */
using System;
using System.Collections.Generic;

namespace iXProcess.Utils
{
    public class ScopedDispose : IDisposable
    {
        private bool disposedValue;
        private IList<IDisposable> toBeDisposed = new List<IDisposable>();

        public void Add(IDisposable disposableObject)
        {
            // An object already in the list, by equality, is not added again, so this container
            // does not dispose it twice.
            if (toBeDisposed.Contains(disposableObject))
            {
                return;
            }

            toBeDisposed.Add(disposableObject);
        }

        public void Remove(IDisposable disposableObject)
        {
            toBeDisposed.Remove(disposableObject);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    foreach (var disp in toBeDisposed)
                    {
                        // Null entries, which Add accepts, are skipped.
                        disp?.Dispose();
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
