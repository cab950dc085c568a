using System;
using System.Collections.Generic;

namespace SolviZa
{
    /// <summary>
    /// Adds spatial queries over the keyed models. Every stored value must be a PositionedModel or
    /// the casts throw.
    /// </summary>
    public class PositionedModelManager : KeyedModelManager
    {
        /// <summary>
        /// Finds the model nearest to the point of interest for the passed
        /// position instance.
        /// </summary>
        /// <param name="geoModel">Find nearest to this position</param>
        /// <returns>Model if found else null</returns>
        public PositionedModel findNearest(PositionedModel geoModel)
        {
            // Only latitude and longitude are used; the altitude of the given model is ignored.
            return findNearest(geoModel.Position3D);
        }
    
        /// <summary>
        /// Finds the model nearest to the point of interest for the passed
        /// geoPoint3D instance.
        /// </summary>
        /// <param name="geoPoint3D">Find nearest to this position</param>
        /// <returns>Model if found else null</returns>
        public PositionedModel findNearest(GeoPoint3D geoPoint3D)
        {
            // Returns null when the manager is empty.
            PositionedModel temp = null;
            WorldDistance tempRange = new Meter(0);
    
            // Find the nearest of all the models
            for (int i = 0; i < this.objects.Count; i++)
            {
                // The Hashtable is read with integer keys 0 to Count-1, so models are only found
                // when stored under those int keys.
                PositionedModel displayOwnship = (PositionedModel)this.objects[i];
                GeoPoint gp1 = displayOwnship.Position;
                GeoPoint gp2 = geoPoint3D.GeoPoint2D;
                WorldDistance range = new PolarPoint(gp1.getRangeAndBearing(gp2)).Range;
                   
                // temp == null accepts the first model whatever its range; with <= a later model
                // at an equal distance replaces an earlier one.
                if ((range.MeterValue <= tempRange.MeterValue) ||
                    (temp == null))
                {
                    temp = displayOwnship;
                    tempRange = range;
                }
            }
            return temp;
        }

        /// <summary>
        /// Finds the model nearest to the point of interest for the passed
        /// geoPoint instance.
        /// </summary>
        /// <param name="geoPoint">Find nearest to this position</param>
        /// <returns>Model if found else null</returns>
        public PositionedModel findNearest(GeoPoint geoPoint)
        {
            PositionedModel temp = null;
            WorldDistance tempRange = new Meter(0);
    
            // Find the nearest of all the models
            for (int i = 0; i < this.objects.Count; i++)
            {
                PositionedModel displayOwnship = (PositionedModel)this.objects[i];
                   
                GeoPoint gp1 = displayOwnship.Position;
                GeoPoint gp2 = geoPoint;
                WorldDistance range = new PolarPoint(gp1.getRangeAndBearing(gp2)).Range;

                if ((range.MeterValue <= tempRange.MeterValue) ||
                    (temp == null))
                {
                    temp = displayOwnship;
                    tempRange = range;
                }
            }
            return temp;
        }

        /// <summary>
        /// Finds the list of models whiche lies inside the specified range from the model.
        /// </summary>
        /// <param name="geoModel">Find models Inside this range</param>
        /// <param name="range">Range to be searched.</param>
        /// <returns>List of positioned Models</returns>
        public List<PositionedModel> findInRange(PositionedModel geoModel, WorldDistance range)
        {
            return findInRange(geoModel.Position3D, range);
        }

        /// <summary>
        /// Finds the list of models whiche lies inside the specified range from the cartesian point.
        /// </summary>
        /// <param name="geoPoint3D">Find positioned models Inside this range</param>
        /// <param name="range">Range to be searched.</param>
        /// <returns>List of positioned Models</returns>
        public List<PositionedModel> findInRange(GeoPoint3D geoPoint3D, WorldDistance range)
        {
            // Returns an empty list, never null, when nothing matches.
            List<PositionedModel > temp = new List<PositionedModel>();

            // Find all the models with in the specified range
            // the display target class have a list of models
            for (int i = 0; i < this.objects.Count; i++)
            {
                PositionedModel displayOwnship = (PositionedModel)this.objects[i];
                GeoPoint gp1 = displayOwnship.Position;
                GeoPoint gp2 = geoPoint3D.GeoPoint2D;

                // The limit is inclusive: a model exactly range metres away is included. Altitude
                // plays no part in the distance.
                if (new PolarPoint(gp1.getRangeAndBearing(gp2)).Range.MeterValue <= range.MeterValue)
                {
                    temp.Add(displayOwnship);
                }
            }
            return temp;
        }

        /// <summary>
        /// Finds the list of models whiche lies inside the specified range from the cartesian point.
        /// </summary>
        /// <param name="geoPoint">Find positioned models Inside this range</param>
        /// <param name="range">Range to be searched.</param>
        /// <returns>List of positioned Models</returns>
        public List<PositionedModel> findInRange(GeoPoint geoPoint, WorldDistance range)
        {
            List<PositionedModel> temp = new List<PositionedModel>();
             
            // Find all the models with in the specified range
            // the display target class have a list of models
            for (int i = 0; i < this.objects.Count; i++)
            {
                PositionedModel displayOwnship = (PositionedModel)this.objects[i];

                if (new PolarPoint(displayOwnship.Position.getRangeAndBearing(geoPoint)).Range.MeterValue <= range.MeterValue)
                {
                    temp.Add(displayOwnship);
                }
            }
            return temp;
        }

        /// <summary>
        /// Finds the list of models whiche lies inside the specified extent.
        /// </summary>
        /// <param name="extent">Extent to be searched.</param>
        /// <returns>List of positioned models in extent.</returns>
        public List<PositionedModel> findInExtent(GeoExtent extent)
        {
            List<PositionedModel> temp = new List<PositionedModel>();

            // Find all the models inside the specified extent
            for (int i = 0; i < this.objects.Count; i++)
            {
                PositionedModel displayOwnship = (PositionedModel)this.objects[i];

                // insert the position inside the extent
                if (extent.isPointContained(displayOwnship.Position3D.GeoPoint2D))
                {
                    temp.Add(displayOwnship);
                }
            }
            return temp;
        }    
    }
}
