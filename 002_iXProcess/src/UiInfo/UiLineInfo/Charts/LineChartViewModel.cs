using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using LiveCharts;
using LiveCharts.Definitions.Charts;
using LiveCharts.Dtos;
using LiveCharts.Wpf;
using LiveCharts.Wpf.Charts.Base;

using DalveRix.Logging;
using Caliburn.Micro;
using iXProcess.UiInfo.UiImageInfo;
using VelvaTo;
using System;

namespace iXProcess.UiInfo.UiLineInfo.Charts; 

internal class LineChartViewModel : Screen {
    /// <summary>
    /// This viewmodel is responsible for:
    /// - handling LineChartView control which contains a CartesianChart
    /// - updating the data in the chart
    /// - processing the user interactions in the chart
    ///
    /// We use another overlay canvas to handle the point selection in the CartesianChart.
    /// Note: Do not try to use the CartesianChart.Canvas property, as it gets destroyed when the chart is unloaded (when the
    /// chart visibility changes during switching between capture sets in the ImagesInfoViewModel)
    ///
    /// Note: Currently, only selection of 2 points via drag and drop is supported. Zoom to indeces range from rectangle is not
    /// supported too. The selection of point range from the Imagelist is available to configure the selection.
    ///
    /// Important wiring beterrn LineChartViewModel and ImagesInfoViewModel:
    /// 1) If the user clicks a point or selects a point/drags over points, the ImagesInfoViewModel should also select the
    /// corresponding index range and automatically show (Bring the index into view) in the ImageList. This is done via _pointRangeSelectedAction.
    /// 2) If the user selects a index range in the ImageList, the chart should also select the corresponding point range.
    /// This is done via the method: SetSelectedPoint(...) and SetSelectedPoints(...). The setter positions the Point cursor accordingly
    /// to the selection.
    /// 3) If the user clicks the Highlight Images on Map button in the LineChartView, the ImagesInfoViewModel should also highlight
    /// the corresponding images in the image list. This is done via _highlightAction.
    /// 4) If the user clicks the Zoom to Images on Map button in the LineChartView, the ImagesInfoViewModel should also zoom to the
    /// selected index range in the image list. This is done via _zoomToImageAction.
    /// 5) If the user clicks the Show on Map button in the LineChartView(Single point selected mode only), the ImagesInfoViewModel should also show
    /// the index in the ImageList. This is done via _showOnMapAction.
    /// </summary>

    private static readonly double kDragThreshold = 2; // 2 pixels

    private static readonly double kDataPointRectSize = 12; // In pixels
    private static readonly double kPointStrokeThickness = 2;
    private static readonly double kRangeStrokeThickness = 1;

    private static readonly int kHotRectBorderVertical = 4; // To ignore mouse movements too close to the top and bottom of the range area
    private static readonly int kHotRectBorderHorizontal = 2; // To ignore mouse movements too close to the left and right of the range area

    private bool _mouseEnteredWithLeftButtonDown;
    private Canvas _overlayCanvas;
    private Size _currChartSize;
    private const double kSizeChangeTolerance = 1.0; // in pixels

    private LineChartCapturePoint _hoveredPoint = null!;
    private ToolTip _overlayTooltip = null!; // Tooltip for whole chart
    private bool _isRangeFilterActive;
    private string? _dataTitle;

    private readonly Dictionary<Shape, LineChartCapturePoint> _shapeToPointData = new();
    private readonly Dictionary<LineChartCapturePoint, Shape> _pointDataToShape = new();

    private SolidColorBrush? _targetBrush;
    private SolidColorBrush? _dataPointBrush;
    private SolidColorBrush? _rangeSelectionBrush;

    private CartesianChart _chart = null!;
    private ContextMenu? _contextMenu;

    private List<LineChartCapturePoint> _capturePoints = null!; // The data points for the chart
    private int _lastSelectedIndex = -1; // If set to -1, then no toggling has happened yet

    private bool _singleDecimalPlace;
    private string _yTitle;
    private bool _zeroAsMin;

    private Action<(string, int, int)>? _highlightAction;
    private Action<int>? _showOnMapAction;
    private Action<(string, int, int)>? _zoomToImageAction;
    private Action<int>? _widthChangedAction;
    private Action<(string, int, int)>? _pointRangeSelectedAction;
    private Action<(string, int, int)>? _pointRangeFilterAction;
    private int _prevWidth = 0;

    private bool _isReducedPointSet;
    private LineSeries? _captureLineSeries;
    private LineSeries? _targetLineSeries;

    private List<LineChartCapturePoint>? _selectedPoints;

    private Point _mouseDownCanvasPos; // Left down position in canvas coordinates
    private double _canvasDragStartX;
    private double _canvasDragEndX;
    private bool _isDragging;
    private bool _removeRangeSelectionRectAfterDragFinalized = true;
    private Rectangle? _rangeSelectionBar = null;
    private Rectangle? _rangeSelectionRect = null;
    private Rectangle? _rangeFilterRect = null;

    private (double, double) _selectedRangeNormals; // Selected range normalized to 0-1 range, ready to apply when draw margin is updated

    private Rect _drawMarginHotRect;

    private double _canvasVsChartWidthPxDiff = -1; // In pixels, to calculate the x position correctly. -1 means not set yet.

    private RangeValueMapper _xRangeValueMapper = null!; // To map the x position from the canvas to the chart

    public LineChartViewModel(
    LineChartDataType dataType,
    string dataTitle,
    List<(double, string)> data,
    double target,
    double limitRange,
    double ySteps,
    string yTitle,
    bool zeroAsMin,
    bool singleDecimalPlace,
    Action<(string, int, int)>? highlightAction,
    Action<int>? showOnMapAction,
    Action<(string, int, int)>? zoomToImageAction,
    Action<(string, int, int)>? pointRangeSelectedAction,
    Action<(string, int, int)>? pointRangeFilterAction,
    Action<int>? widthChangedAction)
{
    _highlightAction = highlightAction;
    _showOnMapAction = showOnMapAction;
    _zoomToImageAction = zoomToImageAction;
    _pointRangeSelectedAction = pointRangeSelectedAction;
    _pointRangeFilterAction = pointRangeFilterAction;
    _widthChangedAction = widthChangedAction;

    _yTitle = yTitle;
    _zeroAsMin = zeroAsMin;
    _singleDecimalPlace = singleDecimalPlace;

    SeriesCollection = new SeriesCollection();

    DataType = dataType;
    Title = dataTitle;

    _targetBrush = Application.Current.TryFindResource("ColorSelectedBrush") as SolidColorBrush;
    _dataPointBrush = Application.Current.TryFindResource("ComboBoxHoverForegroundBrush") as SolidColorBrush;
    _rangeSelectionBrush = new SolidColorBrush(Color.FromArgb(50, 120, 120, 120));

    _targetBrush!.Freeze();
    _dataPointBrush!.Freeze();
    _rangeSelectionBrush.Freeze();

    _capturePoints = new();

    AxisY = new AxesCollection();
}


    public void UpdateData(
        string dataTitle,
        List<LineChartCapturePoint> data,
        bool pointsAreGrouped,
        double target,
        double limitRange,
        double ySteps) {
        _dataTitle = dataTitle;

        _isReducedPointSet = pointsAreGrouped;
        _capturePoints.Clear();
        // The list passed in becomes the chart's list, so later IsSelected changes made here are
        // seen by the caller's objects as well. Clear runs on the old list before it is replaced.
        _capturePoints = data;

        // Restore locally selected points
        List<LineChartCapturePoint> localSelPoints = _capturePoints.Where(cp => cp.IsSelected).ToList();
        if (localSelPoints.Any()) {
            _selectedPoints = new();
            _selectedPoints.AddRange(localSelPoints);
        }
        else {
            _selectedPoints = null;
        }

        // Setup axis for Y values (dimensions)
        Axis? yAxis = AxisY.FirstOrDefault();
        if (yAxis == null) {
            yAxis = new Axis {
                Separator = new LiveCharts.Wpf.Separator { Step = ySteps },
                LabelFormatter = val => {
                    if (_yTitle == "Degrees") {
                        if (dataTitle == "Yaw") {
                            // Adding 360 before the modulo keeps negative yaw in 0-359. Example:
                            // -30 becomes 330 and 400 becomes 40.
                            return $"{(val + 360) % 360:F0}" + "\u00B0";
                        }
                        else if (dataTitle == "Sun Angle") {
                            return $"{val:F1}" + "\u00B0";
                        }
                        else {
                            return $"{val}" + "\u00B0";
                        }
                    }

                    if (_singleDecimalPlace) {
                        return $"{val:F1}{_yTitle}";
                    }

                    return $"{val}{_yTitle}";
                }
            };
            AxisY.Add(yAxis);
        }

        yAxis.Separator.Step = ySteps;
        // With zeroAsMin the axis starts at 0 and only the top bound follows the target. Example:
        // target 80, limitRange 20 gives 60-100, or 0-100 with zeroAsMin.
        yAxis.MinValue = _zeroAsMin ? 0 : target - limitRange;
        yAxis.MaxValue = target + limitRange;

        Func<ChartPoint, string> labelPointFunc;

        if (_isReducedPointSet) {
            labelPointFunc = p => {
                // The point's X value is used as an index into _capturePoints, so each point's X
                // must equal its position in the list; otherwise the label shows another capture
                // or the indexer throws.
                LineChartCapturePoint? cp = _capturePoints[(int)p.X];

                if (cp != null) {
                    // Yaw min and max are wrapped into 0-359 for display only; the stored values
                    // and the plotted Y stay unwrapped.
                    double min = dataTitle == "Yaw" ? (cp.ValueMin + 360) % 360 : cp.ValueMin;
                    double max = dataTitle == "Yaw" ? (cp.ValueMax + 360) % 360 : cp.ValueMax;

                    if (min == max) {
                        return $"{cp.Name}\r\n{dataTitle}: {max:F2}";
                    }
                    else {
                        return $"{cp.Name}\r\n{dataTitle} Min: {min:F2}\n{dataTitle} Max: {max:F2}";
                    }
                }

                return "";
            };
        }
        else {
            labelPointFunc = p => {
                LineChartCapturePoint? cp = _capturePoints[(int)p.X];
                if (cp != null) {
                    double max = dataTitle == "Yaw" ? (cp.ValueMax + 360) % 360 : cp.ValueMax;
                    return $"{cp.Name}\r\n{dataTitle}: {max:F2}";
                }

                return "";
            };
        }

        // Target line series
        if (_targetLineSeries == null) {
            _targetLineSeries = new LineSeries {
                PointGeometry = null,
                Stroke = _targetBrush,
                Fill = Brushes.Transparent,
                DataLabels = false,
                Values = new ChartValues<double>(),
                LabelPoint = p =>
                    $"Target: {target:F2}"
            };
            SeriesCollection.Add(_targetLineSeries);
        }

        // One target value more than there are captures, so the target line reaches the last
        // capture's X. Example: 10 captures give 11 target values at X 0 to 10.
        List<double> targets = Enumerable.Repeat(target, _capturePoints.Count + 1).ToList();
        _targetLineSeries.Values = new ChartValues<double>(targets);

        // Capture line series
        if (_captureLineSeries == null) {
            _captureLineSeries = new LineSeries {
                Title = "Captures",
                PointGeometry = null,
                Values = new ChartValues<LineChartCapturePoint>(),
                PointForeground = Brushes.AliceBlue,

                Stroke = _dataPointBrush,
                PointGeometrySize = kDataPointRectSize,
                Fill = Brushes.Transparent,
                LineSmoothness = 0.8,
                DataLabels = false,
                LabelPoint = labelPointFunc
            };
            SeriesCollection.Add(_captureLineSeries);
        }

        _captureLineSeries.Values = new ChartValues<LineChartCapturePoint>(_capturePoints);
        _captureLineSeries.PointGeometry = null;
        _captureLineSeries.LabelPoint = labelPointFunc;

        // Point shapes need a laid-out chart with a draw margin; before the first layout this
        // returns false and the UpdaterTick handler builds them once axis values exist.
        CreatePointVisuals(_capturePoints, _captureLineSeries);

        // Deactivate range selection after the point selection changed
        ShowRangeFilterRect(false, false, 0, 0);

        _chart?.Update(restartAnimations: false, allowAnimation: false);
    }

    public double ChartActualWidth
    {
        get {
            if (_chart == null) {
                return 0;
            }
            return _chart.ActualWidth;
        }
    }

    protected override void OnViewAttached(object view, object context)
    {
        if (view is FrameworkElement viewElement) {
            if (viewElement.TryFindResource("PopupMenu") is ContextMenu contextMenu) {
                _contextMenu = contextMenu;
            }
        }

        if (view is LineChartView chartView) {
            _chart = chartView.Chart;
            _chart.SizeChanged += OnSizeChanged;

            _chart.LayoutUpdated += Chart_LayoutUpdated;


            // Configure the overlay canvas for interaction
            _overlayCanvas = chartView.OverlayCanvas;
            _overlayCanvas.PreviewMouseLeftButtonDown += OverlayCanvas_PreviewMouseLeftButtonDown;
            _overlayCanvas.PreviewMouseRightButtonDown += OverlayCanvas_PreviewMouseRightButtonDown;
            _overlayCanvas.PreviewMouseLeftButtonUp += OverlayCanvas_PreviewMouseLeftButtonUp;
            _overlayCanvas.PreviewMouseMove += OverlayCanvas_PreviewMouseMove;

            _overlayCanvas.MouseLeave += OverlayCanvas_MouseLeave;
            _overlayCanvas.MouseEnter += OverlayCanvas_MouseEnter;

            _overlayCanvas.Focusable = true; // Needed for context menu evaluation!
            _overlayCanvas.Focus();

            _overlayTooltip = chartView.OverlayTooltip;


            // Runs on every chart update. It waits until the Y axis has real (non-NaN) limits and
            // the draw margin has a width, then maps canvas positions and rebuilds the point
            // shapes.
            _chart.UpdaterTick += (_) => {
                Axis? yAxis = _chart.AxisY.FirstOrDefault();
                if (yAxis == null || double.IsNaN(yAxis.ActualMinValue) || double.IsNaN(yAxis.ActualMaxValue)) {
                    return;
                }

                if (!ConfigureRangeValueMapper()) {
                    return;
                }

                _chart.UpdaterTick -= null;

                CreatePointVisuals(_capturePoints, _captureLineSeries!);
            };
        }

        base.OnViewAttached(view, context);
    }

    private void Chart_LayoutUpdated(object? sender, EventArgs e) {
    }

    private void OverlayCanvas_MouseEnter(object sender, MouseEventArgs e) {
        if (e.LeftButton == MouseButtonState.Pressed) {
            // Wipe out the selection rectangle if mouse entered with the left button down
            _mouseEnteredWithLeftButtonDown = true;

            // Remove the selection rectangle
            if (_rangeSelectionRect != null) {
                _overlayCanvas.Children.Remove(_rangeSelectionRect);
            }

            _isDragging = false;
            _rangeSelectionRect = null;
        }
    }

    private void OverlayCanvas_MouseLeave(object sender, MouseEventArgs e) {
        HideTooltip();
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e) {
        Size newSize = e.NewSize;
        // Changes under one pixel in both directions are ignored, so layout jitter does not
        // rebuild every shape or resend the width.
        if (Math.Abs(_currChartSize.Width - newSize.Width) < kSizeChangeTolerance
            && Math.Abs(_currChartSize.Height - newSize.Height) < kSizeChangeTolerance) {
            return; // No significant change, skip recalculation
        }

        _currChartSize = newSize;

        _prevWidth = (int)_currChartSize.Width;

        if (!ConfigureRangeValueMapper()) {
            return;
        }

        // Re-apply the cached range from dragging
        if (ApplyRangeFromCachedNormals()) {
            FinalizeDragSelection(); // This will also update the selected point set
        }

        // Point shapes and their PixelBounds are in pixels and must be rebuilt after every size
        // change, or hover and selection hit the old positions.
        CreatePointVisuals(_capturePoints, _captureLineSeries!);

        // Propagate the new size to the parent view
        _widthChangedAction?.Invoke((int)_currChartSize.Width);
    }

    /// <summary>
    /// Builds the canvas-to-chart X mapping and the hot rectangle from the current draw margin.
    /// Returns false while the chart has no layout (no margin or zero width) so callers skip pixel
    /// work.
    /// </summary>
    private bool ConfigureRangeValueMapper() {
        if (_chart.Model?.DrawMargin == null || _chart.Model.DrawMargin.Width == 0) {
            return false;
        }

        // 1. Left and right borders are not considered in chart model
        // 2. Border must be added
        _drawMarginHotRect = new Rect(
            _chart.Model.DrawMargin.Left,
            kHotRectBorderVertical,
            _chart.Model.DrawMargin.Width - kHotRectBorderHorizontal,
            _chart.Model.DrawMargin.Height - kHotRectBorderVertical);

        // Width of the canvas that lies outside the plot area. Example: a 600 px canvas with a 540
        // px draw margin gives 60.
        _canvasVsChartWidthPxDiff
            = _overlayCanvas.ActualWidth - _chart.Model.DrawMargin.Width;

        DoubleRange spaceRange
            = DoubleRange.FromMinAndWidth(_chart.Model.DrawMargin.Left, _chart.Model.DrawMargin.Width);
        DoubleRange rangeRange
            = DoubleRange.FromMinAndWidth(0, _overlayCanvas.ActualWidth - _canvasVsChartWidthPxDiff);

        _xRangeValueMapper = RangeValueMapper.CreateFromRanges(spaceRange, rangeRange);

        return true;
    }

    /// <summary>
    /// Rebuilds one shape per capture and stores each point's PixelBounds, which hover, click and
    /// drag selection all use. Returns false without changes while axes or draw margin are not
    /// ready.
    /// </summary>
    private bool CreatePointVisuals(IEnumerable<LineChartCapturePoint> values, LineSeries series) {
        if (_chart == null) {
            return false;
        }

        if (_chart!.Model?.AxisX == null || _chart.Model.AxisY == null) {
            return false;
        }


        Axis? yAxis = _chart.AxisY.FirstOrDefault();

        CoreRectangle? chartDrawMargin = _chart.Model?.DrawMargin;

        if (yAxis == null || chartDrawMargin == null || chartDrawMargin.Height == 0
            || double.IsNaN(yAxis.ActualMinValue) || double.IsNaN(yAxis.ActualMaxValue)) {
            return false;
        }

        Axis? xAxis = _chart.AxisX.FirstOrDefault();
        if (xAxis == null) { // Make sure xAxis is valid
            return false;
        }

        // We only need these calculations once, so we can pre-calculate them
        double chartLeft = chartDrawMargin.Left;
        double chartWidth = chartDrawMargin.Width;

        double xAxisMin = xAxis.ActualMinValue;
        double xAxisMax = xAxis.ActualMaxValue;
        // The X axis range is a divisor below; callers must not reach here with equal min and max.
        double xAxisRange = xAxisMax - xAxisMin;

        // Captures the local variables and is only responsible for the conversion.
        double DataXToPixel(double dataX) {
            // Data X to pixel. Example: left 50, width 500, axis 0-10: X 4 gives 50 + 4 * 50 =
            // 250.
            return chartLeft + (dataX - xAxisMin) * chartWidth / xAxisRange;
        }

        double chartTop = chartDrawMargin.Top; // Absolute top within the chart control
        double chartHeight = chartDrawMargin.Height;

        double minVal = yAxis.ActualMinValue;
        double maxVal = yAxis.ActualMaxValue;
        double valRange = maxVal - minVal;

        // Remove the previous visuals
        _chart.VisualElements.Clear();

        _shapeToPointData.Clear(); // Clear the shape mapping cache
        _pointDataToShape.Clear(); // Clear the shape mapping cache

        // Add visual representation for each point
        foreach (ChartPoint cp in series.ActualValues.GetPoints(series)) {
            if (cp.Instance is LineChartCapturePoint data) {
                Shape? shape = null;

                double diffRange = Math.Abs(data.ValueMax - data.ValueMin);
                // Determine rectangle height in pixels
                var pixelHeight = Math.Max(chartHeight * (diffRange / valRange), // Rectangle length proportional to range
                    kDataPointRectSize); // Ellipse side length is kDataPointRectSize

                // Position visual at the current Y value
                // Subtract half the actual pixel height to center the visual on the point
                // but only if we have to adjust the position
                double currMaxAxisRange = yAxis.ActualMaxValue - yAxis.ActualMinValue;
                double yDataPerPixel = pixelHeight / chartHeight * currMaxAxisRange / 2;

                // Small shapes have their anchor moved up by half their height in data units so
                // they are centred on the value. Tall shapes are anchored at ValueMax.
                var yValAdj = pixelHeight > kDataPointRectSize
                    ? data.ValueMax
                    : data.ValueMax + yDataPerPixel;

                double pixelX = DataXToPixel(data.X);
                // PixelBounds X is stored relative to the draw margin; hover and closest-point
                // code add _drawMarginHotRect.Left back.
                double normPixelX = _xRangeValueMapper.MapValue(pixelX);

                double pixelY = chartTop + chartHeight * (1 - ((data.ValueMax - minVal) / valRange))
                    - pixelHeight / 2;

                if (_isReducedPointSet) {
                    // Create a line indicator
                    shape = new Rectangle {
                        Width = kDataPointRectSize,
                        Height = pixelHeight,
                        Fill = Brushes.WhiteSmoke,
                        Stroke = _dataPointBrush,
                        StrokeThickness = kPointStrokeThickness,
                    };
                }
                else {
                    // Create a dot indicator
                    shape = new Ellipse {
                        Width = kDataPointRectSize,
                        Height = pixelHeight,
                        Fill = Brushes.WhiteSmoke,
                        Stroke = _dataPointBrush,
                        StrokeThickness = kPointStrokeThickness,
                    };
                }

                // Shape above the line
                Panel.SetZIndex(shape, 10);

                data.VisualShape = shape; // Save the visual shape in the data object
                _shapeToPointData[shape] = data; // Map the shape to the point
                _pointDataToShape[data] = shape; // Map the shape to the point

                data.PixelBounds = new Rect(
                    normPixelX,
                    pixelY,
                    kDataPointRectSize,
                    pixelHeight);

                // The selection colour is set here because every rebuild creates fresh shapes in
                // the default stroke.
                if (data.IsSelected) {
                    shape.Stroke = Brushes.Orange;
                }

                _chart.VisualElements.Add(new VisualElement {
                    UIElement = shape,
                    X = data.X,
                    Y = yValAdj
                });
            }
        }

        return true;
    }

    protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken) {
        // LayoutUpdated, MouseEnter, MouseLeave and UpdaterTick stay subscribed after
        // deactivation.
        _chart.SizeChanged -= OnSizeChanged;
        _overlayCanvas.PreviewMouseLeftButtonDown -= OverlayCanvas_PreviewMouseLeftButtonDown;
        _overlayCanvas.PreviewMouseRightButtonDown -= OverlayCanvas_PreviewMouseRightButtonDown;
        _overlayCanvas.PreviewMouseLeftButtonUp -= OverlayCanvas_PreviewMouseLeftButtonUp;
        _overlayCanvas.PreviewMouseMove -= OverlayCanvas_PreviewMouseMove;

        return base.OnDeactivateAsync(close, cancellationToken);
    }

    private void OverlayCanvas_PreviewMouseLeftButtonDown(object? sender, MouseButtonEventArgs e) {
        // A press inside the canvas starts a fresh gesture, so entering with the button held no
        // longer blocks dragging.
        _mouseEnteredWithLeftButtonDown = false;

        _mouseDownCanvasPos = e.GetPosition(_overlayCanvas);
        _isDragging = false;

        // A plain click selects the points under the cursor at once; a drag replaces this
        // selection later.
        SelectPointsInRange(_mouseDownCanvasPos.X, _mouseDownCanvasPos.X);
    }

    private void OverlayCanvas_PreviewMouseRightButtonDown(object? sender, MouseButtonEventArgs e) {
        Point chartPos = e.GetPosition(_chart);
        LineChartCapturePoint? closest = FindClosestPoint(chartPos, false);

        if (closest == null) {
            return;
        }

        HideTooltip();

        _contextMenu!.Placement = PlacementMode.MousePoint;
        _contextMenu.PlacementTarget = sender as UIElement;
        _contextMenu.IsOpen = true;
        // The menu commands read the clicked point's X from Tag.
        _contextMenu.Tag = (int)closest.X;

        // Select point when right clicked
        if (!closest.IsSelected || (_selectedPoints != null && _selectedPoints.Count == _capturePoints.Count)) {
            // We also enter here when all the points are selected and the user right clicks on a point
            ResetPointSelectionStates();

            _selectedPoints = new();
            closest.IsSelected = true;
            _selectedPoints.Add(closest);
            HighlightSelectedPoints(_selectedPoints);

            // Select index range based on clicked point
            _pointRangeSelectedAction?.Invoke((Title, closest.OriginalStartIndex, closest.OriginalEndIndex));
        }

        // The menu commands are handled by the UiImagesInfoView
    }

    /// <summary>
    /// Picks the capture whose left edge is nearest in X; Y is ignored. Returns null for an empty
    /// or null list.
    /// </summary>
    private LineChartCapturePoint? FindClosestPoint(Point chartPos, bool selectedOnly) {
        List<LineChartCapturePoint> points = selectedOnly ? _selectedPoints! : _capturePoints;
        if (points == null || !points.Any()) {
            return null;
        }

        return points
            .OrderBy(p => Math.Abs(p.PixelBounds.X + _drawMarginHotRect.Left - chartPos.X)) // find point chart element on list, based on position
            .First();
    }

    private void OverlayCanvas_PreviewMouseMove(object? sender, MouseEventArgs e) {
        Point chartPos = e.GetPosition(_chart);

        HitTestResult hitResult = VisualTreeHelper.HitTest(_chart, chartPos);
        Point currCanvasPos = e.GetPosition(_overlayCanvas);

        if (e.LeftButton == MouseButtonState.Pressed) {
            // Leaving the hot rectangle with the button held ends the drag at that position, as if
            // the button were released there.
            if (!_drawMarginHotRect.Contains(currCanvasPos)) {
                // Mouse is outside the inner rectangle

                if (_isDragging) {
                    UpdateDragSelection(currCanvasPos);
                    FinalizeDragSelection();
                }

                // If we are in mouse dragging mode, we finalize the selection
                _isDragging = false;
                return;
            }

            if (!_isDragging && !_mouseEnteredWithLeftButtonDown) {
                // Only activate drag when the mouse enetered with the button down to prevent
                // accidental selection of the range when the mouse only re-enters the canvas.
                // This can occur when we want to zoom into the maximized chart and the comeback is too fast
                // to actually process the reentry to the overlay canvas

                if (Math.Abs(currCanvasPos.X - _mouseDownCanvasPos.X) > kDragThreshold) {
                    // If user drags, handle area selection
                    _isDragging = true;

                    HideTooltip();

                    StartDragSelection(_mouseDownCanvasPos);
                }
            }
            else {
                // Dragging is already in progress
                UpdateDragSelection(currCanvasPos);
            }

            return;
        }

        if (!_isDragging) {
            LineChartCapturePoint? closest = null;

            // Determine if any measurement is in focus
            foreach (LineChartCapturePoint capturePoint in _capturePoints) {
                // Hover uses only each shape's X span and takes the first match from the left, so
                // overlapping shapes show the leftmost one.
                double canvLeft = capturePoint.PixelBounds.Left + _drawMarginHotRect.Left;
                double canvRight = capturePoint.PixelBounds.Left + capturePoint.PixelBounds.Width + _drawMarginHotRect.Left;
                if (canvRight >= currCanvasPos.X && canvLeft <= currCanvasPos.X) {
                    closest = capturePoint;
                    break;
                }
            }

            if (closest != null) {
                double labelX = closest.PixelBounds.Left + _drawMarginHotRect.Left;
                double labelY = closest.PixelBounds.Bottom;

                Point pos = new Point(labelX, labelY);

                ShowTooltip(closest, pos);
            }
            else {
                HideTooltip();
            }
        }
    }

    private void ShowTooltip(LineChartCapturePoint point, Point position) {
        if (point == null) {
            return;
        }

        // Reopening the same point is skipped so the tooltip does not flicker on every mouse move.
        if (_overlayTooltip.IsOpen && point == _hoveredPoint) {
            return;
        }

        _hoveredPoint = point;

        _overlayTooltip.Placement = PlacementMode.Relative;
        _overlayTooltip.PlacementTarget = _overlayCanvas;
        _overlayTooltip.PlacementRectangle = new Rect(position.X, position.Y, 0, 0);
        _overlayTooltip.StaysOpen = true; // To prevent auto-closing
        _overlayTooltip.Visibility = Visibility.Visible;
        _overlayTooltip.Content = FormatLabel(point);
        _overlayTooltip.IsOpen = true;
    }

    private void HideTooltip() {
        if (_overlayTooltip == null) {
            return;
        }

        if (_overlayTooltip.IsOpen) {
            _overlayTooltip.Visibility = Visibility.Collapsed;
            _overlayTooltip.IsOpen = false;
            _hoveredPoint = null; // Clear the hovered point
        }
    }

    private string FormatLabel(LineChartCapturePoint p) {
        // Same X-as-index rule as the chart labels: a point's X must equal its list position.
        LineChartCapturePoint? cp = _capturePoints[(int)p.X];

        if (cp != null) {
            if (_isReducedPointSet) {
                double min = _dataTitle == "Yaw" ? (cp.ValueMin + 360) % 360 : cp.ValueMin;
                double max = _dataTitle == "Yaw" ? (cp.ValueMax + 360) % 360 : cp.ValueMax;

                if (min == max) {
                    return $"{cp.Name}\r\n{_dataTitle}: {max:F2}";
                }
                else {
                    return $"{cp.Name}\r\n{_dataTitle} Min: {min:F2}\n{_dataTitle} Max: {max:F2}";
                }
            }
            else {
                double max = _dataTitle == "Yaw" ? (cp.ValueMax + 360) % 360 : cp.ValueMax;
                return $"{cp.Name}\r\n{_dataTitle}: {max:F2}";
            }
        }

        return "";
    }

    private void OverlayCanvas_PreviewMouseLeftButtonUp(object? sender, MouseButtonEventArgs e) {
        if (_isDragging) {
            UpdateDragSelection(e.GetPosition(_overlayCanvas));
            FinalizeDragSelection();
            return;
        }

        if (_selectedPoints == null || !_selectedPoints.Any()) {
            return;
        }

        // Single point selection
        if (_shapeToPointData.TryGetValue(_selectedPoints[0].VisualShape, out LineChartCapturePoint _)) {
            // In a grouped set one point stands for a run of images, so the full first-to-last
            // index range is sent instead of a single image.
            if (_isReducedPointSet) {
                // Pointset of 1 due to reduction, but referencing a index range in ImagesInfoViewModel
                LineChartCapturePoint startPoint = _selectedPoints[0];
                LineChartCapturePoint endPoint = _selectedPoints[_selectedPoints.Count - 1];

                _pointRangeSelectedAction?.Invoke((
                    Title,
                    startPoint.OriginalStartIndex,
                    endPoint.OriginalEndIndex));
            }
            else {
                _showOnMapAction?.Invoke(_selectedPoints[0].OriginalStartIndex);
            }
        }
    }

    private void StartDragSelection(Point start) {
        if (_rangeSelectionRect != null) {
            _overlayCanvas.Children.Remove(_rangeSelectionRect);
            _overlayCanvas.Children.Remove(_rangeSelectionBar);
        }

        // The range selection rectangle
        _rangeSelectionRect = new Rectangle {
            Stroke = Brushes.DarkSlateGray,
            StrokeThickness = kRangeStrokeThickness,
            Fill = _rangeSelectionBrush,
            Height = _overlayCanvas.ActualHeight,
        };

        // the indicator bar at the bottom of the range selection rectangle
        _rangeSelectionBar = new Rectangle {
            Stroke = Brushes.DarkGray,
            StrokeThickness = kRangeStrokeThickness,
            Fill = Brushes.DarkGray,
            Height = 4,
        };

        Canvas.SetLeft(_rangeSelectionRect, start.X);
        Canvas.SetTop(_rangeSelectionRect, 0);

        Canvas.SetLeft(_rangeSelectionBar, start.X);
        Canvas.SetTop(_rangeSelectionBar, 0);

        _overlayCanvas.Children.Add(_rangeSelectionRect);
        _overlayCanvas.Children.Add(_rangeSelectionBar);
    }

    private void UpdateDragSelection(Point currCanvasPos) {
        if (_rangeSelectionRect == null) {
            return;
        }

        var x = Math.Min(currCanvasPos.X, _mouseDownCanvasPos.X);
        var width = Math.Abs(currCanvasPos.X - _mouseDownCanvasPos.X);

        _rangeSelectionRect.Width = width;
        // The bar is created together with the rectangle, so it is not null once the rectangle
        // exists.
        _rangeSelectionBar.Width = width;

        Canvas.SetLeft(_rangeSelectionRect, x);
        Canvas.SetLeft(_rangeSelectionBar, x);

        _canvasDragStartX = _mouseDownCanvasPos.X;
        _canvasDragEndX = currCanvasPos.X;

        // Make sure the selection is always from left to right
        if (_canvasDragEndX < _canvasDragStartX) {
            var temp = _canvasDragEndX;
            _canvasDragEndX = _canvasDragStartX;
            _canvasDragStartX = temp;
        }
    }

    private void ShowRangeFilterRect(bool show, bool filterActive, double x, double width) {
        _isRangeFilterActive = filterActive;

        // Remove the range filter rectangle
        if (_rangeFilterRect != null) {
            _overlayCanvas.Children.Remove(_rangeFilterRect);
        }

        if (!show) {
            return;
        }

        // the range filter rect, similar to the range selection rect, but without the bar
        SolidColorBrush? filterColor = filterActive ? Brushes.Orange : Brushes.DarkGray;
        _rangeFilterRect = new Rectangle {
            Stroke = filterColor,
            StrokeThickness = kRangeStrokeThickness,
            Fill = filterColor,
            Height = 4,
            Width = width,
        };

        _overlayCanvas.Children.Add(_rangeFilterRect);

        Canvas.SetLeft(_rangeFilterRect, x);
        Canvas.SetTop(_rangeFilterRect, 0);
    }

    public void ShowRangeFilterRect(bool show, double startProp, double endProp) {
        if (_chart == null) {
            return;
        }

        // Convert the proportions to pixel values
        CoreRectangle? chartDrawMargin = _chart.Model?.DrawMargin;

        // startProp and endProp are fractions of the draw-margin width. Example: width 500, 0.2 to
        // 0.6 gives x 100, width 200, plus the left margin.
        double x = chartDrawMargin.Width * startProp;
        double width = chartDrawMargin.Width * endProp - x;

        ShowRangeFilterRect(show, true, x + chartDrawMargin.Left, width);
    }

    private void FinalizeDragSelection() {
        // _selectedPoints is normally set already by the mouse-down click selection, so a drag
        // over empty space still gets here.
        if (_rangeSelectionRect == null || _selectedPoints == null) {
            return;
        }

        double xStartCanvas = _canvasDragStartX;
        double xEndCanvas = _canvasDragEndX;

        CoreRectangle? chartDrawMargin = _chart.Model?.DrawMargin;
        // Save the normalized selection range
        CacheRangeNormalized(chartDrawMargin.Left,
            chartDrawMargin.Left + chartDrawMargin.Width,
            xStartCanvas,
            xEndCanvas);

        // Select points in the range
        SelectPointsInRange(xStartCanvas, xEndCanvas);

        if (_removeRangeSelectionRectAfterDragFinalized) {
            _overlayCanvas.Children.Remove(_rangeSelectionRect);
            _overlayCanvas.Children.Remove(_rangeSelectionBar);

            _rangeSelectionRect = null;
            _rangeSelectionBar = null;

            // Zero normals mean nothing is cached, so a later resize does not reselect the range.
            _selectedRangeNormals = (0, 0);
        }

        _isDragging = false;

        if (_selectedPoints == null || _selectedPoints.Count == 0) {
            // No points in the dragged range
            return;
        }

        // Send the selection info to the index range viewmodel to show the corresponding capture area
        // Note: If the user points to the chart, and wants capture area on the map,
        // the map and the chart are required to show the corresponding point information

        // Range selection mode range
        LineChartCapturePoint startPoint = _selectedPoints[0];
        LineChartCapturePoint endPoint = _selectedPoints[_selectedPoints.Count - 1];

        _pointRangeSelectedAction?.Invoke((
            Title,
            startPoint.OriginalStartIndex,
            endPoint.OriginalEndIndex));
    }

    private void SelectPointsInRange(double xStartPixels, double xEndPixels) {
        Axis xAxis = _chart.AxisX.FirstOrDefault();
        CoreRectangle? chartDrawMargin = _chart.Model?.DrawMargin;

        if (xAxis == null || chartDrawMargin == null) {
            return;
        }

        // Reset previously selected points
        ResetPointSelectionStates();

        // Normalize start and end pixels to chart coordinates
        double normalizedStartPx = xStartPixels - chartDrawMargin.Left;
        double normalizedEndPx = xEndPixels - chartDrawMargin.Left;

        double normalizedStartPx2 = Math.Min(normalizedStartPx, normalizedEndPx);
        double normalizedEndPx2 = Math.Max(normalizedStartPx, normalizedEndPx);

        _selectedPoints = new();
        foreach (LineChartCapturePoint point in _capturePoints) {
            var pointStartCoord = point.PixelBounds.Left;
            if (point.PixelBounds.Right >= normalizedStartPx2
                && pointStartCoord <= normalizedEndPx2) {
                point.IsSelected = true;
                _selectedPoints.Add(point);
            }
            else {
                point.IsSelected = false;
            }
        }

        // Reset hightlighting
        HighlightSelectedPoints(_selectedPoints);
    }

    /// <summary>
    /// Stores the pixel range as fractions of the space, clamped to 0-1. Example: space 50-550,
    /// range 150-300 gives (0.2, 0.5).
    /// </summary>
    public void CacheRangeNormalized(double spaceMinPx,
        double spaceMaxPx,
        double rangeMinPx,
        double rangeMaxPx) {
        double spaceWidth = spaceMaxPx - spaceMinPx;

        if (spaceWidth <= 0) {
            // Border inversion
            (spaceMaxPx, rangeMinPx) = (rangeMinPx, spaceMaxPx);
            spaceWidth = spaceMaxPx - spaceMinPx;
        }

        double normRangeMin = (rangeMinPx - spaceMinPx) / spaceWidth;
        double normRangeMax = (rangeMaxPx - spaceMinPx) / spaceWidth;

        // Clamp to [0,1] to prevent out-of-bounds selection on resize
        _selectedRangeNormals = (
            Math.Max(0, Math.Min(normRangeMin, 1)),
            Math.Max(0, Math.Min(normRangeMax, 1))
        );
    }

    public bool ApplyRangeFromCachedNormals() {
        // Equal fractions mean no range, including the (0, 0) reset value.
        if (_selectedRangeNormals.Item1 == _selectedRangeNormals.Item2) {
            // Nothing to apply
            return false;
        }

        CoreRectangle? chartDrawMargin = _chart.Model?.DrawMargin;
        if (chartDrawMargin == null || chartDrawMargin.Width == 0) {
            return false;
        }

        double spaceMinPx = chartDrawMargin.Left;
        double spaceWidth = chartDrawMargin.Left + chartDrawMargin.Width - spaceMinPx;

        _canvasDragStartX = _selectedRangeNormals.Item1 * spaceWidth + spaceMinPx;
        _canvasDragEndX = _selectedRangeNormals.Item2 * spaceWidth + spaceMinPx;

        // Apply only if rectangle exists (visible)
        if (_rangeSelectionRect != null) {
            _rangeSelectionRect.Width = _canvasDragEndX - _canvasDragStartX;
            Canvas.SetLeft(_rangeSelectionRect, _canvasDragStartX);
        }

        return true;
    }

    // Highlight selected points
    private void HighlightSelectedPoints(IEnumerable<LineChartCapturePoint> selectedPoints) {
        foreach (KeyValuePair<LineChartCapturePoint, Shape?> kvp in _pointDataToShape) {
            // Contains scans the selection for each shape, so the cost is shapes times selected
            // points.
            kvp.Value.Stroke = selectedPoints.Contains(kvp.Key)
                ? Brushes.Orange
                : _dataPointBrush;
        }
    }

    // Reset the selection state of points
    private void ResetPointSelectionStates() {
        foreach (KeyValuePair<LineChartCapturePoint, Shape?> kvp in _pointDataToShape) {
            kvp.Key.IsSelected = false;
            kvp.Value.Stroke = _dataPointBrush;
        }

        _selectedPoints?.Clear();
        _selectedPoints = null;
    }

    public string Title
    {
        get;
        private set;
    }

    public LineChartDataType DataType
    {
        get;
        private set;
    }

    public bool IsReducedPointSet
    {
        get => _isReducedPointSet;
        set {
            Set(ref _isReducedPointSet, value);
            NotifyOfPropertyChange(nameof(IsReducedPointSet));
        }
    }

    public bool IsRangeFilterActive
    {
        get => _isRangeFilterActive;
        set {
            Set(ref _isRangeFilterActive, value);
            NotifyOfPropertyChange(nameof(IsRangeFilterActive));
        }
    }

    public SeriesCollection SeriesCollection
    {
        get; set;
    }

    public AxesCollection AxisY
    {
        get; set;
    }

    public void OnApplyPointRangeFilter() {
        // Apply filter
        if (_selectedPoints == null || !_selectedPoints.Any()) {
            // Nothing to apply
            return;
        }

        LineChartCapturePoint startPoint = _selectedPoints[0];
        LineChartCapturePoint endPoint = _selectedPoints[_selectedPoints.Count - 1];

        _pointRangeFilterAction?.Invoke((
            Title,
            startPoint.OriginalStartIndex,
            endPoint.OriginalEndIndex));
    }

    public void OnClearPointRangeFilter() {
        // Clear filter
        IsRangeFilterActive = false;

        _pointRangeFilterAction?.Invoke((
            Title,
            -1,
            -1));
    }

    public void ClearPointRangeFilter() {
        // Clear filter
        IsRangeFilterActive = false;
    }

    public void OnHighlightImagesOnMap() {
        // Highlight the images on the map
        if (_selectedPoints == null || !_selectedPoints.Any()) {
            return;
        }

        LineChartCapturePoint startPoint = _selectedPoints[0];
        LineChartCapturePoint endPoint = _selectedPoints[_selectedPoints.Count - 1];

        _highlightAction?.Invoke((
            Title,
            startPoint.OriginalStartIndex,
            endPoint.OriginalEndIndex));
    }

    public void OnZoomToImagesOnMap() {
        // Zoom to the images on the map
        if (_selectedPoints == null || !_selectedPoints!.Any()) {
            return;
        }

        LineChartCapturePoint startPoint = _selectedPoints[0];
        LineChartCapturePoint endPoint = _selectedPoints[_selectedPoints.Count - 1];

        _zoomToImageAction?.Invoke((
            Title,
            startPoint.OriginalStartIndex,
            endPoint.OriginalEndIndex));
    }

    /// <summary>
    /// First selected point index.
    /// </summary>
    public int GetSelectedIndex() {
        try {
            var count = 0;
            foreach (LineChartCapturePoint capturePoint in _capturePoints) {
                if (capturePoint.IsSelected) {
                    return count;
                }

                count++;
            }

            return -1;
        }
        catch (Exception) {
            Logger.LogError("LineChart: failed finding selected index");
            return -1;
        }
    }

    /// <summary>
    /// Find the point that matches the index from the image list.
    /// </summary>
    public void SetSelectedPoint(int index, bool isExclusiveSet = true) {
        // Reset last selection
        if (isExclusiveSet && index != -1) {
            foreach (LineChartCapturePoint pt in _capturePoints) {
                pt.IsSelected = false;
            }
            _lastSelectedIndex = -1;
        }

        // Find the point associated to the index and select it
        foreach (LineChartCapturePoint currentPoint in _capturePoints) {
            // Only the first point whose index range holds the index is selected.
            if (index >= currentPoint.OriginalStartIndex && index <= currentPoint.OriginalEndIndex) {
                currentPoint.IsSelected = true;
                _lastSelectedIndex = _capturePoints.IndexOf(currentPoint);
                break;
            }
        }

        _chart?.Update(restartAnimations: false, allowAnimation: false);
    }

    // Find all points that match the indexes from the image list
    public void SetSelectedPoints(List<int> originalPointIndeces) {
        foreach (LineChartCapturePoint currentPoint in _capturePoints) {
            currentPoint.IsSelected = false;
        }

        _lastSelectedIndex = -1;
        var currentIndex = -1;

        // Highlighted point search can be further optimized (currently each input point is iterated)
        // In some cases the input point is not found (beyond scope)
        var pointIndicesSearchOffset = 0;
        for (var i = 0; i < originalPointIndeces.Count; i++) {
            currentIndex = originalPointIndeces[i];

            for (int x = pointIndicesSearchOffset; x < _capturePoints.Count; x++) {
                LineChartCapturePoint currentPoint = _capturePoints[x];

                if (currentIndex >= currentPoint.OriginalStartIndex && currentIndex <= currentPoint.OriginalEndIndex) {
                    currentPoint.IsSelected = true;
                    _lastSelectedIndex = x;
                    // The offset stays at the match rather than the next point, because a grouped
                    // point can cover several input indexes.
                    pointIndicesSearchOffset = x;

                    break;
                }
            }
        }

        _chart?.Update(restartAnimations: false, allowAnimation: false);
    }

    public void ClearSelectedPoints(bool updateChart = true) {
        // Reset all selections
        foreach (LineChartCapturePoint pt in _capturePoints) {
            pt.IsSelected = false;
        }

        _lastSelectedIndex = -1;

        if (updateChart) {
            _chart?.Update(restartAnimations: false, allowAnimation: false);
        }
    }
}
