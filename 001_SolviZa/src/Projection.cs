using System;
using System.Linq;
using InterMAPhics;

namespace SolviZa
{
    /// <summary>
    /// 
    /// Class Projection
    /// 
    /// Implementation for the "Projection" class
    /// </summary>

    public class Projection : BaseObject
    {


        /// <summary>
        /// Defines an enum for all possible Cartographic Projections
        /// </summary>
        public enum ProjectionType
        {
            /// <summary>
            /// A pseudocylindrical equivalent conic projection.
            /// </summary>
            ProjectionAlaskaConformal,

            /// <summary>
            /// A map projection of the sphere to a plane.Distances, directions, and all angles are correct relative to the center of the map.
            /// Two people looking at the polar aspect of the map from opposite sides of a globe will see the same image;
                /// however, the correct perspective sometimes requires the top of a map to be reversed, if one of the viewers
                /// is standing on the opposite pole than the other.
            /// </summary>
            ProjectionAzimuthalEquidistant,

            /// <summary>
            /// A very simple cartographic projection that directly converts longitude and latitude to x & y with no math.
            /// </summary>
            ProjectionCartesian,

            /// <summary>
            /// A pseudoconic, equal - area, meridional projection, where all meridians are straight lines and meet at the pole.
            /// Parallels are evenly spaced.
            /// </summary>
            ProjectionEquidistantConicA,

            /// <summary>
            /// A two - line, equidistant projection, where all meridians are straight lines and meet at the pole.
            /// Parallels are evenly spaced.
            /// </summary>
            ProjectionEquiRectangular,

            /// <summary>
            /// A map of a sphere, or part of a sphere, projected to a plane from the center, showing the whole world as a circle.
            /// Shortest distances from the center are true and directions from the center are also true although shown
            /// stretched and distorted. No other outward direction is correct. 
            /// It can show only less than half of the world without distorting, which implies its usefulness
            /// is limited to a hemisphere.
            /// </summary>
            ProjectionGnomonic,

            /// <summary>
            /// A homolosine projection that is equal - area, network of meridians and parallels.
            /// Discontinuities mark breaks between adjacent interrupted projections.
            /// </summary>
            ProjectionGoode,

            /// <summary>
            /// An equal - area projection, based on the Lambert azimuthal equal - area projection where
            /// all meridians are at intervals of 30 degrees.
            /// </summary>
            ProjectionHammer,

            /// <summary>
            /// An equal- area projection, based upon the Mollweide projection where
            /// the meridians are at intervals of 30 degrees.
            /// </summary>
            ProjectionInterruptedMollweide,

            /// <summary>
            /// An azimuthal and equal - area projection, often used in global maps where it is centered over a pole!
            /// </summary>
            ProjectionLambertAzimuthal,

            /// <summary>
            /// A cylindrical projection, where all meridians are straight lines, and parallels are correct to both North South and East West directions.
            /// It is sometimes called the Wright projection. It is a conformal, or true - angled, projection, but not equal - area.
            /// The North - South and East - West distances are equally exaggerated.
            /// </summary>
            ProjectionMercator,

            /// <summary>
            /// A Miller projection is a modified version of a Mercator projection. It is confrormal, cylindrical, and often used to
            /// show world wind or current patterns.
            /// </summary>
            ProjectionMiller,

            /// <summary>
            /// An equal - area projection, based upon an ellipse, where all meridians are at intervals of 30 degrees.
            /// Distortion is increasingly toward the poles.
            /// </summary>
            ProjectionMollweide,

            /// <summary>
            /// A vertical perspective azimuthal map (or any object) appears as it would if you were looking at it from space;
            /// you view only one hemisphere of the map at a time.
            /// </summary>
            ProjectionOrthographic,

            /// <summary>
            /// A Polar Stereographic projection is an azimuthal projection that uses a tangent or secant plane to project
            /// the globe onto the plane from the surface opposite the North or South Pole.
            /// </summary>
            ProjectionPolarStereographic,

            /// <summary>
            /// A compromise projection that is a map projection of curved lines from the Pole.
            /// North - South scales are true along the central meridian and East - West scales along a parallel are true
            /// only at the parallel.
            /// </summary>
            ProjectionPolyconic,

            /// <summary>
            /// A pseudocylindrical compromise projection that is a complex mathematical computation designed to produce an appealing globe.
            /// </summary>
            ProjectionRobinson,

            /// <summary>
            /// An equivalent projection, where each parallel is divided equally between meridians.
            /// This means that the top and bottom of a world map becomes a point, and the exact size of these regions isn't shown in a Sinusoidal projection.
            /// </summary>
            ProjectionSinusoidal,

            /// <summary>
            /// An azimuthal, conformal projection presented as if the world map sits on a plane that touches the surface of the planet at a single point.
            /// </summary>
            ProjectionStereographic,

            /// <summary>
            /// A cylindrical, conformal projection used in national grid systems outside of the United States.
            /// </summary>
            ProjectionTransverseMercator,

            /// <summary>
            /// A tranverse Mercator projection used to project the sphere into 60 zones in order to show longitude and latitude together, often in a matrix.
            /// </summary>
            ProjectionUTMProjection,

            /// <summary>
            /// A map projection where parallels are straight lines and correct to North - South direction unlike the Mercator projection
            /// which only uses East - West directions.Meridians are spaced so Forth - South on any meridian is only half the distance
            /// of East - West on the equator.It is not equal - area, or a conformal projection.
            /// </summary>
            ProjectionVanDerGrinten,

            /// <summary>
            /// A pseudocylindrical, equal-area projection where meridians are equally spaced curves and parallels unequally spaced.
            /// Compared to the Mollweide projection, it has flatter Poles and less distortion in higher latitudes at the cost of more
            /// distortion on the equator.
            /// </summary>
            ProjectionWagnerIV,

            /// <summary>
            /// A pseudocylindrical, equal-area projection where meridians are equally spaced curves and parallels unequally spaced.
            /// It is a Sinusoidal projection modified so parallels are correct to North - South direction.
            /// </summary>
            ProjectionWagnerVI,

            /// <summary>
            /// A pseudocylindrical, non - equal-area projection where meridians are equally spaced curves and parallels unequally spaced.
            /// It is a Hammer projection modified so parallels are correct to North - South direction.
            /// Though not equal-area there is minimal amount of overall distortion for such a projection.
            /// </summary>
            ProjectionWagnerVII,

            /// <summary>
            /// A modified Mercator projection, where the center is any great circle or any azimuth.
            /// </summary>
            ProjectionAngled,

            /// <summary>
            /// A modified Mercator projection, where the center can be at any altitude.
            /// </summary>
            ProjectionAltitude,


        }

        /// <summary>
        /// Cached once at construction so reading TypeOfProjection needs no native call.
        /// </summary>
        internal ProjectionType _projectionType;
        /// <summary>
        /// Leaves no native object attached; used where the object is filled in later.
        /// </summary>
        internal Projection( ) { }

        /// <summary>
        /// Constructor
        /// </summary>

        internal unsafe Projection(InterMAPhics.Projection* projection)
        {
            // If attaching the native object or reading its type throws, the finally block
            // disposes this instance so it is not left half built.
            bool initializationSucceeded = false;
            try
            {
                setNativeObject((InterMAPhics.Object*)projection);
                // The native type value is cast straight to ProjectionType, so the enum member
                // order must match the native numbering.
                _projectionType = (ProjectionType)projection->TypeOfProjection();
                GC.KeepAlive(this);
                initializationSucceeded = true;
            }
            finally
            {
                if (!initializationSucceeded)
                {
                    this.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Returns Type of Projection for this Projection-object
        /// </summary>
        /// <returns>The Projection-Type</returns>
        public virtual ProjectionType TypeOfProjection
        {
            get
            {

                return _projectionType;
            }

        }

        /// <summary>
        /// Resets Projection-Object SpheroidModel
        /// </summary>
        /// <param name="spheroidModel">Adds new SpheroidModel for given projectionobject</param>
        public unsafe SpheroidModel ProjectionSpheroidModel
        {
            // Write-only; the new model goes straight to the native projection and nothing is
            // cached on this side.
            set
            {

                InterMAPhics.SpheroidModel* spheroidModel = value.getNativeObject();
                ((InterMAPhics.Projection*)base.getNativeObject())->setSpheroidModel(spheroidModel);
                GC.KeepAlive(this);
            }
        }
        public unsafe new InterMAPhics.Projection* getNativeObject()
        {
            return (InterMAPhics.Projection*)base.getNativeObject();
        }
    }
}
