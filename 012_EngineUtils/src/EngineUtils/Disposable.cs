using System;

namespace EngineUtils
{
    /// <summary>
    /// Base for all disposable resourcer that clarifies the proper
    /// subclassing procedure for Dispose pattern:
    /// http://msdn.microsoft.com/en-us/library/b1yfkh5e.aspx
    /// </summary>
    public abstract class Disposable : IDisposable
    {
        /// <summary>
        /// Whether Dispose is already called
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Method that releases managed resources. 
        /// It is called only when Dispose() is called explicitly.
        /// It is never called from the destructor (finalizer).
        /// </summary>
        protected abstract void DisposeManagedResources();

        /// <summary>
        /// Method that relases unmanaged resources.
        /// It's called either when Dispose() is called, 
        /// so after DisposeManagedResources, or from destructor.
        /// </summary>
        protected abstract void DisposeUnmanagedResources();

        /// <summary>
        /// Dispose is just a wrapper around Dispose(bool)
        /// </summary>
        public void Dispose()
        {
            try
            {
                // The finally suppresses finalization even when cleanup throws, so a failed
                // Dispose is not retried by the finalizer.
                Dispose(true);
            }
            finally
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Dispose(bool)
        /// This method ensures, it is safe to free managed/unmanaged resources
        /// and execudes only once.
        /// This method may be called by the destructor with the bool flag the false.
        /// In that case we must not clean the managed resources 
        /// </summary>
        /// <param name="disposing">bool true means the method was called by 
        /// Dispose(), otherwise by the destructor</param>
        void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            // From the finalizer, other managed objects may already be finalized, so only
            // unmanaged cleanup runs.
            if (disposing)
            {
                DisposeManagedResources();
            }

            DisposeUnmanagedResources();

            // Set only after both steps return; if one throws, a later Dispose call runs both
            // again.
            _disposed = true;
        }

        /// <summary>
        /// Destructor (finalizer) is generally not called
        /// if the user calls Dispose. But it could be problematic
        /// and unexpected to force the user to call Dispose.
        /// So, we implement the destructor, which servs as
        /// the insurance, not as the primary option.
        /// </summary>
        ~Disposable()
        {
            // Runs only for instances on which Dispose was never called.
            Dispose(false);
        }
    }
}
