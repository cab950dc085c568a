/*
 * Shows overlap polygons on the map as one layer. CreatePresentations builds one hidden
 * OverlapPresentation per overlap on a background task, then marks the layer ready. ShowOverlap,
 * ShowOverlaps, HideAll and GetOverlapPresentation do nothing, or return null, until that flag is
 * set. The build and the visibility passes each keep their own cancellation source, which is
 * replaced on every call, so a new request cancels the one still running. Each background pass
 * raises the shared _mapRendering counter while it runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using SolviZa;
using iXProcess.EventGroups;
using iXProcess.Utils;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiProgressBarDialog;
using P1WindowsFoundation.Window;
using DisplayObject = SolviZa.DisplayObject;
using iXProcess.UiMap.Managers;
using P1WindowsFoundation.UiProgressBar;
using System.Windows;

namespace iXProcess.MapManagement.Overlaps
{
    /// <summary>
    /// The OverlapLayer is an IMapLayer, suporting functionality for showing mission overlap layers
    /// </summary>
    class OverlapLayer : PresentationLayer2D, IMapLayer
    {
        #region Constructor

        /// <summary>
        /// The bag starts empty and the layer is not ready until a CreatePresentations task has
        /// run.
        /// </summary>
        public OverlapLayer(OverlapEventGroup overlapEventGroup, System.Windows.Threading.Dispatcher dispatcher, CounterDataEvent mapRendering, IWindowManager windowManager, IPreviewKeyboardHandler keyboardHandler)
        {
            _overlapPresentations = new ConcurrentBag<OverlapPresentation>();
            _overlapsReady = false;
            _overlapEventGroup = overlapEventGroup;
            _dispatcher = dispatcher;
            _mapRendering = mapRendering;
            _windowManager = windowManager;
            _keyboardHandler = keyboardHandler;
        }

        #endregion

        /// <summary>
        /// Create presentations for given overlaps
        /// </summary>
        public void CreatePresentations(List<iXProcess.Project.Overlap> overlaps)
        {
            // The lock only covers clearing and scheduling; the loop that adds presentations runs
            // on the task after the lock is released.
            lock (this)
            {
                // After Dispose the bag is null, so this return keeps a late call from touching
                // it.
                if (_disposed)
                    return;

                var activityId = ActivityMonitor.Start("Creating overlap presentations...");

                // Cancelling the previous source stops an earlier build at its next token check,
                // before the new build starts adding.
                _cancelPresentationsCreation?.Cancel();
                _cancelPresentationsCreation?.Dispose();
                _cancelPresentationsCreation = new CancellationTokenSource();

                // Presentations of an earlier build are removed, so each overlap is presented once.
                foreach (var p in _overlapPresentations)
                {
                    remove(p);
                    p.Dispose();
                }
                _overlapPresentations.Clear();

                ParallelOptions options = new ParallelOptions();
                options.CancellationToken = _cancelPresentationsCreation.Token;
                options.MaxDegreeOfParallelism = Environment.ProcessorCount;

                // Cancelling from the progress dialog cancels whichever source is current when the
                // button is pressed.
                var jobGroup = MultiProgressBar.Create("Create Overlaps", false, () => _cancelPresentationsCreation?.Cancel());
                var progress = jobGroup.AddJob("Creating overlaps on map");
                // The maximum equals the overlap count, and progress grows by one for each
                // presentation added.
                progress.SetMax(overlaps.Count);

                UiBusyCursor uiBusyCursor = null;
                // Invoke waits on the UI thread, so the busy cursor exists before the task starts;
                // the finally block disposes it on the UI thread.
                Application.Current.Dispatcher.Invoke(() => uiBusyCursor = new UiBusyCursor());

                Task.Run(() =>
                {
                    try
                    {
                        // The increment is balanced by the decrement in finally, so the counter
                        // drops again on cancel or on error.
                        _mapRendering.Increment();
                        // The loop checks the token before each overlap, so a cancel stops it
                        // before the next one is added.
                        foreach (var overlap in overlaps)
                        {
                            options.CancellationToken.ThrowIfCancellationRequested();
                            // New presentations start hidden; only ShowOverlap or ShowOverlaps
                            // make them visible.
                            var presentation = new OverlapPresentation(overlap, _overlapEventGroup, _dispatcher);
                            presentation.Visibility = false;
                            add(presentation);
                            _overlapPresentations.Add(presentation);
                            progress.IncrementProgress();
                        }
                    }
                    catch (Exception)
                    {
                        // Every exception, not only cancellation, ends up here and is logged as a
                        // cancel; presentations already added stay on the layer.
                        Logger.LogDebug("OverlapLayer: create overlap presentations canceled");
                    }
                    finally
                    {
                        progress.Close();
                        jobGroup.Done(false);
                        Application.Current.Dispatcher.Invoke(() => uiBusyCursor?.Dispose());
                        _mapRendering.Decrement();
                    }
                    // This runs after finally even when the loop was cancelled, so the layer
                    // becomes ready with whatever part of the overlaps was built.
                    _overlapsReady = true;
                })
                .ContinueWith((a) =>
                {
                    // The activity is closed once the task ends, whether it finished, was
                    // cancelled or failed.
                    ActivityMonitor.Done(activityId);
                });
            }
        }

        /// <summary>
        /// Shows exactly one overlap: for id 7, the presentation whose OverlapId is 7 becomes
        /// visible and every other one is hidden.
        /// </summary>
        public void ShowOverlap(int id)
        {
            if (!_overlapsReady)
                return;

            _cancelOverlapsPresentations?.Cancel();
            _cancelOverlapsPresentations?.Dispose();
            _cancelOverlapsPresentations = new CancellationTokenSource();

            ParallelOptions options = new ParallelOptions();
            options.CancellationToken = _cancelOverlapsPresentations.Token;
            options.MaxDegreeOfParallelism = Environment.ProcessorCount;

            // The source is registered with Terminator for the length of the pass and removed in
            // finally.
            Terminator.AddCancelJob(_cancelOverlapsPresentations);

            Task.Run(() =>
            {
                try
                {
                    _mapRendering.Increment();
                    // Cancelling the token makes ForEach throw OperationCanceledException, leaving
                    // some items changed and some not.
                    System.Threading.Tasks.Parallel.ForEach(_overlapPresentations, options, item => item.Visibility = item.OverlapId == id);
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

        /// <summary>
        /// Makes visible every presentation whose id is in ids and hides the rest: with ids [3, 5],
        /// only overlaps 3 and 5 stay shown. An empty list hides all.
        /// </summary>
        public void ShowOverlaps(List<int> ids, Viewport2D viewport)
        {
            if (!_overlapsReady)
                return;

            var activityId = ActivityMonitor.Start("Showing overlaps on map...");

            UiBusyCursor uiBusyCursor = null;
            Application.Current.Dispatcher.Invoke(() => uiBusyCursor = new UiBusyCursor());

            // This shares its source with ShowOverlap, so whichever of the two is called last
            // cancels the other.
            _cancelOverlapsPresentations?.Cancel();
            _cancelOverlapsPresentations?.Dispose();
            _cancelOverlapsPresentations = new CancellationTokenSource();

            ParallelOptions options = new ParallelOptions();
            options.CancellationToken = _cancelOverlapsPresentations.Token;
            options.MaxDegreeOfParallelism = Environment.ProcessorCount;

            Task.Run(() =>
            {
                try
                {
                    _mapRendering.Increment();
                    System.Threading.Tasks.Parallel.ForEach(_overlapPresentations, options, item => item.Visibility = ids.Contains(item.OverlapId));
                    // The viewport is redrawn only when the pass completes; a cancelled pass skips
                    // the update.
                    viewport.update();
                }
                catch (OperationCanceledException)
                {
                    Logger.LogDebug("OverlapLayer: Show overlaps canceled");
                }
                finally
                {
                    _mapRendering.Decrement();
                    Application.Current.Dispatcher.Invoke(() => uiBusyCursor?.Dispose());
                    ActivityMonitor.Done(activityId);
                }
            });
        }

        /// <summary>
        /// Unlike the Show methods, this runs synchronously on the caller's thread under the same
        /// lock as CreatePresentations.
        /// </summary>
        public void HideAll()
        {
            if (!_overlapsReady)
                return;

            lock (this)
            {
                foreach (var p in _overlapPresentations)
                {
                    if (p == null)
                        continue;

                    p.Visibility = false;
                }
            }
        }

        /// <summary>
        /// Returns the first presentation with the given id, or null if the layer is not ready or
        /// no presentation matches.
        /// </summary>
        public OverlapPresentationBase GetOverlapPresentation(int id)
        {
            if (!_overlapsReady)
                return null;
            lock (this)
            {
                return _overlapPresentations.FirstOrDefault(p => p.OverlapId == id);
            }
        }

        /// <summary>
        /// The flag makes a later CreatePresentations return at once; the bag is cleared and
        /// dropped before the base class disposes the display objects.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _disposed = true;
            _overlapPresentations.Clear();
            _overlapPresentations = null;
            base.Dispose(disposing);
        }


        #region IMapLayer

        public string Title => "Overlap Layer";

        /// <summary>
        /// The layer is itself the SolviZa display object that the map draws.
        /// </summary>
        public DisplayObject DisplayObject
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Returns true if once overlapsis ready to be rendered.
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                return _overlapsReady;
            }
        }



        /// <summary>
        /// Set/get presentation visibility
        /// </summary>
        bool IMapLayer.Visibility
        {
            // This is the visibility of the whole layer, separate from the per-overlap visibility
            // set by the Show methods.
            get
            {
                return base.Visibility;
            }
            set
            {
                base.Visibility = value;
            }
        }

        #endregion

        #region Members

        private bool _disposed = false;

        // overlap presentation objects
        private ConcurrentBag<OverlapPresentation> _overlapPresentations;

        // cancellation token for overlap polygon creation task
        private CancellationTokenSource _cancelPresentationsCreation;
        /// <summary>
        /// This separate source lets a visibility pass be cancelled without stopping a build, and
        /// the other way round.
        /// </summary>
        private CancellationTokenSource _cancelOverlapsPresentations;

        // indicates when overlap presentations were created and ready
        bool _overlapsReady;

        // event group containing all overlap-related events
        private OverlapEventGroup _overlapEventGroup;

        // dispatcher and dataEventDispatchers for IDataEventHandler internal use (overlap visibility update)
        System.Windows.Threading.Dispatcher _dispatcher;
        /// <summary>
        /// This counter is shared with the map; it is raised while a background build or visibility
        /// pass runs.
        /// </summary>
        CounterDataEvent _mapRendering;
        private IWindowManager _windowManager;
        private IPreviewKeyboardHandler _keyboardHandler;

        #endregion
    }
}
