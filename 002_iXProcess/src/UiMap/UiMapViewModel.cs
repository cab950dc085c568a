/*
 * View model for the map screen: it turns mouse, wheel and keyboard input into camera moves and
 * selection polygons on a Viewport2D, and passes project requests (show an ROI, an overlap,
 * thumbnails) on to a MapLayersManager. Data events from the map, project and UI-configuration
 * groups reach HandleDataEvent under the client id given at subscription. A project load creates
 * the viewport, hooks it to the screen and control, builds the managers in that order and starts
 * periodic redraws; an unload clears the viewport, drops the manager and stops redraws. Many
 * members first check that the camera or the manager exists, because neither is ready before a
 * load and the manager is null after an unload. The view is kept as a camera centre and range,
 * with a stack of earlier views for undo, and each range change can switch high-resolution
 * thumbnails on or off.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DalveRix.DataEvents;
using DalveRix.Logging;
using DalveRix.Utils;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiMap.Dialogs;
using iXProcess.UiMap.Managers;
using SolviZa;
using VelvaTo.CameraSystem;
using System.Windows.Controls;
using Caliburn.Micro;
using System.Windows.Input;
using iXProcess.MapManagement.CustomPolygons.GeoComments;
using iXProcess.MapManagement.MapThumbnails;
using iXProcess.UiToolBar;
using P1WindowsFoundation.UiProgressBarDialog;
using iXProcess.Utils;
using P1WindowsFoundation.KeyboardManager;
using TerraLensUserControlLibrary;
using iXProcess.MapManagement.Overlaps;
using iXProcess.SummaryExport;
using P1WindowsFoundation.Window;
using P1WindowsFoundation.UiCommon;
using System.IO;
using P1WindowsFoundation.UiProgressBar;
using Application = System.Windows.Application;
using Cursor = System.Windows.Input.Cursor;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Point = System.Windows.Point;

namespace iXProcess.UiMap;

/// <summary>
/// Derives from Caliburn's Screen, which provides Set and NotifyOfPropertyChange; every bindable
/// property below raises change notification through these.
/// </summary>
internal class UiMapViewModel
    : Screen, IKeyboardHandler, IDataEventHandler
{
    /// <summary>
    /// Recomputed by OnSizeChanged: Right below 700 px of grid width, Center otherwise.
    /// </summary>
    public HorizontalAlignment AlignTool { get; set; } = HorizontalAlignment.Center;

    private bool _isSelectionPolygonValid;
    private Visibility _applyBoxVisibility = Visibility.Hidden;
    private Cursor _mapCursor;

    private bool _panning;

    private bool _zooming;
    private bool _showFocusImageLabel;
    /// <summary>
    /// Geo position of the last right-click on the map, set in OnMouseRightButtonDown and read by
    /// the context-menu commands OnShowAllImagesAtPoint and OnDeleteRoi; it is null until the first
    /// right-click.
    /// </summary>
    private GeoPoint? _mouseClickPosition;
    private TerraLensUserControl _terralensUserControl;

    /// <summary>
    /// Replaced on every project load by CreateTheViewport2D; handed to the TerraLens control, the
    /// layers manager and the PDF summary creator.
    /// </summary>
    private Viewport2D _viewport;
    /// <summary>
    /// Created in InitializeManagers on project load and set to null on unload, so it is null
    /// before the first load and between projects.
    /// </summary>
    private MapLayersManager _mapLayersManager;
    private readonly MapEventGroup _mapEventGroup;
    private readonly ImagesOfPointViewModel _imagesOfPointViewModel;
    private readonly PolygonToolViewModel _polygonToolViewModel;
    private readonly ProjectEventGroup _projectEventGroup;
    private readonly UiConfigurationEventGroup _uiConfigurationEventGroup;
    private readonly OverlapEventGroup _overlapEventGroup;
    private readonly ProjectManager _projectManager;
    private readonly PDFSummaryCreator _pdfSummaryCreator;
    private readonly string _mapCacheDirectory;

    private Cursor _handNoGrab, _handGrab, _deleteCursor;
    private Canvas _selectionCanvas;
    private Border _dragSelectionBorder;
    private UiMapView _mapView;
    /// <summary>
    /// True only after StartMarquee captured the mouse on the selection canvas; it tells
    /// OnMouseMove to begin a drag rectangle and OnMouseLeftButtonUp to release the capture.
    /// </summary>
    private bool _isMouseLeftBtnDown = false;
    private Point _origMouseDownPoint;
    /// <summary>
    /// Set on the first mouse move after a marquee or zoom-box press; while true, moves resize the
    /// rectangle and button-up applies it.
    /// </summary>
    private bool _isDraggingSelectionRect = false;
    /// <summary>
    /// True while the Pen tool is building an editable polygon; later clicks append or remove
    /// points instead of starting a new polygon.
    /// </summary>
    private bool _isInEditSelection;
    /// <summary>
    /// Undo history of camera views (centre, range), pushed before a pan or box zoom and popped by
    /// UndoZoom.
    /// </summary>
    private Stack<Tuple<GeoPoint, WorldDistance>> _previousZooms;

    private readonly ColorBalancingEventGroup _colorBalancingEventGroup;

    private IPreviewKeyboardHandler _keyboardHandler;
    private readonly ImageSelection _imageSelection;

    /// <summary>
    /// Each member is the client id passed to one Subscribe call; HandleDataEvent casts the
    /// received id back to this enum to pick its branch.
    /// </summary>
    private enum EventId
    {
        kToolbarToolChanged = 0,
        kUndoEvent,
        kRedoEvent,
        kResetZoomEvent,
        kResetRotationEvent,
        kTagListEvent,
        kImagesOnMapSourceEvent,
        kWorkflowStepEvent,
        kIsProjectLoadedEvent,
        kMapLayersCreatedEvent,
        kMapRendering
    };

    private DataEventDispatcher _dataEventDispatcher;
    private ContextMenu _contextMenu;
    private IWindowManager _windowManager;
    /// <summary>
    /// Reverse-wheel preference from the UI configuration; when set, OnMouseWheel inverts its zoom
    /// factor.
    /// </summary>
    private readonly DataEvent<bool> _reverseScrollWheelZoom;
    private bool _isTagsVisible;
    private bool _isApplyTagsEnabled;
    private bool _isWorkingSetModificationsEnabled;
    private bool _hasRoiAtPoint;

    public bool EnableUpdate { get; set; } = true;

    public ObservableCollection<TagItem> Tags { get; } = new ObservableCollection<TagItem>();

    /// <summary>
    /// The redraw state last requested through Start/StopUpdatingViewport; kept even without a
    /// control, so ViewLoaded can resume updates once the control appears.
    /// </summary>
    private bool _isUpdating;

    /// <summary>
    /// Dispatcher of the thread that built this object, passed to each MapLayersManager.
    /// </summary>
    private readonly Dispatcher _dispatcher;

    private Visibility _marqueeSensitivityVisibility = Visibility.Hidden;

    /// <summary>
    /// Coalesces pan and wheel input: while a queued background update is pending, further moves
    /// and wheel ticks queue nothing new.
    /// </summary>
    private bool _updateViewportPending;
    /// <summary>
    /// Redraw interval in milliseconds used when updates restart after a load, a rendering change
    /// or a PDF export.
    /// </summary>
    private int _updateIntervalMS = 500;
    private string _copyright = "© MapTiler © OpenStreetMap Contributors";
    private bool _isCopyrightVisible;

    /// <summary>
    /// Raised, via OnEditTemplate, when the images-of-point window asks to open an image.
    /// </summary>
    public Action<ImageData, string, Rotation, Window> OnOpenImageWindow { get; internal set; }
    /// <summary>
    /// Keeps the injected groups and services, builds the child view models, and subscribes to the
    /// project manager's map requests, so those requests land here whether or not a project is
    /// loaded.
    /// </summary>
    public UiMapViewModel(
        IWindowManager windowManager,
        IPreviewKeyboardHandler keyboardHandler,
        ProjectManager projectManager,
        PDFSummaryCreator pdfSummaryCreator,
        MapEventGroup mapEventGroup,
        ProjectEventGroup projectEventGroup,
        ImagesOfPointEventGroup imagesOfPointEventGroup,
        OverlapEventGroup overlapEventGroup,
        string mapCacheDirectory,
        UiConfigurationEventGroup uiConfigurationEventGroup,
        ColorBalancingEventGroup colorBalancingEventGroup,
        ImageSelection imageSelection)
    {
        _windowManager = windowManager;
        _mapEventGroup = mapEventGroup;
        _projectEventGroup = projectEventGroup;
        _uiConfigurationEventGroup = uiConfigurationEventGroup;
        _overlapEventGroup = overlapEventGroup;
        _projectManager = projectManager;
        _pdfSummaryCreator = pdfSummaryCreator;
        _reverseScrollWheelZoom = uiConfigurationEventGroup.ScrollWheelZoomReversedEvent;
        _mapCacheDirectory = mapCacheDirectory;
        _previousZooms = new Stack<Tuple<GeoPoint, WorldDistance>>();
        _colorBalancingEventGroup = colorBalancingEventGroup;
        _keyboardHandler = keyboardHandler;
        _imageSelection = imageSelection;

        // The images-of-point window shares the keyboard handler and image selection with this
        // view; closing it removes the marker placed by OnShowAllImagesAtPoint.
        _imagesOfPointViewModel = new ImagesOfPointViewModel(keyboardHandler, imagesOfPointEventGroup, projectEventGroup, mapEventGroup, projectManager, imageSelection);
        _imagesOfPointViewModel.ClosedImageAtPointDialog += OnImageAtPointClosing;
        _imagesOfPointViewModel.OnOpenImageWindow += OnEditTemplate;

        _polygonToolViewModel = new PolygonToolViewModel(keyboardHandler);
        _polygonToolViewModel.Closed += OnPolygonToolClosed;

        _projectManager.OnShowRoiOnMap += ZoomToGeoPolygon;
        _projectManager.OnShowCommentOnMap += ZoomToGeoComment;
        _projectManager.OnShowOverlapOnMap += ZoomToOverlap;
        _projectManager.OnHighlightOverlapOnMap += ShowOverlap;
        _projectManager.OnShowOverlapsOnMap += ShowOverlaps;
        _projectManager.OnHideOverlapsOnMap += HideAllOverlaps;
        _projectManager.OnShowExcludedAreaColorBalancingOnMap += ZoomToExcludedAreaColorBalancing;
        _projectManager.OnRecalculateFootprints += RecalculateFootprints;
        // Thumbnail requests from the project manager always ask for 10 viewport updates at 100 ms
        // (see ShowImageThumbnails).
        _projectManager.OnShowImageThumbnails += (List<string> list, string reason) =>
        { ShowImageThumbnails(list, reason, 10); };

        ToolBar = new ToolBarViewModel(mapEventGroup, projectEventGroup);

        // InitCursors must run before SetCursorByToolbarTool, because the ZoomAndPan cursor is the
        // _handNoGrab field that InitCursors loads.
        SubscribeToDataEvents();
        SetupTags();
        InitCursors();
        SetCursorByToolbarTool();

        // Captured here and reused for every MapLayersManager built later, even if those are built
        // from another thread's callback.
        _dispatcher = Dispatcher.CurrentDispatcher;

        _mapEventGroup.VisibleMapLayers.CollectionChanged += NotifyMapLayersChanged;

        // Redraws are stopped when the application begins to terminate.
        Termination.OnBeginTerminate += StopUpdatingViewport;
    }

    /// <summary>
    /// Forwards the images-of-point window's request unchanged to OnOpenImageWindow.
    /// </summary>
    private void OnEditTemplate(ImageData imageData, string path, Rotation rotation, Window window)
    {
        OnOpenImageWindow(imageData, path, rotation, window);
    }

    private void NotifyMapLayersChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        foreach (var layer in _mapEventGroup.VisibleMapLayers)
        {
            if (layer == "OpenStreetMap")
            {
                IsCopyrightVisible = true;
                return;
            }
        }

        IsCopyrightVisible = false;
    }

    /// <summary>
    /// Syncs Tags with the configured tag list. If the counts differ, the list is cleared and
    /// rebuilt with ids 0..n-1, which resets check state; for example 3 tags becoming 4 gives four
    /// new unchecked items. If the counts match, only the names are updated in place and check
    /// state is kept.
    /// </summary>
    private void SetupTags()
    {
        var tagList = _uiConfigurationEventGroup.TagList.Data;
        if (Tags.Count != tagList.Count)
            Tags.Clear();
        if (Tags.Count == 0)
        {
            var id = 0;
            foreach (var tag in tagList)
            {
                Tags.Add(new TagItem(id, tag, OnIsTagsCheckedChange));
                id++;
            }
        }
        else
        {
            for (var i = 0; i < Tags.Count; i++)
                Tags[i].Name = tagList[i];
        }
    }

    /// <summary>
    /// Called by each TagItem when its check changes; apply-tags is enabled as soon as one item is
    /// checked and disabled when none is.
    /// </summary>
    private void OnIsTagsCheckedChange()
    {
        foreach (var tagItem in Tags)
        {
            if (tagItem.IsChecked)
            {
                IsApplyTagsEnabled = true;
                return;
            }
        }

        IsApplyTagsEnabled = false;
    }

    /// <summary>
    /// Each subscription registers the dispatcher with an EventId; HandleDataEvent later receives
    /// that id to tell the events apart.
    /// </summary>
    private void SubscribeToDataEvents()
    {
        _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

        _mapEventGroup.ActiveToolbarTool.Subscribe(_dataEventDispatcher, (int)EventId.kToolbarToolChanged);
        _mapEventGroup.UndoEvent.Subscribe(_dataEventDispatcher, (int)EventId.kUndoEvent);
        _mapEventGroup.RedoEvent.Subscribe(_dataEventDispatcher, (int)EventId.kRedoEvent);
        _mapEventGroup.ResetZoomEvent.Subscribe(_dataEventDispatcher, (int)EventId.kResetZoomEvent);
        _mapEventGroup.ResetRotationEvent.Subscribe(_dataEventDispatcher, (int)EventId.kResetRotationEvent);
        _mapEventGroup.MapRendering.Subscribe(_dataEventDispatcher, (int)EventId.kMapRendering);
        _mapEventGroup.MapLayersCreatedEvent.Subscribe(_dataEventDispatcher, (int)EventId.kMapLayersCreatedEvent);

        _uiConfigurationEventGroup.TagList.Subscribe(_dataEventDispatcher, (int)EventId.kTagListEvent);
        _projectEventGroup.ImagesOnMapSourceEvent.Subscribe(_dataEventDispatcher, (int)EventId.kImagesOnMapSourceEvent);
        _projectEventGroup.WorkflowStep.Subscribe(_dataEventDispatcher, (int)EventId.kWorkflowStepEvent);
        _projectEventGroup.IsProjectLoaded.Subscribe(_dataEventDispatcher, (int)EventId.kIsProjectLoadedEvent);
    }

    /// <summary>
    /// Dispatches subscribed data events by client id.
    /// </summary>
    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        switch ((EventId)clientId)
        {
            case EventId.kToolbarToolChanged:
                SetCursorByToolbarTool();
                // The sensitivity box is shown only for the Marquee tool, whose selection uses the
                // DistanceThreshold that Sensitivity edits.
                if (ActiveTool == ToolbarTools.Marquee)
                    MarqueeSensitivityVisibility = Visibility.Visible;
                else
                    MarqueeSensitivityVisibility = Visibility.Hidden;
                break;
            case EventId.kUndoEvent:
                // Undo is read as zoom undo only while ZoomAndPan is active; other tools ignore it
                // here.
                if (ActiveTool == ToolbarTools.ZoomAndPan)
                    UndoZoom();
                break;
            case EventId.kResetZoomEvent:
                ResetZoom();
                break;
            case EventId.kResetRotationEvent:
                ResetRotation();
                break;
            case EventId.kImagesOnMapSourceEvent:
                NotifyOfPropertyChange(nameof(ImagesOnMapSource));
                break;
            case EventId.kWorkflowStepEvent:
                // Working-set edits are enabled only in the WorkingSet step; the polygon tool also
                // receives the step so its choices match.
                if (_projectEventGroup.WorkflowStep.Data == WorkflowStepType.WorkingSet)
                {
                    IsWorkingSetModificationsEnabled = true;
                }
                else
                {
                    IsWorkingSetModificationsEnabled = false;
                }
                _polygonToolViewModel.WorkflowStep = _projectEventGroup.WorkflowStep.Data;
                break;
            case EventId.kTagListEvent:
                SetupTags();
                break;
            case EventId.kIsProjectLoadedEvent:
                // Unload: the viewport is cleared and redrawn before the manager unloads its
                // layers, and redrawn again after. The manager is then set to null, so guarded
                // members become no-ops until the next load.
                if (_projectEventGroup.IsProjectLoaded.Data == false)
                {
                    _viewport.clear();
                    _viewport.update();
                    _terralensUserControl?.RequestUpdate();

                    _mapLayersManager.UnloadProject();
                    _mapLayersManager = null;

                    _viewport.update();
                    _terralensUserControl?.RequestUpdate();

                    StopUpdatingViewport();
                }
                else
                {
                    // Load: builds the viewport, screen, control link and managers, then starts
                    // redraws at _updateIntervalMS, wrapped in an activity entry that is closed
                    // when setup returns.
                    var id = ActivityMonitor.Start("Setup Map View...");
                    Logger.LogDebug("SetupViewport");
                    SetupViewport();
                    Logger.LogDebug("StartUpdatingViewport");
                    StartUpdatingViewport(_updateIntervalMS);
                    Logger.LogDebug("Viewport Started");
                    ActivityMonitor.Done(id);
                }
                break;
            case EventId.kMapLayersCreatedEvent:
                // Newly created layers receive the current focus-label setting, because
                // ShowFocusImageLabel may have been set before they existed.
                if (_projectEventGroup.IsProjectLoaded.Data)
                    _mapLayersManager.ShowFocusImageLabel(_showFocusImageLabel);
                break;
            case EventId.kMapRendering:
                // A MapRendering value of zero or less turns periodic redraws on and a positive
                // value turns them off; a negative value also logs a warning.
                if (_projectEventGroup.IsProjectLoaded.Data)
                {
                    var mapRender = _mapEventGroup.MapRendering.Data;
                    SetViewportRendering(mapRender <= 0);
                    if (mapRender < 0)
                        Logger.LogWarning($"MapRender is negative {mapRender} - should not happen");
                }
                break;
        }
    }

    /// <summary>
    /// Keeps the view's "PopupMenu" context menu for right-clicks and remembers the view, which
    /// SetupViewport later passes to ViewLoaded.
    /// </summary>
    protected override void OnViewAttached(object view, object context)
    {
        if (view is FrameworkElement element)
        {
            if (element.TryFindResource("PopupMenu") is ContextMenu popupMenu)
                _contextMenu = popupMenu;
        }

        if (view is not UiMapView uiMapView)
        {
            Logger.LogError("Wrong view - we expect a UiMapView here");
            return;
        }

        _mapView = uiMapView;
    }

    /// <summary>
    /// Binds the TerraLens control to the current viewport the first time it is found; once the
    /// control is stored, later calls return at once and new viewports reach it through SetupScreen
    /// instead.
    /// </summary>
    public void ViewLoaded(object view)
    {
        if (_terralensUserControl != null)
            return;
        if (view is UiMapView uiMapView)
        {
            if (uiMapView.FindName("terraLensUserControl") is TerraLensUserControl terraLensUserControl)
            {
                _terralensUserControl = terraLensUserControl;
                _terralensUserControl.Viewport = _viewport;
                _terralensUserControl.LogMessageEvent += (msg) =>
                {
                    Logger.LogDebug(msg);
                };

                // Sizes the viewport to the control's current pixel size so screen-to-geo
                // conversions match from the start.
                _viewport.onSize((int)_terralensUserControl.ActualWidth, (int)_terralensUserControl.ActualHeight);

                // If redraws were requested before the control existed, they start now at a 20 ms
                // interval rather than the requested one.
                if (_isUpdating)
                    _terralensUserControl?.StartUpdatingViewport(20);
            }

            _selectionCanvas = uiMapView.dragSelectionCanvas;
            _dragSelectionBorder = uiMapView.dragSelectionBorder;
        }
    }

    /// <summary>
    /// Order matters: the viewport must exist before SetupScreen installs it, the control must be
    /// linked before managers render, and InitializeManagers needs the new viewport.
    /// </summary>
    public void SetupViewport()
    {
        CreateTheViewport2D();
        SetupScreen(_viewport);
        ViewLoaded(_mapView);
        InitializeManagers();
    }

    /// <summary>
    /// Centres the camera on one capture's image footprint for the selected camera, with a range of
    /// 1.5 times the footprint's corner-to-corner distance.
    /// </summary>
    public void ZoomToActiveImageOfPoint(CapturePointPass capture)
    {
        if (_viewport?.Camera == null)
        {
            return;
        }

        var cameraOrientation = _projectEventGroup.SelectedCamera.Data;
        var cameraConfig = _projectManager.ActiveCameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Id == cameraOrientation);
        var id = capture.GetImage(cameraConfig)?.UniqueID;
        if (string.IsNullOrEmpty(id))
        {
            Logger.LogError(
                $"MapViewModel: Requested zoom to null image {capture.LinePassId}:{capture.Number}:{_projectEventGroup.SelectedCamera.Data}");
            return;
        }

        // Pas-Pana captures take the RGB or NIR footprint of the parent pass according to the
        // image's colour type, and centre on the pass's ND footprint centre.
        if (_projectManager.IsPasPana)
        {
            var imagePres = _mapLayersManager.GetImagePresentation(id);
            if (imagePres != null)
            {
                var pasPanaPass = imagePres.Image.Parent as PasPanaCapturePointPass;
                GeoPolygon geoPolygon = null;
                if (imagePres.Image.Configuration.ColorType == CameraColor.RGB)
                {
                    geoPolygon = pasPanaPass.GetPolygonFootprint(PasPanaCapturePointPass.FootprintType.RGB);
                }
                else
                {
                    geoPolygon = pasPanaPass.GetPolygonFootprint(PasPanaCapturePointPass.FootprintType.NIR);
                }

                var first = geoPolygon.Extent.FirstCorner;
                var second = geoPolygon.Extent.SecondCorner;
                var distance = new PolarPoint(first.getRangeAndBearing(second));

                // Example: a footprint whose extent corners lie 200 m apart gives a camera range
                // of 300 m.
                Zoom(pasPanaPass.ND.FootprintCenter, distance.Range * 1.5);
            }
        }
        else
        {
            var imagePres = _mapLayersManager.GetImagePresentation(id);
            if (imagePres != null && imagePres.FootprintPolygon != null)
            {
                var first = imagePres.FootprintPolygon.Extent.FirstCorner;
                var second = imagePres.FootprintPolygon.Extent.SecondCorner;
                var distance = new PolarPoint(first.getRangeAndBearing(second));

                Zoom(imagePres.FootprintCenter, distance.Range * 1.5);
            }
        }

        // Called even when no presentation was found, so the focus layer is made visible after
        // every valid request.
        _mapLayersManager.ForceFocusLayerVisibility();
    }

    /// <summary>
    /// Frames a whole line: the range spans from the first to the last capture that has an image
    /// for the selected camera, centred on a capture near the middle.
    /// </summary>
    public void ZoomToLine(LinePass line)
    {
        if (_viewport?.Camera == null)
        {
            return;
        }

        var cameraOrientation = _projectEventGroup.SelectedCamera.Data;
        var cameraConfig = _projectManager.ActiveCameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Id == cameraOrientation);
        var start = line.CapturePoints.First().Value.GetImage(cameraConfig)?.UniqueID;
        var end = line.CapturePoints.Last().Value.GetImage(cameraConfig)?.UniqueID;
        var middle = line.CapturePoints.ElementAt(line.CapturePoints.Count / 2).Value.GetImage(cameraConfig)?.UniqueID;

        // Captures with no image for the selected camera are skipped at both ends. Example: 10
        // captures with images only at 2..8 give startIndex 2 and endIndex 8.
        int startIndex = 0, endIndex = line.CapturePoints.Count - 1;
        // find start and end 
        for (var i = 0; i < line.CapturePoints.Count; i++)
        {
            start = line.CapturePoints.ElementAt(i).Value.GetImage(cameraConfig)?.UniqueID;
            if (start != null)
            {
                startIndex = i;
                break;
            }
        }

        for (var i = line.CapturePoints.Count - 1; i > 0; i--)
        {
            end = line.CapturePoints.ElementAt(i).Value.GetImage(cameraConfig)?.UniqueID;
            if (end != null)
            {
                endIndex = i;
                break;
            }
        }

        // The middle search starts halfway between the ends and walks forward; with ends 2 and 8
        // it begins at 3 + 2 = 5 and takes the first capture there with an image.
        for (var i = (endIndex - startIndex) / 2 + startIndex; i < endIndex; i++)
        {
            middle = line.CapturePoints.ElementAt(i).Value.GetImage(cameraConfig)?.UniqueID;
            if (middle != null)
                break;
        }

        // If any of the three ids is still empty, nothing is zoomed and the request is logged.
        if (string.IsNullOrEmpty(start) || string.IsNullOrEmpty(end) || string.IsNullOrEmpty(middle))
        {
            Logger.LogError(
                $"MapViewModel: Requested zoom to null image of line {line.Number}:{_projectEventGroup.SelectedCamera.Data}");
            return;
        }

        var startImagePres = _mapLayersManager.GetImagePresentation(start);
        var endImagePres = _mapLayersManager.GetImagePresentation(end);
        var middleImagePres = _mapLayersManager.GetImagePresentation(middle);
        if (startImagePres != null && endImagePres != null
                               && startImagePres.FootprintPolygon != null && endImagePres.FootprintPolygon != null)
        {
            var first = startImagePres.FootprintPolygon.Extent.FirstCorner;
            // Both points are first corners of their extents, so the range is the start-to-end
            // footprint distance times 1.5, not a bounding-box diagonal.
            var second = endImagePres.FootprintPolygon.Extent.FirstCorner;
            var distance = new PolarPoint(first.getRangeAndBearing(second));

            Zoom(middleImagePres.FootprintCenter, distance.Range * 1.5);
        }
    }

    /// <summary>
    /// "Zoom to project" means both the manager's default view and north-up orientation.
    /// </summary>
    public void ZoomToProject()
    {
        if (_viewport?.Camera == null)
        {
            return;
        }

        ResetZoom();
        ResetRotation();
    }

    /// <summary>
    /// Frames a polygon at its extent centre with 1.5 times its extent diagonal as range; called
    /// directly for ROIs and through ZoomToExcludedAreaColorBalancing.
    /// </summary>
    public void ZoomToGeoPolygon(GeoPolygon polygon)
    {
        if (_viewport?.Camera == null)
        {
            return;
        }

        var first = polygon.Extent.FirstCorner;
        var second = polygon.Extent.SecondCorner;
        var distance = new PolarPoint(first.getRangeAndBearing(second));

        Zoom(polygon.Extent.Center, distance.Range * 1.5);
    }

    /// <summary>
    /// Looks the comment polygon up by id in the manager; an unknown id zooms nothing.
    /// </summary>
    public void ZoomToGeoComment(int commentId)
    {
        if (_viewport?.Camera == null)
        {
            return;
        }

        var polygon = _mapLayersManager.GetGeoCommentPresentation(commentId);
        if (polygon != null)
        {
            var first = polygon.Polygon.Extent.FirstCorner;
            var second = polygon.Polygon.Extent.SecondCorner;
            var distance = new PolarPoint(first.getRangeAndBearing(second));

            Zoom(polygon.Polygon.Extent.Center, distance.Range * 1.5);
        }
    }

    private void ZoomToExcludedAreaColorBalancing(ExcludedAreaColorBalancing area)
    {
        ZoomToGeoPolygon(area.Polygon);
    }

    /// <summary>
    /// Overlaps with corner geometry get three times their diagonal, others twice the diagonal of
    /// the source polygon; the overlap is highlighted in both cases.
    /// </summary>
    private void ZoomToOverlap(int overlapId)
    {
        if (_viewport?.Camera == null)
        {
            return;
        }

        var polygon = _mapLayersManager.GetOverlapPresentation(overlapId);
        if (polygon != null)
        {
            if (polygon.PolygonCorners != null)
            {
                var first = polygon.PolygonCorners.Extent.FirstCorner;
                var second = polygon.PolygonCorners.Extent.SecondCorner;
                var distance = new PolarPoint(first.getRangeAndBearing(second));

                Zoom(polygon.Center, distance.Range * 3);
            }
            else
            {
                var first = polygon.PolygonFrom.Extent.FirstCorner;
                var second = polygon.PolygonFrom.Extent.SecondCorner;
                var distance = new PolarPoint(first.getRangeAndBearing(second));

                Zoom(polygon.Center, distance.Range * 2);
            }

            ShowOverlap(overlapId);
        }
    }

    /// <summary>
    /// Runs only with a loaded manager; the progress bar's cancel action is wired to the manager's
    /// cancel method.
    /// </summary>
    private void RecalculateFootprints()
    {
        if (_mapLayersManager != null)
        {
            var progress = MultiProgressBar.Create("Calculate Footprints", false, _mapLayersManager.CancelRecalculatingFootprints);
            _mapLayersManager.RecalculateFootprints(progress);
        }
    }

    /// <summary>
    /// Redraws are started even without a manager, at 100 ms for updatesCount updates, so thumbnail
    /// changes show without waiting for the normal interval.
    /// </summary>
    public void ShowImageThumbnails(List<string> imageIdList, string reason, uint updatesCount = 10)
    {
        if (_mapLayersManager != null)
        {
            _mapLayersManager.ShowImageThumbnails(imageIdList, reason);
        }
        StartUpdatingViewport(100, updatesCount);
    }

    /// <summary>
    /// This and the forwarders that follow pass straight to the layers manager and do nothing while
    /// no project is loaded.
    /// </summary>
    public void ShowImageFocusFramePolygon(string imageId)
    {
        if (_mapLayersManager != null)
        {
            _mapLayersManager.ShowFocusedFramePolygon(imageId);
        }
    }

    public void BringImageToFront(string imageId, bool showFocusFrame)
    {
        if (_mapLayersManager != null)
        {
            _mapLayersManager.BringImageToFront(imageId, showFocusFrame);
        }
    }

    public void ShowFocusImageOnFocusLayer(string imageId, bool showPolygon)
    {
        if (_mapLayersManager != null)
        {
            _mapLayersManager.ShowFocusImageOnFocusLayer(imageId, showPolygon);
        }
    }

    public void OrderImages(List<string> imageIds, string order)
    {
        if (_mapLayersManager != null)
        {
            _mapLayersManager.OrderImages(imageIds, order);
        }
    }

    public void ShowImagePolygons(List<string> imageIds)
    {
        if (_mapLayersManager != null)
        {
            _mapLayersManager.ShowImagePolygons(imageIds);
        }
    }

    public void ShowOverlap(int id)
    {
        if (_mapLayersManager != null)
        {
            _mapLayersManager.ShowOverlap(id);
        }
    }

    public void ShowOverlaps(List<int> ids)
    {
        if (_mapLayersManager != null)
        {
            _mapLayersManager.ShowOverlaps(ids);
        }
    }

    public void HideAllOverlaps()
    {
        if (_mapLayersManager != null)
        {
            _mapLayersManager.HideAllOverlaps();
        }
    }

    /// <summary>
    /// Context-menu command: uses the position stored by the last right-click and shows a busy
    /// cursor during the lookup; nothing opens when the manager returns null.
    /// </summary>
    public void OnShowAllImagesAtPoint()
    {
        if (_mapLayersManager != null && _mouseClickPosition != null)
        {
            using (new UiBusyCursor())
            {
                var images = _mapLayersManager.ShowAllImagesOfPoint(_mouseClickPosition);
                if (images != null)
                {
                    OpenWindowWithModel(_imagesOfPointViewModel);

                    // After the window is shown, its view is passed to the application's
                    // AddTopWindow.
                    HideFloatingWindow(_imagesOfPointViewModel);

                    _imagesOfPointViewModel.GeoPoint = _mouseClickPosition;
                    _imagesOfPointViewModel.SetImages(images, _mouseClickPosition);

                    // Marks the clicked point on the map; OnImageAtPointClosing removes it when
                    // the window closes.
                    _mapLayersManager.AddMarkerPoint(_mouseClickPosition);
                }
            }
        }
    }

    /// <summary>
    /// Refreshes each entry's description, only while the images-of-point window is active.
    /// </summary>
    public void UpdateImageAtPointName()
    {
        if (_imagesOfPointViewModel.IsActive)
        {
            foreach (var imageAtPointViewModel in _imagesOfPointViewModel.Images)
            {
                imageAtPointViewModel.UpdateDescription();
            }
        }
    }

    /// <summary>
    /// Context-menu command acting on the last right-click position, where OnMouseRightButtonDown
    /// set HasRoiAtPoint.
    /// </summary>
    public void OnDeleteRoi()
    {
        _mapLayersManager.RemoveROIIfNeeded(_mouseClickPosition);
    }

    /// <summary>
    /// Unlike GetImagesAroundImage, this goes through the manager's Show call rather than its Get
    /// call; neither checks for a missing manager.
    /// </summary>
    public List<ImageData> OnShowImagesAroundImage(GeoPoint geoPoint)
    {
        return _mapLayersManager.ShowAllImagesOfPoint(geoPoint);
    }

    public List<ImageData> GetImagesAroundImage(GeoPoint geoPoint)
    {
        return _mapLayersManager.GetAllImagesOfPoint(geoPoint);
    }

    /// <summary>
    /// Both methods redraw the viewport after the manager changes its map layers; UnloadMaps also
    /// asks the control to refresh.
    /// </summary>
    public void UpdateMaps()
    {
        _mapLayersManager.ReloadMaps();
        _viewport.update();
    }

    public void UnloadMaps()
    {
        _mapLayersManager.UnloadMaps();
        _viewport.update();

        _terralensUserControl?.RequestUpdate();
    }

    /// <summary>
    /// Key input is ignored once handled elsewhere or before a camera exists. Tool shortcuts come
    /// first; the Escape/C/S keys act only while the polygon apply box is visible.
    /// </summary>
    public void OnKeyDown(KeyEventArgs args)
    {
        if (args.Handled)
        {
            return;
        }

        if (_viewport?.Camera == null)
        {
            return;
        }

        switch (ActiveTool)
        {
            case ToolbarTools.ZoomAndPan:
                // Ctrl+R resets and Ctrl+Z undoes the zoom; a Shift press alone switches to the
                // cross cursor that signals box zoom.
                if (args.Key == Key.R && IsCtrlDown)
                {
                    ResetZoom();
                }
                else if (args.Key == Key.Z && IsCtrlDown)
                {
                    UndoZoom();
                }
                else if (IsShiftDown)
                {
                    MapCursor = Cursors.Cross;
                }

                break;
            // Holding Ctrl shows the delete cursor, since a Ctrl click with these tools removes
            // rather than adds.
            case ToolbarTools.Marquee:
            case ToolbarTools.Pen:
                if (IsCtrlDown)
                {
                    MapCursor = _deleteCursor;
                }

                break;
        }

        // The apply box is visible only while a Pen polygon is being edited, so these keys apply
        // only then.
        if (_applyBoxVisibility != Visibility.Visible)
        {
            return;
        }

        switch (args.Key)
        {
            case Key.Escape:
                OnCancelTool();
                break;
            case Key.C:
                if (_polygonToolViewModel.IsActive)
                {
                    _polygonToolViewModel.OnApplyForCommentTool();
                }

                break;
            case Key.S:
                if (_polygonToolViewModel.IsActive)
                {
                    _polygonToolViewModel.OnApplyForHighlightTool();
                }

                break;
        }
    }

    /// <summary>
    /// Any key release restores the tool's default cursor, undoing the Shift/Ctrl cursor hints.
    /// </summary>
    public void OnKeyUp(KeyEventArgs args)
    {
        SetCursorByToolbarTool();
    }

    /// <summary>
    /// Starts the gesture for the active tool at the press point, which is also kept as the origin
    /// for later moves.
    /// </summary>
    public void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
    {
        if (_viewport?.Camera == null || _mapLayersManager == null)
        {
            return;
        }

        var screenPos = args.GetPosition(_terralensUserControl.MapBorder);
        _origMouseDownPoint = screenPos;

        switch (ActiveTool)
        {
            // Shift+press starts a zoom box; a plain press starts panning and first pushes the
            // current view for undo.
            case ToolbarTools.ZoomAndPan:
                if (IsShiftDown)
                {
                    Zooming = true;
                    StartMarquee();
                }
                else
                {
                    Panning = true;
                    SaveCurrentZoom();
                }

                break;
            // A Ctrl press with the marquee starts no rectangle; the removal happens on button-up.
            case ToolbarTools.Marquee:
                if (!IsCtrlDown)
                {
                    StartMarquee();
                }

                break;
            // The pen acts on press: it adds, appends or removes points at once.
            case ToolbarTools.Pen:
                AddRemoveAtPoint(screenPos);
                break;
        }

        // Capturing on the selection canvas keeps move and up events coming while the drag leaves
        // it; marking the event handled stops it from going further.
        void StartMarquee()
        {
            _isMouseLeftBtnDown = true;
            _selectionCanvas.CaptureMouse();
            args.Handled = true;
        }

        (sender as UIElement)?.CaptureMouse();
    }


    /// <summary>
    /// Ends any gesture. Pan and zoom flags are cleared before the camera check, so the cursor is
    /// restored even without a project.
    /// </summary>
    public void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
    {
        Zooming = false;
        Panning = false;

        if (_viewport?.Camera == null || _mapLayersManager == null)
        {
            return;
        }

        // The pen removes at the point on button down (AddRemoveAtPoint); only the marquee, which
        // does not start with Ctrl held, removes here.
        if (ActiveTool == ToolbarTools.Marquee)
        {
            if (IsCtrlDown)
            {
                var mousePos = args.GetPosition(_terralensUserControl.MapBorder);
                var screenPoint = new ScreenPoint((int)mousePos.X, (int)mousePos.Y);
                var geoPoint = _viewport.getGeoPoint(screenPoint);

                _mapLayersManager.RemoveAtPoint(geoPoint);
            }
        }

        // A rectangle that was actually dragged is applied; a click with no move only releases
        // capture.
        if (_isDraggingSelectionRect)
        {
            ApplyDragSelectionRect();

            args.Handled = true;
        }

        if (_isMouseLeftBtnDown)
        {
            _selectionCanvas.ReleaseMouseCapture();
            args.Handled = true;
        }

        // Both flags are reset on every release so the next press starts from a clean state.
        _isMouseLeftBtnDown = false;
        _isDraggingSelectionRect = false;

        (sender as UIElement)?.ReleaseMouseCapture();
    }

    /// <summary>
    /// Stores the clicked geo position for the context-menu commands and sets HasRoiAtPoint from
    /// the manager's ROI lookup there, before the menu opens at the mouse.
    /// </summary>
    public void OnMouseRightButtonDown(object sender, MouseButtonEventArgs args)
    {
        if (_viewport?.Camera == null || _mapLayersManager == null)
        {
            return;
        }

        if (_contextMenu != null)
        {
            var mousePos = args.GetPosition(_terralensUserControl.MapBorder);
            var screenPoint = new ScreenPoint((int)mousePos.X, (int)mousePos.Y);
            _mouseClickPosition = _viewport.getGeoPoint(screenPoint);
            HasRoiAtPoint = _mapLayersManager.FindRoiForRemoval(_mouseClickPosition).Count > 0;
            _contextMenu.PlacementTarget = sender as UIElement;
            _contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            _contextMenu.IsOpen = true;
        }
    }

    /// <summary>
    /// Handles panning and rubber-band resizing; other tools ignore moves.
    /// </summary>
    public void OnMouseMove(MouseEventArgs args)
    {
        if (_viewport?.Camera == null || _mapLayersManager == null)
        {
            return;
        }

        var pos = args.GetPosition(_terralensUserControl.MapBorder);
        switch (ActiveTool)
        {
            case ToolbarTools.ZoomAndPan:
                if (Panning)
                {
                    // Only one pan update is queued at a time at Background priority; moves
                    // arriving meanwhile are dropped and their distance is covered by the next
                    // queued update.
                    if (!_updateViewportPending)
                    {
                        _updateViewportPending = true;

                        var dispatcher = Dispatcher.CurrentDispatcher;
                        dispatcher.BeginInvoke(new Action(() =>
                        {
                            var distanceX = new ScreenDistance((int)(_origMouseDownPoint.X - pos.X));
                            var distanceY = new ScreenDistance((int)(_origMouseDownPoint.Y - pos.Y));
                            // Panning by origin minus current keeps the map under the cursor: from
                            // (100,100) to (90,105) pans the view by (10,-5).
                            _viewport.Camera.panViewCenter(distanceX, distanceY);
                            _terralensUserControl?.RequestUpdate();

                            // The origin moves to the applied position, so each update pans only
                            // by the distance moved since the last one.
                            _origMouseDownPoint = pos;
                            _updateViewportPending = false;
                        }), DispatcherPriority.Background);
                    }
                }
                else if (Zooming)
                {
                    // The first move after a Shift press shows the rectangle; later moves resize
                    // it from the press point.
                    if (_isDraggingSelectionRect)
                    {
                        UpdateDragSelectionRect(_origMouseDownPoint, pos);
                        args.Handled = true;
                    }
                    else if (_isMouseLeftBtnDown)
                    {
                        _isDraggingSelectionRect = true;
                        _dragSelectionBorder.Visibility = Visibility.Visible;

                        UpdateDragSelectionRect(_origMouseDownPoint, pos);
                        args.Handled = true;
                    }
                }

                break;
            // With Ctrl held no rectangle is drawn, matching OnMouseLeftButtonDown, which starts
            // none.
            case ToolbarTools.Marquee:
                if (!IsCtrlDown)
                {
                    if (_isDraggingSelectionRect)
                    {
                        UpdateDragSelectionRect(_origMouseDownPoint, pos);
                        args.Handled = true;
                    }
                    else if (_isMouseLeftBtnDown)
                    {
                        _isDraggingSelectionRect = true;
                        _dragSelectionBorder.Visibility = Visibility.Visible;

                        UpdateDragSelectionRect(_origMouseDownPoint, pos);
                        args.Handled = true;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Converts the dragged screen rectangle into four geo corners and either zooms to it or
    /// highlights the images within it, depending on the tool.
    /// </summary>
    private void ApplyDragSelectionRect()
    {
        _dragSelectionBorder.Visibility = Visibility.Collapsed;
        var rectLeft = (int)Canvas.GetLeft(_dragSelectionBorder);
        var rectTop = (int)Canvas.GetTop(_dragSelectionBorder);
        var width = (int)_dragSelectionBorder.Width;
        var height = (int)_dragSelectionBorder.Height;

        var p1 = _viewport.getGeoPoint(new ScreenPoint(rectLeft, rectTop));
        var p2 = _viewport.getGeoPoint(new ScreenPoint(rectLeft + width, rectTop));
        var p3 = _viewport.getGeoPoint(new ScreenPoint(rectLeft, rectTop + height));
        var p4 = _viewport.getGeoPoint(new ScreenPoint(rectLeft + width, rectTop + height));

        // Corners are ordered top-left, top-right, bottom-right, bottom-left so the polygon runs
        // around the edge instead of crossing itself.
        var geoPoints = new List<GeoPoint>
        {
            p1, p2, p4, p3,
        };

        switch (ActiveTool)
        {
            case ToolbarTools.ZoomAndPan:
                ZoomToRect(geoPoints);
                break;
            case ToolbarTools.Marquee:
                // Marquee highlighting uses the DistanceThreshold that the Sensitivity box edits.
                _mapLayersManager.HighlightImagesWithinPolygon(geoPoints, _projectEventGroup.DistanceThreshold.Data);
                break;
        }
    }

    /// <summary>
    /// Normalises two corners into left, top, width and height so dragging in any direction works:
    /// (200,150) to (120,180) gives left 120, top 150, width 80, height 30.
    /// </summary>
    private void UpdateDragSelectionRect(Point pt1, Point pt2)
    {
        var x = Math.Min(pt1.X, pt2.X);
        var y = Math.Min(pt1.Y, pt2.Y);
        var w = Math.Abs(pt1.X - pt2.X);
        var h = Math.Abs(pt1.Y - pt2.Y);

        Canvas.SetLeft(_dragSelectionBorder, x);
        Canvas.SetTop(_dragSelectionBorder, y);
        _dragSelectionBorder.Width = w;
        _dragSelectionBorder.Height = h;
    }

    /// <summary>
    /// Wheel input acts only with ZoomAndPan and a loaded project: Ctrl+wheel rotates the camera, a
    /// plain wheel zooms around the cursor.
    /// </summary>
    public void OnMouseWheel(MouseWheelEventArgs args)
    {
        if (_viewport?.Camera == null || ActiveTool != ToolbarTools.ZoomAndPan || _mapLayersManager == null)
        {
            return;
        }

        if (ActiveTool == ToolbarTools.ZoomAndPan && IsCtrlDown)
        {
            // Each wheel event rotates by 2 degrees in its sign's direction, whatever its size;
            // the new angle is published on MapRotationAngle.
            var step = args.Delta > 0 ? 1 : -1;
            const int rotateAngle = 2;
            _viewport.Camera.Orientation += new DegreeAngle(rotateAngle * step);
            _mapEventGroup.MapRotationAngle.Data = _viewport.Camera.Orientation.Degrees;
            _terralensUserControl?.RequestUpdate();
        }
        else
        {
            // Range scales by 2^(delta/480): a 120 notch gives about 1.19, so forward ticks
            // enlarge the range (zoom out); four notches double it, and -120 gives about 0.84. The
            // reverse setting inverts the factor.
            var zoomFactor = Math.Pow(2, args.Delta / 480.0);
            if (_reverseScrollWheelZoom.Data)
                zoomFactor = 1 / zoomFactor;

            // Shares the pending flag with panning, so a wheel tick that comes while an update is
            // queued is dropped.
            if (!_updateViewportPending)
            {
                _updateViewportPending = true;

                var dispatcher = Dispatcher.CurrentDispatcher;
                dispatcher.BeginInvoke(new Action(() =>
                {
                    var pos = args.GetPosition(_terralensUserControl.MapBorder);

                    var geoPoint =
                        _viewport.getGeoPoint(new ScreenPoint(new ScreenDistance((int)pos.X),
                            new ScreenDistance((int)pos.Y)));
                    // The world point under the cursor is taken before and after the range change;
                    // panning by their difference keeps that spot under the cursor.
                    var worldPoint = _viewport.getWorldPoint(geoPoint);
                    _viewport.Camera.Range *= zoomFactor;
                    var geoPoint1 = _viewport.getGeoPoint(new ScreenPoint(new ScreenDistance((int)pos.X),
                        new ScreenDistance((int)pos.Y)));
                    var worldPoint1 = _viewport.getWorldPoint(geoPoint1);
                    var diff = worldPoint - worldPoint1;
                    _viewport.Camera.panViewCenter(diff.X, diff.Y);
                    _terralensUserControl?.RequestUpdate();
                    // Every wheel zoom rechecks the range against the thumbnail-resolution
                    // thresholds.
                    UpdateThumbnailsResolutionDataEvent();
                    _updateViewportPending = false;
                }), DispatcherPriority.Background);
            }
        }
    }

    /// <summary>
    /// Zooms so the rectangle's diagonal becomes the camera range, pushing the current view for
    /// undo first.
    /// </summary>
    private void ZoomToRect(List<GeoPoint> points)
    {
        var gp = new GeoPolygon(points);

        // The first and third points are opposite corners (top-left and bottom-right), giving
        // the rectangle's diagonal as the zoom range.
        var distance = new PolarPoint(points.First().getRangeAndBearing(points[2]));

        SaveCurrentZoom();
        Zoom(gp.Extent.Center, distance.Range);
    }

    /// <summary>
    /// All zoom paths pass through here, so each of them updates the thumbnail resolution flag.
    /// </summary>
    private void Zoom(GeoPoint center, WorldDistance range)
    {
        _viewport.Camera.Center = center;
        _viewport.Camera.Range = range;
        UpdateThumbnailsResolutionDataEvent();
    }

    /// <summary>
    /// Hysteresis between two ranges: high-resolution thumbnails turn off above 6000 m and on below
    /// 3000 m. Between them the flag keeps its state; at 4500 m nothing changes, which avoids
    /// flicker near a single threshold.
    /// </summary>
    private void UpdateThumbnailsResolutionDataEvent()
    {
        var range = _viewport.Camera.Range;
        var threshold = new Meter(6000);
        var extraThreshold = new Meter(3000);
        if (_mapEventGroup.ShowHighResolutionThumbnails.Data)
        {
            if (range > threshold)
            {
                _mapEventGroup.ShowHighResolutionThumbnails.Data = false;
            }
        }
        else
        {
            if (range < extraThreshold)
            {
                _mapEventGroup.ShowHighResolutionThumbnails.Data = true;
            }
        }
    }

    /// <summary>
    /// Pushes the current centre and range for UndoZoom; called before a pan and before a box zoom,
    /// not for wheel zooms.
    /// </summary>
    private void SaveCurrentZoom()
    {
        var camera = _viewport.Camera;
        _previousZooms.Push(new Tuple<GeoPoint, WorldDistance>(camera.Center, camera.Range));
    }

    /// <summary>
    /// Restores the most recent saved view; an empty stack does nothing.
    /// </summary>
    private void UndoZoom()
    {
        if (_viewport?.Camera == null)
        {
            return;
        }

        if (_previousZooms.Count > 0)
        {
            var previousZoom = _previousZooms.Pop();
            Zoom(previousZoom.Item1, previousZoom.Item2);
        }
    }

    /// <summary>
    /// Uses the manager's default centre and range, so it needs a loaded project.
    /// </summary>
    private void ResetZoom()
    {
        if (_viewport?.Camera == null || _mapLayersManager == null)
        {
            return;
        }

        Zoom(_mapLayersManager.DefaultZoom.Item1, _mapLayersManager.DefaultZoom.Item2);
    }

    /// <summary>
    /// Sets north-up and publishes the zero angle on MapRotationAngle.
    /// </summary>
    private void ResetRotation()
    {
        if (_viewport?.Camera == null)
        {
            return;
        }

        _viewport.Camera.Orientation = new DegreeAngle(0);
        _mapEventGroup.MapRotationAngle.Data = _viewport.Camera.Orientation.Degrees;
    }

    /// <summary>
    /// Pen tool click at a screen point, converted to a geo position, then used to add, append or
    /// remove a polygon point.
    /// </summary>
    private void AddRemoveAtPoint(Point pos)
    {
        var point = new ScreenPoint((int)pos.X, (int)pos.Y);
        var geoCoords = _viewport.getGeoPoint(point);

        // Outside edit mode, Ctrl+click removes the item at the point; a plain click starts a new
        // editable polygon and shows the apply box.
        if (!_isInEditSelection)
        {
            if (IsCtrlDown)
            {
                _mapLayersManager.RemoveAtPoint(geoCoords);
            }
            else
            {
                _isInEditSelection = true;
                _mapLayersManager.AddEditablePolygon(geoCoords);
                ApplyBoxVisibility = Visibility.Visible;
            }
        }
        else
        {
            // In edit mode, Ctrl+click removes the nearest existing point and a plain click
            // appends one.
            if (IsCtrlDown)
            {
                var editablePoints = _mapLayersManager.GetEditablePoints();
                if (editablePoints == null || editablePoints.Count == 0)
                {
                    IsSelectionPolygonValid = false;
                    return;
                }

                // A point is removed only if it lies under 500 m from the click on both axes.
                const int minDistanceThreshold = 500;

                // The starting bound is the click's distance from the screen's top-left corner, so
                // a candidate must also be nearer than that on both axes; each closer match lowers
                // the bound.
                var positionGeo = _viewport.getGeoPoint(new ScreenPoint(0, 0));

                var removeIndex = -1;

                var distance = positionGeo.getRangeAndBearing(geoCoords);
                var minX = Math.Abs(distance.X.MeterValue);
                var minY = Math.Abs(distance.Y.MeterValue);
                foreach (var editablePoint in editablePoints)
                {
                    var dist = editablePoint.getRangeAndBearing(geoCoords);
                    var distX = Math.Abs(dist.X.MeterValue);
                    var distY = Math.Abs(dist.Y.MeterValue);
                    if (distX < minX && distY < minY && distX < minDistanceThreshold && distY < minDistanceThreshold)
                    {
                        minX = distX;
                        minY = distY;
                        removeIndex = editablePoints.IndexOf(editablePoint);
                    }
                }

                if (removeIndex > -1)
                {
                    _mapLayersManager.RemovePointFromEditablePolygon(removeIndex);
                    // Removing the last point ends editing as if the tool were cancelled,
                    // discarding the polygon.
                    if (_mapLayersManager.GetEditablePoints().Count == 0)
                    {
                        IsSelectionPolygonValid = false;
                        OnPolygonToolClosed(PolygonToolViewModel.Result.Cancel);
                        return;
                    }
                }
            }
            else
            {
                _mapLayersManager.AppendSelectionPolygon(geoCoords);
            }
        }

        // A polygon needs at least three points before it can be applied.
        IsSelectionPolygonValid = _mapLayersManager.GetEditablePoints().Count > 2;
    }

    /// <summary>
    /// Moves the tool bar to the right when the grid is narrower than 700 px.
    /// </summary>
    public void OnSizeChanged(object sender, EventArgs e)
    {
        if (sender is not Grid grid) return;

        AlignTool = grid.ActualWidth < 700 ? HorizontalAlignment.Right : HorizontalAlignment.Center;
        NotifyOfPropertyChange(() => AlignTool);
    }

    /// <summary>
    /// On Enter, writes the text box's bound value to its source, clears keyboard focus, then
    /// focuses the nearest focusable ancestor so the box no longer holds the caret.
    /// </summary>
    public void TextBoxEnterUpdate(ActionExecutionContext context)
    {
        var e = context.EventArgs as KeyEventArgs;
        if (context.Source is not TextBox tb)
        {
            return;
        }

        if (e.Key == Key.Enter)
        {
            var expression = tb.GetBindingExpression(TextBox.TextProperty);
            if (expression != null)
            {
                expression.UpdateSource();
                Keyboard.ClearFocus();
            }

            for (DependencyObject o = tb.Parent; o != null; o = VisualTreeHelper.GetParent(o))
            {
                if (o is UIElement { Focusable: true } element)
                {
                    element.Focus();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Marks text input handled when it contains any character other than 0-9, so only digits pass
    /// on.
    /// </summary>
    public void CheckText(object sender, EventArgs e)
    {
        if (e is TextCompositionEventArgs textCompositionEventArgs)
            textCompositionEventArgs.Handled = Regex.IsMatch(textCompositionEventArgs.Text, "[^0-9]+");
    }

    /// <summary>
    /// Shows the window for an inactive view model; an active one is brought to front and restored
    /// if minimised.
    /// </summary>
    private void OpenWindowWithModel(Caliburn.Micro.Screen viewModel)
    {
        if (viewModel == null)
        {
            return;
        }

        Window activeWindow = null;
        if (!viewModel.IsActive)
        {

            _windowManager.ShowWindowAsync(viewModel);
        }
        else
        {
            activeWindow = viewModel.GetView() as Window;
            if (activeWindow != null)
            {
                activeWindow.Activate();
                if (activeWindow.WindowState == WindowState.Minimized)
                    activeWindow.WindowState = WindowState.Normal;
            }
        }
    }

    /// <summary>
    /// Hands the view model's window, if it has one, to the application's AddTopWindow.
    /// </summary>
    private void HideFloatingWindow(UiWindow viewModel)
    {
        if (viewModel.GetView() is Window window)
        {
            (System.Windows.Application.Current as App)?.AddTopWindow(window);
        }
    }

    /// <summary>
    /// Removes the marker added by OnShowAllImagesAtPoint once its window closes.
    /// </summary>
    private void OnImageAtPointClosing()
    {
        if (_mapLayersManager != null)
        {
            _mapLayersManager.RemoveMarkerPoint();
        }
    }

    /// <summary>
    /// Builds a fresh Viewport2D on a new offscreen OpenGL renderer with lower-left origin, normal
    /// anti-aliasing and medium filtering.
    /// </summary>
    private void CreateTheViewport2D()
    {
        // delete current viewport
        _viewport = null;

        // create a new viewport
        var renderer = new OpenGLOffscreenRenderer();

        renderer.setOrigin(OpenGLRenderer.Origin.kLowerLeft);
        renderer.setAntiAliasing(OpenGLRenderer.AntiAliasing.kNormal);
        renderer.setFiltering(OpenGLRenderer.Filtering.kMedium);

        _viewport = new Viewport2D(renderer);
    }

    /// <summary>
    /// With a control that already holds a viewport, the new one replaces it and the old one is
    /// disposed. Without a control, the viewport gets a light grey background.
    /// </summary>
    private void SetupScreen(Viewport2D viewport)
    {
        if (_terralensUserControl != null)
        {
            // Setup the terralens control
            var oldViewport = _terralensUserControl.Viewport;
            if (oldViewport != null)
            {
                // Dispose of old viewport
                _terralensUserControl.Viewport = viewport;
                oldViewport?.Dispose();
                _viewport = viewport;
            }
        }
        else
        {
            _viewport = viewport;

            // Set the viewport background color
            _viewport.BackgroundColor = new SolviZa.Color(220, 220, 220); // light grey
        }
    }

    /// <summary>
    /// Builds a new layers manager on the current viewport and gives the PDF summary creator
    /// callbacks to stop redraws and later restart them through the application dispatcher.
    /// </summary>
    private void InitializeManagers()
    {
        _mapLayersManager = new MapLayersManager(_viewport, _mapCacheDirectory, _projectManager, _mapEventGroup, _projectEventGroup, _overlapEventGroup, _colorBalancingEventGroup, _dispatcher, _keyboardHandler, _windowManager, _imageSelection);
        _pdfSummaryCreator.Setup(_viewport, _mapLayersManager, this, () =>
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                StartUpdatingViewport(_updateIntervalMS);
            }));
        }, StopUpdatingViewport);   
    }

    /// <summary>
    /// Ignores requests matching the current state, so repeated MapRendering values do not restart
    /// the timer.
    /// </summary>
    private void SetViewportRendering(bool update)
    {
        Logger.LogDebug($"UiMapViewModel: map rendering enabled = {update}");
        if (this._isUpdating == update)
            return;

        if (update)
            StartUpdatingViewport(_updateIntervalMS);
        else
            StopUpdatingViewport();
    }

    #region cursors logic
    /// <summary>
    /// Loads the grab, no-grab and delete cursors from application resources.
    /// </summary>
    private void InitCursors()
    {
        var grabResource = System.Windows.Application.GetResourceStream(
            new Uri("HandMoveGrab.cur", UriKind.RelativeOrAbsolute));
        var noGrabResource = System.Windows.Application.GetResourceStream(
            new Uri("HandMoveNoGrab.cur", UriKind.RelativeOrAbsolute));
        var deleteResource = System.Windows.Application.GetResourceStream(
            new Uri("DeleteCursor.cur", UriKind.RelativeOrAbsolute));

        _handGrab = new Cursor(grabResource.Stream);
        _handNoGrab = new Cursor(noGrabResource.Stream);
        _deleteCursor = new Cursor(deleteResource.Stream);
    }

    /// <summary>
    /// Maps the active tool to its default cursor; unknown tools get the arrow.
    /// </summary>
    private void SetCursorByToolbarTool()
    {
        var newCursor = ActiveTool switch
        {
            ToolbarTools.ZoomAndPan => _handNoGrab,
            ToolbarTools.Marquee => Cursors.Cross,
            ToolbarTools.Pen => Cursors.Pen,
            _ => Cursors.Arrow,
        };

        MapCursor = newCursor;
    }
    #endregion
    #region Updating
    /// <summary>
    /// Records the request, then starts the control's timer if a control exists; count is passed on
    /// unchanged and is 0 unless a caller gives one.
    /// </summary>
    public void StartUpdatingViewport(int intervalMs, uint count = 0)
    {
        _isUpdating = true;
        _terralensUserControl?.StartUpdatingViewport(intervalMs, count);
    }

    public void StopUpdatingViewport()
    {
        _terralensUserControl?.StopUpdatingViewport();
        _isUpdating = false;
    }

    /// <summary>
    /// Returns null while no control has been loaded.
    /// </summary>
    public Bitmap GetMapSnapshot()
    {
        return _terralensUserControl?.GetMapSnapshot();
    }
    #endregion

    #region Tools
    /// <summary>
    /// Closes the polygon tool window and discards the polygon being edited.
    /// </summary>
    public void OnCancelTool()
    {
        _polygonToolViewModel.TryCloseAsync();
        OnPolygonToolClosed(PolygonToolViewModel.Result.Cancel);
    }

    /// <summary>
    /// Hands the current tags and workflow step to the polygon tool before opening it, so its
    /// choices match the view.
    /// </summary>
    public void OnApplyPolygonTool()
    {
        _polygonToolViewModel.Tags = Tags;
        _polygonToolViewModel.WorkflowStep = _projectEventGroup.WorkflowStep.Data;
        OpenWindowWithModel(_polygonToolViewModel);
    }

    /// <summary>
    /// Apply box and edit mode are reset first, even without a manager; the result then decides
    /// whether the edited polygon is discarded, approved as a given type, or used for tagging.
    /// </summary>
    private void OnPolygonToolClosed(PolygonToolViewModel.Result result)
    {
        ApplyBoxVisibility = Visibility.Hidden;

        _isInEditSelection = false;
        if (_mapLayersManager == null)
        {
            return;
        }

        switch (result)
        {
            case PolygonToolViewModel.Result.Cancel:
                _mapLayersManager.DiscardSelectionPolygon();
                break;
            case PolygonToolViewModel.Result.NewRoi:
                _mapLayersManager.ApproveSelectionPolygon(MapLayersManager.PolygonType.Roi);
                break;
            case PolygonToolViewModel.Result.Highlight:
                _mapLayersManager.ApproveSelectionPolygon(MapLayersManager.PolygonType.Highlight);
                break;
            case PolygonToolViewModel.Result.Comment:
                _mapLayersManager.ApproveSelectionPolygon(MapLayersManager.PolygonType.Comment);
                break;
            case PolygonToolViewModel.Result.AddTags:
                var tags = new List<string>();
                foreach (var tagItem in Tags)
                {
                    if (tagItem.IsChecked)
                        tags.Add(tagItem.Name);
                }

                // With no tags checked, only a warning is logged and the polygon stays as it is.
                if (tags.Count == 0)
                {
                    Logger.LogWarning("No tags selected");
                    return;
                }

                _mapLayersManager.AddTagImagesWithinPolygon(tags);
                break;
            case PolygonToolViewModel.Result.ExcludeColorBalancing:
                _mapLayersManager.ApproveSelectionPolygon(MapLayersManager.PolygonType
                    .ExcludedFromColorBalancing);
                break;
        }
    }
    #endregion
    public Visibility ApplyBoxVisibility
    {
        get
        {
            return _applyBoxVisibility;
        }
        set
        {
            Set(ref _applyBoxVisibility, value);
        }
    }

    public bool IsSelectionPolygonValid
    {
        get
        {
            return _isSelectionPolygonValid;
        }
        set
        {
            Set(ref _isSelectionPolygonValid, value);
        }
    }

    public Cursor MapCursor
    {
        get
        {
            return _mapCursor;
        }
        set
        {
            Set(ref _mapCursor, value);
        }
    }

    /// <summary>
    /// Read from the shared map event group on every use, not cached.
    /// </summary>
    private ToolbarTools ActiveTool => _mapEventGroup.ActiveToolbarTool.Data;

    private bool IsShiftDown => Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
    private bool IsCtrlDown => Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

    /// <summary>
    /// While panning in ZoomAndPan, Mouse.OverrideCursor forces the grab hand everywhere; clearing
    /// it restores the no-grab hand.
    /// </summary>
    private bool Panning
    {
        get
        {
            return _panning;
        }
        set
        {
            _panning = value;
            if (ActiveTool == ToolbarTools.ZoomAndPan)
            {
                if (_panning)
                {
                    Mouse.OverrideCursor = _handGrab;
                }
                else
                {
                    Mouse.OverrideCursor = null;
                    MapCursor = _handNoGrab;
                }
            }
        }
    }

    /// <summary>
    /// Shows the cross during a zoom box and restores the tool's cursor afterwards, only with
    /// ZoomAndPan active.
    /// </summary>
    private bool Zooming
    {
        get
        {
            return _zooming;
        }
        set
        {
            _zooming = value;
            if (ActiveTool == ToolbarTools.ZoomAndPan)
            {
                if (_zooming)
                {
                    MapCursor = Cursors.Cross;
                }
                else
                {
                    SetCursorByToolbarTool();
                }
            }
        }
    }

    /// <summary>
    /// Pushes the value to the manager when it changes and notifies even when it is unchanged;
    /// kMapLayersCreatedEvent reapplies it to new layers.
    /// </summary>
    public bool ShowFocusImageLabel
    {
        get
        {
            return _showFocusImageLabel;
        }
        set
        {
            if (_showFocusImageLabel != value)
            {
                Set(ref _showFocusImageLabel, value);
                _mapLayersManager?.ShowFocusImageLabel(_showFocusImageLabel);
            }

            NotifyOfPropertyChange(nameof(ShowFocusImageLabel));
        }
    }

    /// <summary>
    /// These two read straight through to the manager, which exists only while a project is loaded.
    /// </summary>
    public MapSource FlightMap => _mapLayersManager.FlightMap;
    public MapSource CaptureMap => _mapLayersManager.CaptureMap;

    public MapLayersManager MapLayersManager => _mapLayersManager;

    public ToolBarViewModel ToolBar { get; }

    /// <summary>
    /// Also notifies ShowTagsButtonText, whose label depends on this value.
    /// </summary>
    public bool IsTagsVisible
    {
        get => _isTagsVisible;
        set
        {
            Set(ref _isTagsVisible, value);
            NotifyOfPropertyChange(nameof(ShowTagsButtonText));
        }
    }

    public string ImagesOnMapSource => _projectEventGroup.ImagesOnMapSourceEvent.Data;

    public string ShowTagsButtonText => IsTagsVisible ? "Hide Tags" : "Show Tags";

    public bool IsApplyTagsEnabled
    {
        get => _isApplyTagsEnabled;
        set
        {
            Set(ref _isApplyTagsEnabled, value);
        }
    }

    public bool IsWorkingSetModificationsEnabled
    {
        get => _isWorkingSetModificationsEnabled;
        set
        {
            Set(ref _isWorkingSetModificationsEnabled, value);
        }
    }

    public bool HasRoiAtPoint
    {
        get => _hasRoiAtPoint;
        set
        {
            Set(ref _hasRoiAtPoint, value);
        }
    }

    public Visibility MarqueeSensitivityVisibility
    {
        get => _marqueeSensitivityVisibility;
        set
        {
            Set(ref _marqueeSensitivityVisibility, value);
        }
    }

    /// <summary>
    /// Shown as a whole number. Input that fails to parse becomes 0 and values are clamped to
    /// 0..100: "150" becomes 100, "abc" becomes 0.
    /// </summary>
    public string Sensitivity
    {
        get => _projectEventGroup.DistanceThreshold.Data.ToString("F0");
        set
        {
            double.TryParse(value, out var percent);
            if (percent > 100) percent = 100;
            if (percent < 0) percent = 0;

            _projectEventGroup.DistanceThreshold.Data = percent;
            NotifyOfPropertyChange(() => Sensitivity);
        }
    }

    public string Copyright
    {
        get => _copyright;
        set
        {
            Set(ref _copyright, value);
        }
    }

    /// <summary>
    /// Set by NotifyMapLayersChanged from the visible layer list.
    /// </summary>
    public bool IsCopyrightVisible
    {
        get { return _isCopyrightVisible; }
        set { Set(ref _isCopyrightVisible, value); }
    }
}
