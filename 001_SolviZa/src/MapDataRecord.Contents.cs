using System;
using System.Collections.Generic;

namespace SolviZa
{
    /// <summary>
    /// The primitives and attribute fields a data record holds; the engine keeps them on the
    /// record, where clearPrimitives and clearAttributes empty them.
    /// </summary>
    public partial class MapDataRecord
    {
        /// <summary>
        /// Adds one primitive through the positions: a marker for one position, an area when
        /// closed, else a line; returns the number of primitives the record holds.
        /// </summary>
        public unsafe int addPrimitives(List<GeoPoint> positions, bool closed)
        {
            List<DisplayObject> held = heldPrimitives();
            if (positions.Count == 1)
                held.Add(new GeoMarker(positions[0]));
            else if (closed)
                held.Add(new GeoPolygon(positions));
            else
            {
                GeoPolyline line = new GeoPolyline();
                line.setPoints(positions);
                held.Add(line);
            }
            GC.KeepAlive(this);
            return held.Count;
        }

        public List<DisplayObject> getPrimitives()
        {
            return new List<DisplayObject>(heldPrimitives());
        }

        public unsafe List<Field> getAttributes()
        {
            List<Field> fields = new List<Field>();
            List<IntPtr> held = InterMAPhics.Native.Get<List<IntPtr>>(getNativeObject(), "Attributes");
            if (held != null)
            {
                foreach (IntPtr native in held)
                {
                    Field field = new Field();
                    field.setNativeObject((InterMAPhics.Object*)native);
                    fields.Add(field);
                }
            }
            GC.KeepAlive(this);
            return fields;
        }

        private unsafe List<DisplayObject> heldPrimitives()
        {
            List<DisplayObject> held = InterMAPhics.Native.Get<List<DisplayObject>>(getNativeObject(), "Primitives");
            if (held == null)
                InterMAPhics.Native.Set(getNativeObject(), "Primitives", held = new List<DisplayObject>());
            GC.KeepAlive(this);
            return held;
        }
    }
}
