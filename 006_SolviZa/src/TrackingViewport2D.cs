/*
 * Extends a 2D viewport with managed notifications for geographic context changes. A native change
 * code arrives at HandleNotifyEvent and goes to the overridable onGeographicContextNotify. That
 * method picks one of four event types (range, center, orientation, projection) and fires it
 * through its raise helper. Listeners can subscribe to each event directly, or register an
 * IGeographicContextListener2D whose four methods are attached or detached together. Each event
 * argument carries the viewport that raised it.
 */
using InterMAPhics;
using System;

namespace SolviZa
{
    public partial class TrackingViewport2D : Viewport2D
    {
        /// <summary>
        /// Each handler type pairs the sender with its own event class, so subscribers receive a
        /// typed argument.
        /// </summary>
        public delegate void ChangeCenterEventHandler(object sender, ChangeCenterEvent fe);
        public delegate void ChangeOrientationEventHandler(object sender, ChangeOrientationEvent fe);
        public delegate void ChangeProjectionEventHandler(object sender, ChangeProjectionEvent fe);
        public delegate void ChangeRangeEventHandler(object sender, ChangeRangeEvent fe);
        /// <summary>
        /// Pointer to a native event forwarder held by the viewport.
        /// </summary>
        internal unsafe NativeEventForwarder* eventForwarderClass;

        public event ChangeRangeEventHandler ProcessRangeEvent;
        [global::System.Runtime.CompilerServices.SpecialName]
        protected void raise_ProcessRangeEvent(object value0, ChangeRangeEvent value1)
        {
            // An event with no subscribers is null, so this check turns raising it into a no-op;
            // the other three raise helpers work the same way.
            if (ProcessRangeEvent != null)
                ProcessRangeEvent(value0, value1);
        }

        public event ChangeCenterEventHandler ProcessCenterEvent;
        [global::System.Runtime.CompilerServices.SpecialName]
        protected void raise_ProcessCenterEvent(object value0, ChangeCenterEvent value1)
        {
            if (ProcessCenterEvent != null)
                ProcessCenterEvent(value0, value1);
        }

        public event ChangeOrientationEventHandler ProcessOrientationEvent;
        [global::System.Runtime.CompilerServices.SpecialName]
        protected void raise_ProcessOrientationEvent(object value0, ChangeOrientationEvent value1)
        {
            if (ProcessOrientationEvent != null)
                ProcessOrientationEvent(value0, value1);
        }

        public event ChangeProjectionEventHandler ProcessProjectionEvent;
        [global::System.Runtime.CompilerServices.SpecialName]
        protected void raise_ProcessProjectionEvent(object value0, ChangeProjectionEvent value1)
        {
            if (ProcessProjectionEvent != null)
                ProcessProjectionEvent(value0, value1);
        }

        /// <summary>
        /// This constructor should never get called (it exists to support the subclassing in C#).
        /// </summary>
        /// <param name="renderer"></param>
        public TrackingViewport2D(Renderer renderer)
        : base(renderer)
        {
            // Stays false if native creation throws, so the finally block disposes the base
            // viewport before the exception propagates.
            bool __delegateCreation__ = false;
            try
            {
                createNativeObject(renderer);
                __delegateCreation__ = true;
            }
            finally
            {
                if (!__delegateCreation__)
                {
                    base.Dispose(true);
                }
            }
        }
        /// <summary>
        /// This constructor should never get called (it exists to support the subclassing in C#).
        /// </summary>
        /// <param name="systemWindow"></param>
        public TrackingViewport2D(IntPtr systemWindow)
            : base(systemWindow)
        {
            // Same cleanup guard as the renderer constructor, for a viewport built on a system
            // window handle.
            bool __delegateCreation__ = false;
            try
            {
                createNativeObject(systemWindow);
                __delegateCreation__ = true;
            }
            finally
            {
                if (!__delegateCreation__)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Each call adds another set of handlers, so registering the same listener twice delivers
        /// every event to it twice.
        /// </summary>
        public void addGeographicContextListener(IGeographicContextListener2D listener)
        {
            ProcessRangeEvent += listener.onRange;
            ProcessCenterEvent += listener.onCenter;
            ProcessProjectionEvent += listener.onProjection;
            ProcessOrientationEvent += listener.onOrientation;
        }

        /// <summary>
        /// Removes one registration of each handler; removing a listener that was never added
        /// leaves the events unchanged.
        /// </summary>
        public void removeGeographicContextListener(IGeographicContextListener2D listener)
        {
            ProcessRangeEvent -= listener.onRange;
            ProcessCenterEvent -= listener.onCenter;
            ProcessProjectionEvent -= listener.onProjection;
            ProcessOrientationEvent -= listener.onOrientation;
        }

        public virtual void onGeographicContextNotify(int nativeChangeType)
        {
            // Codes are single bits: 1 for range, 2 for center, 4 for orientation, 8 for
            // projection. Code 1 shares its branch with default, so any unlisted value raises only
            // a range event; for example, 3 (range and center together) raises just one range
            // event.
            switch (nativeChangeType)
            {
                case 1:
                default:
                    {
                        ChangeRangeEvent fe = new ChangeRangeEvent(this);
                        raise_ProcessRangeEvent(this, fe);
                    }
                    break;
                case 2:
                    {
                        ChangeCenterEvent fe = new ChangeCenterEvent(this);
                        raise_ProcessCenterEvent(this, fe);
                    }
                    break;
                case 4:
                    {
                        ChangeOrientationEvent fe = new ChangeOrientationEvent(this);
                        raise_ProcessOrientationEvent(this, fe);
                    }
                    break;
                case 8:
                    {
                        ChangeProjectionEvent fe = new ChangeProjectionEvent(this);
                        raise_ProcessProjectionEvent(this, fe);
                    }
                    break;
            }
        }

        /// <summary>
        /// This initializes the native code part of the class.
        /// </summary>
        protected virtual void createNativeObject() { }

		/// <summary>
		/// Reinterprets the base native pointer as the tracking viewport type without a runtime
		/// check.
		/// </summary>
		protected unsafe new InterMAPhics.TrackingViewport2D* getNativeObject()
        {
            return (InterMAPhics.TrackingViewport2D*)base.getNativeObject();
        }

        /// <summary>
        /// Native-to-managed entry point; routing through the virtual method lets subclasses
        /// replace the dispatch.
        /// </summary>
        internal void HandleNotifyEvent(int nativeChangeType)
        {
            onGeographicContextNotify(nativeChangeType);
        }
    }
    /// <summary>
    /// Base event data for all four 2D change events; it only records which viewport changed.
    /// </summary>
    public class GeographicContextEvent2D : EventArgs
    {
        TrackingViewport2D _viewport;

        public GeographicContextEvent2D(TrackingViewport2D viewport)
        {
            _viewport = viewport;
        }

        public TrackingViewport2D viewport { get { return _viewport; } }
    }
    public class ChangeRangeEvent : GeographicContextEvent2D
    {
        public ChangeRangeEvent(TrackingViewport2D viewport) : base(viewport) { }
    }
    public class ChangeCenterEvent : GeographicContextEvent2D
    {
        public ChangeCenterEvent(TrackingViewport2D viewport) : base(viewport) { }
    }
    public class ChangeOrientationEvent : GeographicContextEvent2D
    {
        public ChangeOrientationEvent(TrackingViewport2D viewport) : base(viewport) { }
    }
    public class ChangeProjectionEvent : GeographicContextEvent2D
    {
        public ChangeProjectionEvent(TrackingViewport2D viewport) : base(viewport) { }
    }
    /// <summary>
    /// A class with empty virtual handlers rather than an interface, so a listener overrides only
    /// the changes it needs and ignores the rest.
    /// </summary>
    public class IGeographicContextListener2D
    {
        virtual public void onRange(object viewport, ChangeRangeEvent e) { }
        virtual public void onCenter(object viewport, ChangeCenterEvent e) { }
        virtual public void onOrientation(object viewport, ChangeOrientationEvent e) { }
        virtual public void onProjection(object viewport, ChangeProjectionEvent e) { }
    }
}
