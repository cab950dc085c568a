/*
 * Keeps a map layer of image footprint presentations keyed by image unique id, built on a
 * background task from a dictionary of ImageData and turned to match the FlipCameras orientation
 * data. Creation adds each presentation to the layer as soon as it is built, but copies them into
 * the shared dictionary only after the whole run succeeds. A project unload cancels a run by
 * clearing the loading flag under the lock, then blocks until the run's continuation clears its
 * cancellation source. The other members query, show, order and recalculate the presentations in
 * that dictionary, each taking lock(this) to reach it. Events report progress, completion and
 * cancellation to callers.
 */
using SolviZa;
using iXProcess.EventGroups;
using iXProcess.MapManagement.CapturePoints;
using iXProcess.MapManagement.Overlaps;
using iXProcess.Project;
using iXProcess.UiMap.Managers;
using iXProcess.Utils;
using Microsoft.Xaml.Behaviors.Core;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Models.ImageModel;
using VelvaTo.FlightManagement.TerralensExtension;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1WindowsFoundation.UiProgressBar;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reflection.Metadata;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace iXProcess.MapManagement.MapThumbnails
{
    internal class ImagesPresentationLayer : PresentationLayer2D, IMapLayer, IDataEventHandler
    {

        /// <summary>
        /// Marker added by AddMarkerPoint and disposed by RemoveMarkerPoint; only the latest one is
        /// referenced.
        /// </summary>
        private PointPresentation _pointPresentation;
        /// <summary>
        /// Presentations by ImageUniqueId. It is filled only at the end of a successful
        /// CreateImagePresentations run and set to null by Dispose, which is why several readers
        /// check it for null.
        /// </summary>
        private Dictionary<string, ImagePresentation> _imagePresentationDictionary;
        /// <summary>
        /// Replaced with a new list on each CreateImagePresentations call, so BadImages only
        /// reflects the latest run.
        /// </summary>
        private List<FlightImage> _badImages;
        private ProjectEventGroup _projectEventGroup;
        private ProjectManager _projectManager;
        /// <summary>
        /// Non-null only while a creation run is pending or running; UnloadingProject polls it
        /// until the run's continuation sets it back to null.
        /// </summary>
        private CancellationTokenSource? _cancelImagePresentationsCreation;
        /// <summary>
        /// Shared by the point queries and ShowImageThumbnails; each of them installs a fresh
        /// source inside the lock.
        /// </summary>
        private CancellationTokenSource? _cancelImagePresentationsShow;
        private CancellationTokenSource? _cancelImagePresentationsRecalculate;
        /// <summary>
        /// Gate checked under the lock for each new presentation; UnloadingProject clears it to
        /// stop a creation run at the next image.
        /// </summary>
        private bool _projectLoading;
        private DataEventDispatcher _dataEventDispatcher;
        /// <summary>
        /// Incremented while a creation or show pass is running and decremented in the matching
        /// finally block, so each increment is paired with one decrement.
        /// </summary>
        private CounterDataEvent _mapRendering;

        private enum EventId
        {
            /// <summary>
            /// Client id used both when subscribing to FlipCameras and when filtering in
            /// HandleDataEvent.
            /// </summary>
            kFlip = 1,
        }

        public DisplayObject DisplayObject { get { return this; } }

        /// <summary>
        /// Images whose presentation threw during the most recent creation run; images with a null
        /// Configuration are skipped without being listed here.
        /// </summary>
        public List<FlightImage> BadImages => _badImages;

        public string Title { get { return "Image Thumbnails"; } }
        /// <summary>
        /// Re-declared with new; it simply reads and writes base.Visibility.
        /// </summary>
        public new bool Visibility { get { return base.Visibility; } set { base.Visibility = value; } }

        public event Action<int, string> OnPresentationCreated;
        public event Action OnAllImagesLoaded;
        public event Action OnCancelled;

        /// <summary>
        /// Subscribes to project unloading and to FlipCameras flips; Dispose removes both
        /// subscriptions. Flip events go through a DataEventDispatcher that is given this handler,
        /// the Dispatcher of the constructing thread and Background priority.
        /// </summary>
        public ImagesPresentationLayer(ProjectEventGroup projectEventGroup, ProjectManager projectManager, CounterDataEvent mapRendering)
        {
            _imagePresentationDictionary = new Dictionary<string, ImagePresentation>();

            _projectEventGroup = projectEventGroup;
            _projectManager = projectManager;
            _mapRendering = mapRendering;
            projectManager.OnUnloadingProject += UnloadingProject;

            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Background);
            _projectEventGroup.FlipCameras.Subscribe(_dataEventDispatcher, (int)EventId.kFlip);
        }

        /// <summary>
        /// Blocks the caller until a pending creation run has finished. Clearing _projectLoading
        /// under the same lock the loop uses means the next image is disposed and the run throws
        /// OperationCanceledException. The Cancel call on its own only affects a task that has not
        /// started yet. The wait then polls once a second until the ContinueWith of
        /// CreateImagePresentations sets the field to null.
        /// </summary>
        public void UnloadingProject()
        {
            if (_cancelImagePresentationsCreation != null)
            {
                lock (this)
                {
                    _projectLoading = false;
                    _cancelImagePresentationsCreation.Cancel();
                }

                // Counts one per second slept. A run that takes 2.5 s to stop gives three sleeps,
                // and the log reports 3.
                var counter = 0;
                while (_cancelImagePresentationsCreation != null)
                {
                    Thread.Sleep(1000);
                    counter++;
                }
                Logger.LogInformation($"Waiting {counter} seconds for canceling");
            }
        }

        /// <summary>
        /// Builds one ImagePresentation per image on a thread-pool task and returns at once.
        /// Progress comes back through OnPresentationCreated, and success through
        /// OnAllImagesLoaded. The presentations are hidden at creation and only become visible
        /// through ShowImageThumbnails.
        /// </summary>
        public void CreateImagePresentations(Dictionary<string, ImageData> images, Viewport2D view, DataEvent<bool> thumbnailShowHighResolutionEvent, System.Windows.Threading.Dispatcher dispatcher)
        {
            _cancelImagePresentationsCreation = new CancellationTokenSource();
            _projectLoading = true;
            var tempImagePresentation = new ConcurrentBag<ImagePresentation>();

            _badImages = new List<FlightImage>();
            // With no images the source is disposed and cleared right away, so UnloadingProject
            // has nothing to wait for and no task is started.
            if (!images.Any())
            {
                _cancelImagePresentationsCreation.Dispose();
                _cancelImagePresentationsCreation = null;
                return;
            }

            // Only the first entry is passed to priming, and only as a null check before the
            // background task touches the footprint calculator.
            var itemPath = images.Keys.First();
            var imageData = images[itemPath];
            PrimeFootPrintCalculator(imageData);

            Task.Run(() => {
                var activityId = ActivityMonitor.Start("Creating image presentations...");
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                bool result = false;
                // Snapshot of configuration name to orientation, read once on the task; later
                // flips are applied by HandleDataEvent.
                var imageOffsets = _projectEventGroup.FlipCameras.Data;
                var totalCount = images.Count;
                int imageCount = 0;

                try
                {
                    _mapRendering.Increment(1);

                    foreach (var item in images)
                    {

                        var img = item.Value;

                        // Images without a Configuration are skipped: they are neither counted in
                        // imageCount nor added to _badImages.
                        if (img.Configuration != null)
                        {
                            try
                            {
                                var imgPresentation = new ImagePresentation(img, thumbnailShowHighResolutionEvent, dispatcher, _projectManager);
                                imgPresentation.Visibility = false;
                                imgPresentation.ThumbnailVisibility = imgPresentation.Visibility;

                                // Checking the flag and adding to the layer inside one lock means
                                // UnloadingProject either sees the presentation already added or
                                // makes this thread dispose it and abort.
                                lock (this)
                                {
                                    if (_projectLoading)
                                    {
                                        add(imgPresentation);
                                        tempImagePresentation.Add(imgPresentation);
                                    }
                                    else
                                    {
                                        imgPresentation.Dispose();
                                        // Rethrown by the inner catch below, so cancellation ends
                                        // the whole loop instead of being logged as a bad image.
                                        throw new OperationCanceledException();
                                    }
                                }

                                // Applies the stored orientation for this camera configuration
                                // both to the ImageData and to the presentation, so the two
                                // rotations stay equal; HandleDataEvent relies on that when it
                                // compares them.
                                if (imageOffsets.Any(i => i.Key == img.Configuration.Name))
                                {
                                    var imageRotation = imageOffsets.FirstOrDefault(i => i.Key == img.Configuration.Name).Value;
                                    img.Rotation = imageRotation;
                                    imgPresentation.Rotate(imageRotation);
                                }

                                // imageCount counts only presentations that were created. With 10
                                // images of which 2 throw, the last message reads "Images loaded:
                                // 8 of 10", and the final messages use images.Count.
                                Interlocked.Increment(ref imageCount);
                                OnPresentationCreated?.Invoke(imageCount, $"Images loaded: {imageCount} of {totalCount}");
                            }
                            catch (OperationCanceledException)
                            {
                                throw;
                            }
                            catch (Exception e)
                            {
                                // One failed image does not stop the run; it is logged and
                                // recorded in _badImages, and the loop goes on.
                                Logger.LogWarning($"ImagesPresentationLayer: failed creating image presentation for {img.LineNumber}:{img.NumberInLine} {img.Configuration.Name}. {e.Message}");
                                _badImages.Add(img);
                            }
                        }
                    }

                    result = true;
                }
                catch (OperationCanceledException)
                {
                    ActivityMonitor.Cancelled(activityId);
                    Logger.LogInformation("ImagePresentation canceled");
                    OnCancelled?.Invoke();

                    result = false;
                }
                catch (Exception e)
                {
                    Logger.LogWarning("ImagePresentation failed. " + e.Message);
                    OnPresentationCreated?.Invoke(images.Count, $"Loading all {images.Count} images failed");

                    result = false;
                }
                finally
                {
                    // Runs on success, cancellation and failure alike, so the view is always
                    // updated and the activity closed.
                    OnPresentationCreated?.Invoke(images.Count, "Updating map...");
                    view.update();
                    stopwatch.Stop();
                    ActivityMonitor.Done(activityId);
                    // Only a completed run publishes its presentations to the dictionary.
                    if (result)
                    {
                        lock (this)
                        {
                            // Inserts in ascending UTC logged time. An id already present with a
                            // different presentation has the old one disposed before it is
                            // overwritten, so each id keeps exactly one live entry.
                            foreach(var p in tempImagePresentation.OrderBy(p => p.Image.LoggedImage.Time.ToDateTime(DateTimeKind.Utc)))
                            {
                                if (_imagePresentationDictionary.TryGetValue(p.ImageUniqueId, out var old) && old != p)
                                {
                                    old.Dispose();
                                }
                                _imagePresentationDictionary[p.ImageUniqueId] = p;
                            }
                        }
                        OnPresentationCreated?.Invoke(images.Count, $"Finished Loading all {images.Count} images in {stopwatch.ElapsedMilliseconds / 1000}s");
                        OnAllImagesLoaded?.Invoke();
                    }
                    // Reset whatever the outcome, so a later unload does not treat this run as
                    // still loading.
                    _projectLoading = false;
                    _mapRendering.Decrement(1);
                }
                
            }, _cancelImagePresentationsCreation.Token).ContinueWith(_ =>
            {
                _cancelImagePresentationsCreation.Dispose();
                _cancelImagePresentationsCreation = null;
            });
        }

        /// <summary>
        /// Cancels and then drops the recalculation source. Any exception from doing so is logged
        /// at debug level and swallowed.
        /// </summary>
        public void CancelRecalculatingFootprints()
        {

            try
            {
                
                _cancelImagePresentationsRecalculate?.Cancel();

                _cancelImagePresentationsRecalculate?.Dispose();
                _cancelImagePresentationsRecalculate = null;
            }
            catch (Exception e)
            {
                Logger.LogDebug("ImagePresentationLayer: canceled recalculating image presentations. " + e.Message);
            }

        }

        /// <summary>
        /// Recomputes footprint and GSD for every presentation on a background task, then
        /// recomputes the capture points layer if one is given. An empty or null dictionary closes
        /// the job group immediately.
        /// </summary>
        public void RecalculateFootprints(IProgressBarJobGroup jobGroup, CapturePointsLayer? capturePointsLayer)
        {
            if (_imagePresentationDictionary == null || _imagePresentationDictionary.Count == 0)
            {
                jobGroup.Done(false);
                return;
            }

            var itemPath = _imagePresentationDictionary.Keys.First();
            var imageData = _imagePresentationDictionary[itemPath].Image;
            PrimeFootPrintCalculator(imageData);

            var progress = jobGroup.AddJob("Calculating footprints");
            // Placeholder maximum until the task sets it to the real presentation count.
            progress.SetMax(100);
            // The lock covers only creating the source and starting the task; the task body
            // iterates the dictionary without holding it.
            lock (this)
            {
                _cancelImagePresentationsRecalculate = new CancellationTokenSource();
                var activityId = ActivityMonitor.Start("Recalculating image footprint...");
                Task.Run(() =>
                {
                    progress.SetMax(_imagePresentationDictionary.Count);

                    try
                    {
                        int count = 0;
                        foreach (var imgPresentation in _imagePresentationDictionary.Values)
                        {
                            count += 1;
                            // After cancellation the remaining items are passed over without
                            // calculation or progress updates, so the loop still ends normally and
                            // the finally block runs.
                            if (_cancelImagePresentationsRecalculate.IsCancellationRequested)
                            {
                                continue;
                            }
                            try
                            {
                                // Passing true to both calls goes through the IfNeeded methods for
                                // every presentation on each pass.
                                imgPresentation.CalculateFootprintIfNeeded(true);
                                imgPresentation.CalculateGsdIfNeeded(true);
                            }
                            catch (Exception e)
                            {
                                progress.UpdateProgress(1, "Failed " + imgPresentation.Image.NiceName);
                                Logger.LogWarning("ImagePresentationLayer: failed re-calculating footprint for " + imgPresentation.Image.NiceName + ". " + e.Message);
                            }
                            progress.UpdateProgress(1, "Calculated " + imgPresentation.Image.NiceName);
                        }


                    }
                    catch (Exception)
                    {
                        Logger.LogDebug("ImagePresentationLayer: RecalculateFootprints canceled");
                    }
                    finally
                    {
                        // Capture point footprints are recalculated even after a cancelled or
                        // failed image pass.
                        if (capturePointsLayer != null)
                        {
                            capturePointsLayer.RecalculateFootprints();
                        }
                    }

                }, _cancelImagePresentationsRecalculate.Token).ContinueWith(_ =>
                {
                    _projectEventGroup.FootPrintsUpdated.Signal();
                    progress.Close();
                    jobGroup.Done(false);
                    ActivityMonitor.Done(activityId);
                });
            }
        }

        /// <summary>
        /// A null list changes nothing. An empty list hides every thumbnail, because the predicate
        /// is then false for all of them.
        /// </summary>
        public void ShowImageThumbnails(List<string> imageIdList)
        {
            if (imageIdList == null)
            {
                return;
            }
            // Contains is a linear scan of the list, so the cost grows with the number of
            // presentations times the list length.
            ShowImageThumbnails(p => imageIdList.Contains(p.ImageUniqueId));
        }

        /// <summary>
        /// Same point hit test as GetImageThumbnailsAtPoint, with its duration also written to the
        /// debug log.
        /// </summary>
        public List<ImageData> ShowImageThumbnailsAtPoint(GeoPoint point)
        {
            var sw = Stopwatch.StartNew();
            var imageList = new ConcurrentBag<ImageData>();
            if (_imagePresentationDictionary != null)
            {
                lock (this)
                {
                    // A fresh source per call; cancelling it makes Parallel.ForEach throw
                    // OperationCanceledException, which is caught below, and the call then returns
                    // the matches collected so far.
                    _cancelImagePresentationsShow = new CancellationTokenSource();
                    var options = new ParallelOptions();
                    options.CancellationToken = _cancelImagePresentationsShow.Token;
                    options.MaxDegreeOfParallelism = Environment.ProcessorCount;
                    try
                    {
                        // Footprints are tested in parallel across all processors while the lock
                        // is held. The bag gathers hits from the worker threads, so the result
                        // order is not defined.
                        Parallel.ForEach(_imagePresentationDictionary.Values, options, p =>
                        {
                            if (_cancelImagePresentationsShow.IsCancellationRequested)
                            {
                                return;
                            }

                            // An image matches when its footprint polygon intersects a marker
                            // built from the point.
                            if (PrimitiveIntersection.isIntersecting(p.FootprintPolygon, new GeoMarker(point)))
                            {
                                imageList.Add(p.Image);
                            }
                        });
                    }
                    catch (Exception)
                    {
                        Logger.LogDebug("ImagePresentationLayer: ShowImageThumbnailsAtPoint canceled");
                    }
                    
                }
            }
            sw.Stop();
            Logger.LogDebug($"ShowImageThumbnailsAtPoint tool {sw.ElapsedMilliseconds}ms");
            return imageList.ToList();
        }

        /// <summary>
        /// Returns the images whose footprints contain the point without changing any visibility;
        /// the result order is not defined.
        /// </summary>
        public List<ImageData> GetImageThumbnailsAtPoint(GeoPoint point)
        {
            var imageList = new ConcurrentBag<ImageData>();
            if (_imagePresentationDictionary != null)
            {
                lock (this)
                {
                    _cancelImagePresentationsShow = new CancellationTokenSource();
                    var options = new ParallelOptions();
                    options.CancellationToken = _cancelImagePresentationsShow.Token;
                    options.MaxDegreeOfParallelism = Environment.ProcessorCount;
                    try
                    {
                        Parallel.ForEach(_imagePresentationDictionary.Values, options, p =>
                        {
                            if (_cancelImagePresentationsShow.IsCancellationRequested)
                            {
                                return;
                            }
                            if (PrimitiveIntersection.isIntersecting(p.FootprintPolygon, new GeoMarker(point)))
                            {
                                imageList.Add(p.Image);
                            }
                        });
                    }
                    catch (Exception)
                    {
                        Logger.LogDebug("ImagePresentationLayer: GetImageThumbnailsAtPoint canceled");
                    }

                }
            }
            return imageList.ToList();
        }


        /// <summary>
        /// Moves the presentation only when its thumbnail is visible or its image requests a
        /// thumbnail on the map. An unknown id does nothing, and showPolygon plays no part.
        /// </summary>
        public void BringImageToFront(string imageId, bool showPolygon)
        {
            if (_imagePresentationDictionary != null)
            {
                lock (this)
                {
                    if (_imagePresentationDictionary.TryGetValue(imageId, out var imagePresentation))
                    {
                        if (imagePresentation.ThumbnailVisibility || imagePresentation.Image.RequestThumbnailOnMap)
                        {
                            moveAhead(getFront(), imagePresentation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reorders the given presentations in the layer. Ids not in the dictionary are skipped,
        /// and an unknown direction is only logged.
        /// </summary>
        public void OrderImages(List<string> imageIdList, string direction)
        {
            if (_imagePresentationDictionary != null)
            {
                if (imageIdList.Count > 0)
                {
                    lock (this)
                    {
                        bool handled = false;
                        switch (direction)
                        {
                            case "front":
                                foreach (var id in imageIdList)
                                {
                                    if (_imagePresentationDictionary.ContainsKey(id))
                                    {
                                        bringToFront(_imagePresentationDictionary[id]);
                                    }
                                }
                                break;
                            case "back":
                                foreach (var id in imageIdList)
                                {
                                    if (_imagePresentationDictionary.ContainsKey(id))
                                    {
                                        sendToBack(_imagePresentationDictionary[id]);
                                    }
                                }
                                break;
                            case "forward":
                                foreach (var id in imageIdList)
                                {
                                    if (_imagePresentationDictionary.ContainsKey(id))
                                    {
                                        raise(_imagePresentationDictionary[id]);
                                    }
                                }
                                break;
                            case "backward":
                                foreach (var id in imageIdList)
                                {
                                    if (_imagePresentationDictionary.ContainsKey(id))
                                    {
                                        lower(_imagePresentationDictionary[id]);
                                    }
                                }
                                break;
                            // "rank" changes nothing in the switch; it leads to the rotation
                            // below, which only logs a position.
                            case "rank":
                                handled = true;
                                break;
                            default:
                                Logger.LogWarning("Unimplemented order: " + direction);
                                break;
                        }

                        if (handled)
                        {
                            // Requires at least one listed id to be in the dictionary, because
                            // element [0] is used. That element is the first match in dictionary
                            // order, not in list order.
                            var currentImagePresentations = _imagePresentationDictionary.Values.Where(img => imageIdList.Contains(img.ImageUniqueId)).ToList();
                            var originalFront = getFront();
                            if (originalFront == currentImagePresentations[0])
                            {
                                Logger.LogDebug($"{currentImagePresentations[0].Image.NiceName} is no 1");
                                return;
                            }
                            var item = originalFront;
                            int count = 1;
                            // Each pass sends the current front item back until the original front
                            // returns. The order ends up as it started, and the position of the
                            // target is logged. For example, with A, B, C and target C: A goes
                            // back, B goes back and C is logged as 3/3, then C goes back and A is
                            // at the front again.
                            do
                            {
                                sendToBack(item);

                                count++;
                                item = getFront();
                                if (item == currentImagePresentations[0])
                                {
                                    Logger.LogDebug($"{currentImagePresentations[0].Image.NiceName} is no {count}/{getNumberOfObjects()}");
                                }
                            }
                            while (item != originalFront && item != null);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows polygons only for listed ids among presentations whose thumbnail is visible or
        /// requested and hides the polygons of the rest of those. A null or empty list hides them
        /// all. Presentations outside that set keep their polygon state.
        /// </summary>
        public void ShowImagePolygons(List<string> imageIdList)
        {
            if (_imagePresentationDictionary != null)
            {
                lock (this)
                {
                    var activityId = ActivityMonitor.Start("Show image polygons...");
                    var imageList = _imagePresentationDictionary.Values.Where(img => img.ThumbnailVisibility || img.Image.RequestThumbnailOnMap);
                    if (imageIdList == null || imageIdList.Count == 0)
                    {
                        foreach (var imgPresentation in imageList)
                        {
                            imgPresentation.PolygonVisibility = false;
                        }
                    }
                    else
                    {
                        foreach (var imgPresentation in imageList)
                        {
                            if (imageIdList.Contains(imgPresentation.ImageUniqueId))
                            {
                                imgPresentation.PolygonVisibility = true;
                            }
                            else
                            {
                                imgPresentation.PolygonVisibility = false;
                            }
                        }
                    }
                    ActivityMonitor.Done(activityId);
                }



            }
        }

        /// <summary>
        /// Collects, in parallel under the lock, every presentation whose footprint intersects the
        /// polygon; the result order is not defined.
        /// </summary>
        public List<ImagePresentation> GetAllIntersectedImages(GeoPolygon polygon)
        {
            var imagePresentations = new ConcurrentBag<ImagePresentation>();
            lock (this)
            {
                Parallel.ForEach(_imagePresentationDictionary.Values, img =>
                {
                
                    if(PrimitiveIntersection.isIntersecting(polygon, img.FootprintPolygon))
                    {
                        imagePresentations.Add(img);
                    }
                });
            }
            return imagePresentations.ToList();
        }

        /// <summary>
        /// Selects presentations by the share of their own footprint that lies inside the polygon.
        /// The threshold is turned into 100 - threshold before comparing: with threshold 30, an
        /// image needs at least 70 percent of its footprint area inside the polygon.
        /// </summary>
        public List<ImagePresentation> GetAllImagesOverThreshold(GeoPolygon polygon, double threshold)
        {
            var imagePresentations = new ConcurrentBag<ImagePresentation>();
            threshold = 100-threshold;
            lock (this)
            {
                Parallel.ForEach(_imagePresentationDictionary.Values, img =>
                {
                    var imgPolygon = img.FootprintPolygon;
                    var (overlap, intersectedArea) = OverlapCalculator.Instance.FindIntersection(imgPolygon, polygon);
                    if (overlap != null)
                    {
                        var imgArea = OverlapCalculator.Instance.GetArea(imgPolygon);
                        // Percent of this image's area covered by the intersection. An
                        // intersection of 40 on an image of area 50 gives 80, which passes the 70
                        // limit from the example above.
                        var intersectionOnImageInPercent = (intersectedArea / imgArea) * 100;
                        if(intersectionOnImageInPercent >= threshold)
                        {
                            imagePresentations.Add(img);
                        }
                    }
                }
                );
            }
            return imagePresentations.ToList();
        }

        public ImagePresentation? GetImagePresentation(string imageId)
        {
            lock (this)
            {
                // Returns null when the id is not present.
                _imagePresentationDictionary.TryGetValue(imageId, out var imgPres);
                return imgPres;
            }
        }

        /// <summary>
        /// Only the flip client id loads orientations; any other id leaves the dictionary empty, so
        /// the loop below changes nothing.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            var currentFlips = new Dictionary<string, CameraOrientation>();

            if (clientId == (int)EventId.kFlip)
            {
                currentFlips = _projectEventGroup.FlipCameras.Data;
            }

            lock (this)
            {
                foreach (var img in _imagePresentationDictionary.Values)
                {
                    // Rotates only presentations whose configuration has a stored orientation that
                    // differs from the image's current Rotation, so repeated events do not rotate
                    // an image again.
                    if (currentFlips.Any(i => i.Key == img.Image.Configuration.Name && i.Value != img.Image.Rotation))
                    {
                        var imageRotation = currentFlips.FirstOrDefault(i => i.Key == img.Image.Configuration.Name && i.Value != img.Image.Rotation).Value;
                        img.Image.Rotation = imageRotation;
                        img.Rotate(imageRotation);
                    }
                }
            }
        }

        /// <summary>
        /// Sets each presentation's Visibility from the predicate and mirrors it into
        /// ThumbnailVisibility, touching only presentations whose state changes. It runs
        /// synchronously on the calling thread while holding the lock.
        /// </summary>
        private void ShowImageThumbnails(Func<ImagePresentation, bool> predicate)
        {
            if (_imagePresentationDictionary != null)
            {
                lock (this)
                {
                    var activityId = ActivityMonitor.Start("Showing thumbnails on map...");
                    // Cancels a previous show source first, then installs a fresh one that the
                    // finally block disposes and clears.
                    _cancelImagePresentationsShow?.Cancel();
                    _cancelImagePresentationsShow = new CancellationTokenSource();
                    try
                    {
                        _mapRendering.Increment(1);
                        {
                            foreach (var imgPresentation in _imagePresentationDictionary.Values)
                            {
                                if (_cancelImagePresentationsShow.IsCancellationRequested)
                                {
                                    continue;
                                }
                                var show = predicate(imgPresentation);
                                if (imgPresentation.Visibility != show)
                                {
                                    imgPresentation.Visibility = show;
                                    imgPresentation.ThumbnailVisibility = imgPresentation.Visibility;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        Logger.LogDebug("ImagePresentationLayer: ParallelShowImageThumbnails canceled");
                    }
                    finally
                    {
                        _cancelImagePresentationsShow.Dispose();
                        _cancelImagePresentationsShow = null;
                        ActivityMonitor.Done(activityId);
                        _mapRendering.Decrement(1);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a marker at the point and adds it to the layer. The field then holds only this
        /// newest marker.
        /// </summary>
        public void AddMarkerPoint(GeoPoint geoPoint)
        {
            lock (this)
            {
                _pointPresentation = new PointPresentation(geoPoint);
                add(_pointPresentation);
            }
        }

        /// <summary>
        /// Disposes the current marker and clears the field; calling it with no marker does
        /// nothing.
        /// </summary>
        public void RemoveMarkerPoint()
        {
            lock (this)
            {
                if (_pointPresentation != null)
                {
                    _pointPresentation.Dispose();
                    _pointPresentation = null;
                }
            }
        }

        /// <summary>
        /// Cancels any show pass, removes the constructor's two subscriptions and clears all event
        /// handlers. It then disposes every presentation and sets the dictionary to null, so the
        /// members guarded by null checks return early or empty afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_cancelImagePresentationsShow != null)
            {
                _cancelImagePresentationsShow.Cancel();
                _cancelImagePresentationsShow.Dispose();
                _cancelImagePresentationsShow = null;
            }
            _projectManager.OnUnloadingProject -= UnloadingProject;
            _projectEventGroup.FlipCameras.Unsubscribe(_dataEventDispatcher, (int)EventId.kFlip);
            OnPresentationCreated = null;
            OnAllImagesLoaded = null;
            OnCancelled = null;
            foreach (var img in _imagePresentationDictionary.Values)
            {
                img.Dispose();
            }
            _imagePresentationDictionary = null;
            base.Dispose(disposing);
        }


        /// <summary>
        /// Returns at once on null. Otherwise it only reads
        /// FootPrintCalculator.Instance.CalculationCount on the calling thread, so the singleton is
        /// reached there before any footprint work starts on a background task.
        /// </summary>
        private void PrimeFootPrintCalculator(ImageData? imageData)
        {
            if(imageData == null)
            {
                return;
            }
            var calculationCount = FootPrintCalculator.Instance.CalculationCount;
        }
    }
}
