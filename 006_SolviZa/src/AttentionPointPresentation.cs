using System;

namespace SolviZa
{
    /// <summary>
    /// A map marker that either stays at a fixed point or follows a PositionedModel through its
    /// update and destroy events.
    /// </summary>
    public class AttentionPointPresentation : GeoPresentation, IModelListener
    {
        /// <summary>
        /// Unit that the view is tracking.
        /// </summary>
        private PositionedModel _model;

        /// <summary>
        /// Constructor.
        /// </summary>
        public AttentionPointPresentation(GeoPoint geoPosition)
        {
            _model = null;
            bool constructed = false;
            try{
                // If setting the position throws, the base is disposed before the exception
                // propagates.
                setPosition(geoPosition); 

                constructed = true;
            }
                finally{
                    if (!constructed){
                        base.Dispose(true);
                    }
                }
        }//End of constructor

        public AttentionPointPresentation(PositionedModel model)
        {
            _model = model;
            bool constructed = false;
            try{
                // A null model makes this throw, which leads to the base disposal in the finally
                // block.
                setPosition(model); 

                constructed = true;
            }
                finally{
                    if (!constructed){
                        base.Dispose(true);
                    }
                }
        }//End of constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public AttentionPointPresentation()
        {
            _model = null;
        }//End of constructor

        /// <summary>
        /// Set the position of the attention point
        /// </summary>
        public void setPosition(GeoPoint geoPosition)
        {
            // A fixed position ends any tracking, so later model updates no longer move the
            // marker.
            if (_model != null)
            {
                // The new delegates equal the ones added because they share this target and
                // method, so removal succeeds.
                _model.removeModelListener(this, new Model.UpdateModelEventHandler(onUpdate), new Model.DestroyModelEventHandler(onDestruction));
                _model = null;
            }

            // Call the superclass function to set the position
            this.Position = geoPosition;

            // call the virtual for derived classes to do their work
            onAttentionPointUpdate(geoPosition);
        }


        /// <summary>
        /// Set the position of attention point with this model
        /// </summary>
        /// <param name="model">Model on which the attention point is fixed.</param>
        public void setPosition(PositionedModel model)
        {
            // see if we have to remove the lister of any previous items
            if (_model != null)
            {
                // The previous model is detached first, so the marker never listens to two models
                // at once.
                _model.removeModelListener(this, new Model.UpdateModelEventHandler(onUpdate), new Model.DestroyModelEventHandler(onDestruction));
                _model = null;
            }
            
            // Save the model for later things (e.g., when _we_ are destroyed)
            _model = model;

            // Add this as a listener
            model.addModelListener(this, new Model.UpdateModelEventHandler(onUpdate), new Model.DestroyModelEventHandler(onDestruction));

            // update the position of the object
            _model.notifyUpdate();
        }

        /// <summary>
        /// Update the position of the attention point.
        /// </summary>
        /// <param name="subject">Unit which is updated.</param>
        public virtual void onUpdate(System.Object subject, UpdateModelEvent e)
        {
            // If we're the model that has changed, re-draw
            if (subject == _model)
            {
                // Updates from any other sender are ignored.
                this.Position = _model.Position;
                onAttentionPointUpdate(_model.Position);
            }
        }

        /// <summary>
        /// Destruction handler for models we're observing
        /// </summary>
        /// <param name="subject">Subject that is destroyed</param>
        public virtual void onDestruction(System.Object subject, DestroyModelEvent e)
        {
            // If we're the model, then handle it
            if (_model != null)
            {
                // The sender is not checked; any destroy event received detaches the current model
                // and leaves the marker at its last position.
                _model.removeModelListener(this, new Model.UpdateModelEventHandler(onUpdate), new Model.DestroyModelEventHandler(onDestruction));
                _model = null;
            }
        }

        /// <summary>
        /// Property get for the model of interest point.
        /// </summary>
        public PositionedModel Model
        {
            get
            {
                return _model;
            }
        }

        /// <summary>
        /// Virtual function called when update happens.
        /// </summary>
        protected virtual void onAttentionPointUpdate(GeoPoint geoPosition)
        {}

        /// <summary>
        /// Clean up
        /// </summary>
        protected override void cleanUp()
        {
            // Cancel update events
            if (_model != null)
            {
                // The marker detaches before its own destroy event is raised, so the model keeps
                // no handler pointing at a disposed marker.
                _model.removeModelListener(this, new Model.UpdateModelEventHandler(onUpdate), new Model.DestroyModelEventHandler(onDestruction));
                _model = null;
            }

            // Let superclasses do their work
            base.cleanUp();
        }
    }
}
