/*
 * Wraps a native auto-positioned screen group so managed code can read its placement constraint,
 * turn auto-positioning on or off, and receive position notifications. Reads and writes go
 * straight to the native object through getNativeObject. Each one is followed by GC.KeepAlive so
 * the wrapper cannot be finalized while the native call runs. Position changes arrive through
 * HandleNotifyEvent, which builds a ScreenPoint and passes it to the overridable
 * onAutoPositionNotify; by default that stores the point as the group's Position.
 */
using System;
using System.Runtime.InteropServices;


namespace SolviZa
{
    public partial class AutoPositionedScreenGroup : ScreenGroup
    {
        /// <summary>
        /// Pointer to a native event forwarder held by this group.
        /// </summary>
        internal unsafe NativeAPEventForwarder* eventForwarderClass;
        public AutoPositionedScreenGroup()
        {
            // Stays false if createNativeObject throws, so the finally block disposes the base
            // object before the exception propagates.
            bool __delegateCreation__ = false;
            try
            {

                this.createNativeObject();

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
        /// Only the getter is overridden, and it returns the base value unchanged.
        /// </summary>
        override public ScreenPoint Position
        {
            get
            {
                return base.Position;
            }
        }

        public unsafe PositionConstraint GroupConstraint
        {
            get
            {
                // Picks the managed wrapper by the native constraint's type tag, and each branch
                // casts the native pointer to the matching native subtype.
                switch (this.getNativeObject()->GetConstraint()->GetConstraintType())
                {
                    case InterMAPhics.PositionConstraint.Type.Type_Sector:
                        {
                            SectorConstraint result = new SectorConstraint((InterMAPhics.SectorConstraint*)this.getNativeObject()->GetConstraint());
                            GC.KeepAlive(this);
                            return result;
                        }
                    case InterMAPhics.PositionConstraint.Type.Type_Discrete:
                        {
                            DiscreteConstraint result = new DiscreteConstraint((InterMAPhics.DiscreteConstraint*)this.getNativeObject()->GetConstraint());
                            GC.KeepAlive(this);
                            return result;
                        }
                    // Any other tag, including fixed, yields a new FixedConstraint that is built
                    // without the native pointer.
                    default:
                        {
                            return new FixedConstraint();
                        }
                }
            }
        }

        public unsafe bool AutoPositioningEnabled
        {
            [return: MarshalAs(UnmanagedType.U1)] 
            get
            {
                
                bool __retval = this.getNativeObject()->IsAutoPositioningEnabled();
                GC.KeepAlive(this);
                return __retval;
            }
            [param: MarshalAs(UnmanagedType.U1)] 
            set
            {
                this.getNativeObject()->SetAutoPositioningEnabled(value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// The default handling stores the reported point as the group position, so an override
        /// that skips this leaves Position unchanged.
        /// </summary>
        public virtual void onAutoPositionNotify(ScreenPoint position)
        {
            base.Position = position;
        }
        protected unsafe new InterMAPhics.AutoPositionedScreenGroup* getNativeObject()
        {
            return (InterMAPhics.AutoPositionedScreenGroup*)base.getNativeObject();
        }

        /// <summary>
        /// Entry point for native notifications: packs the two coordinates into a ScreenPoint and
        /// routes them through the virtual handler so subclasses can react.
        /// </summary>
        internal void HandleNotifyEvent(int x, int y)
        {
            onAutoPositionNotify(new ScreenPoint(x, y));
        }
    }
}
