/*
 * Draws map polygons that outline groups of images, keeping included and excluded images in
 * separate colours and separate line-number indexes. Each call to CreatePresentations cancels and
 * awaits any earlier run, then diffs the new image lists against the indexes on a worker thread.
 * Only lines that gained or lost images are rebuilt; their old polygons are removed and new ones
 * added on the UI dispatcher. Each polygon spans a run of consecutive images in one line, and one
 * ID map lets a later change to any image in the run find that polygon. A subscribed selection
 * value ("Both", "Included" or "Excluded") decides which polygons are visible.
 */
using SolviZa;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1WindowsFoundation.Window;
using VelvaTo.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiMap.Managers;
using iXProcess.Utils;

namespace iXProcess.MapManagement.ColorBalancing;

internal class ImageFootprintsLayer : PresentationLayer2D, IMapLayer, IDataEventHandler
{
    /// <summary>
    /// One run of images with consecutive NumberInLine values in a single line. Start is set when
    /// the run opens, and Stop stays null until CreateImageFootprints closes the run.
    /// </summary>
    internal class AggregateFootprint
    {
        public ImageData Start;
        public ImageData Stop;

        public AggregateFootprint(ImageData start)
        {
            Start = start;
        }
    }

    /// <summary>
    /// Guards only the step in Create that copies the caller's lists; ClearPresentations locks on
    /// the instance instead.
    /// </summary>
    private readonly object _lockObject = new ();
    /// <summary>
    /// Line number to the included images currently drawn for that line. A list is re-sorted by
    /// ImageID whenever an image joins an existing line, and the list is replaced with a new one
    /// when that happens.
    /// </summary>
    private readonly Dictionary<int, List<ImageData>> _lineImagesIncluded = new();
    private readonly Dictionary<int, List<ImageData>> _lineImagesExcluded = new();

    /// <summary>
    /// Every polygon added by this layer. One entry can cover several images.
    /// </summary>
    private List<ImageFootprintPresentation>
        _imageFootprintPresentation;
        /// <summary>
        /// Belongs to the most recent run; the next StartTaskAsync cancels it before starting its
        /// own.
        /// </summary>
        private CancellationTokenSource _cancelPresentationsCreation;
    private DataEventDispatcher _dataEventDispatcher;
    /// <summary>
    /// Key returned by Subscribe; Dispose needs it to unsubscribe.
    /// </summary>
    private int kEventSubscriptionKey;

    private EventGroups.ColorBalancingEventGroup _colorBalancingEventGroup;
    /// <summary>
    /// UniqueID to the polygon that covers that image. All images of one run map to the same
    /// polygon, so clearing any one of them finds it.
    /// </summary>
    private Dictionary<string, ImageFootprintPresentation> _imageIdToFootprintPresentation
        = new();
    /// <summary>
    /// In each colour pair the fill uses 192 in the channel where the outline uses 255, so the fill
    /// is a darker shade of the outline.
    /// </summary>
    private Color _clrIncludedImageFootprintOutline = new((byte) 0,(byte) 0, (byte)255);
    private Color _clrIncludedImageFootprintFill = new((byte) 0, (byte) 0, (byte)192);
    private Color _clrExcludedImageFootprintOutline = new((byte)255, 0, (byte)0);
    private Color _clrExcludedImageFootprintFill = new((byte)192, 0, (byte)0);
    /// <summary>
    /// The Create task of the latest run, kept so that the next run can wait for it to wind down.
    /// </summary>
    private Task _task;
    /// <summary>
    /// Raised while presentations are being built and lowered when that ends, whatever the outcome.
    /// </summary>
    private CounterDataEvent _mapRendering;

    public ImageFootprintsLayer(Dispatcher dispatcher, EventGroups.ColorBalancingEventGroup colorBalancingEventGroup, CounterDataEvent mapRendering)
    {
        _colorBalancingEventGroup = colorBalancingEventGroup;
        _imageFootprintPresentation = new List<ImageFootprintPresentation>();

        // Routes subscribed events to HandleDataEvent through the given dispatcher.
        _dataEventDispatcher = new DataEventDispatcher(this, dispatcher);
        kEventSubscriptionKey = _colorBalancingEventGroup.SwitchPolygons.Subscribe(_dataEventDispatcher);
        _mapRendering = mapRendering;
        // Applies the current selection once; the polygon list is still empty here, so nothing
        // changes yet.
        SwitchPolygons();
    }

    /// <summary>
    /// Because this is async void, callers cannot await it, and every exception is caught and
    /// logged here. A call made while an earlier one is running cancels that earlier run, which
    /// then ends through the OperationCanceledException branch.
    /// </summary>
    public async void CreatePresentations(List<ImageData> includedImages, List<ImageData> excludedImages)
    {
        var activityId = ActivityMonitor.Start("Creating image footprint presentations...");
        UiBusyCursor uiBusyCursor = null;
        // The busy cursor is created and disposed on the UI thread, because this method may resume
        // on a worker thread after the await.
        System.Windows.Application.Current.Dispatcher.Invoke(() => uiBusyCursor = new UiBusyCursor());
        try
        {
            // Incremented inside the try so that the Decrement in the finally block always
            // balances it.
            _mapRendering.Increment();
            await StartTaskAsync(includedImages, excludedImages);
        }
        catch (OperationCanceledException e)
        {
            Logger.LogDebug("ImageFootprintsLayer: Creating presentations was cancelled. " + e.Message);
            // A superseded run is recorded as cancelled, and the finally block still marks it
            // done.
            ActivityMonitor.Cancelled(activityId);
        }
        catch (Exception ex)
        {
            Logger.LogDebug("ImageFootprintsLayer: Creating presentations threw an exception: " + ex.Message);
        }
        finally
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() => uiBusyCursor?.Dispose());
            ActivityMonitor.Done(activityId);
            _mapRendering.Decrement();
        }
    }    

    private async Task StartTaskAsync(List<ImageData> includedImages, List<ImageData> excludedImages, CancellationToken cancellation = default)
    {
        // Store previous CTS instance and create new CTS
        CancellationTokenSource previousCts = _cancelPresentationsCreation;

        // Create new CTS linked to the cancellation token of the caller
        CancellationTokenSource newCts = CancellationTokenSource.CreateLinkedTokenSource(cancellation);

        // Replace instance variable to enable cancellation on subsequent calls
        _cancelPresentationsCreation = newCts;

        // Check if previous CTS was set
        if (previousCts != null)
        {
            // Cancel any previous ongoing operation
            previousCts.Cancel();

            // Wrapping awaited task in try/catch in case the awaited task does not transition to cancellation due to itself throwing an unhandled exception
            try 
            { 
                // Wait for awaited task to finish cancellation
                await _task; 
            }
            // Ignore errors
            catch
            { }
        }

        // Exit early if token has already been cancelled
        newCts.Token.ThrowIfCancellationRequested();

        // The task is stored before it is awaited, so a later call that overlaps this one can
        // cancel and await it.
        _task = Create(includedImages, excludedImages, newCts.Token);

        await _task;
    }

    /// <summary>
    /// Runs the diff on the thread pool and the drawing on the UI thread, with the index updates
    /// running in a fixed order. The ContinueWith runs whether the work finished, faulted or was
    /// cancelled, so awaiting this method waits for that continuation rather than for the work's
    /// own outcome.
    /// </summary>
    private async Task Create(List<ImageData> includedImages, List<ImageData> excludedImages,
        CancellationToken cancellationToken)
    {
        var activityId = ActivityMonitor.Start("Updating footprint presentations...");
        await Task.Run(() =>
        {
            // Checks before and after the copy so that a superseded run stops before it changes
            // the shared indexes.
            cancellationToken.ThrowIfCancellationRequested();

            var includedImagesCopy = new List<ImageData>(includedImages);
            var excludedImagesCopy = new List<ImageData>(excludedImages);

            lock (_lockObject)
            {
                includedImagesCopy = new List<ImageData>(includedImages);
                excludedImagesCopy = new List<ImageData>(excludedImages);
            }

            cancellationToken.ThrowIfCancellationRequested();

            // Removals run before additions. An image that changed line therefore drops out of its
            // old line first and is then added to its new one.
            var newlyRemovedIncludedImages = RemoveImageLinesFromDictionary(includedImagesCopy, _lineImagesIncluded);
            var newlyRemovedExcludedImages = RemoveImageLinesFromDictionary(excludedImagesCopy, _lineImagesExcluded);
            var newlyAddedIncludedImages = AddImageLinesToDictionary(includedImagesCopy, _lineImagesIncluded);
            var newlyAddedExcludedImages = AddImageLinesToDictionary(excludedImagesCopy, _lineImagesExcluded);

            // Lists every image now recorded on a line that gained or lost images. Its old polygon
            // must go, because the runs for that line are rebuilt from scratch.
            var includedImagesToClear = GetImagesToClear(newlyAddedIncludedImages, newlyRemovedIncludedImages, _lineImagesIncluded);
            var excludedImagesToClear = GetImagesToClear(newlyAddedExcludedImages, newlyRemovedExcludedImages, _lineImagesExcluded);
            // Invoke blocks the worker until the polygons are changed on the UI thread. Clearing
            // must come before drawing, or a rebuilt polygon would be removed again through its
            // images' IDs.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                Clear(newlyRemovedIncludedImages, newlyRemovedExcludedImages, includedImagesToClear, excludedImagesToClear);
                DrawNewPresentations(newlyAddedIncludedImages, newlyRemovedIncludedImages, _lineImagesIncluded,  _clrIncludedImageFootprintOutline, _clrIncludedImageFootprintFill, true);
                DrawNewPresentations(newlyAddedExcludedImages, newlyRemovedExcludedImages, _lineImagesExcluded, _clrExcludedImageFootprintOutline, _clrExcludedImageFootprintFill, false);
            });

            // Diagnostics only: they compare the ID map and the copies with the caller's lists
            // after drawing and change nothing.
            Logger.LogDebug($"Presentations after draw {_imageFootprintPresentation.Count}");
            var imagesCount = includedImages.Count + excludedImages.Count;
            if (_imageIdToFootprintPresentation.Count != imagesCount)
            {
                Logger.LogDebug("_imageIdToFootprintPresentation count does not match imagesCount!");
            }
            if (includedImages.Count != includedImagesCopy.Count)
            {
                Logger.LogDebug("includedImages count does not match includedImagesCopy count!");
            }

            if (excludedImages.Count != excludedImagesCopy.Count)
            {
                Logger.LogDebug("excludedImages count does not match excludedImagesCopy count!");
            }
        }, cancellationToken).ContinueWith(_ =>
        {
            // Runs for every outcome of the work, so the activity started above is always closed.
            ActivityMonitor.Done(activityId);
        });
    }

    /// <summary>
    /// Clears the image footprint presentations for new, changed and removed images
    /// </summary>
    private void Clear(List<ImageData> newlyRemovedIncludedImages, List<ImageData> newlyRemovedExcludedImages, List<ImageData> changedIncludedLines,
        List<ImageData> changedExcludedLines)
    {
        // With no polygons drawn there is nothing to remove. This also covers the first run.
        if (_imageFootprintPresentation.Count == 0)
        {
            return;
        }

        var removedLines = new List<string>();
        removedLines.AddRange(newlyRemovedIncludedImages.Select(i => i.UniqueID));
        removedLines.AddRange(newlyRemovedExcludedImages.Select(i => i.UniqueID));
        removedLines.AddRange(changedIncludedLines.Select(i => i.UniqueID));
        removedLines.AddRange(changedExcludedLines.Select(i => i.UniqueID));

        // An image can appear both as removed and as part of a changed line, so the IDs are made
        // distinct before lookup.
        removedLines = removedLines.Distinct().ToList();

        if (removedLines.Count > 0)
        {
            foreach (var id in removedLines)
            {
                // Each ID is handled on its own, so a failure on one is logged and the rest are
                // still processed.
                try
                {
                     if (_imageIdToFootprintPresentation.TryGetValue(id, out var existingPres) && existingPres != null)
                     {
                          _imageFootprintPresentation.Remove(existingPres);
                         // Only this ID's map entry is dropped here. The polygon's other images
                         // still point to it until their own IDs come up in this loop.
                         _imageIdToFootprintPresentation.Remove(id);
                        // Only polygons that are attached to a viewport are removed from the layer
                        // and disposed.
                        if (existingPres.OwnerViewport != null)
                        {
                            remove(existingPres);
                            existingPres.Dispose();
                        }
                    }
                }
                catch
                {
                    Logger.LogDebug("_imageFootprintPresentation");
                }
            }
        }
    }

    /// <summary>
    /// Returns list of images that need to be removed based on change in visibility of affected lines
    /// when clearing image footprint presentations 
    /// </summary>
    private List<ImageData> GetImagesToClear(
        Dictionary<int, List<ImageData>> newlyAddedImages, 
        List<ImageData> newlyRemovedImages, 
        Dictionary<int, List<ImageData>> lineImageDictionary)
    {
        var imagesToClear = new List<ImageData>();
        if (newlyAddedImages.Count > 0)
        {
            foreach (var lineNumber in newlyAddedImages.Keys)
            {
                var overlappingImages = new List<ImageData>();
                // When the key is missing, TryGetValue sets the out value to null, which replaces
                // the new list. The null check is what skips that line.
                lineImageDictionary.TryGetValue(lineNumber, out overlappingImages);
                if (overlappingImages != null)
                {
                    imagesToClear.AddRange(overlappingImages);
                }
            }
        }

        if (newlyRemovedImages.Count > 0)
        {
            foreach (var image in newlyRemovedImages)
            {
                var overlappingImages = new List<ImageData>();
                // A removed image's line keeps contributing only if other images still remain in
                // it.
                lineImageDictionary.TryGetValue(image.LineNumber, out overlappingImages);
                if (overlappingImages != null)
                {
                    imagesToClear.AddRange(overlappingImages);
                }
            }
        }

        return imagesToClear;
    }

    /// <summary>
    /// Draws new presentations from new images added, new overlapping images and newly removed images.
    /// Removed images will be part of image presentations affected by the removal.
    /// </summary>
    private void DrawNewPresentations(
        Dictionary<int, List<ImageData>> newlyAddedImages,
        List<ImageData> newlyRemovedImages,
        Dictionary<int, List<ImageData>> lineImageDictionary,
        Color outlineClr, 
        Color fillClr, 
        bool isIncluded)
    {
        // An empty index means every line of this kind was removed, and Clear has already taken
        // their polygons away.
        if (lineImageDictionary.Count == 0)
        {
            return;
        }

        var imagesToProcess = new Dictionary<int, List<ImageData>>();
        if (newlyAddedImages.Count > 0)
        {
            foreach (var lineNumber in newlyAddedImages.Keys)
            {
                if (!imagesToProcess.ContainsKey(lineNumber))
                {
                    var lineImages = new List<ImageData>();
                    lineImageDictionary.TryGetValue(lineNumber, out lineImages);
                    if (lineImages != null)
                    {
                        imagesToProcess.Add(lineNumber, lineImages);
                    }
                }
            }
        }

        // A line that lost some images must be redrawn because its runs may now be split. A line
        // that lost every image has no key left and is skipped.
        foreach (var image in newlyRemovedImages)
        {
            if (!imagesToProcess.ContainsKey(image.LineNumber))
            {
                var lineImages = new List<ImageData>();
                lineImageDictionary.TryGetValue(image.LineNumber, out lineImages);
                if (lineImages != null)
                {
                    imagesToProcess.Add(image.LineNumber, lineImages);
                }
            }
        }

        CreateImageFootprints(imagesToProcess, outlineClr, fillClr, isIncluded);
    }

    /// <summary>
    /// Adds new images to line image dictionary and returns dictionary of images to be processed for drawing
    /// </summary>
    private Dictionary<int, List<ImageData>> AddImageLinesToDictionary(List<ImageData> images,
        Dictionary<int, List<ImageData>> lineImageDictionary)
    {
        var imagesToProcess = new Dictionary<int, List<ImageData>>();
        foreach (var image in images)
        {
            if (!lineImageDictionary.TryGetValue(image.LineNumber, out var lineImages))
            {
                lineImages = new List<ImageData>();
                lineImages.Add(image);
                lineImageDictionary.Add(image.LineNumber, lineImages);
                var newImages = new List<ImageData>();
                newImages.Add(image);
                imagesToProcess.Add(image.LineNumber, newImages);
            }
            else
            {
                // A UniqueID already in the line is skipped, so a duplicate input or an image that
                // was drawn earlier is not added twice.
                if (lineImages.Exists(img => img.UniqueID == image.UniqueID))
                {
                    continue;
                }

                lineImages.Add(image);
                // Sorting produces a new list, so the next image on this line fetches that list
                // again through TryGetValue.
                lineImageDictionary[image.LineNumber] = lineImages.OrderBy(i => i.ImageID).ToList();
                if (!imagesToProcess.TryGetValue(image.LineNumber, out var existingImages))
                {
                    existingImages = new List<ImageData>();
                    existingImages.Add(image);
                    imagesToProcess.Add(image.LineNumber, existingImages);
                }
                else
                {
                    existingImages.Add(image);
                    imagesToProcess[image.LineNumber] = existingImages.OrderBy(i => i.ImageID).ToList();
                }
            }
        }

        return imagesToProcess;
    }

    /// <summary>
    /// Removes image lines from line images dictionary and returns a list of removed images.
    /// This method also removes all images for removed lines from the line image dictionary.
    /// </summary>
    private List<ImageData> RemoveImageLinesFromDictionary(List<ImageData> images,
        Dictionary<int, List<ImageData>> lineImageDictionary)
    {
        var newlyRemovedImages = new List<ImageData>();
        var lineNumbers = images.Select(image => image.LineNumber).Distinct().ToList();
        var uniqueIdSet = images.Select(image => image.UniqueID).ToList();
        
        #region Clear Removed Lines

        // Keys are collected first because the dictionary cannot be changed while it is being
        // enumerated.
        var keysToRemove = new List<int>();

        foreach (var dictionaryItem in lineImageDictionary)
        {
            if (!lineNumbers.Contains(dictionaryItem.Key))
            {
                keysToRemove.Add(dictionaryItem.Key);
                newlyRemovedImages.AddRange(dictionaryItem.Value);
            }
        }

        foreach (var key in keysToRemove)
        {
            lineImageDictionary.Remove(key);
        }
        
        #endregion
        
        // Changing the value lists does not alter the dictionary itself, so it can be enumerated
        // here. Removals from each list are collected first for the same reason as above.
        foreach (var lineItems in lineImageDictionary)
        {
            var removedImageIds = lineItems.Value.Select(i => i.UniqueID).Where(i => !uniqueIdSet.Contains(i)).ToList();
            var removedImagesInLine = new List<ImageData>();
            foreach (var lineImage in lineItems.Value)
            {
                if (removedImageIds.Contains(lineImage.UniqueID))
                {
                    removedImagesInLine.Add(lineImage);
                    newlyRemovedImages.Add(lineImage);
                }
            }

            foreach (var removedImage in removedImagesInLine)
            {
                lineItems.Value.Remove(removedImage);
            }
        }

        return newlyRemovedImages;
    }

    /// <summary>
    /// Splits each line into runs of consecutive NumberInLine values and builds one four-point
    /// polygon per run. Two corners come from each end image, chosen by ImageID order and flight
    /// direction. The code assumes every line list is non-empty and that every footprint has at
    /// least two corners.
    /// </summary>
    private void CreateImageFootprints(Dictionary<int, List<ImageData>> imageDictionary,
        Color outlineClr, Color fillClr, bool isIncluded)
    {
        foreach (var images in imageDictionary)
        {
            var imagesByLineNumber = images.Value.OrderBy(i => i.NumberInLine).ToList();
            var aggregateImages = new List<AggregateFootprint>();
            var priorImage = imagesByLineNumber.First();
            var image = new AggregateFootprint(imagesByLineNumber.First());

            // A gap greater than one closes the current run. Example: numbers 1, 2, 3, 6, 7 give
            // the runs 1–3 and 6–7. An equal number does not open a new run.
            for (var i = 1; i < imagesByLineNumber.Count; i++)
            {
                var currentImage = imagesByLineNumber[i];
                if (currentImage.NumberInLine > priorImage.NumberInLine + 1)
                {
                    image.Stop = priorImage;
                    aggregateImages.Add(image);

                    image = new AggregateFootprint(currentImage);
                }

                priorImage = currentImage;
            }

            image.Stop = priorImage;
            aggregateImages.Add(image);

            foreach (var aggregateImage in aggregateImages)
            {
                var geoPoints = new List<GeoPoint>();
                List<GeoPoint> firstImageFootprintCorners;
                List<GeoPoint> secondImageFootprintCorners;
                // The image with the lower ImageID supplies the first corners. For a one-image run
                // Start and Stop are the same image, so both sets are the same.
                if (aggregateImage.Start.ImageID < aggregateImage.Stop.ImageID)
                {
                    firstImageFootprintCorners = aggregateImage.Start.FootPrintCorners;
                    secondImageFootprintCorners = aggregateImage.Stop.FootPrintCorners;
                }
                else
                {
                    firstImageFootprintCorners = aggregateImage.Stop.FootPrintCorners;
                    secondImageFootprintCorners = aggregateImage.Start.FootPrintCorners;
                }

                // When both ends share a line, mission and pass, the polygon is the second image's
                // corners 0 and 1 followed by the first image's last two corners. For a single
                // image with four corners this gives corners 0, 1, 2 and 3, which is its whole
                // footprint.
                if (aggregateImage.Start.LineNo == aggregateImage.Stop.LineNo &&
                    aggregateImage.Start.MissionNo == aggregateImage.Stop.MissionNo &&
                    aggregateImage.Start.LinePass == aggregateImage.Stop.LinePass)
                {
                    for (var option1 = 0; option1 < 2; option1++)
                    {
                        geoPoints.Add(secondImageFootprintCorners[option1]);
                    }

                    for (var option1 = firstImageFootprintCorners.Count - 2;
                         option1 < firstImageFootprintCorners.Count;
                         option1++)
                    {
                        geoPoints.Add(firstImageFootprintCorners[option1]);
                    }
                }
                else
                {
                    // FindFlightDirections is computed from this line's images of the same mission
                    // and indexed by LineNo. An end counts as reversed when its ground track
                    // differs from that direction by more than 90 degrees.
                    var startMissionImages =
                        FlightDirection.FindFlightDirections(imagesByLineNumber.Where(i =>
                            i.MissionNo == aggregateImage.Start.MissionNo).ToList());
                    var startDirection =
                        startMissionImages[
                            aggregateImage.Start.LineNo];
                    var startTrackingAngle = aggregateImage.Start.GetGroundTrack();
                    var startIsReverse = Math.Abs(MathExtended.DeltaAngleDegrees(startDirection, startTrackingAngle)) >
                                         90;
                    
                    var stopMissionImages =
                        FlightDirection.FindFlightDirections(imagesByLineNumber.Where(i =>
                            i.MissionNo == aggregateImage.Stop.MissionNo).ToList());
                    var stopDirection =
                        stopMissionImages[
                            aggregateImage.Stop.LineNo];
                    var stopTrackingAngle = aggregateImage.Stop.GetGroundTrack();
                    var stopIsReverse = Math.Abs(MathExtended.DeltaAngleDegrees(stopDirection, stopTrackingAngle)) >
                                        90;

                    // Both ends fly the same way, so the pairing depends on the ImageID order
                    // combined with that direction. Either the last corners of one image join the
                    // first corners of the other, or the reverse.
                    if (startIsReverse == stopIsReverse)
                    {
                        if (aggregateImage.Start.ImageID > aggregateImage.Stop.ImageID && !startIsReverse ||
                            aggregateImage.Start.ImageID < aggregateImage.Stop.ImageID && startIsReverse)
                        {
                            for (var option1 = secondImageFootprintCorners.Count - 2;
                                 option1 < secondImageFootprintCorners.Count;
                                 option1++)
                            {
                                geoPoints.Add(secondImageFootprintCorners[option1]);
                            }

                            for (var option1 = 0; option1 < 2; option1++)
                            {
                                geoPoints.Add(firstImageFootprintCorners[option1]);
                            }
                        }
                        else
                        {
                            for (var option1 = 0; option1 < 2; option1++)
                            {
                                geoPoints.Add(secondImageFootprintCorners[option1]);
                            }

                            for (var option1 = firstImageFootprintCorners.Count - 2;
                                 option1 < firstImageFootprintCorners.Count;
                                 option1++)
                            {
                                geoPoints.Add(firstImageFootprintCorners[option1]);
                            }
                        }
                    }
                    else
                    {
                        if (aggregateImage.Start.ImageID > aggregateImage.Stop.ImageID)
                        {
                            for (var option1 = secondImageFootprintCorners.Count - 2;
                                 option1 < secondImageFootprintCorners.Count;
                                 option1++)
                            {
                                geoPoints.Add(secondImageFootprintCorners[option1]);
                            }

                            for (var option1 = firstImageFootprintCorners.Count - 2;
                                 option1 < firstImageFootprintCorners.Count;
                                 option1++)
                            {
                                geoPoints.Add(firstImageFootprintCorners[option1]);
                            }
                        }
                        else
                        {
                            for (var option1 = 0; option1 < 2; option1++)
                            {
                                geoPoints.Add(secondImageFootprintCorners[option1]);
                            }

                            for (var option1 = 0; option1 < 2; option1++)
                            {
                                geoPoints.Add(firstImageFootprintCorners[option1]);
                            }
                        }
                    }
                }

                // The UniqueIDs of every image in the run, from Start through Stop inclusive,
                // become the polygon's Id.
                var id = imagesByLineNumber.Where(i => i.NumberInLine >= aggregateImage.Start.NumberInLine && i.NumberInLine <= aggregateImage.Stop.NumberInLine).Select(i => i.UniqueID).ToList();
                
                AddToImageFootprintPresentation(geoPoints, outlineClr, fillClr, isIncluded, id);
            }
        }
    }

    /// <summary>
    /// Visibility is taken from the current selection when the polygon is created, so new polygons
    /// match whatever the selection is. SwitchPolygons only updates polygons that already exist.
    /// </summary>
    private void AddToImageFootprintPresentation(List<GeoPoint> geoPoints, Color outlineClr,
        Color fillClr, bool isIncluded, 
        List<string> id)
    {
        var imageFootprintPresentation = new ImageFootprintPresentation(geoPoints);

        imageFootprintPresentation.Visibility = IsVisible(isIncluded);
        imageFootprintPresentation.IsIncluded = isIncluded;
        imageFootprintPresentation.Id = id;

        imageFootprintPresentation.Polygon.FillColor = fillClr;
        imageFootprintPresentation.Polygon.PrimitiveColor = outlineClr;

        // Equality is decided by the presentation's own Equals. If an equal polygon is already
        // listed, the new one is neither drawn nor mapped.
        if (!_imageFootprintPresentation.Any(p => p.Equals(imageFootprintPresentation)))
        {
            _imageFootprintPresentation.Add(imageFootprintPresentation);
            if (imageFootprintPresentation.OwnerViewport == null)
            {
                add(imageFootprintPresentation);

                // Excluded polygons are brought to the front and included ones sent to the back,
                // so excluded outlines are drawn over included ones where they overlap.
                if (!imageFootprintPresentation.IsIncluded)
                {
                    bringToFront(imageFootprintPresentation);
                }
                else
                {
                    sendToBack(imageFootprintPresentation);
                }
            }

            foreach (var i in imageFootprintPresentation.Id)
            {
                // If the key already exists, TryAdd fails and the indexer overwrites it, so each
                // ID ends up pointing to the newest polygon that covers it.
                if (!_imageIdToFootprintPresentation.TryAdd(i, imageFootprintPresentation))
                {
                    _imageIdToFootprintPresentation[i] = imageFootprintPresentation;
                }
            }
        }
    }

    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        // Only events with client id 0 re-apply visibility; any other id is ignored.
        if (clientId == 0)
        {
            SwitchPolygons();
        }
    }

    /// <summary>
    /// "Both" shows everything, "Included" shows only included polygons, and "Excluded" hides
    /// included ones. Any other value, including null, shows the polygon.
    /// </summary>
    private bool IsVisible(bool isIncluded)
    {
        var tabSelected = _colorBalancingEventGroup.SwitchPolygons.Data;

        if (tabSelected == "Both")
        {
            return true;
        }

        if (tabSelected == "Included")
        {
            return isIncluded;
        }

        if (tabSelected == "Excluded" && isIncluded)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Re-applies the selection to existing polygons. Unlike IsVisible, a value other than the
    /// three known ones leaves visibility as it is.
    /// </summary>
    private void SwitchPolygons()
    {
        var tabSelected = _colorBalancingEventGroup.SwitchPolygons.Data;

        if (tabSelected == "Both")
        {
            foreach (var presentation in _imageFootprintPresentation)
            {
                presentation.Visibility = true;
            }

            return;
        }

        if (tabSelected == "Included")
        {
            foreach (var presentation in _imageFootprintPresentation)
            {
                presentation.Visibility = presentation.IsIncluded;
            }

            return;
        }

        if (tabSelected == "Excluded")
        {
            foreach (var presentation in _imageFootprintPresentation)
            {
                presentation.Visibility = !presentation.IsIncluded;
            }
        }
    }

    /// <summary>
    /// Detaches and disposes attached polygons and empties both polygon collections. With fullClear
    /// the line indexes are also emptied, so the next run treats every image as new; without it the
    /// indexes would still report lines as drawn.
    /// </summary>
    private void ClearPresentations(bool fullClear)
    {
        lock (this)
        {
            if (_imageFootprintPresentation != null)
            {
                foreach (var imageFootprintPresentation in _imageFootprintPresentation)
                {
                    if (imageFootprintPresentation.OwnerViewport != null)
                    {
                        remove(imageFootprintPresentation);
                        imageFootprintPresentation.Dispose();
                    }
                }

                _imageFootprintPresentation.Clear();
                _imageIdToFootprintPresentation.Clear();

                if (fullClear)
                {
                    _lineImagesIncluded.Clear();
                    _lineImagesExcluded.Clear();
                }
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        // Unsubscribing comes first so that no selection event reaches the collections while they
        // are cleared. After they are set to null, the layer must not be used for drawing or
        // switching again.
        _colorBalancingEventGroup.SwitchPolygons.Unsubscribe(kEventSubscriptionKey);
        ClearPresentations(true);
        _imageFootprintPresentation = null;
        _imageIdToFootprintPresentation = null;
        base.Dispose(disposing);
    }

    public string Title => "Image Footprints Layer";

    public DisplayObject DisplayObject => this;

    /// <summary>
    /// Explicit interface member that passes straight through to the layer's own Visibility.
    /// </summary>
    bool IMapLayer.Visibility
    {
        get { return Visibility; }
        set { Visibility = value; }
    }
}
