using Caliburn.Micro;
using SolviZa;
using iXProcess.MapManagement.Overlaps;
using VelvaTo.CameraSystem;
using DalveRix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Threading;

namespace iXProcess.Project
{
    /// <summary>
    /// An area whose images are held back from color balancing. Each image's overlap with the area
    /// is recorded as a percentage of the image footprint, and an image counts once that percentage
    /// reaches 100 minus Threshold.
    /// </summary>
    internal class ExcludedAreaColorBalancing : PropertyChangedBase
    {
        private string _name;
        private string _description;
        private int _threshold;

        private IDisposable _observable;

        public ExcludedAreaColorBalancing(int id, GeoPolygon polygon)
        {
            Id = id;
            Polygon = polygon;
            // Keeps a separate copy of the polygon as defined. Polygon itself is not copied.
            PolygonDefinition = new GeoPolygon(polygon.getPoints(), polygon.Resolution);
            Threshold = 100;
            IntersectedImages = new Dictionary<string, double>();

            // Threshold changes are sampled to at most one per second before the description is
            // rebuilt, so dragging a slider does not recompute on every step.
            var syncContext = new DispatcherSynchronizationContext();
            _observable = Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
                h => PropertyChanged += h, h => PropertyChanged -= h)
                .Where(e => e.EventArgs.PropertyName == "Threshold")
                .ObserveOn(syncContext)
                .Sample(TimeSpan.FromMilliseconds(1000))
                .Subscribe(_ =>
                {
                    DalveRix.Logging.Logger.LogDebug($"Excluded Area Sensitivity Threshold: {Threshold}");
                    Execute.OnUIThreadAsync(() =>
                    {
                        UpdateDescription();
                        return System.Threading.Tasks.Task.CompletedTask;
                    });
                });

        }

        public ExcludedAreaColorBalancing Clone()
        {
            // The constructor sets Threshold to 100 before the copied value is assigned, so the
            // clone always starts from the default. The clone shares the source's Polygon
            // instance.
            var cloned = new ExcludedAreaColorBalancing(Id, Polygon);
            cloned.Name = Name;
            cloned.Description = Description;
            cloned.Threshold = Threshold;
            cloned.IntersectedImages = new Dictionary<string, double>(IntersectedImages);
            return cloned;
        }

        /// <summary>
        /// Determines whether the footprint polygon intersects with the excluded area polygon.
        /// </summary>
        /// <param name="footprintPolygon">The footprint polygon.</param>
        /// <returns>
        ///   <c>true</c> if [is footprint intersecting] [the specified footprint polygon]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsFootprintIntersecting(GeoPolygon footprintPolygon)
        {
            var (intersectionPolygon, area) = OverlapCalculator.Instance.FindIntersection(footprintPolygon, Polygon);
            if (intersectionPolygon == null) return false;

            var fpArea = OverlapCalculator.Instance.GetArea(footprintPolygon);
            // Coverage is a percentage of the footprint. For example, 30 m² of overlap on a 120 m²
            // footprint gives 25, which passes at Threshold 80 (inverse 20).
            var ratio = (area / fpArea) * 100;

            return ratio >= InverseThreshold;
        }

        /// <summary>
        /// Determines whether the image is over threshold.
        /// </summary>
        /// <param name="imageUniqueId">The image unique identifier.</param>
        /// <returns>
        ///   <c>true</c> if [is image over threshold] [the specified image unique identifier]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsImageOverThreshold(string imageUniqueId)
        {
            if (IntersectedImages.TryGetValue(imageUniqueId, out double value))
            {
                return value >= InverseThreshold;
            }

            return false;
        }

        /// <summary>
        /// Adds the image if needed.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="isPana">if set to <c>true</c> [is pana].</param>
        public bool AddImageIfNeeded(ImageData image, bool isPana)
        {
            GeoPolygon footprintPolygon = null;
            if (isPana)
            {
                // Panoramic images take their footprint from the parent capture point, using the
                // NIR footprint for NIR cameras. The parent is assumed to be a pana capture point;
                // any other parent gives null and throws.
                var panaImage = image.Parent as PasPanaCapturePointPass;
                var fpType = PasPanaCapturePointPass.FootprintType.RGB;
                if (image.Configuration.ColorType == CameraColor.NIR)
                    fpType = PasPanaCapturePointPass.FootprintType.NIR;

                footprintPolygon = panaImage.GetPolygonFootprint(fpType);
            }
            else
            {
                footprintPolygon = new GeoPolygon(image.FootPrintCorners);
            }

            var (intersectionPolygon, area) = OverlapCalculator.Instance.FindIntersection(footprintPolygon, Polygon);
            if(intersectionPolygon == null)
            {
                // Images that no longer overlap the area are removed, so a moved footprint does
                // not keep an old score.
                TryRemoveImage(image.UniqueID);
                return false;
            }

            var fpArea = OverlapCalculator.Instance.GetArea(footprintPolygon);
            var ratio = (area / fpArea) * 100;

            TryAddImage(image.UniqueID, ratio);

            return IsImageOverThreshold(image.UniqueID);
        }

        /// <summary>
        /// Gets the images over threshold.
        /// </summary>
        /// <returns></returns>
        public List<string> GetImagesOverThreshold()
        {
            var listOfImages = new List<string>();

            if (IntersectedImages == null) return listOfImages;
            if (!IntersectedImages.Any()) return listOfImages;

            foreach (var pair in IntersectedImages)
            {
                if (pair.Value >= InverseThreshold)
                {
                    listOfImages.Add(pair.Key);
                }
            }

            return listOfImages;
        }


        /// <summary>
        /// Tries the add image.
        /// </summary>
        /// <param name="imageUniqueId">The image unique identifier.</param>
        /// <param name="areaScore">The area score.</param>
        public void TryAddImage(string imageUniqueId, double areaScore)
        {
            // Adds the score, or overwrites the existing one.
            if (!IntersectedImages.TryAdd(imageUniqueId, areaScore))
            {
                IntersectedImages[imageUniqueId] = areaScore;
            }

            UpdateDescription();
        }

        /// <summary>
        /// Tries the remove image.
        /// </summary>
        /// <param name="imageUniqueId">The image unique identifier.</param>
        public void TryRemoveImage(string imageUniqueId)
        {
            if (IntersectedImages.ContainsKey(imageUniqueId))
            {
                IntersectedImages.Remove(imageUniqueId);
            }
            UpdateDescription();
        }

        /// <summary>
        /// Updates the description.
        /// </summary>
        public void UpdateDescription()
        {
            Description = $"{GetImagesOverThreshold().Count} images";

            NotifyOfPropertyChange(nameof(Description));
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int Id { get; }

        /// <summary>
        /// Name of the area
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                Set(ref _name, value);
            }
        }

        /// <summary>
        /// Description of the area
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                Set(ref _description, value);
            }
        }

        /// <summary>
        /// Gets or sets the polygon.
        /// </summary>
        /// <value>
        /// The polygon.
        /// </value>
        public GeoPolygon Polygon { get; private set; }

        /// <summary>
        /// Polygon of definition
        /// </summary>
        public GeoPolygon PolygonDefinition { get; private set; }

        /// <summary>
        /// Gets the threshold.
        /// </summary>
        /// <value>
        /// The threshold.
        /// </value>
        public int Threshold
        {
            get
            {
                return _threshold;
            }
            set
            {
                // Values outside 0..100 are refused. The change notification makes a bound control
                // read back the old value instead of showing the rejected one.
                if (_threshold == value) return;

                if (value < 0 || value > 100)
                {
                    // Force reset to notify binding
                    NotifyOfPropertyChange();
                    return;
                }
                Set(ref _threshold, value);
            }
        }

        /// <summary>
        /// Gets the inverse threshold.
        /// </summary>
        /// <value>
        /// The inverse threshold.
        /// </value>
        public int InverseThreshold
        {
            get
            {
                // Threshold 100 gives 0, so any image with a recorded overlap counts. Threshold 0
                // requires full coverage.
                return 100 - Threshold;
            }
        }

        /// <summary>
        /// The intersected images
        /// </summary>
        public Dictionary<string, double> IntersectedImages { get; private set; }
    }
}
