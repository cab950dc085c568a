/*
 * Wraps a disposable object with a count that starts at 1: Retain adds a holder, and Release drops
 * one and disposes the object when the count reaches 0. Example: one Retain followed by two
 * Release calls disposes it; later Release calls do nothing, while Retain and Get then throw.
 */
using System;

namespace iXProcess.Utils
{
    [Obsolete]
    public class ReferenceCountedDisposable<T> where T : IDisposable
    {
        readonly T disposable;

        long RefCount = 1;

        public ReferenceCountedDisposable(T disposableObject)
        {
            this.disposable = disposableObject;
        }

        public void Retain()
        {
            lock (this)
            {
                if (this.RefCount > 0)
                {
                    this.RefCount += 1;
                }
                else
                {
                    throw new InvalidOperationException("Cannot retain a released object");
                }
            }
        }

        public void Release()
        {
            lock (this)
            {
                if (this.RefCount <= 0)
                    return;

                this.RefCount -= 1;
                if (this.RefCount == 0)
                {
                    this.disposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Count and IsDisposed read the field without taking the lock.
        /// </summary>
        public long Count()
        {
            return this.RefCount;
        }

        public bool IsDisposed
        {
            get
            {
                return this.RefCount == 0;
            }
        }

        public T Get()
        {
            if (IsDisposed) throw new InvalidOperationException("You cannot Get() the " + this.disposable.GetType().Name + " object, since it is already disposed!");
            return disposable;
        }

        /// <summary>
        /// The explicit cast wraps the object in a new instance with its own count of 1.
        /// </summary>
        public static explicit operator ReferenceCountedDisposable<T>(T disposableObject)
        {
            return new ReferenceCountedDisposable<T>(disposableObject);
        }
    }
}
