/*
 * Holds a yaw, pitch and roll Angle with value-style equality. Static methods pass the yaw
 * rotation direction to and from the native Orientation3D, so that setting is not stored per
 * instance.
 */
namespace SolviZa
{
    public class Orientation3D
    {
        public enum RotationDirection
        {
            Clockwise,
            Counterclockwise
        }

        public Orientation3D( Angle yawValue, Angle pitchValue, Angle rollValue)
        {
            _yaw = yawValue;
            _pitch = pitchValue;
            _roll = rollValue;
        }

        public Orientation3D(){
            _yaw = new Angle(0.0);
            _pitch = new Angle(0.0);
            _roll = new Angle(0.0);
        }

        public Angle Pitch {
            get {
                return this._pitch;
            }
            set {
                this._pitch = value;
            }
        }

        public Angle Roll {
            get {
                return this._roll;
            }
            set {
                this._roll = value;
            }
        }

        public Angle Yaw {
            get {
                return this._yaw;
            }
            set {
                _yaw = value;
            }
        }

        public static void setYawRotationDirection( RotationDirection direction){
            // The enum is cast by number, so Clockwise (0) and Counterclockwise (1) must keep the
            // same order as the native enum.
            InterMAPhics.Orientation3D.setYawRotationDirection((InterMAPhics.Orientation3D.RotationDirection )direction);
        }

        public static RotationDirection getYawRotationDirection( ){
            return ( RotationDirection) InterMAPhics.Orientation3D.getYawRotationDirection();
        }

        /// <summary>
        /// Two orientations are equal when all three angles are equal by Angle's ==. Two null
        /// references are equal and one null is not; the object casts keep these checks from
        /// calling the operator again.
        /// </summary>
        public static bool operator ==( Orientation3D first,  Orientation3D second){
            if ((object) first == null)
                return ( (object)second) == null;

            if ((object) second == null)
                return false;

            return (first._yaw == second._yaw && first._pitch == second._pitch && first._roll == second._roll)? true : false;
        }

        public static bool operator !=( Orientation3D first,  Orientation3D second)
        {
            return !(first == second);
        }

        internal Angle _pitch, _yaw, _roll;
    }
}
