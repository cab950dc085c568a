/*
 * Holds compass rings as children. setRingLocation adds a clone of a prototype ring at a given
 * radius, update redraws each ring, and the Visibility setter passes every child to Module1.ux
 * before updating the base visibility.
 */
using System;
using System.Collections.Generic;
using SolviZa;

namespace SolviZa
{
    public class CompassRosePresentation : ScreenPresentation
    {
        public CompassRosePresentation()
        {
        }
        public void setRingLocation(CompassRingGroup ringPrototype, ScreenDistance radius)
        {
            // The prototype itself is never added, so it can be reused. Setting Radius after
            // adding triggers the clone's label and tick layout.
            CompassRingGroup clone = ringPrototype.clone();
            this.add(clone);
            clone.Radius = radius;
            GC.KeepAlive(this);
        }
        public void removeAllRings()
        {
            base.clear();
        }
        public new bool Visibility
        {
            get { return base.Visibility; }
            set
            {
                Module1.ux(base.enumerator(), value);
                base.Visibility = value;
            }
        }
        public void update()
        {
            IEnumerator<DisplayObject> iterator = this.enumerator();
            if (iterator.MoveNext())
            {
                do
                {
                    DisplayObject next = iterator.Current;
                    Type nextType = next.GetType();
                    // Matches the exact type, so only plain CompassRingGroup children are updated
                    // and subclasses are skipped.
                    if (nextType.Equals(typeof(CompassRingGroup)))
                    {
                        CompassRingGroup comp = (CompassRingGroup)next;
                        comp.update();
                    }
                } while (iterator.MoveNext());
            }
            GC.KeepAlive(this);
        }
    }
}
