/*
 * Defines the base observable model: callers subscribe update and destroy handlers, notifyUpdate
 * and notifyDestroy raise them with the model as sender, and every disposal path ends in cleanUp,
 * which raises the destroy event too. Subscribers pass both handlers together and unsubscribe
 * later with delegates for the same methods and target.
 */
using System;
using System.Runtime.InteropServices;

namespace SolviZa
{
    // ModelEvents

    public class ModelEvent : EventArgs
    {
    }
    
    // UpdateModelEvent

    public class UpdateModelEvent : ModelEvent
    {
    }
    // DestroyModelEvent

    public class DestroyModelEvent : ModelEvent
    {
    }

    public abstract class Model : IDisposable
    {
        //events
        public event  UpdateModelEventHandler ProcessUpdateModelEvent;
        //our internal method to actually raise the event.
        protected void raise_ProcessUpdateModelEvent(System.Object value0, SolviZa.UpdateModelEvent value1)
        {
            if (ProcessUpdateModelEvent != null)
               ProcessUpdateModelEvent(value0, value1);
        }
        public event  DestroyModelEventHandler ProcessDestroyModelEvent;
        //our internal method to actually raise the event.
        protected void raise_ProcessDestroyModelEvent(System.Object value0, SolviZa.DestroyModelEvent value1)
        {
            if (ProcessDestroyModelEvent != null)
               ProcessDestroyModelEvent(value0, value1);
        }
        
    
    
        public delegate void DestroyModelEventHandler(object sender, DestroyModelEvent fe);
        public delegate void UpdateModelEventHandler(object sender, UpdateModelEvent fe);
    
        ~Model()
        {
            Dispose(false);
        }
    
        public virtual void addModelListener(IModelListener listener, UpdateModelEventHandler updateEvent, DestroyModelEventHandler destructionEvent)
        {
            // The listener argument is unused; adding the same pair twice makes each handler run
            // twice per event.
            ProcessDestroyModelEvent += destructionEvent;
            ProcessUpdateModelEvent += updateEvent;
        }
        public virtual void removeModelListener(IModelListener listener, UpdateModelEventHandler updateEvent, DestroyModelEventHandler destructionEvent)
        {
            // Removal matches by method and target, so newly created delegates for the same
            // handlers still unsubscribe the earlier ones.
            ProcessDestroyModelEvent -= destructionEvent;
            ProcessUpdateModelEvent -= updateEvent;
        }
        public void notifyUpdate()
        {
            // A handler that unsubscribes during this call does not alter the running invocation,
            // because delegates are immutable.
            ProcessUpdateModelEvent?.Invoke(this, new UpdateModelEvent());
        }
        public void notifyDestroy()
        {
            ProcessDestroyModelEvent?.Invoke(this, new DestroyModelEvent());
        }
    
        protected virtual void cleanUp()
        {
            ProcessDestroyModelEvent?.Invoke(this, new DestroyModelEvent());
        }
    
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches run cleanUp, so destroy listeners are notified whether disposal comes
            // from Dispose or the finalizer.
            if (!disposing)
            {
                cleanUp();
    
                return;
            }
            cleanUp();
        }//End of dispose()
    
        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization stops the finalizer from running cleanUp a second time.
            GC.SuppressFinalize(this);
        }
    
    }

}
