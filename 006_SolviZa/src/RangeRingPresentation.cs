/*
 * Places a set of RingGroup children at a fixed point, or at the position of a followed
 * PositionedModel that moves them whenever it reports a change. Rings are built by cloning a
 * prototype once per radius. update, getRingLocations and Visibility walk the child enumerator to
 * reach the rings. cleanUp unregisters from the model and clears every child.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public class RangeRingPresentation : GeoPresentation, IModelListener
    {
        private PositionedModel modelObject;

        public RangeRingPresentation()
        {
            modelObject = null;
        }

        public void setPosition(GeoPoint geoPosition)
        {
            // A fixed position ends model tracking, so later moves of the old model no longer
            // reposition the rings.
            if (modelObject != null)
            {
                modelObject.removeModelListener(this, 
                    new Model.UpdateModelEventHandler(onUpdate), 
                    new Model.DestroyModelEventHandler(onDestruction));
                modelObject = null;
            }
            this.Position = geoPosition;
        }

        public void setPosition(PositionedModel model)
        {
            // Unregisters from a previously followed model; null clears tracking without
            // moving the rings.
            if (modelObject != null)
            {
                modelObject.removeModelListener(this,
                    new Model.UpdateModelEventHandler(onUpdate),
                    new Model.DestroyModelEventHandler(onDestruction));
            }
            modelObject = model;
            if (model != null)
            {
                model.addModelListener(this,
                    new Model.UpdateModelEventHandler(onUpdate),
                    new Model.DestroyModelEventHandler(onDestruction));
                GeoPoint position = model.Position;
                this.Position = position;
            }
        }

        public PositionedModel Model
        {
            get { return modelObject; }
        }

        public virtual void onUpdate(Object subject, UpdateModelEvent e)
        {
            // The subject is not checked: whatever model is currently followed supplies the new
            // position.
            PositionedModel positionedModel = modelObject;
            if (positionedModel != null)
            {
                GeoPoint position = positionedModel.Position;
                this.Position = position;
            }
        }

        public virtual void onDestruction(Object subject, DestroyModelEvent e)
        {
            // Any destruction event clears the followed model, whatever its subject, and the
            // listener is not removed.
            modelObject = null;
        }

        /// <summary>
        /// Hides the base property. The new value goes to every child first, then to the
        /// presentation itself. Code holding a base-typed reference calls the base property
        /// instead.
        /// </summary>
        public new bool Visibility
        {
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                var iter = enumerator();
                while (iter.MoveNext()) iter.Current.Visibility = value;
                base.Visibility = value;
            }
            [return: MarshalAs(UnmanagedType.U1)]
            get => base.Visibility;
        }

        public void addRingLocations(RingGroup ringPrototype, List<WorldDistance> ringSpacing)
        {
            foreach (var s in ringSpacing)
            {
                // Each ring is a clone of the prototype, added as a child before its radius is
                // set. Setting Radius positions the ring's labels.
                var ring = (RingGroup)ringPrototype.clone();
                this.add(ring);
                ring.Radius = s;
            }
            GC.KeepAlive(this);
        }
        public void addRingLocations(RingGroup ringPrototype, WorldDistance interval, uint numberOfRings, WorldDistance startingDistance)
        {
            // Ring i (counting from 1) sits at startingDistance plus i intervals, so the first
            // ring is one interval out. For example, an interval of 500 m, 3 rings and a start of
            // 1000 m give 1500, 2000 and 2500 m. Zero rings adds nothing.
            for (uint ringIndex = 1; ringIndex <= numberOfRings; ringIndex++)
            {
                RingGroup ring = ringPrototype.clone();
                this.add(ring);
                double dist = interval.MeterValue * ringIndex;
                ring.Radius = new Meter(startingDistance.MeterValue + dist);
            }
            GC.KeepAlive(this);
        }
        public void addRingLocations(RingGroup ringPrototype, WorldDistance interval, uint numberOfRings)
        {
            // Uses a default-constructed Meter as the starting distance.
            addRingLocations(ringPrototype, interval, numberOfRings, new Meter());
        }
        public List<WorldDistance> getRingLocations()
        {
            var retval = new List<WorldDistance>();
            var iter = enumerator();
            if (iter.MoveNext() == true)
            {
                do
                {
                    // Only children whose runtime type is exactly RingGroup are reported.
                    // Instances of derived types fail this type test and are skipped.
                    if (iter.Current.GetType().Equals(typeof(RingGroup)))
                    {
                        var r = (RingGroup)iter.Current;
                        retval.Add(r.Radius);
                    }
                }
                while (iter.MoveNext() == true);
            }
            GC.KeepAlive(this);
            return retval;
        }
        public void removeAllRings()
        {
            // Removes every child, not only the rings.
            this.clear();
        }

        public void update()
        {
            var iter = enumerator();
            if (iter.MoveNext() == true)
            {
                do
                {
                    // Uses the same exact-type filter as getRingLocations. Each matching ring
                    // places its labels again at its current radius.
                    if (iter.Current.GetType().Equals(typeof(RingGroup)))
                    {
                        ((RingGroup)iter.Current).update();
                    }
                }
                while (iter.MoveNext() == true);
            }
            GC.KeepAlive(this);
        }

        protected override void cleanUp()
        {
            PositionedModel model = modelObject;
            if (model != null)
            {
                model.removeModelListener(this,
                    new Model.UpdateModelEventHandler(onUpdate),
                    new Model.DestroyModelEventHandler(onDestruction));
                modelObject = null;
            }
            // Children are cleared after the listener is removed and before base cleanup runs.
            removeAllRings();
            base.cleanUp();
        }
    }
}
