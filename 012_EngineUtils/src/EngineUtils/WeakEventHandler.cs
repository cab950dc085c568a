/*
 * Subscribes a handler to PropertyChanged or CollectionChanged while the subscriber is held only
 * through a weak reference inside the event delegate. Both public methods pass SetupObserver a
 * converter from a generic EventHandler to the event's own delegate type, plus lambdas that add
 * and remove that delegate. SetupObserver wraps the subscriber's handler in a closure. On each
 * raised event, the closure forwards the call while the subscriber is still alive. Otherwise it
 * unsubscribes itself.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EngineUtils
{
    public static class WeakEventHandler
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void PropertyChanged<TPublisher, TSubscriber>(TPublisher publisher, TSubscriber subscriber,
                                                                    Action
                                                                        <TPublisher, TSubscriber,
                                                                        PropertyChangedEventArgs> subscriberHandler)
            where TPublisher : INotifyPropertyChanged
            where TSubscriber : class
        {
            // h.Invoke is wrapped in a PropertyChangedEventHandler because the event accepts only
            // that delegate type, not EventHandler<PropertyChangedEventArgs>.
            SetupObserver(publisher, subscriber, subscriberHandler,
			              (EventHandler
                              <PropertyChangedEventArgs> h) => new PropertyChangedEventHandler(h.Invoke),
                          (p, h) => p.PropertyChanged += h,
                          (p, h) => p.PropertyChanged -= h);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CollectionChanged<TPublisher, TSubscriber>(TPublisher collection, TSubscriber subscriber,
                                                                      Action
                                                                          <TPublisher, TSubscriber,
                                                                          NotifyCollectionChangedEventArgs>
                                                                          subscriberHandler)
            where TPublisher : class, INotifyCollectionChanged
            where TSubscriber : class
        {
            // Same wiring as PropertyChanged, with the collection itself as publisher; here
            // TPublisher must also be a reference type.
            SetupObserver(collection, subscriber, subscriberHandler, 
						(EventHandler
                              <NotifyCollectionChangedEventArgs> h) => new NotifyCollectionChangedEventHandler(h.Invoke),
                          (p, h) => p.CollectionChanged += h,
                          (p, h) => p.CollectionChanged -= h);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SetupObserver<TPublisher, TSubscriber, TEventArgs, TEventHandler>(TPublisher publisher, TSubscriber subscriber, 
								Action
																	<TPublisher, TSubscriber, TEventArgs> subscriberHandler,
                                                                Func<EventHandler<TEventArgs>, TEventHandler> createHandler,
                                                                Action<TPublisher, TEventHandler> addHandlerAction,
                                                                Action<TPublisher, TEventHandler> removeHandlerAction)
            where TSubscriber : class
        {
            // A null publisher or subscriber subscribes nothing and raises no error.
            if (publisher == null || subscriber == null)
            {
                return;
            }

			var subscriberWeakRef = new WeakReference<TSubscriber>(subscriber);
            // Declared before assignment so the closure captures this variable and can later
            // remove exactly the delegate that was added.
            var handler = default(TEventHandler);

            handler = createHandler(new EventHandler
                                        <TEventArgs>((sender, e) => {
                                                         // The closure does not use the captured publisher;
                                                         // the sender is cast instead, and a sender that is
                                                         // not a TPublisher makes this cast throw.
                                                         var p = (TPublisher) sender;
                                                         if (subscriberWeakRef.TryGetTarget(out var s))
                                                         {
                                                             subscriberHandler(p, s, e);
                                                         }
                                                         else
                                                         {
                                                             // The subscriber was collected, so the closure
                                                             // detaches the captured handler and the publisher
                                                             // stops holding it; this happens only when the next
                                                             // event is raised.
                                                             removeHandlerAction(p, handler);
                                                             handler = default;
                                                         }
                                                     }));
            addHandlerAction(publisher, handler);
        }
    }
}
