/*
 * Adds view-specific controls to an S57 presentation: viewport-update processing, the threading
 * model value and extent visibility. Each is read or written on the native view, with GC.KeepAlive
 * after the call. getS57DataSet resolves the native data set to its managed wrapper and caches it
 * in the inherited field.
 */
using System;
using InterMAPhics;

namespace SolviZa
{
    public class S57PresentationView : S57Presentation
    {
        public unsafe bool ProcessViewportUpdates
        {
            get
            {
                
                bool __retval = this.getNativeObject()->GetProcessViewportUpdates();
                GC.KeepAlive(this);
                return __retval;
            }
            set
            {
                this.getNativeObject()->SetProcessViewportUpdates(value);
                GC.KeepAlive(this);
            }
        }
        /// <summary>
        /// The threading model is an integer passed through unchanged, with no managed range check.
        /// </summary>
        public unsafe int UseThreadingModel
        {
            get
            {
                
                int __retval = this.getNativeObject()->GetUseThreadingModel();
                GC.KeepAlive(this);
                return __retval;
            }
            set
            {
                this.getNativeObject()->SetUseThreadingModel(value);
                GC.KeepAlive(this);
            }
        }
        public unsafe void setExtentsVisibility(bool visible)
        {
            this.getNativeObject()->setExtentsVisibility(visible);
            GC.KeepAlive(this);
        }
        public unsafe bool getExtentsVisibility()
        {
            
            bool __retval = this.getNativeObject()->getExtentsVisibility();
            GC.KeepAlive(this);
            return __retval;
        }
        public unsafe override S57DataSet getS57DataSet()
        {
            // Goes through the base S57Presentation native type and then the factory, which reuses
            // an existing wrapper found through the object's peer. The result is stored in
            // _s57DataSet, and a null native data set yields null.
            _s57DataSet = (S57DataSet)IACCLIFactory.GetCLIObject((InterMAPhics.Object*)((InterMAPhics.S57Presentation*)this.getNativeObject())->getS57DataSet());
            GC.KeepAlive(this);
            return _s57DataSet;
        }
        /// <summary>
        /// Reinterprets the base native pointer as the view type without a runtime check.
        /// </summary>
        public unsafe new InterMAPhics.S57PresentationView* getNativeObject()
        {
            return (InterMAPhics.S57PresentationView*)base.getNativeObject();
        }
    }
}
