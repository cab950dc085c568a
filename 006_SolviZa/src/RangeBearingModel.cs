/*
 * Holds the two ends of a range and bearing line. Each end is either a fixed GeoPoint or the
 * position of a PositionedModel that this model listens to. When a tracked model moves, onUpdate
 * copies its position into the matching point, and notifyUpdate tells this model's own listeners.
 * The setters, reversal and destruction handling keep listener registration in step with the
 * startModel and endModel fields. cleanUp unregisters from any models still tracked.
 */
using System;

namespace SolviZa 
{
    public class RangeBearingModel : Model, IModelListener
    {
        /// <summary>
        /// startPoint and endPoint are what getStart and getEnd return. startModel and endModel are
        /// non-null only while the matching point follows a model.
        /// </summary>
        private GeoPoint          startPoint;
        private GeoPoint            endPoint;
        private PositionedModel   startModel;
        private PositionedModel     endModel;

        public RangeBearingModel(GeoPoint startPosition)
        {
            startModel = null;
            endModel = null;
            try
            {
                startPoint = startPosition;
                endPoint = new LatLongPoint();
            }
            catch
            {
                this.Dispose(true);
                throw;
            }
        }
        /// <summary>
        /// startModel already holds startObject when setStart runs, so setStart first calls
        /// removeModelListener on that object before adding the listener.
        /// </summary>
        public RangeBearingModel(PositionedModel startObject)
        {
            startModel = startObject;
            endModel = null;
            try
            {
                setStart(startObject);
                endPoint = new LatLongPoint();
            }
            catch
            {
                this.Dispose(true);
                throw;
            }
        }

        public RangeBearingModel()
        {
            startModel = null;
            endModel = null;
            try
            {
                startPoint = new LatLongPoint();
                endPoint = new LatLongPoint();
            }
            catch
            {
                this.Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// The subject is matched by reference against the tracked models. notifyUpdate runs even
        /// when the subject matches neither.
        /// </summary>
        public virtual void onUpdate(Object subject, UpdateModelEvent e)
        {
            if (subject == startModel)
            {
                startPoint = startModel.Position;
            }
            else if (subject == endModel)
            {
                endPoint = endModel.Position;
            }
            notifyUpdate();
        }

        /// <summary>
        /// Switching to a fixed point stops following any start model, so later moves of that model
        /// no longer change startPoint.
        /// </summary>
        public void setStart(GeoPoint startPosition)
        {
            if (startModel != null)
            {
                startModel.removeModelListener(this,
                    new UpdateModelEventHandler(onUpdate),
                    new DestroyModelEventHandler(onDestruction));
                startModel = null;
            }
            startPoint = startPosition;
            notifyUpdate();
        }

        /// <summary>
        /// Detaches a previously tracked start model before tracking the new one.
        /// </summary>
        public void setStart(PositionedModel model)
        {
            if (startModel != null)
            {
                startModel.removeModelListener(this,
                    new UpdateModelEventHandler(onUpdate),
                    new DestroyModelEventHandler(onDestruction));
            }
            // Passing null throws a NullReferenceException at addModelListener, after startModel
            // has already been replaced.
            startModel = model;
            model.addModelListener(this,
                new UpdateModelEventHandler(onUpdate),
                new DestroyModelEventHandler(onDestruction));
            startPoint = startModel.Position;
            notifyUpdate();
        }

        public void setEnd(GeoPoint endPosition)
        {
            if (endModel != null)
            {
                endModel.removeModelListener(this,
                    new UpdateModelEventHandler(onUpdate),
                    new DestroyModelEventHandler(onDestruction));
                endModel = null;
            }
            endPoint = endPosition;
            notifyUpdate();
        }
        public void setEnd(PositionedModel model)
        {
            if (endModel != null)
            {
                endModel.removeModelListener(this,
                    new UpdateModelEventHandler(onUpdate),
                    new DestroyModelEventHandler(onDestruction));
            }
            // As in setStart, the previous end model is unregistered first, and a null model
            // throws once endModel has been overwritten.
            endModel = model;
            model.addModelListener(this,
                new UpdateModelEventHandler(onUpdate),
                new DestroyModelEventHandler(onDestruction));
            endPoint = endModel.Position;
            notifyUpdate();
        }

        public GeoPoint getStart()
        {
            return startPoint;
        }

        public GeoPoint getEnd()
        {
            return endPoint;
        }
        /// <summary>
        /// Only the reference and its listeners are dropped. The last copied position stays in
        /// startPoint or endPoint, and no update is sent.
        /// </summary>
        public virtual void onDestruction(object model, DestroyModelEvent e)
        {
            if (model == startModel)
            {
                startModel.removeModelListener(this,
                    new UpdateModelEventHandler(onUpdate),
                    new DestroyModelEventHandler(onDestruction));
                startModel = null;
            }
            else if (model == endModel)
            {
                endModel.removeModelListener(this,
                    new UpdateModelEventHandler(onUpdate),
                    new DestroyModelEventHandler(onDestruction));
                endModel = null;
            }
        }
        public void reverseRangeBearingModel()
        {
            //Make a copy of the end point
            GeoPoint tmp = new LatLongPoint(endPoint);
            //Assign the points as reversed
            endPoint = startPoint;
            // endPoint now shares the old start object by reference, while startPoint gets the
            // fresh copy of the old end.
            startPoint = tmp;

            //reverse PositionModels
            PositionedModel tmpPositionModel = startModel;
            startModel = endModel;
            endModel = tmpPositionModel;
            // Listener registrations are not touched. Because onUpdate matches subjects against
            // the swapped fields, each tracked model now feeds the opposite end.
            notifyUpdate();
        }

        /// <summary>
        /// Removes this model's listener from each tracked model and clears both references.
        /// </summary>
        protected override void cleanUp()
        {
            if (startModel != null)
            {
                startModel.removeModelListener(this,
                    new UpdateModelEventHandler(onUpdate),
                    new DestroyModelEventHandler(onDestruction));
                startModel = null;
            }
            if (endModel != null)
            {
                endModel.removeModelListener(this,
                    new UpdateModelEventHandler(onUpdate),
                    new DestroyModelEventHandler(onDestruction));
                endModel = null;
            }
        }
    };
}
