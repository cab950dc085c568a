/*
 * Builds and shows map presentations for capture point overlaps. CreatePresentations cancels any
 * earlier build, clears the old presentations and then, on a worker task, creates one hidden
 * CapturePointOverlapPresentation for each overlap that has an RGB image. Each one is added both
 * to this layer and to a concurrent bag. Only a build that finishes its loop sets _overlapsReady;
 * until then ShowOverlap, ShowOverlaps, HideAll and GetOverlapPresentation do nothing or return
 * null. ShowOverlap and ShowOverlaps share one cancellation source, so each new request cancels
 * the previous visibility pass. Every background job keeps the _mapRendering counter raised while
 * it runs.
 */
using DalveRix.Logging;
using SolviZa;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiMap.Managers;
using iXProcess.Utils;
using DalveRix.DataEvents;
using DalveRix.Utils;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiProgressBar;
using P1WindowsFoundation.UiProgressBarDialog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using VelvaTo.CameraSystem;
using P1WindowsFoundation.Window;
using static iXProcess.MapManagement.CapturePoints.CapturePointPresentation;

namespace iXProcess.MapManagement.Overlaps
{
    class CapturePointOverlapLayer : PresentationLayer2D, IMapLayer
    {
        private bool _disposed = false;
        /// <summary>
        /// Written by the build task and read by parallel visibility passes, hence a concurrent
        /// collection; Dispose sets it to null.
        /// </summary>
        private ConcurrentBag<CapturePointOverlapPresentation> _overlapPresentations = new ConcurrentBag<CapturePointOverlapPresentation>();
        /// <summary>
        /// Belongs to the build in progress; it is replaced on each CreatePresentations call and
        /// can also be cancelled from the progress bar's cancel callback.
        /// </summary>
        private CancellationTokenSource _cancelPresentationsCreation;
        /// <summary>
        /// Shared by ShowOverlap and ShowOverlaps; ClearPresentations cancels it and sets it to
        /// null.
        /// </summary>
        private CancellationTokenSource _cancelOverlapsPresentations;
        /// <summary>
        /// True only after a build loop has run to its end; the show, hide and lookup methods check
        /// it first, and IsLoaded reports it.
        /// </summary>
        private bool _overlapsReady = false;
        private OverlapEventGroup _overlapEventGroup;
        private Dispatcher _dispatcher;
        private CounterDataEvent _mapRendering;
        private IWindowManager _windowManager;
        private IPreviewKeyboardHandler _keyboardHandler;
        private ImageFootprint _footprintMode;

        public CapturePointOverlapLayer(OverlapEventGroup overlapEventGroup, Dispatcher dispatcher, CounterDataEvent mapRendering, IWindowManager windowManager, IPreviewKeyboardHandler keyboardHandler)
        {
            _overlapEventGroup = overlapEventGroup;
            _dispatcher = dispatcher;
            _mapRendering = mapRendering;
            _windowManager = windowManager;
            _keyboardHandler = keyboardHandler;
        }

        public void CreatePresentations(List<Project.Overlap> overlaps)
        {
            // Monitor locks are reentrant, so the nested lock in ClearPresentations does not block
            // here. The lock covers only the setup; the task body runs after the lock is released.
            lock (this)
            {
                if (_disposed) return;
                 
                int activityId = ActivityMonitor.Start("Creating overlap presentations...");
                // Cancelling first makes an older build task stop at its next per-overlap check
                // instead of adding presentations after the clear below.
                _cancelPresentationsCreation?.Cancel();
                _cancelPresentationsCreation?.Dispose();
                _cancelPresentationsCreation = new CancellationTokenSource();

                // Old presentations are removed, whether their build finished or was just cancelled.
                _overlapsReady = false;
                ClearPresentations();

                var options = new ParallelOptions { CancellationToken = _cancelPresentationsCreation.Token, MaxDegreeOfParallelism = Environment.ProcessorCount };
                // The callback reads the field when it fires, so it cancels whichever build is
                // current at that moment.
                var jobGroup = MultiProgressBar.Create("Create Overlaps", false, () => _cancelPresentationsCreation?.Cancel());
                var progress = jobGroup.AddJob("Creating overlaps on map");
                // The maximum counts all overlaps, but only RGB ones advance the bar: with 10
                // overlaps of which 4 have an RGB image, the bar ends at 4 of 10.
                progress.SetMax(overlaps.Count);
                UiBusyCursor uiBusyCursor = null;
                // Invoke is synchronous, so the busy cursor exists on the UI thread before the
                // task starts; it is disposed on the UI thread again in finally.
                Application.Current.Dispatcher.Invoke(() => uiBusyCursor = new UiBusyCursor());
                // ActivityMonitor.Done runs in a continuation, so the activity ends whether the
                // task finished, was cancelled or failed.
                Task.Run(() =>
                {
                    try
                    {
                        _mapRendering.Increment();
                        foreach (var overlap in overlaps)
                        {
                            // Checked once per overlap, so cancellation takes effect between
                            // presentations, not inside a constructor.
                            options.CancellationToken.ThrowIfCancellationRequested();
                            // An overlap is kept when either side exists and is RGB: a NIR
                            // FromImage with an RGB ToImage is kept, while two NIR images or two
                            // null images are skipped.
                            if ((overlap.ToImage != null && overlap.ToImage.Configuration.ColorType == CameraColor.RGB) || 
                                (overlap.FromImage != null && overlap.FromImage.Configuration.ColorType == CameraColor.RGB))
                            {
                                var presentation =
                                    new CapturePointOverlapPresentation(overlap, _overlapEventGroup, _dispatcher, ImageFootprint.RgbOnly);
                                presentation.Visibility = false;
                                add(presentation);
                                _overlapPresentations.Add(presentation);
                                progress.IncrementProgress();
                            }
                        }
                        _overlapsReady = true;
                    }
                    catch (OperationCanceledException)
                    {
                        Logger.LogDebug("OverlapLayer: create overlap presentations canceled");
                    }
                    catch (Exception ex)
                    {
                        // Any other exception ends the build here; the partial set is not marked as ready.
                        Logger.LogError($"OverlapLayer: create overlap presentations failed: {ex}");
                    }
                    finally
                    {
                        // Runs on every exit path, closing the progress UI, restoring the cursor
                        // and lowering the render counter.
                        progress.Close();
                        jobGroup.Done(false);
                        Application.Current.Dispatcher.Invoke(() => {uiBusyCursor?.Dispose();});
                        _mapRendering.Decrement();
                    }

                }).ContinueWith(a => ActivityMonitor.Done(activityId));
            }
        }

        public bool IsRgb { get; set; }

        public void ShowOverlap(int id)
        {
            // Before a build completes, the request is dropped, not queued.
            if (!_overlapsReady) return;

            // Cancelling the earlier pass stops it from overwriting the visibility set by this
            // newer one.
            _cancelOverlapsPresentations?.Cancel();
            _cancelOverlapsPresentations?.Dispose();
            _cancelOverlapsPresentations = new CancellationTokenSource();
            var options = new ParallelOptions { CancellationToken = _cancelOverlapsPresentations.Token, MaxDegreeOfParallelism = Environment.ProcessorCount };
            // Registered with Terminator before the task starts and removed again in the task's
            // finally block.
            Terminator.AddCancelJob(_cancelOverlapsPresentations);
            // The token is also passed to Task.Run, so a request cancelled before it starts never
            // runs its body, including the counter increment.
            Task.Run(() =>
            {
                try
                {
                    _mapRendering.Increment();
                    // Each presentation ends up visible exactly when its OverlapId equals id: for
                    // id 7, overlap 7 is shown and every other presentation is hidden.
                    Parallel.ForEach(_overlapPresentations, options,
                        item => { item.Visibility = item.OverlapId == id; });
                }
                catch (OperationCanceledException)
                {
                    Logger.LogDebug("OverlapLayer: Show overlaps canceled");
                }
                finally
                {
                    _mapRendering.Decrement();
                    Terminator.RemoveCancelJob(_cancelOverlapsPresentations);
                }
            }, _cancelOverlapsPresentations.Token);
        }

        public void ShowOverlaps(List<int> ids, Viewport2D viewport)
        {
            if (!_overlapsReady)
            {
                return;
            }
            // Unlike ShowOverlap, this path shows a busy cursor and an activity, and it redraws
            // the viewport afterwards.
            var activityId = ActivityMonitor.Start("Showing overlaps on map...");
            UiBusyCursor uiBusyCursor = null;
            Application.Current.Dispatcher.Invoke(() => uiBusyCursor = new UiBusyCursor());
            _cancelOverlapsPresentations?.Cancel();
            _cancelOverlapsPresentations?.Dispose();
            _cancelOverlapsPresentations = new CancellationTokenSource();
            var options = new ParallelOptions { CancellationToken = _cancelOverlapsPresentations.Token, MaxDegreeOfParallelism = Environment.ProcessorCount };
            Task.Run(() =>
            {
                try
                {
                    _mapRendering.Increment();
                    // Visibility follows membership in ids: with ids [3, 5], the presentations of
                    // overlaps 3 and 5 are shown and all others hidden; an empty list hides all of
                    // them.
                    Parallel.ForEach(_overlapPresentations, options,
                        item => { item.Visibility = ids.Contains(item.OverlapId); });
                    // A cancelled pass throws before reaching this line, so the viewport is
                    // updated only after a full pass.
                    viewport.update();
                }
                catch (OperationCanceledException)
                {
                    Logger.LogDebug("OverlapLayer: Show overlaps canceled");
                }
                finally
                {
                    _mapRendering.Decrement();
                    Application.Current.Dispatcher.Invoke(() => { uiBusyCursor?.Dispose(); });
                    ActivityMonitor.Done(activityId);
                }
            });
        }

        public void HideAll()
        {
            if (!_overlapsReady) return;

            lock (this)
            {
                // Runs synchronously on the caller's thread under the layer lock, unlike the show
                // methods.
                foreach (CapturePointOverlapPresentation presentation in _overlapPresentations)
                {
                    if (presentation != null)
                    {
                        presentation.Visibility = false;
                    }
                }
            }
        }

        public OverlapPresentationBase GetOverlapPresentation(int id)
        {
            if (!_overlapsReady) return null;
            
            lock (this)
            {
                // Returns the first presentation with that OverlapId, or null if none matches.
                return _overlapPresentations.FirstOrDefault(p => p.OverlapId == id);
            }
        }

        public void SetFootprintMode(bool isRgb)
        {
            _footprintMode = isRgb ? ImageFootprint.RgbOnly : ImageFootprint.NirOnly;
        }

        /// <summary>
        /// Called from CreatePresentations while it holds the lock, and from Dispose.
        /// </summary>
        private void ClearPresentations()
        {
            using var activity = new ScopedActivity("Clear Overlaps from map...");
            lock (this)
            {
                // A running visibility pass is cancelled first, so it stops touching presentations
                // that are about to be disposed.
                if (_cancelOverlapsPresentations != null)
                {
                    _cancelOverlapsPresentations.Cancel();
                    _cancelOverlapsPresentations.Dispose();
                    _cancelOverlapsPresentations = null;
                }

                if (_overlapPresentations != null)
                {
                    foreach (var presentation in _overlapPresentations)
                    {
                        // Each presentation is detached from the layer before it is disposed, and
                        // the bag is emptied afterwards.
                        remove(presentation);
                        presentation.Dispose();
                    }
                    _overlapPresentations.Clear();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // ClearPresentations runs while the bag still exists; only then is the bag reference
            // released.
            ClearPresentations();
            _overlapPresentations.Clear();
            _overlapPresentations = null;
            base.Dispose(disposing);
        }

        public string Title => "Overlap Layer";
        public DisplayObject DisplayObject => this;
        /// <summary>
        /// The layer counts as loaded only after a completed build.
        /// </summary>
        public bool IsLoaded => _overlapsReady;
        /// <summary>
        /// Forwards to the base Visibility of the whole layer, not to single presentations.
        /// </summary>
        bool IMapLayer.Visibility
        {
            get => Visibility;
            set => Visibility = value;
        }
    }
}
