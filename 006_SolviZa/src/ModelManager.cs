/*
 * Base for model collections that tell listeners when a model is added or removed, when the
 * collection is updated and when it is destroyed. Subclasses supply clear, NumberOfObjects and
 * isEmpty, and report changes either through the notify methods, which pass this as sender and
 * build the event object, or through the protected raise methods, where the caller supplies both.
 * Listeners subscribe or unsubscribe all four handlers at once.
 */
using System;

namespace SolviZa
{
    public abstract class ModelManager
    { 
        //events
        public event AddModelEventHandler ProcessAddModelEvent;
        //our internal method to actually raise the event.
        protected void raise_ProcessAddModelEvent(System.Object value0, SolviZa.AddModelEvent value1)
        {
            if (ProcessAddModelEvent != null)
               ProcessAddModelEvent(value0, value1);
        }
        public event RemoveModelEventHandler ProcessRemoveModelEvent;
        //our internal method to actually raise the event.
        protected void raise_ProcessRemoveModelEvent(System.Object value0, SolviZa.RemoveModelEvent value1)
        {
            if (ProcessRemoveModelEvent != null)
               ProcessRemoveModelEvent(value0, value1);
        }
        public event UpdateModelManagerEventHandler ProcessUpdateModelManagerEvent;
        //our internal method to actually raise the event.
        protected void raise_ProcessUpdateModelManagerEvent(System.Object value0, SolviZa.UpdateModelManagerEvent value1)
        {
            if (ProcessUpdateModelManagerEvent != null)
               ProcessUpdateModelManagerEvent(value0, value1);
        }
        public event DestroyModelManagerHandler ProcessDestroyModelManagerEvent;
        //our internal method to actually raise the event.
        protected void raise_ProcessDestroyModelManagerEvent(System.Object value0, SolviZa.DestroyModelManagerEvent value1)
        {
            if (ProcessDestroyModelManagerEvent != null)
               ProcessDestroyModelManagerEvent(value0, value1);
        }
        
    
        /// <summary>
        /// Each handler is appended to its event, so registering the same handler twice makes it
        /// run twice per event; a null handler adds nothing.
        /// </summary>
        public void addModelManagerListener(IModelManagerListener listener, AddModelEventHandler addEvent, RemoveModelEventHandler removeEvent, UpdateModelManagerEventHandler updateEvent, DestroyModelManagerHandler destructionEvent)
        {
            ProcessAddModelEvent += addEvent;
            ProcessRemoveModelEvent += removeEvent;
            ProcessUpdateModelManagerEvent += updateEvent;
            ProcessDestroyModelManagerEvent += destructionEvent;
        }
        /// <summary>
        /// Each -= removes the last matching registration of that handler; a handler that was never
        /// added is ignored.
        /// </summary>
        public void removeModelManagerListener(IModelManagerListener listener, AddModelEventHandler addEvent, RemoveModelEventHandler removeEvent, UpdateModelManagerEventHandler updateEvent, DestroyModelManagerHandler destructionEvent)
        {
            ProcessAddModelEvent -= addEvent;
            ProcessRemoveModelEvent -= removeEvent;
            ProcessUpdateModelManagerEvent -= updateEvent;
            ProcessDestroyModelManagerEvent -= destructionEvent;
        }
        public void notifyAdd(Model modelObject)
        {
            // ?.Invoke reads the event field once, so a handler removed between the null check and
            // the call cannot cause a NullReferenceException.
            ProcessAddModelEvent?.Invoke(this, new AddModelEvent(modelObject));
        }
        public void notifyRemove(Model modelObject)
        {
            ProcessRemoveModelEvent?.Invoke(this, new RemoveModelEvent(modelObject));
        }
        public void notifyUpdate()
        {
            ProcessUpdateModelManagerEvent?.Invoke(this, new UpdateModelManagerEvent());
        }
        public void notifyDestruction()
        {
            ProcessDestroyModelManagerEvent?.Invoke(this, new DestroyModelManagerEvent());
        }
    
        /// <summary>
        /// All four handler types share the (sender, event) shape used by the raise and notify
        /// methods.
        /// </summary>
        public delegate void AddModelEventHandler(object sender, AddModelEvent fe);
        public delegate void DestroyModelManagerHandler(object sender, DestroyModelManagerEvent fe);
        public delegate void RemoveModelEventHandler(object sender, RemoveModelEvent fe);
        public delegate void UpdateModelManagerEventHandler(object sender, UpdateModelManagerEvent fe);
    
        public abstract void clear();
        public abstract int NumberOfObjects { get; }
        public abstract bool isEmpty();
    }

}
