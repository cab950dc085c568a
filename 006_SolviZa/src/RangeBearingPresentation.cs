/*
 * Draws a range and bearing model as a two-point GeoPolyline from its start to its end. It listens
 * to the model, so every update redraws the line and passes the geodesic range and bearing to
 * onRangeBearingChange, a virtual hook that is empty here. The model's destruction hides the
 * presentation. The Model setter moves the listener from the old model to the new one.
 */
using System;
using System.Collections.Generic;

namespace SolviZa
{
    public class RangeBearingPresentation : BasicPresentation, IModelListener
    {
        /// <summary>
        /// The only drawn child. Both constructors add it, and LineColor, Style and LineWidth
        /// restyle it.
        /// </summary>
        protected GeoPolyline line;

        private RangeBearingModel _model;
        public RangeBearingPresentation(RangeBearingModel model)
        {
            try
            {
                _model = model;
                if (model != null)
                {
                    model.addModelListener(this,
                        new Model.UpdateModelEventHandler(onUpdate),
                        new Model.DestroyModelEventHandler(onDestruction));
                }
                line = new GeoPolyline();
                line.PrimitiveColor = new Color(0, 0, 255);
                line.LineWidth = 2;
                line.Style = new BasicLine();
                line.Visibility = true;
                this.add(line);
                // Draws the initial line from the model's current points. With a null model,
                // onUpdate does nothing, so nothing is drawn from it.
                onUpdate(model, null);
            }
            catch
            {
                this.Dispose(true);
                throw;
            }
        }

        public RangeBearingPresentation()
        {
            _model = null;
            try
            {
                line = new GeoPolyline();
                line.PrimitiveColor = new Color(0, 0, 255);
                line.LineWidth = 2;
                line.Style = new BasicLine();
                line.Visibility = true;
                this.add(line);
            }
            catch
            {
                this.Dispose(true);
                throw;
            }
        }

        public RangeBearingModel Model
        {
            set
            {
                RangeBearingModel model = _model;
                if (model != null)
                {
                    model.removeModelListener(this,
                        new Model.UpdateModelEventHandler(onUpdate),
                        new Model.DestroyModelEventHandler(onDestruction));
                }
                _model = value;
                if (value != null)
                {
                    value.addModelListener(this,
                        new Model.UpdateModelEventHandler(onUpdate),
                        new Model.DestroyModelEventHandler(onDestruction));
                }
                // Redraws from the new model. When value is null, onUpdate returns without
                // touching the line, so the line keeps the previous end points.
                onUpdate(_model, null);
            }
            get => _model;
        }

        /// <summary>
        /// Clears the model reference and hides the presentation. The listener is not removed here,
        /// and cleanUp will then find _model null.
        /// </summary>
        public virtual void onDestruction(Object model, DestroyModelEvent e)
        {
            if (model == _model)
            {
                _model = null;
                this.Visibility = false;
            }
        }
        public virtual void onUpdate(Object model, UpdateModelEvent e)
        {
            // Copies _model into a local so the null check and the reads use one reference.
            // Updates from any object other than the current model are ignored.
            RangeBearingModel lmodel = _model;
            if ((model == lmodel) && (lmodel != null))
            {
                GeoPoint sp   = lmodel.getStart();
                GeoPoint ep = _model.getEnd();
                onEndPointsChange(sp, ep);
                // Distance and bearing are computed along the geodesic between the two points and
                // handed to the hook after the line is redrawn.
                onRangeBearingChange(Navigation.getRangeAndBearing(sp, ep, Navigation.TravelPath.Geodesic));
            }
            GC.KeepAlive(this);
        }

        public Color LineColor
        {
            set
            {
                line.PrimitiveColor = value;
                GC.KeepAlive(this);
            }
            get
            {
                Color tmp = (Color)line.PrimitiveColor;
                GC.KeepAlive(this);
                return tmp;
            }
        }

        public virtual LineStyle Style
        {
            get
            {
                LineStyle tmp = line.Style;
                GC.KeepAlive(this);
                return tmp;
            }
            set
            {
                line.Style = value;
                GC.KeepAlive(this);
            }
        }
        public virtual uint LineWidth
        {
            get
            {
                uint tmp = line.LineWidth;
                GC.KeepAlive(this);
                return tmp;
            }
            set
            {
                line.LineWidth = value;
                GC.KeepAlive(this);
            }
        }
        /// <summary>
        /// Empty hook that receives the range and bearing result of each update.
        /// </summary>
        protected virtual void onRangeBearingChange(PolarPoint3D rangeBearing) {;}

        protected virtual void onEndPointsChange(GeoPoint startPoint, GeoPoint endPoint)
        {
            // Shows the line again on each change, then replaces its points with exactly the start
            // and the end.
            line.Visibility = true;
            List<GeoPoint> points = new List<GeoPoint>();
            points.Add(startPoint);
            points.Add(endPoint);
            line.setPoints(points);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Unregisters from the current model before calling base.cleanUp.
        /// </summary>
        protected override void cleanUp()
        {
            RangeBearingModel model = _model;
            if (model != null)
            {
                model.removeModelListener(this,
                    new Model.UpdateModelEventHandler(onUpdate),
                    new Model.DestroyModelEventHandler(onDestruction));
            }
            base.cleanUp();
        }
    }
}
