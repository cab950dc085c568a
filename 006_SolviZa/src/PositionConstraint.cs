/*
 * Defines managed placement constraints: an abstract base tagged with a Type value, and three
 * concrete kinds. Fixed carries no data. Sector holds an angle range and a distance range.
 * Discrete holds a list of candidate points plus a preferred-placement flag. Each constructor sets
 * the _type tag that ConstraintType reports, and subclasses supply getNativeObject to hand a
 * native equivalent across.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolviZa
{
    public abstract class PositionConstraint
    {
        public enum Type
        {
            Fixed = 0,
            Sector = 1,
            Discrete = 2
        }
        /// <summary>
        /// Set by every constructor of the concrete classes; ConstraintType exposes it read-only.
        /// </summary>
        protected Type _type;
        public Type ConstraintType { get {return _type;} }
        protected PositionConstraint()
        {

        }
        abstract public unsafe InterMAPhics.PositionConstraint* getNativeObject();
    }

    public partial class DiscreteConstraint : PositionConstraint
    {
        private List<ScreenPoint> _positions;
        private bool m_bPreferredPlacement;

        /// <summary>
        /// Copies the list reference, not its items, so both constraints see any later change made
        /// to that same list.
        /// </summary>
        public DiscreteConstraint(DiscreteConstraint constraint)
        {
            _positions = constraint._positions;
            this.m_bPreferredPlacement = constraint.m_bPreferredPlacement;
            _type = Type.Discrete;
        }

        /// <summary>
        /// Keeps the caller's list by reference; preferred placement starts off.
        /// </summary>
        public DiscreteConstraint(List<ScreenPoint> positions)
        {
            _positions = positions;
            m_bPreferredPlacement = false;
            _type = Type.Discrete;
        }

        /// <summary>
        /// Leaves the positions list null until setPositions is called.
        /// </summary>
        public DiscreteConstraint()
        {
            m_bPreferredPlacement = false;
            _type = Type.Discrete;
        }
        /// <summary>
        /// Stores the caller's list by reference without copying it.
        /// </summary>
        public void setPositions(List<ScreenPoint> positions) { _positions = positions; }
        public List<ScreenPoint> getPositions() { return _positions; }
        public bool PreferredPlacement { 
            [return: MarshalAs(UnmanagedType.U1)] 
            get { return m_bPreferredPlacement; } 
            [param: MarshalAs(UnmanagedType.U1)] 
            set { m_bPreferredPlacement = value; } }
    }

    public partial class FixedConstraint : PositionConstraint
    {
        /// <summary>
        /// Takes nothing from the argument, because a fixed constraint has no state besides its
        /// type tag.
        /// </summary>
        public FixedConstraint(FixedConstraint constraint)
        {
            _type = Type.Fixed;
        }
        public FixedConstraint()
        {
            _type = Type.Fixed;
        }
    }

    public partial class SectorConstraint : PositionConstraint 
    {
        private Angle _minAngle;
        private Angle _maxAngle;
        private ScreenDistance _minDistance;
        private ScreenDistance _maxDistance;

        /// <summary>
        /// Copies the four bounds by reference, so angle and distance objects are shared with the
        /// source constraint.
        /// </summary>
        public SectorConstraint(SectorConstraint constraint)
        {
            _type = Type.Sector;
            _minAngle = constraint._minAngle;
            _maxAngle = constraint._maxAngle;
            _minDistance = constraint._minDistance;
            _maxDistance = constraint._maxDistance;
            GC.KeepAlive(this);
        }

        public SectorConstraint(Angle minAngle, Angle maxAngle, ScreenDistance minDistance, ScreenDistance maxDistance)
        {
            _type = Type.Sector;
            _minAngle = minAngle;
            _maxAngle = maxAngle;
            _minDistance = minDistance;
            _maxDistance = maxDistance;
        }

        /// <summary>
        /// The defaults span a full circle, from a default Angle up to 360 degrees, at screen
        /// distances from 5 to 15.
        /// </summary>
        public SectorConstraint()
        {
            _minAngle = new Angle();
            _maxAngle = new DegreeAngle(360);
            _minDistance = new ScreenDistance(5);
            _maxDistance = new ScreenDistance(15);
            _type = Type.Sector;
        }

        /// <summary>
        /// The setters store values without checking that each minimum stays below its maximum.
        /// </summary>
        public Angle MinAngle
        {
            get
            {
                return _minAngle;
            }
            set
            {
                _minAngle = value;
            }
        }
        public Angle MaxAngle
        {
            get
            {
                return _maxAngle;
            }
            set
            {
                _maxAngle = value;
            }
        }
        public ScreenDistance MinDistance
        {
            get
            {
                return _minDistance;
            }
            set
            {
                _minDistance = value;
            }
        }
        public ScreenDistance MaxDistance
        {
            get
            {
                return _maxDistance;
            }
            set
            {
                _maxDistance = value;
            }
        }
    }
}
