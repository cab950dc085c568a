/*
 * Extends a 3D viewport with managed notifications for geographic context changes.
 * HandleNotifyEvent passes a native change code to onGeographicContextNotify. That method maps the
 * code to one of four events (Z range, position, orientation, field of view) and raises it with
 * the viewport as the argument data. There is no listener helper here, so callers subscribe to the
 * events directly.
 */
using InterMAPhics;
using System;

namespace SolviZa
{
    public partial class TrackingViewport3D : Viewport3D
    {
        /// <summary>
        /// Each handler type pairs the sender with its own 3D event class, so subscribers receive a
        /// typed argument.
        /// </summary>
        public delegate void ChangeFieldOfViewEventHandler(object sender, ChangeFieldOfViewEvent fe);
        public delegate void ChangeOrientation3DEventHandler(object sender, ChangeOrientation3DEvent fe);
        public delegate void ChangePositionEventHandler(object sender, ChangePositionEvent fe);
        public delegate void ChangeZRangeEventHandler(object sender, ChangeZRangeEvent fe);
        /// <summary>
        /// Pointer to a native 3D event forwarder held by the viewport.
        /// </summary>
        internal unsafe NativeEventForwarder3D* eventForwarderClass;

        public event ChangeZRangeEventHandler ProcessZRangeEvent;
        [global::System.Runtime.CompilerServices.SpecialName]
        protected void raise_ProcessZRangeEvent(object value0, ChangeZRangeEvent value1)
        {
            // An event with no subscribers is null, so this check turns raising it into a no-op;
            // the other three raise helpers work the same way.
            if (ProcessZRangeEvent != null)
                ProcessZRangeEvent(value0, value1);
        }

        public event ChangePositionEventHandler ProcessPositionEvent;
        [global::System.Runtime.CompilerServices.SpecialName]
        protected void raise_ProcessPositionEvent(object value0, ChangePositionEvent value1)
        {
            if (ProcessPositionEvent != null)
                ProcessPositionEvent(value0, value1);
        }

        public event ChangeOrientation3DEventHandler ProcessOrientation3DEvent;
        [global::System.Runtime.CompilerServices.SpecialName]
        protected void raise_ProcessOrientation3DEvent(object value0, ChangeOrientation3DEvent value1)
        {
            if (ProcessOrientation3DEvent != null)
                ProcessOrientation3DEvent(value0, value1);
        }

        public event ChangeFieldOfViewEventHandler ProcessFieldOfViewEvent;
        [global::System.Runtime.CompilerServices.SpecialName]
        protected void raise_ProcessFieldOfViewEvent(object value0, ChangeFieldOfViewEvent value1)
        {
            if (ProcessFieldOfViewEvent != null)
                ProcessFieldOfViewEvent(value0, value1);
        }

        /// <summary>
        /// This constructor should never get called (it exists to support the subclassing in C#).
        /// </summary>
        /// <param name="renderer"></param>
        public TrackingViewport3D(Renderer renderer)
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
        public TrackingViewport3D(IntPtr systemWindow)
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
        /// Not virtual, so a subclass cannot override this dispatch. Codes 1, 2 and 4 select Z
        /// range, position and orientation. Every other value, including 8 and combined codes such
        /// as 3, raises a single field of view event.
        /// </summary>
        public void onGeographicContextNotify(int nativeChangeType)
        {
            switch (nativeChangeType)
            {
                case 1:
                    {
                        ChangeZRangeEvent fe = new ChangeZRangeEvent(this);
                        raise_ProcessZRangeEvent(this, fe);
                    }
                    break;
                case 2:
                    {
                        ChangePositionEvent fe = new ChangePositionEvent(this);
                        raise_ProcessPositionEvent(this, fe);
                    }
                    break;
                case 4:
                    {
                        ChangeOrientation3DEvent fe = new ChangeOrientation3DEvent(this);
                        raise_ProcessOrientation3DEvent(this, fe);
                    }
                    break;
                default:
                    {
                        ChangeFieldOfViewEvent fe = new ChangeFieldOfViewEvent(this);
                        raise_ProcessFieldOfViewEvent(this, fe);
                    }
                    break;
            }
        }


        /// <summary> 
        /// This initializes the native code part of the class.
        /// </summary>
        protected virtual void createNativeObject() { }

        /// <summary>
        /// Reinterprets the base native pointer as the 3D tracking viewport type without a runtime
        /// check.
        /// </summary>
        protected unsafe new InterMAPhics.TrackingViewport3D* getNativeObject()
        {
            return (InterMAPhics.TrackingViewport3D*)base.getNativeObject();
        }

        /// <summary>
        /// Native-to-managed entry point that hands the raw change code to the dispatcher
        /// unchanged.
        /// </summary>
        internal void HandleNotifyEvent(int nativeChangeType)
        {
            onGeographicContextNotify(nativeChangeType);
        }
    }
    /// <summary>
    /// Base event data for all four 3D change events; it only records which viewport changed.
    /// </summary>
    public class GeographicContextEvent3D : EventArgs
    {
        TrackingViewport3D _viewport;

        public GeographicContextEvent3D(TrackingViewport3D viewport)
        {
            _viewport = viewport;
        }

        public TrackingViewport3D viewport { get { return _viewport; } }
    }
    public class ChangeFieldOfViewEvent : GeographicContextEvent3D
    {
        public ChangeFieldOfViewEvent(TrackingViewport3D viewport) : base(viewport) { }
    }
    public class ChangePositionEvent : GeographicContextEvent3D
    {
        public ChangePositionEvent(TrackingViewport3D viewport) : base(viewport) { }
    }
    public class ChangeOrientation3DEvent : GeographicContextEvent3D
    {
        public ChangeOrientation3DEvent(TrackingViewport3D viewport) : base(viewport) { }
    }
    public class ChangeZRangeEvent : GeographicContextEvent3D
    {
        public ChangeZRangeEvent(TrackingViewport3D viewport) : base(viewport) { }
    }

}
