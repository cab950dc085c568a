/*
 * Shows seven line charts (pitch, roll, yaw, altitude, sun angle, speed and footprint GSD) for one
 * flight line pass, using only the images taken by the selected camera orientation, and keeps
 * chart selection in step with image and capture highlighting. Setting LinePass collects the
 * pass's ordered images. InitCharts then narrows them by camera into _images, creates the charts
 * once and fills them through PopulateCharts. Project and unit data events come in through a
 * DataEventDispatcher and are routed in HandleDataEvent to rebuild the charts, move the
 * highlighted point or apply a point range filter. When a LinePointReducer groups images for a
 * narrow plot, each chart point covers a group's min and max, and the chart callbacks map chart
 * ranges back to _images indices to highlight captures, focus an image or zoom the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Caliburn.Micro;
using SolviZa;
using LiveCharts.Wpf;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.Utils;
using VelvaTo.Utils.BoundingBoxFinderTest;
using DalveRix.DataEvents;
using DalveRix.Logging;
using ObvoNo;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiInfo.UiLineInfo.Charts;
using iXProcess.Utils;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using iXProcess.UiImageTree;
using LiveCharts;
using LiveCharts.Configurations;

namespace iXProcess.UiInfo.UiLineInfo
{
    /// <summary>
    /// Implements IDataEventHandler so the dispatcher can call HandleDataEvent, and IViewAware so
    /// the Caliburn.Micro view can be attached. PropertyChangedBase supplies the Set and
    /// NotifyOfPropertyChange calls used by every binding below.
    /// </summary>
    internal class UiLineInfoViewModel : PropertyChangedBase, IDataEventHandler, IViewAware
    {
        /// <summary>
        /// Client ids given when subscribing. HandleDataEvent switches on them to tell which event
        /// fired, so each subscription must use a distinct value.
        /// </summary>
        private enum EventId
        {
            kCameraSelectorEvent = 0,
            kImageInFocusEvent = 1,
            kAltitudeUnit = 2,
            kSpeedUnit = 3,
            kGsdUnit = 4,
            kIsProjectLoadedEvent = 5,
            kLineChartPointRangeFilterEvent = 6
        }

        /// <summary>
        /// Used only in log text, to tell instances apart.
        /// </summary>
        private readonly string _name;

        /// <summary>
        /// Pass currently shown. It is null until the LinePass setter receives a value, and
        /// InitCharts reports "No data available" while it is null.
        /// </summary>
        private LinePass? _linePass;
        /// <summary>
        /// Every image of the pass across all cameras, in FullSet order. InitCharts narrows it to
        /// the selected camera before anything is plotted.
        /// </summary>
        private List<ImageData> _line;

        /// <summary>
        /// Calls back into HandleDataEvent on the dispatcher of the thread that built this object,
        /// at Normal priority.
        /// </summary>
        private DataEventDispatcher _dispatcher;
        /// <summary>
        /// Used to defer chart repopulation after a width change.
        /// </summary>
        private Dispatcher _uiDispatcher;
        /// <summary>
        /// First and last logged event ids of _images, shown through the EventIds binding and set
        /// by InitEventIds.
        /// </summary>
        private uint _firstEId;
        private uint _lastEId;
        /// <summary>
        /// GPS start and end times of _images as "HH:MM" text, set by InitTimes.
        /// </summary>
        private string _startTime;
        private string _endTime;
        /// <summary>
        /// UniqueID of the image currently highlighted on the charts, or empty when there is none.
        /// SetImageInFocus compares against it so that it can skip repeated focus events.
        /// </summary>
        private string _selectedUniqueId = "";
        /// <summary>
        /// Together with _activeOrientation, _unitsChanged and _usePhysicalCameraOrientation, this
        /// records what the charts were last built for, so InitCharts can skip a rebuild when
        /// nothing has changed.
        /// </summary>
        private string _activeLinePassUniqueKey = "";

        private ProjectManager _projectManager;
        private ProjectEventGroup _projectEventGroup;
        private UiConfigurationEventGroup _uiConfigurationEventGroup;
        /// <summary>
        /// Told true once a chart highlight has been applied to the captures.
        /// </summary>
        private Action<bool> _onFlightItemsHighlightedDone;
        /// <summary>
        /// Held for the host's zoom-to-point action. The zoom in this class goes through
        /// _zoomToGeoPolygon instead.
        /// </summary>
        private Action<CapturePointPass> _zoomToActiveImageOfPoint;
        /// <summary>
        /// Receives the bounding box of the selected footprints so the host can zoom its map to it.
        /// </summary>
        private Action<GeoPolygon> _zoomToGeoPolygon;
        /// <summary>
        /// Null when the host offers no pop-out. The constructor shows the pop-out button only when
        /// this is set.
        /// </summary>
        private readonly Action _onPopOut;

        /// <summary>
        /// Receives SetFocusedImage calls when a chart selection resolves to an included image.
        /// </summary>
        private readonly ImageSelection _imageSelection;

        /// <summary>
        /// Display units. Altitude and speed follow their unit events. The footprint GSD is shown
        /// in inches or centimetres according to _altitudeUnit, not _gsdUnit.
        /// </summary>
        private DistanceUnit _altitudeUnit = DistanceUnit.Meter;
        private DistanceUnit _gsdUnit = DistanceUnit.Centimeter;
        private SpeedUnit _speedUnit = SpeedUnit.MeterPerSecond;

        private object _view;
        private bool _showContent = false;
        private string _info = "";
        /// <summary>
        /// A value of -1 means no orientation has been recorded. The LinePass setter then takes the
        /// selected camera, and a project unload sets -1 again.
        /// </summary>
        private int _activeOrientation = -1;
        /// <summary>
        /// Set when the altitude or speed unit changes, so that CreateCharts rebuilds the charts
        /// with the new unit text and InitCharts does not skip. It is cleared after a successful
        /// build.
        /// </summary>
        private bool _unitsChanged = false;

        /// <summary>
        /// Plot width in pixels given to the point reducer. It stays 500 until the first
        /// OnChartWidthChanged report.
        /// </summary>
        private int _currChartPixelWidth = 500;
        /// <summary>
        /// Divides the width passed to PopulateCharts by InitCharts and OnChartWidthChanged. At 1
        /// the full width is used.
        /// </summary>
        private int _debugForceWidthReductionFactor = 1;
        private const int kDigits = 2;

        /// <summary>
        /// Images of the pass for the selected camera, in line order. Every chart index, selection
        /// index and TryGetCapture index refers to this list. InitCharts replaces the list instance
        /// on each rebuild.
        /// </summary>
        private List<ImageData> _images = new List<ImageData>();
        private bool _showPopOutButton;
        /// <summary>
        /// Value of UsePhysicalCameraOrientation when the charts were last built.
        /// </summary>
        private bool _usePhysicalCameraOrientation = false;

        // Has reduced points and range filter applied
        // Separate from the _images which is full points but with range filter applied
        private LinePointReducer _linePointReducer;

        /// <summary>
        /// Stores the collaborators, subscribes to the project and unit events, reads the current
        /// units and registers the LiveCharts mapper. Subscriptions are in place before any pass is
        /// set, so HandleDataEvent and InitCharts must cope with a null _linePass.
        /// </summary>
        public UiLineInfoViewModel(string name, 
                                  ProjectEventGroup projectEventGroup, 
                                  UiConfigurationEventGroup uiConfigurationEventGroup,
                                  ProjectManager projectManager, 
                                  ImageSelection imageSelection,
                                  Action<bool> onFlightItemsHighlightedDone,
                                  Action<CapturePointPass> zoomToActiveImageOfPoint,
                                  Action<GeoPolygon> zoomToGeoPolygon,
                                  Action OnPopOut)
        {
            _name = name;

            _projectEventGroup = projectEventGroup;
            _uiConfigurationEventGroup = uiConfigurationEventGroup;
            _projectManager = projectManager;
            _onFlightItemsHighlightedDone = onFlightItemsHighlightedDone;
            _zoomToActiveImageOfPoint = zoomToActiveImageOfPoint;
            _zoomToGeoPolygon = zoomToGeoPolygon;
            _onPopOut = OnPopOut;

            // The pop-out button binding is raised only when a pop-out callback exists.
            if (OnPopOut != null)
            {
                ShowPopOutButton = true;
            }

            _imageSelection = imageSelection;

            Charts = new BindableCollection<LineChartViewModel>();
            // Captured so that later BeginInvoke calls run on the thread that owns the bindings.
            _uiDispatcher = Dispatcher.CurrentDispatcher;

            // This object is the handler, so every subscribed event below ends up in
            // HandleDataEvent with its EventId as the client id.
            _dispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            projectEventGroup.FocusedImageId.Subscribe(_dispatcher, (int)EventId.kImageInFocusEvent);
            projectEventGroup.SelectedCamera.Subscribe(_dispatcher, (int)EventId.kCameraSelectorEvent);
            projectEventGroup.IsProjectLoaded.Subscribe(_dispatcher, (int)EventId.kIsProjectLoadedEvent);
            projectEventGroup.LineChartPointRangeFilter.Subscribe(_dispatcher, (int)EventId.kLineChartPointRangeFilterEvent);

            _uiConfigurationEventGroup.AltitudeUnitDataEvent.Subscribe(_dispatcher, (int)EventId.kAltitudeUnit);
            _uiConfigurationEventGroup.SpeedUnitDataEvent.Subscribe(_dispatcher, (int)EventId.kSpeedUnit);

            // Starting units are taken from the current event values, so the first chart build
            // uses them without waiting for a change event.
            _altitudeUnit = _uiConfigurationEventGroup.AltitudeUnitDataEvent.Data;
            _speedUnit = _uiConfigurationEventGroup.SpeedUnitDataEvent.Data;
            _gsdUnit = _uiConfigurationEventGroup.GsdUnitDataEvent.Data;

            // Orange stroke given to points flagged IsSelected. Unselected points get a null
            // stroke from the mapper.
            var selectedBrush = new SolidColorBrush(Color.FromRgb(246, 130, 11));

            // Chart configuration
            Func<LineChartCapturePoint, int, double> xLabelMapper = (item, index) => index;
            // Charting.For registers this mapper for every LineChartCapturePoint series. X is the
            // point's position in its list, and Y is the midpoint of ValueMin and ValueMax, e.g. a
            // group spanning 2 to 6 plots at 4. Single points have equal min and max, so they plot
            // at their own value.
            Func<LineChartCapturePoint, double> yValueMapper = (item) => (item.ValueMax + item.ValueMin) / 2.0;

            // Create a configuration mapper for line chart
            LiveCharts.Charting.For<LineChartCapturePoint>(
                Mappers.Xy<LineChartCapturePoint>()
                    .X(xLabelMapper)
                    .Y(yValueMapper)
                    .Stroke(item => item.IsSelected ? selectedBrush : null),
                SeriesOrientation.All
            );

            // Created over the still-empty _images. Real data arrives through Update in
            // PopulateCharts once a pass is built.
            _linePointReducer = new LinePointReducer(_images, _currChartPixelWidth, 16);
        }

        #region IViewAware implementation

        /// <summary>
        /// Attaches a view to the modelt.
        /// </summary>
        /// <param name="view">The view instance to attach.</param>
        /// <param name="context">The context in which the view should appear. This context is also used if the model is composed.</param>
        public void AttachView(object view, object context = null)
        {
            // Only one view is kept, whatever the context. GetView returns it for any context.
            _view = view;

            var viewAwareEventArgs = new ViewAttachedEventArgs();
            viewAwareEventArgs.View = view;
            viewAwareEventArgs.Context = context;

            ViewAttached?.Invoke(this, viewAwareEventArgs);
        }

        /// <summary>
        /// Gets a previously attached view mapped to a particular context.
        /// </summary>
        /// <param name="context">The context denoting which view to retrieve.</param>
        /// <returns>The view.</returns>
        public object GetView(object context = null)
        {
            return _view;
        }

        /// <summary>
        /// Raised after a new view is attached.
        /// </summary>
        public event EventHandler<ViewAttachedEventArgs> ViewAttached;
        #endregion

        /// <summary>
        /// Each case reads the current value from the event group rather than from dataEvent, so a
        /// late event acts on the latest data.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch (clientId)
            {
                case (int)EventId.kIsProjectLoadedEvent:
                    // On unload, the reset makes the next LinePass set read the selected camera
                    // again, and the return stops any further handling of this event.
                    if (!_projectEventGroup.IsProjectLoaded.Data)
                    {
                        // This stops this class from doing further processing on any data events 
                        _activeOrientation = -1;
                        return;
                    }
                    break;

                case (int)EventId.kCameraSelectorEvent:
                    // A camera change refilters _images and rebuilds only while a project is
                    // loaded. The InitCharts early-out fails because the selected camera no longer
                    // equals _activeOrientation.
                    if (_projectEventGroup.IsProjectLoaded.Data)
                    {
                        Info = InitCharts();
                        NotifyOfPropertyChange(() => Camera);
                    }
                    break;

                case (int)EventId.kImageInFocusEvent:
                    // Moves the chart highlight to the newly focused image, or clears it.
                    SetImageInFocus();
                    break;

                case (int)EventId.kAltitudeUnit:
                    // Rebuilds only on a real change. _unitsChanged makes CreateCharts replace the
                    // charts, so that axis titles and values use the new unit.
                    if (_altitudeUnit != this._uiConfigurationEventGroup.AltitudeUnitDataEvent.Data)
                    {
                        _altitudeUnit = _uiConfigurationEventGroup.AltitudeUnitDataEvent.Data;
                        _unitsChanged = true;
                        Info = InitCharts();
                    }
                    break;

                case (int)EventId.kGsdUnit:
                    var currGsdUnit = _gsdUnit;
                    var setGsdUnit = _uiConfigurationEventGroup.GsdUnitDataEvent.Data;
                    break;

                case (int)EventId.kSpeedUnit:
                    // Same pattern as altitude: the charts are replaced only when the speed unit
                    // actually changes.
                    if (_speedUnit != _uiConfigurationEventGroup.SpeedUnitDataEvent.Data)
                    {
                        _speedUnit = _uiConfigurationEventGroup.SpeedUnitDataEvent.Data;
                        _unitsChanged = true;
                        Info = InitCharts();
                    }
                    break;
                
                case (int)EventId.kLineChartPointRangeFilterEvent:
                    // The pair holds _images indices produced by OnApplyPointRangeFilter, or (-1,
                    // -1) when the filter is cleared.
                    var range = _projectEventGroup.LineChartPointRangeFilter.Data;

                    int dataEventMin = range.Item1; // Event Messages use -1 to indicate cleared filter
                    int dataEventMax = range.Item2;
                    if (dataEventMin == -1 && dataEventMax == -1)
                    {
                        // Clearing drops the filter in the reducer and in every chart. The charts
                        // are then repopulated from the full _images, which runs reduction again
                        // at the current width.
                        _linePointReducer.ClearPointRangeFilter();
                        foreach (var chart in Charts)
                        {
                            chart.ClearPointRangeFilter();
                        }
                        PopulateCharts(_images, _currChartPixelWidth);
                    }
                    else
                    {
                        // A filter only applies to reduced points. The reducer narrows its groups,
                        // and PopulateCharts is passed isFiltered so that it does not call Update
                        // and rebuild the groups from scratch.
                        if (_linePointReducer.HasReducedPoints)
                        {
                            _linePointReducer.SetPointRangeFilter(dataEventMin, dataEventMax);
                            PopulateCharts(_linePointReducer.FilteredPoints, _currChartPixelWidth, true);
                        }
                        else
                        {
                            // Without reduction, every image is already plotted, so the charts are
                            // simply repopulated unfiltered.
                            PopulateCharts(_images, _currChartPixelWidth);
                        }

                    }
                    break;
            }
        }

        /// <summary>
        /// Passes each value to GetDistance with the inch unit, rounds to two decimals and keeps
        /// the paired label. Count and order match the input, and an empty list gives an empty
        /// list.
        /// </summary>
        public List<(double, string)> ConvertToInches(List<(double, string)> gsdValuesCm)
        {
            var gsdValuesInch = new List<(double, string)>();
            foreach (var gsdValueCm in gsdValuesCm)
            {
                var distanceInInches = StandardToUiUnitConverter.GetDistance(gsdValueCm.Item1, DistanceUnit.Inch);
                
                gsdValuesInch.Add((Math.Round(distanceInInches, 2), gsdValueCm.Item2));
            }

            return gsdValuesInch;
        }

        /// <summary>
        /// Single-value form of the same conversion and two-decimal rounding.
        /// </summary>
        public double ConvertToInches(double gsdValueCm)
        {
            var distanceInInches = StandardToUiUnitConverter.GetDistance(gsdValueCm, DistanceUnit.Inch);
            return Math.Round(distanceInInches, 2);
        }

        /// <summary>
        /// Called when the selected capture points have changed on the map viewport and we need to sync with this chart
        /// </summary>
        public void SyncToImageSelectionState()
        {
            // Reads the IsSelected flags of _images and pushes the resulting indices to every
            // chart, so the charts follow a selection made elsewhere.
            Logger.LogInformation("SyncToImageSelectionState: UiLineInfoViewModel name = " + _name);
            
            // Indices to sync
            var selectedImageIndices = GetSelectedImageIndices();

            // Sync charts
            foreach (var chart in Charts)
            {
                chart.SetSelectedPoints(selectedImageIndices);
            }
        }

        /// <summary>
        /// Finds the capture point of the pass that holds an image with the focused UniqueID and
        /// selects that position on every chart. If it is not found, chart selection is cleared
        /// with -1.
        /// </summary>
        private void SetImageInFocus()
        {
            var uniqueId = _projectEventGroup.FocusedImageId.Data;
            // The same id as last time returns early, so repeated focus events leave the charts as
            // they are.
            if (_selectedUniqueId == uniqueId)
            {
                // Already set so do nothing
                return;
            }

            // Clear out the selection as the unique ID is not in view or is not selected
            _selectedUniqueId = "";
            // Starts cleared, so a missing id leaves no selected id and no message.
            Info = "";

            // Counts capture points of the pass, across all of their images, not entries of
            // _images.
            int celIndex = 0;
            // Check that list was created before checking point set, otherwise it is null and will throw a message
            if (_linePass != null && _linePass.CapturePoints != null)
            {
                // Check all the view images to see if the target unique ID is there
                foreach (var capturePointInLine in _linePass.CapturePoints)
                {
                    foreach (var imageData in capturePointInLine.Value.Images)
                    {
                        // The counter rises only after a capture point's images are checked. An id
                        // in the third capture point is therefore found with celIndex 2.
                        if (imageData.Value.UniqueID == uniqueId)
                        {
                            // Found it so highlight it
                            _selectedUniqueId = uniqueId;
                            foreach (var chart in Charts)
                            {
                                chart.SetSelectedPoint(celIndex, true);
                            }

                            return;
                        }
                    }
                    celIndex++;
                }
            }

            // Image unique Id was not found so clear the highlight all charts
            foreach (var chart in Charts)
            {
                // An index of -1 selects nothing. The same exclusive flag is passed as in the
                // found case.
                chart.SetSelectedPoint(-1, true);
            }
        }

        /// <summary>
        /// Returns the indices of the selected images in the original line.
        /// This method assumes that _images list from same order as _line, albeit potentially with some filtered out entries
        /// It cannot tell the original indices of the _images entries so returns only indices
        /// </summary>
        private List<int> GetSelectedImageIndices()
        {
            // Example: IsSelected flags [false, true, true, false] give [1, 2]. The indices are
            // ascending because they follow enumeration order, and the list is empty when nothing
            // is selected.
            List<int> filteredCapturesIndices = _images
                                                    .Select((image, index) => new { Image = image, Index = index })
                                                    .Where(x => x.Image.IsSelected)
                                                    .Select(x => x.Index)
                                                    .ToList();
            return filteredCapturesIndices;
        }

        public LinePass? LinePass
        {
            get
            {
                return _linePass;
            }

            set
            {
                // The order below matters. _line and _activeOrientation are set before InitCharts
                // reads them, and InitCharts fills _images before the event id, time and focus
                // steps read it.
                _linePass = value;

                if (_linePass != null)
                {
                    // Get the _line as already ordered list
                    _line = _projectManager.FullSet.Images.Values
                        .Where(i => i.LineNo == _linePass.LineNo && i.LinePass == _linePass.PassNo && i.MissionNo == _linePass.MissionId + 1)
                        .ToList();
                }

                // The selected camera is taken only when no orientation is recorded yet.
                if (_activeOrientation == -1)
                {
                    _activeOrientation = _projectEventGroup.SelectedCamera.Data;
                }

                NotifyOfPropertyChange(() => LineId);
                NotifyOfPropertyChange(() => NumImages);

                // Remove point range filter because as this is a new line
                _projectEventGroup.LineChartPointRangeFilter.Data = (-1, -1);

                // The InitCharts message is held and assigned to Info only after SetImageInFocus,
                // which clears Info when it runs.
                string retVal = InitCharts();
                InitEventIds();
                InitTimes();

                // Re-applies the focused image highlight to the freshly populated charts.
                SetImageInFocus();

                Info = retVal;
                // ShowContent also enables the Left and Right keys in OnKeyDown.
                ShowContent = true;

                NotifyOfPropertyChange(() => Camera);
            }
        }

        /// <summary>
        /// Left and Right move an exclusive selection one step from the first selected _images
        /// index. While charts exist, the key is marked handled even when nothing moves, so it does
        /// not reach later handlers.
        /// </summary>
        public void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            if (ShowContent)
            {
                var key = e.Key;
                switch (key)
                {
                    case System.Windows.Input.Key.Left:
                        // Move one capture point earlier
                        if (Charts.Count > 0)
                        {
                            var selectedChartIndices = GetSelectedImageIndices();
                            // Example: a first selected index of 3 leads to SetIndex(2). Index 0
                            // cannot move left, and an empty selection does nothing.
                            if (selectedChartIndices != null && selectedChartIndices.Any() && selectedChartIndices[0] > 0)
                            {
                                SetIndex(selectedChartIndices[0] - 1, true);
                            }
                            e.Handled = true;
                        }
                        break;
                    
                    case System.Windows.Input.Key.Right:
                        // Move one capture point later
                        if (Charts.Count > 0)
                        {
                            var selectedChartIndices = GetSelectedImageIndices();
                            // Stops at the last _images entry, e.g. with 10 images, index 9 cannot
                            // move right.
                            if (selectedChartIndices != null && selectedChartIndices.Any() && selectedChartIndices[0] < _images.Count - 1)
                            {
                                SetIndex(selectedChartIndices[0] + 1, true);
                            }
                            e.Handled = true;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds subject to the InitCharts early-out, which also compares the physical
        /// orientation flag, and refreshes the Camera text in either case.
        /// </summary>
        public void UpdateCameraName()
        {
            Info = InitCharts();
            NotifyOfPropertyChange(() => Camera);
        }

        private void CreateCharts()
        {
            // The charts are created once and recreated when a unit changes. Other rebuilds reuse
            // them and only replace their data through UpdateData.
            if (Charts.Any())
            {
                if (!_unitsChanged)
                {
                    return;
                }
                // Clearing and re-adding creates new chart view models, so any selection or range
                // filter held by the old charts is gone. All seven charts share the same six
                // callbacks, so an action on any chart is handled once here and pushed to every
                // chart.
                Charts.Clear();
            }

            // Pitch
            Charts.Add(new LineChartViewModel(LineChartDataType.Pitch, 
                                              "Pitch",
                                              null, 0, 0, 0, 
                                              "Degrees",
                                              false,
                                              false,
                                              OnImageHighlight,
                                              OnShowImagePolygon,
                                              OnZoomToActiveImageOfPoint,
                                              OnPointRangeSelected,
                                              OnApplyPointRangeFilter,
                                              OnChartWidthChanged));

            // Roll
            Charts.Add(new LineChartViewModel(LineChartDataType.Roll, 
                                              "Roll", 
                                              null, 0, 0, 0,
                                              "Degrees",
                                              false,
                                              false,
                                              OnImageHighlight,
                                              OnShowImagePolygon,
                                              OnZoomToActiveImageOfPoint,
                                              OnPointRangeSelected,
                                              OnApplyPointRangeFilter,
                                              OnChartWidthChanged));

            // Yaw
            Charts.Add(new LineChartViewModel(LineChartDataType.Yaw, 
                                              "Yaw", 
                                              null, 0, 0, 0,
                                              "Degrees",
                                              false,
                                              false,
                                              OnImageHighlight,
                                              OnShowImagePolygon,
                                              OnZoomToActiveImageOfPoint,
                                              OnPointRangeSelected,
                                              OnApplyPointRangeFilter,
                                              OnChartWidthChanged));

            // Altitude
            Charts.Add(new LineChartViewModel(LineChartDataType.Altitude,
                                              "Altitude",
                                              null, 0, 0, 0,
                                              StandardToUiUnitConverter.GetDistanceUnitText(_altitudeUnit),
                                              false,
                                              false,
                                              OnImageHighlight,
                                              OnShowImagePolygon,
                                              OnZoomToActiveImageOfPoint,
                                              OnPointRangeSelected,
                                              OnApplyPointRangeFilter,
                                              OnChartWidthChanged));

            // Sunangle
            Charts.Add(new LineChartViewModel(LineChartDataType.SunAngle,
                                              "Sun Angle",
                                              null, 0, 0, 0,
                                              "Degrees",
                                              false,
                                              false,
                                              OnImageHighlight, 
                                              OnShowImagePolygon,
                                              OnZoomToActiveImageOfPoint,
                                              OnPointRangeSelected,
                                              OnApplyPointRangeFilter,
                                              OnChartWidthChanged));

            // Speed
            Charts.Add(new LineChartViewModel(LineChartDataType.Speed,
                "Speed",
                null, 0, 0, 0,
                StandardToUiUnitConverter.GetSpeedUnitText(_speedUnit),
                false,
                false,
                OnImageHighlight,
                OnShowImagePolygon,
                OnZoomToActiveImageOfPoint,
                OnPointRangeSelected,
                OnApplyPointRangeFilter,
                OnChartWidthChanged));

            // Footprint GSD
            Charts.Add(new LineChartViewModel(LineChartDataType.FootprintGsd,
                "Footprint GSD",
                null, 0, 0, 0,
                "",
                true,
                true,
                OnImageHighlight,
                OnShowImagePolygon,
                OnZoomToActiveImageOfPoint,
                OnPointRangeSelected,
                OnApplyPointRangeFilter,
                OnChartWidthChanged));
        }

        private LineChartViewModel GetChartByType(LineChartDataType dataType)
        {
            // Returns null when no chart of that type exists. PopulateCharts guards each call with
            // ?. for this case.
            return Charts.FirstOrDefault(c => c.DataType == dataType);
        }

        private void SetIndex(int index, bool isExclusiveSet = true)
        {
            // An index outside _images, or an image without a parent capture, returns with nothing
            // changed.
            if (!TryGetCapture(index, out var capture))
            {
                return;
            }
            
            if (isExclusiveSet)
            {
                // An exclusive set first clears the highlight on every capture of the pass.
                LinePass.SetIsHighLightedForAll(false);
            }

            capture.IsHighLighted = true;
            // Stays empty unless an included image is found below.
            _selectedUniqueId = ""; // Default to no image to select

            // CapturePoint can be selected but may not contain a view data for the selected camera
            int cameraOrientation = _projectEventGroup.SelectedCamera.Data; 
            // A capture point may hold no image for the selected camera, so the camera
            // configuration is looked up by id before asking the capture for its image.
            var selectedCamera = _projectManager.ActiveCameraSystemConfiguration.Cameras.FirstOrDefault(cam => cam.Id == cameraOrientation);

            var image = capture.GetImage(selectedCamera);
            // With no image, the capture stays highlighted, but the charts and focus are not
            // updated.
            if (image == null)
            {
                return;
            }

            // Only an included image becomes focused. An excluded image is still marked selected
            // and charted, and a message naming the camera is shown.
            if (image.IncludedState == FlightItem.IncludedType.Included)
            {
                _selectedUniqueId = image.UniqueID;
                _imageSelection.SetFocusedImage(image.UniqueID);
                Info = "";
            }
            else
            {
                Info = "No image in selected camera position " + GetCameraName() + " for this point";
            }
            image.IsSelected = true;

            // Sync charts
            foreach (LineChartViewModel chart in Charts)
            {
                // Every chart is moved to the same index, so the charts stay in step.
                chart.SetSelectedPoint(index, isExclusiveSet);
            }
        }

        /// <summary>
        /// Selects the inclusive _images range startIndex to endIndex, highlights the captures of
        /// included images and focuses one image. The selected indices are then read back from the
        /// image flags and sent to every chart.
        /// </summary>
        private void SetIndeces(int startIndex, int endIndex, bool isExclusiveSet = true)
        {
            int numSelectableIds = _images.Count;
            // Only the upper bounds are checked here. A negative index gives no capture from
            // TryGetCapture and is skipped by the loop.
            if (startIndex >= numSelectableIds || endIndex >= numSelectableIds)
            {
                Logger.LogWarning("UiLineInfoViewModel.SetIndeces: imageGroupInfo has wrong indeces");
                return;
            }

            if (isExclusiveSet)
            {
                LinePass.SetIsHighLightedForAll(false);
            }

            PointGroupInfo pointGroupInfo = null;
            for (int i = startIndex; i <= endIndex; i++)
            {
                if (!TryGetCapture(i, out var capture))
                {
                    continue;
                }
                
                // Reset on each iteration, so after the loop it holds an id only if the last
                // processed index set one.
                _selectedUniqueId = ""; // Default to no image to select

                var image = _images[i];
                if (image != null && image.IncludedState == FlightItem.IncludedType.Included)
                {
                    if (_linePointReducer.HasReducedPoints)
                    {
                        // Example: if images 10 to 14 form one group with RepresentativeIndex 12,
                        // only i == 12 calls SetFocusedImage, while all five are highlighted and
                        // selected. Each representative in the range calls it in turn, so the last
                        // one is focused last.
                        pointGroupInfo = _linePointReducer.GetPointGroupInfo(i, true); // Must pass in the filtered index
                        if (i == pointGroupInfo.RepresentativeIndex)
                        {
                            _selectedUniqueId = image.UniqueID;
                            _imageSelection.SetFocusedImage(_selectedUniqueId);
                        }
                    }
                    else
                    {
                        // Without reduction, focus goes to the first image of the range.
                        if (i == startIndex)
                        {
                            _selectedUniqueId = image.UniqueID;
                            _imageSelection.SetFocusedImage(_selectedUniqueId);
                        }
                    }
                    capture.IsHighLighted = true;                    
                    image.IsSelected = true;
                    Info = "";
                }
                else
                {
                    // Excluded images are neither highlighted nor selected. Info ends with the
                    // result for the last image of the range.
                    Info = "No image in selected camera position " + GetCameraName() + " for this point";
                }
            }

            // Sync charts
            var selectedImageIndices = GetSelectedImageIndices();
            foreach (LineChartViewModel chart in Charts)
            {
                chart.SetSelectedPoints(selectedImageIndices);
            }
        }

        /// <summary>
        /// Takes the name from the first image of _images, since InitCharts keeps only images of
        /// the selected camera. It is empty when there are no images. The project flag chooses
        /// between the physical configuration name and the geographical orientation.
        /// </summary>
        private string GetCameraName()
        {
            string cameraName = "";
            if (_images != null && _images.Count > 0)
            {
                if (_projectEventGroup.UsePhysicalCameraOrientation.Data)
                {
                    cameraName = _images.First().GetCorrectedCameraConfigurationName();
                }
                else
                {
                    cameraName = _images.First().GetGeographicalOrientation();
                }
            }

            return cameraName;
        }

        #region Bindings

        public bool ShowContent
        {
            get { return _showContent; }
            set { Set(ref _showContent, value); }
        }

        /// <summary>
        /// With a null pass, the text ends after the colon.
        /// </summary>
        public string LineId => $"Line number: {_linePass?.LineNo}";
        /// <summary>
        /// Counts every capture point of the pass, not just the images of the selected camera.
        /// </summary>
        public string NumImages => $"Number of images: {_linePass?.CapturePoints.Count}";

        /// <summary>
        /// Shows the values set by InitEventIds, which stay unchanged when _images is empty.
        /// </summary>
        public string EventIds => $"Event Ids: {_firstEId} - {_lastEId}";

        /// <summary>
        /// Shows the values set by InitTimes. Both parts are empty before the first pass is set.
        /// </summary>
        public string Times => "Time: " + _startTime + " - " + _endTime;

        public string Camera
        {
            get
            {
                string cameraName = GetCameraName();
                return "Selected Camera: " + cameraName;
            }
        }

        public string Info
        {
            get
            {
                return _info;
            }
            set
            {
                // Each change also re-raises IsInfoVisible, which is true for any non-empty text.
                Set(ref _info, value);
                NotifyOfPropertyChange(nameof(IsInfoVisible));
            }
        }

        public bool IsInfoVisible => _info != "";

        public bool ShowPopOutButton
        {
            get
            {
                return _showPopOutButton;
            }
            set
            {
                Set(ref _showPopOutButton, value);
            }
        }

        public void OnPopOutButton()
        {
            // Does nothing when the host gave no pop-out callback.
            _onPopOut?.Invoke();
        }

        #endregion

        #region Charts
        /// <summary>
        /// A collection of LineChartInfo classes that represent
        /// one chart each.
        /// </summary>
        public BindableCollection<LineChartViewModel> Charts { get; private set; }

        /// <summary>
        /// Returns the text for Info. It is "No data available" without a pass or line and "No
        /// images" when no image matches the camera, and both of these also clear the charts.
        /// Otherwise it is empty, including when the rebuild is skipped or throws.
        /// </summary>
        private string InitCharts()
        {
            if (_linePass == null || _line == null)
            {
                Charts.Clear();
                _images.Clear();
                return "No data available";
            }

            // Do not create charts for other line passes, as already built
            // This depends on the _line being set to null elsewhere when a camera change is detected
            if (_projectEventGroup.UsePhysicalCameraOrientation.Data == _usePhysicalCameraOrientation && _activeLinePassUniqueKey == _linePass.UniqueKey && _activeOrientation == _projectEventGroup.SelectedCamera.Data && !_unitsChanged)
            {
                // The rebuild is skipped only when the orientation flag, pass key and camera all
                // match the last build and no unit has changed.
                return "";
            }

            try
            {
                // Emptied before filtering, so a failure below does not leave the previous
                // camera's images in place.
                _images.Clear();

                int selectedCamera = _projectEventGroup.SelectedCamera.Data;
                // Matches on the corrected camera orientation and keeps line order from _line.
                var filteredLine = _line.Where(i => i.GetCorrectedCameraOrientation() == selectedCamera).ToList();
                if (filteredLine.Count == 0)
                {
                    // With no charts left, the next successful build creates them afresh in
                    // CreateCharts.
                    Charts.Clear();
                    return "No images";
                }
                _images = filteredLine.ToList();

                // Must come before PopulateCharts, which returns at once while there are no
                // charts.
                CreateCharts();

                PopulateCharts(_images, _currChartPixelWidth / _debugForceWidthReductionFactor);
                string retVal = "";

                // The build state is recorded only after success, so an exception leaves the old
                // state and the next call tries again.
                _activeLinePassUniqueKey = _linePass.UniqueKey;
                _activeOrientation = _projectEventGroup.SelectedCamera.Data;
                _unitsChanged = false;
                _usePhysicalCameraOrientation = _projectEventGroup.UsePhysicalCameraOrientation.Data;

                return retVal;
            }
            catch (Exception e)
            {
                // Failures are logged and give an empty message, so the UI shows nothing instead
                // of an error.
                Logger.LogWarning("Could not get line info " + e.Message);
                return "";
            }
        }

        //----
        // Selection based events
        //

        /// <summary>
        /// Handles a user selected point on the graph
        /// </summary>
        private void OnImageHighlight((string name, int indexMin, int indexMax) range)
        {
            // Chart callback with an inclusive _images range. It only logs a mismatch with the
            // current IsSelected flags. Then it clears all capture highlights and image
            // selections, re-marks the range and reports to the host.
            VerifySelectionRange(range.indexMin, range.indexMax);

            ResetCaptureHighlights(true);
            // Example: range (4, 6) highlights the captures of images 4, 5 and 6. Indices outside
            // _images are skipped by TryGetCapture.
            for (int i = range.indexMin; i <= range.indexMax; i++)
            {
                if (TryGetCapture(i, out var capture))
                {
                    capture.IsHighLighted = true;
                    _images[i].IsSelected = true;
                }
            }

            _onFlightItemsHighlightedDone?.Invoke(true);
        }

        /// <summary>
        /// Checks image selection matches the index range, for debugging only
        /// </summary>
        private void VerifySelectionRange(int startIndex, int endIndex)
        {
            var selectedCaptureIndices = GetSelectedImageIndices();

            // Example: selected indices [4, 5] with range (4, 6) log a message because 5 is not 6.
            // Nothing else changes.
            if (selectedCaptureIndices.Count == 0 || selectedCaptureIndices.Min() != startIndex || selectedCaptureIndices.Max() != endIndex)
            {
                Logger.LogDebug("Mismatch between received index range and actual image.IsSelected states");
            }
        }

        /// <summary>
        /// Handles sizing the MapViewport to the image polygons at a clicked point
        /// </summary>
        private void OnZoomToActiveImageOfPoint((string name, int indexMin, int indexMax) range)
        {
            // Highlight selection
            OnImageHighlight(range);

            // Zoom to bounding box of selection
            var allImagesPolygonVertices = new List<GeoPoint>();
            // Gathers the footprint corners of every image in the range so that one bounding box
            // covers them all.
            for (int i = range.indexMin; i <= range.indexMax; i++)
            {
                allImagesPolygonVertices.AddRange(_images[i].FootPrintCorners);
            }

            // The expansion of 0 keeps the box tight around the corners. Its two corner points
            // form the polygon handed to the zoom callback.
            var boundingBox = BoundingBoxFinder.ExpandBoundingBox(BoundingBoxFinder.FindBoundingBoxCoordinates(allImagesPolygonVertices), 0);

            GeoPolygon zoomViewportPolygon = new GeoPolygon(new List<GeoPoint> { boundingBox.Item1, boundingBox.Item2 });
            _zoomToGeoPolygon?.Invoke(zoomViewportPolygon);
        }

        private void OnShowImagePolygon(int index)
        {
            // Image selections and chart selections are cleared, then capture highlights, and only
            // then the single exclusive index is set.
            ResetImageSelections();
            ResetCaptureHighlights();
            SetIndex(index);
        }

        private void ResetImageSelections()
        {
            // Clears IsSelected only on images of the selected camera. Other images of the pass
            // keep their flags.
            foreach (var image in _images)
            {
                image.IsSelected = false;
            }

            foreach (var chart in Charts)
            {
                chart.ClearSelectedPoints(false);
            }
        }

        private void ResetCaptureHighlights(bool resetSelections = false)
        {
            // Walks _images, so only captures reachable from the selected camera's images are
            // reset. When resetSelections is true, the image flags are cleared as well.
            for (int i = 0; i < _images.Count; i++)
            {
                if (TryGetCapture(i, out var capture))
                {
                    if (resetSelections)
                    {
                        _images[i].IsSelected = false;
                    }
                    capture.IsHighLighted = false;
                    capture.IsInFocus = false;
                }
            }
        }

        /// <summary>
        /// Should be called after the chart sizing has been processed
        /// so that the images and points are recalculated
        /// </summary>
        private void OnChartWidthChanged(int newWidth)
        {
            // Deferred through BeginInvoke so that repopulation runs after the current layout
            // work. The width check inside the deferred action drops repeated reports, e.g. two
            // queued reports of 640 repopulate only once.
            _uiDispatcher.BeginInvoke((Action)(() =>
            {
                if (_currChartPixelWidth == newWidth)
                {
                    return;
                }
                _currChartPixelWidth = newWidth;

                PopulateCharts(_images, _currChartPixelWidth / _debugForceWidthReductionFactor);
            }));
        }

        /// <summary>
        /// Handles a selection being made of a range of points in the graph.
        /// This range is then highlighted in the FlightLine and the map
        /// </summary>
        private void OnPointRangeSelected((string name, int indexMin, int indexMax) range)
        {
            // Clears the previous selection and highlights, then lets SetIndeces select the
            // inclusive range and focus an image.
            Logger.LogInformation($"OnPointRangeSelected range = ({range.indexMin} {range.indexMax})");

            ResetImageSelections();
            ResetCaptureHighlights();
            SetIndeces(range.indexMin, range.indexMax);
        }

        /// <summary>
        /// Applies point range filter, which controls ImageGoup selecting
        /// and the filtering of line chart data
        /// </summary>
        /// <param name="range"></param>
        private void OnApplyPointRangeFilter((string name, int indexMin, int indexMax) range)
        {
            // Clear
            if (range.indexMin == -1 && range.indexMax == -1)
            {
                // A chart sending (-1, -1) means clear. It is only published here, and the reset
                // happens when HandleDataEvent receives the event.
                _projectEventGroup.LineChartPointRangeFilter.Data = (-1, -1);
                return;
            }

            // Don't want to do anything if the points are not reduced
            if (!_linePointReducer.HasReducedPoints)
            {
                // Without reduction there are no groups to filter, so the request is ignored.
                return;
            }

            // Widens the chart range to whole groups. Example: if index 5 lies in a group spanning
            // 0 to 9 and index 12 in one spanning 10 to 19, the published range is (0, 19). If no
            // index maps to a group, (int.MaxValue, int.MinValue) is published.
            int filteredMinIndex = int.MaxValue, filteredMaxIndex = int.MinValue;
            for (int i = range.indexMin; i <= range.indexMax; i++)
            {
                PointGroupInfo pointGroupInfo = _linePointReducer.GetPointGroupInfo(i, true);
                if (pointGroupInfo != null)
                {
                    filteredMinIndex = Math.Min(filteredMinIndex, pointGroupInfo.StartIndex);
                    filteredMaxIndex = Math.Max(filteredMaxIndex, pointGroupInfo.EndIndex);
                }
            }

            _projectEventGroup.LineChartPointRangeFilter.Data = (filteredMinIndex, filteredMaxIndex);
        }

        private void PopulateCharts(List<ImageData> allImages, int plotWidth, bool isFiltered = false)
        {
            // Builds point lists for all seven types, from reducer groups or from single images,
            // computes axis parameters from those lists and hands both to each chart. It then
            // shows the range rectangle for the current selection.
            bool areCharts = Charts != null && Charts.Any();

            // Early out if charts not initialized (they are created right after)
            if (!areCharts)
            {
                // No charts means nothing to update. InitCharts creates the charts before calling
                // here.
                return;
            }

            // Reduce points if requested (currently 1 point per pixel as a minimum)
            if (!isFiltered)
            {
                // When isFiltered is true, the reducer keeps its current filtered groups.
                // Otherwise it regroups allImages for the width.
                _linePointReducer.Update(allImages, plotWidth);
            }

            var pitchChartData = new List<LineChartCapturePoint>();
            var rollChartData = new List<LineChartCapturePoint>();
            var yawChartData = new List<LineChartCapturePoint>();
            var altitudeChartData = new List<LineChartCapturePoint>();
            var sunAngleChartData = new List<LineChartCapturePoint>();
            var speedChartData = new List<LineChartCapturePoint>();
            var gsdChartData = new List<LineChartCapturePoint>();

            if (_linePointReducer.HasReducedPoints)
            {
                // The spans run over group sizes so that each group point knows which original
                // images it covers. Example: groups of 3, 4 and 2 images give spans 0–2, 3–6 and
                // 7–8.
                int originalStartIndex = 0;
                int originalEndIndex = 0;
                for (int i = 0; i < _linePointReducer.PointGroupInfos.Count; ++i)
                {
                    List<ImageData> groupImages = _linePointReducer.GetOriginalDataForGroup(i);
                    string groupName = _linePointReducer.GetPointGroupName(i);
                    originalEndIndex = originalStartIndex + groupImages.Count - 1;

                    // Plot only groups that are given a text name
                    if (groupName.Length > 0)
                    {
                        // Groups with an empty name are not plotted, but their size still advances
                        // originalStartIndex, so the spans of later groups stay aligned.
                        pitchChartData.Add(CreateLinePointGroupData(groupImages, groupName, LineChartDataType.Pitch, i, originalStartIndex, originalEndIndex));
                        rollChartData.Add(CreateLinePointGroupData(groupImages, groupName, LineChartDataType.Roll, i, originalStartIndex, originalEndIndex));
                        yawChartData.Add(CreateLinePointGroupData(groupImages, groupName, LineChartDataType.Yaw, i, originalStartIndex, originalEndIndex));
                        altitudeChartData.Add(CreateLinePointGroupData(groupImages, groupName, LineChartDataType.Altitude, i, originalStartIndex, originalEndIndex));
                        sunAngleChartData.Add(CreateLinePointGroupData(groupImages, groupName, LineChartDataType.SunAngle, i, originalStartIndex, originalEndIndex));
                        speedChartData.Add(CreateLinePointGroupData(groupImages, groupName, LineChartDataType.Speed, i, originalStartIndex, originalEndIndex));
                        gsdChartData.Add(CreateLinePointGroupData(groupImages, groupName, LineChartDataType.FootprintGsd, i, originalStartIndex, originalEndIndex));
                    }
                    originalStartIndex += groupImages.Count;
                }
            }
            else
            {
                // Without reduction, each image becomes its own point, labelled with the reducer's
                // point names.
                List<string> pointNames = _linePointReducer.PointNames;

                // Not affected by filter widh
                pitchChartData = CreateLinePointData(allImages, pointNames, LineChartDataType.Pitch);
                rollChartData = CreateLinePointData(allImages, pointNames, LineChartDataType.Roll);
                yawChartData = CreateLinePointData(allImages, pointNames, LineChartDataType.Yaw);
                altitudeChartData = CreateLinePointData(allImages, pointNames, LineChartDataType.Altitude);
                sunAngleChartData = CreateLinePointData(allImages, pointNames, LineChartDataType.SunAngle);
                speedChartData = CreateLinePointData(allImages, pointNames, LineChartDataType.Speed);
                gsdChartData = CreateLinePointData(allImages, pointNames, LineChartDataType.FootprintGsd);
            }

            // Get axis centers and scales

            var (averagePitch, pitchDeviation, pitchSteps) = CalculateLineChartAxisParams(pitchChartData, LineChartDataType.Pitch);
            // Axis parameters come from the lists being plotted, so in reduced mode they use group
            // minimums and maximums rather than individual values.
            var (averageRoll, rollDeviation, rollSteps) = CalculateLineChartAxisParams(rollChartData, LineChartDataType.Roll);
            var (averageYaw, yawDeviation, yawSteps) = CalculateLineChartAxisParams(yawChartData, LineChartDataType.Yaw);
            var (averageAltitude, altitudeDeviation, altitudeSteps) = CalculateLineChartAxisParams(altitudeChartData, LineChartDataType.Altitude);
            var (averageSunAngle, sunAngleDeviation, sunAngleSteps) = CalculateLineChartAxisParams(sunAngleChartData, LineChartDataType.SunAngle);
            var (averageSpeed, speedDeviation, speedSteps) = CalculateLineChartAxisParams(speedChartData, LineChartDataType.Speed);
            var (averageGsd, gsdDeviation, gsdSteps) = CalculateLineChartAxisParams(gsdChartData, LineChartDataType.FootprintGsd);

            // HasReducedPoints tells each chart whether its points stand for groups.
            GetChartByType(LineChartDataType.Pitch)?.UpdateData("Pitch", pitchChartData, 
                _linePointReducer.HasReducedPoints, averagePitch, pitchDeviation, pitchSteps);
            GetChartByType(LineChartDataType.Roll)?.UpdateData("Roll", rollChartData, 
                _linePointReducer.HasReducedPoints, averageRoll, rollDeviation, rollSteps);
            GetChartByType(LineChartDataType.Yaw)?.UpdateData("Yaw", yawChartData, 
                _linePointReducer.HasReducedPoints, averageYaw, yawDeviation, yawSteps);
            GetChartByType(LineChartDataType.Altitude)?.UpdateData("Altitude", altitudeChartData, 
                _linePointReducer.HasReducedPoints, averageAltitude, altitudeDeviation, altitudeSteps);
            GetChartByType(LineChartDataType.SunAngle)?.UpdateData("Sun Angle", sunAngleChartData, 
                _linePointReducer.HasReducedPoints, averageSunAngle, sunAngleDeviation, sunAngleSteps);
            GetChartByType(LineChartDataType.Speed)?.UpdateData("Speed", speedChartData, 
                _linePointReducer.HasReducedPoints, averageSpeed, speedDeviation, speedSteps);
            GetChartByType(LineChartDataType.FootprintGsd)?.UpdateData("Footprint GSD", gsdChartData, 
                _linePointReducer.HasReducedPoints, averageGsd, gsdDeviation, gsdSteps);

            // Set range filter highlight
            var allPointsCount = _images.Count;
            // Selection indices refer to _images, so the fractions below are relative to its
            // count.
            var imageSelectionIndices = GetSelectedImageIndices();
            if (imageSelectionIndices == null || !imageSelectionIndices.Any())
            {
                // With no selection, ShowRangeFilterRect is not called.
                return;
            }
            // Example: with 100 images and selection 20 to 39, the fractions are 0.2 and 0.39.
            var minSelectionFraction = (double)imageSelectionIndices[0] / allPointsCount;
            var maxSelectionFraction = (double)imageSelectionIndices[imageSelectionIndices.Count - 1] / allPointsCount;
            foreach (var chart in Charts)
            {
                chart.ShowRangeFilterRect(isFiltered, minSelectionFraction, maxSelectionFraction);
            }
        }

        /// <summary>
        /// Makes one point per image with equal Y, ValueMin and ValueMax. X is the position in
        /// images, and OriginalStartIndex and OriginalEndIndex add the filter offset so that the
        /// point maps back to _images. An empty images list gives an empty list.
        /// </summary>
        private List<LineChartCapturePoint> CreateLinePointData(List<ImageData> images, List<string> names, LineChartDataType dataType)
        {
            int capCnt = images.Count;
            if (capCnt == 0)
            {
                return new List<LineChartCapturePoint>();
            }

            // The filter start index is the offset. A value of -1 means no filter, so the offset
            // is 0.
            int indexOffset = _linePointReducer.FilterRangeStartIndex != -1 ? _linePointReducer.FilterRangeStartIndex : 0;

            // If it is less than the potentially filtered set of ImageData captures
            if (images.Count > names.Count && images.Count == _images.Count)
            {
                // When images is the full _images list and has more entries than names, the
                // reducer's original names are used and no offset applies, because positions are
                // already _images indices.
                names = _linePointReducer.OriginalPointNames;

                indexOffset = 0;
            }

            var retVal = new List<LineChartCapturePoint>();
            double value = 0;
            ImageData img = null;

            switch (dataType)
            {
                case LineChartDataType.Pitch:
                    for (int i = 0; i < capCnt; ++i)
                    {
                        img = images[i];
                        // Pitch is plotted as logged, with no unit conversion.
                        value = img.LoggedImage.Position.Pitch;
                        retVal.Add(new LineChartCapturePoint()
                        {
                            X = i,
                            OriginalStartIndex = i + indexOffset,
                            OriginalEndIndex = i + indexOffset,
                            Y = value,
                            ValueMin = value,
                            ValueMax = value,
                            Name = names[i],
                            DataType = dataType,
                            IsSelected = img.IsSelected
                        });
                    }

                    break;
                case LineChartDataType.Roll:
                    for (int i = 0; i < capCnt; ++i)
                    {
                        img = images[i];
                        value = img.LoggedImage.Position.Roll;
                        retVal.Add(new LineChartCapturePoint()
                        {
                            X = i,
                            OriginalStartIndex = i + indexOffset,
                            OriginalEndIndex = i + indexOffset,
                            Y = value,
                            ValueMin = value,
                            ValueMax = value,
                            Name = names[i],
                            DataType = dataType,
                            IsSelected = img.IsSelected
                        });
                    }
                    break;

                case LineChartDataType.Yaw:

                    // The target heading is the logged ground track target. Without line info, it
                    // is the bearing from the first to the last trigger position of the pass.
                    var targetYaw = 0.0;
                    if (_linePass.LoggedLine.Info != null)
                    {
                        targetYaw = _linePass.LoggedLine.Info.GroundTrackTarget;
                    }
                    else
                    {
                        var startPos = _linePass.CapturePoints.First().Value.TriggerPosition;
                        var endPos = _linePass.CapturePoints.Last().Value.TriggerPosition;
                        targetYaw = MathExtended.CalculateBearing(startPos, endPos);
                    }

                    for (int i = 0; i < capCnt; ++i)
                    {
                        img = images[i];
                        value = img.LoggedImage.Position.Yaw;
                        double yaw = img.LoggedImage.Position.Yaw;
                        // Unwraps across north so that points sit near the target. Example: target
                        // 350 and yaw 5 differ by 345, which is more than 180, so yaw becomes 365,
                        // plotted 15 from the target.
                        if (Math.Abs(yaw - targetYaw) > 180)
                        {
                            yaw = yaw < targetYaw ? yaw + 360 : yaw - 360;
                        }

                        retVal.Add(new LineChartCapturePoint()
                        {
                            X = i,
                            OriginalStartIndex = i + indexOffset,
                            OriginalEndIndex = i + indexOffset,
                            Y = yaw,
                            ValueMin = yaw,
                            ValueMax = yaw,
                            Name = names[i],
                            DataType = dataType,
                            IsSelected = img.IsSelected
                        });
                    }
                    break;

                case LineChartDataType.Altitude:
                    for (int i = 0; i < capCnt; ++i)
                    {
                        img = images[i];
                        // Altitude is rounded before and after conversion to the display unit.
                        // Points are named after the parent capture rather than from the names
                        // list.
                        double convertedHeight = Math.Round(StandardToUiUnitConverter.GetDistance(Math.Round(img.LoggedImage.Position.Altitude), _altitudeUnit));
                        retVal.Add(new LineChartCapturePoint()
                        {
                            X = i,
                            OriginalStartIndex = i + indexOffset,
                            OriginalEndIndex = i + indexOffset,
                            Y = convertedHeight,
                            ValueMin = convertedHeight,
                            ValueMax = convertedHeight,
                            Name = img.Parent.Name,
                            DataType = dataType,
                            IsSelected = img.IsSelected
                        });
                    }
                    break;

                case LineChartDataType.SunAngle:
                    for (int i = 0; i < capCnt; ++i)
                    {
                        img = images[i];
                        // Sun angle is plotted unconverted.
                        value = images[i].SunAngleData;
                        retVal.Add(new LineChartCapturePoint()
                        {
                            X = i,
                            OriginalStartIndex = i + indexOffset,
                            OriginalEndIndex = i + indexOffset,
                            Y = value,
                            ValueMin = value,
                            ValueMax = value,
                            Name = names[i],
                            DataType = dataType,
                            IsSelected = img.IsSelected
                        });
                    }
                    break;

                case LineChartDataType.Speed:
                    for (int i = 0; i < capCnt; ++i)
                    {
                        img = images[i];
                        // GroundSpeed is taken as knots, converted to m/s, rounded to whole m/s
                        // and then converted to the display speed unit.
                        value = StandardToUiUnitConverter.GetSpeedInUnit(Math.Round(StandardToUiUnitConverter.GetSpeedInMeterPerSecond(img.LoggedImage.GroundSpeed, SpeedUnit.Knots)),
                                                                                    _speedUnit);
                        retVal.Add(new LineChartCapturePoint()
                        {
                            X = i,
                            OriginalStartIndex = i + indexOffset,
                            OriginalEndIndex = i + indexOffset,
                            Y = value,
                            ValueMin = value,
                            ValueMax = value,
                            Name = names[i],
                            DataType = dataType,
                            IsSelected = img.IsSelected
                        });
                    }
                    break;

                case LineChartDataType.FootprintGsd:
                    for (int i = 0; i < capCnt; ++i)
                    {
                        img = images[i];
                        value = Math.Round(images[i].GsdFromFootprint, 2);
                        var unitText = StandardToUiUnitConverter.GetDistanceUnitText(DistanceUnit.Centimeter);
                        // GSD is shown in inches only when altitude is in feet. It follows the
                        // altitude unit, not _gsdUnit. The footprint GSD is kept in centimetres.
                        if (_altitudeUnit == DistanceUnit.Foot)
                        {
                            unitText = StandardToUiUnitConverter.GetDistanceUnitText(DistanceUnit.Inch);
                            // Example: 2.54 cm becomes 0.0254 m and then 1 inch, rounded to two
                            // decimals.
                            value = Math.Round(StandardToUiUnitConverter.GetDistance(StandardToUiUnitConverter.GetDistanceInMeter(value, DistanceUnit.Centimeter), DistanceUnit.Inch), 2);
                        }
                        retVal.Add(new LineChartCapturePoint()
                        {
                            X = i,
                            OriginalStartIndex = i + indexOffset,
                            OriginalEndIndex = i + indexOffset,
                            Y = value,
                            ValueMin = value,
                            ValueMax = value,
                            Name = names[i],
                            DataType = dataType,
                            IsSelected = img.IsSelected
                        });
                    }
                    break;
            }

            return retVal;
        }


        /// <summary>
        /// Turns one group of images into a single chart point. ValueMin and ValueMax are the
        /// group's extremes for the type, converted as for single points, and Y is their midpoint.
        /// The point is selected if any image in the group is. X is the group's index among all
        /// reducer groups, including unnamed groups that are not plotted.
        /// </summary>
        private LineChartCapturePoint CreateLinePointGroupData(List<ImageData> groupImages, string groupName, LineChartDataType dataType, int groupIndex, int originalStartIndex, int originalEndIndex)
        {
            double min = 0, max = 0;

            switch (dataType)
            {
                case LineChartDataType.Pitch:
                    // Pitch and roll use raw extremes, since single points are not converted
                    // either.
                    min = groupImages.Min(p => p.LoggedImage.Position.Pitch);
                    max = groupImages.Max(p => p.LoggedImage.Position.Pitch);
                    break;
                
                case LineChartDataType.Roll:
                    min = groupImages.Min(p => p.LoggedImage.Position.Roll);
                    max = groupImages.Max(p => p.LoggedImage.Position.Roll);
                    break;

                case LineChartDataType.Yaw:
                    var targetYaw = 0.0;
                    // Same target heading rule as for single points.
                    if (_linePass.LoggedLine.Info != null)
                    {
                        targetYaw = _linePass.LoggedLine.Info.GroundTrackTarget;
                    }
                    else
                    {
                        var startPos = _linePass.CapturePoints.First().Value.TriggerPosition;
                        var endPos = _linePass.CapturePoints.Last().Value.TriggerPosition;
                        targetYaw = MathExtended.CalculateBearing(startPos, endPos);
                    }

                    // The extremes are taken from raw yaw values, and min and max are then
                    // unwrapped separately against the target.
                    min = groupImages.Min(p => p.LoggedImage.Position.Yaw);
                    if (Math.Abs(min - targetYaw) > 180)
                    {
                        min = min < targetYaw ? min + 360 : min - 360;
                    }
                    max = groupImages.Max(p => p.LoggedImage.Position.Yaw);
                    if (Math.Abs(max - targetYaw) > 180)
                    {
                        max = max < targetYaw ? max + 360 : max - 360;
                    }
                    break;

                case LineChartDataType.Altitude:
                    // Extremes are taken in stored units first, then rounded and converted, as
                    // single points are.
                    min = groupImages.Min(p => p.LoggedImage.Position.Altitude);
                    max = groupImages.Max(p => p.LoggedImage.Position.Altitude);
                    // In the display unit, as for single points.
                    min = Math.Round(StandardToUiUnitConverter.GetDistance(Math.Round(min), _altitudeUnit));
                    max = Math.Round(StandardToUiUnitConverter.GetDistance(Math.Round(max), _altitudeUnit));
                    break;

                case LineChartDataType.SunAngle:
                    min = groupImages.Min(p => p.SunAngleData);
                    max = groupImages.Max(p => p.SunAngleData);
                    break;

                case LineChartDataType.Speed:
                    // The extremes are taken in knots, then each is converted to m/s, rounded and
                    // converted to the display unit.
                    min = groupImages.Min(p => p.LoggedImage.GroundSpeed);
                    max = groupImages.Max(p => p.LoggedImage.GroundSpeed);
                    min = StandardToUiUnitConverter.GetSpeedInUnit(
                                                Math.Round(StandardToUiUnitConverter.GetSpeedInMeterPerSecond(min, SpeedUnit.Knots)),
                                                _speedUnit);
                    max = StandardToUiUnitConverter.GetSpeedInUnit(
                                                Math.Round(StandardToUiUnitConverter.GetSpeedInMeterPerSecond(max, SpeedUnit.Knots)),
                                                _speedUnit);
                    break;

                case LineChartDataType.FootprintGsd:
                    // Rounded to two decimals in centimetres before any inch conversion.
                    min = Math.Round(groupImages.Min(p => p.GsdFromFootprint), 2);
                    max = Math.Round(groupImages.Max(p => p.GsdFromFootprint), 2);
                    // Inches when altitude is in feet, as for single points.
                    if (_altitudeUnit == DistanceUnit.Foot)
                    {
                        min = Math.Round(StandardToUiUnitConverter.GetDistance(StandardToUiUnitConverter.GetDistanceInMeter(min, DistanceUnit.Centimeter), DistanceUnit.Inch), 2);
                        max = Math.Round(StandardToUiUnitConverter.GetDistance(StandardToUiUnitConverter.GetDistanceInMeter(max, DistanceUnit.Centimeter), DistanceUnit.Inch), 2);
                    }
                    break;
            }
            // One selected image is enough to show the whole group as selected.
            bool isSelected = groupImages.Any(image => image.IsSelected);

            return new LineChartCapturePoint()
            {
                X = groupIndex,
                OriginalStartIndex = originalStartIndex,
                OriginalEndIndex = originalEndIndex,
                Y = (max + min) / 2,
                ValueMin = min,
                ValueMax = max,
                IsSelected = isSelected,
                Name = groupName,
                DataType = dataType
            };
        }

        /// <summary>
        /// Returns the y-axis centre, half-range (axisRadius) and step for a type. An empty list
        /// gives centre 0, radius 2 and step 1 for every type.
        /// </summary>
        private (double average, double axisRadius, double axisSteps) CalculateLineChartAxisParams(List<LineChartCapturePoint> points, LineChartDataType dataType)
        {
            // Added to the largest deviation when a default radius for roll or yaw is exceeded.
            const double centerLineHackOffset = 2;

            const double defaultSpeedDeviation = 15;
            const double speedDeviationBorderPadding = 5;

            double average = 0;
            double axisRadius = 0;
            double axisSteps = 0;

            if (points.Count == 0)
            {
                return (0, 2, 1);
            }

            switch (dataType)
            {
                case LineChartDataType.Pitch:
                    // Average of ValueMax rounded to one decimal, with a fixed radius of 4 and a
                    // step of 2.
                    average = Math.Round(points.Average(item => item.ValueMax), 1);
                    // No padding on Pitch axis because it has a forced value range
                    axisRadius = 4; // Center is on 0
                    axisSteps = 2;
                    break;

                case LineChartDataType.Roll:
                    axisRadius = 4; // Center is on 0
                    axisSteps = 2;
                    // The centre stays 0. Example: a largest absolute value of 7 exceeds 4, so the
                    // radius becomes 9 and the step Math.Round(4.5), which is 4 under the default
                    // to-even rounding.
                    var maxMaxDeviation = Math.Abs(points.Max(item => item.ValueMax));
                    var maxMinDeviation = Math.Abs(points.Min(item => item.ValueMin));
                    if (maxMaxDeviation > axisRadius || maxMinDeviation > axisRadius)
                    {
                        // Can have a few different cases on padding required
                        axisRadius = Math.Max(maxMaxDeviation, maxMinDeviation) + centerLineHackOffset;

                        // Center is on 0
                        axisSteps = Math.Round(axisRadius / 2);
                    }
                    break;

                case LineChartDataType.Yaw:
                    average = 0;
                    var targetYaw = 0.0;
                    if (_linePass.LoggedLine.Info != null)
                    {
                        targetYaw = _linePass.LoggedLine.Info.GroundTrackTarget;
                    }
                    else
                    {
                        var startPos = _linePass.CapturePoints.First().Value.TriggerPosition;
                        var endPos = _linePass.CapturePoints.Last().Value.TriggerPosition;
                        targetYaw = MathExtended.CalculateBearing(startPos, endPos);
                    }
                    // Centred on the target heading. Example: target 90 with values 70 to 95 gives
                    // deviations 5 and 20. Since 20 exceeds 10, the radius becomes 22 and the step
                    // 11.
                    average = targetYaw;

                    axisRadius = 10;
                    axisSteps = 5;
                    var maxGSMaxDeviation = Math.Abs(points.Max(item => item.ValueMax) - targetYaw);
                    var maxGSMinDeviation = Math.Abs(points.Min(item => item.ValueMin) - targetYaw);
                    maxGSMaxDeviation = Math.Round(maxGSMaxDeviation, 2);
                    maxGSMinDeviation = Math.Round(maxGSMinDeviation, 2);
                    if (maxGSMaxDeviation > axisRadius || maxGSMinDeviation > axisRadius)
                    {
                        axisRadius = Math.Round(Math.Max(maxGSMaxDeviation, maxGSMinDeviation) + centerLineHackOffset);
                        axisSteps = Math.Round(axisRadius / 2);
                    }
                    break;

                case LineChartDataType.Altitude:
                    const double minMetresRadius = 100;
                    const double minMetresBorderPadding = 30;

                    if (_linePass.LoggedLine.Info != null)
                    {
                        // The centre is the logged target altitude in the display unit. Without
                        // line info, it is the mean of ValueMin.
                        average = Math.Round(StandardToUiUnitConverter.GetDistance(_linePass.LoggedLine.Info.AltitudeTarget, _altitudeUnit));
                    }
                    else
                    {
                        average = points.Average(item => item.ValueMin);
                    }

                    var maxAltMaxDeviation = Math.Abs(average - points.Max(item => item.ValueMin));
                    var maxAltMinDeviation = Math.Abs(average - points.Min(item => item.ValueMax));
                    // Example in metres: centre 500 with values 450 to 520 gives deviations 20 and
                    // 50. The minimum radius of 100 wins, plus the 30 border gives 130, and the
                    // step is 65.
                    var maxMetresDeviation = Math.Round(StandardToUiUnitConverter.GetDistance(StandardToUiUnitConverter.GetDistanceInMeter(Math.Max(maxAltMaxDeviation, maxAltMinDeviation), _altitudeUnit), _altitudeUnit));
                    var minMetresDeviation = Math.Round(StandardToUiUnitConverter.GetDistance(minMetresRadius, _altitudeUnit));
                    var minMetresBorder = Math.Round(StandardToUiUnitConverter.GetDistance(minMetresBorderPadding, _altitudeUnit));
                    axisRadius = Math.Max(maxMetresDeviation, minMetresDeviation) + minMetresBorder; 
                    axisSteps = Math.Round(axisRadius / 2);
                    break;

                case LineChartDataType.SunAngle:
                    var min = points.Min(item => item.ValueMin);
                    var max = points.Max(item => item.ValueMax);
                    average = Math.Round(points.Average(item => item.ValueMax), 1);
                    // The radius is the full spread plus 1, rounded. Example: min 30 and max 34.6
                    // give 6, with an unrounded step of 3.
                    axisRadius = Math.Round((max - min) + 1);
                    axisSteps = axisRadius / 2;
                    break;

                case LineChartDataType.Speed:
                    // Centred on the mean of ValueMin. The radius is the larger of the deviation
                    // and 15 in the display unit, plus a border of 5 converted with GetDistance
                    // and _altitudeUnit. Example with m/s and metres: deviation 3 gives 15 + 5 =
                    // 20, with a step of 10.
                    average = points.Average(item => item.ValueMin);
                    var maxSpeedMaxDeviation = Math.Abs(average - points.Max(item => item.ValueMin));
                    var maxSpeedMinDeviation = Math.Abs(average - points.Min(item => item.ValueMax));
                    var maxSpeedDeviation = Math.Round(StandardToUiUnitConverter.GetSpeedInUnit(StandardToUiUnitConverter.GetSpeedInMeterPerSecond(Math.Max(maxSpeedMaxDeviation, maxSpeedMinDeviation), _speedUnit), _speedUnit));
                    var minSpeedDeviation = Math.Round(StandardToUiUnitConverter.GetSpeedInUnit(defaultSpeedDeviation, _speedUnit));
                    var minSpeedBorder = Math.Round(StandardToUiUnitConverter.GetDistance(speedDeviationBorderPadding, _altitudeUnit));
                    axisRadius = Math.Max(maxSpeedDeviation, minSpeedDeviation) + minSpeedBorder; 
                    axisSteps = Math.Round(axisRadius / 2);
                    break;

                case LineChartDataType.FootprintGsd:
                    // Centred on the midpoint of the extremes, with a radius of half the centre.
                    // Example: 2.0 to 3.0 gives centre 2.5, radius Math.Round(1.25, 1) = 1.2 under
                    // to-even rounding, and a step of 0.6.
                    var minGsd = points.Min(item => item.ValueMin);
                    var maxGsd = points.Max(item => item.ValueMax);
                    average = Math.Round((minGsd + maxGsd) / 2, 1);

                    axisRadius = Math.Round(average / 2, 1);
                    axisSteps = CalculateGsdSteps(axisRadius);
                    break;
            }

            return (average, axisRadius, axisSteps);
        }

        /// <summary>
        /// Specify step increment for limits of GSD chart
        /// </summary>
        private double CalculateGsdSteps(double gsdLimit)
        {
            // The step is half the limit. It is rounded to four decimals below 0.1 and to two
            // below 1, and left as is otherwise. Examples: 0.05 gives 0.025, 0.5 gives 0.25 and
            // 1.2 gives 0.6.
            var retVal = gsdLimit / 2;

            if (gsdLimit < 0.1)
            {
                return Math.Round(retVal, 4);
            }
            
            if (gsdLimit < 1)
            {
                return Math.Round(retVal, 2);
            }

            return retVal;
        }
        #endregion

        #region Line Info

        private void InitEventIds()
        {
            // Read after InitCharts, so the ids are those of the first and last images of the
            // selected camera.
            if (_images != null && _images.Count > 0)
            {
                _firstEId = _images.First().LoggedImage.EventId;
                _lastEId = _images.Last().LoggedImage.EventId;
                NotifyOfPropertyChange(() => EventIds);
            }
        }

        private void InitTimes()
        {
            if (_images != null && _images.Count > 0)
            {
                // GPS hours and minutes are shown as two digits each, e.g. 9 and 5 give "09:05".
                _startTime = $"{_images.First().LoggedImage.Time.GPSHours:D2}:{_images.First().LoggedImage.Time.GPSMinutes:D2}";
                _endTime = $"{_images.Last().LoggedImage.Time.GPSHours:D2}:{_images.Last().LoggedImage.Time.GPSMinutes:D2}";
                NotifyOfPropertyChange(() => Times);
            }
        }
        #endregion

        /// <summary>
        /// Maps an _images index to the parent capture point. It returns false for a null list, an
        /// out-of-range index or an image without a parent.
        /// </summary>
        private bool TryGetCapture(int index, out CapturePointPass capture)
        {
            capture = null;
            
            if (_images != null && index >= 0 && index < _images.Count)
            {
                var img = _images.ElementAt(index);
                if (img.Parent != null)
                {
                    capture = img.Parent;
                    return true;
                }
            }
            
            return false;
        }
    }
}
