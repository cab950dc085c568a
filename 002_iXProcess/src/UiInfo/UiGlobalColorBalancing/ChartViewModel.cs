/*
 * Builds a LiveCharts line chart of named values for a Caliburn.Micro view. The constructor turns
 * (name, value) pairs into a labelled series and sets one Y axis, either from fixed limits or
 * centred on yCenter with 20% headroom. Once the view attaches, a click on a chart point passes
 * the point's index to a callback. A right-click also opens the view's "PopupMenu" and keeps that
 * index, so OnHighlightImage can later hand it to the highlight callback. Deactivation removes the
 * click handler.
 */
using Caliburn.Micro;
using LiveCharts;
using LiveCharts.Configurations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace iXProcess.UiInfo.UiGlobalColorBalancing;

internal class ChartViewModel : Screen
{
    private LiveCharts.Wpf.CartesianChart _chart;
    private ContextMenu _contextMenu;
    private Action<int> _highlightAction;
    private Action<int> _clickAction;
    /// <summary>
    /// Static, so the DataPoint mapper is registered with LiveCharts once per process, and later
    /// instances reuse that global mapping.
    /// </summary>
    private static bool _isInitialized;
    /// <summary>
    /// Holds one list per labelled series; label callbacks index into it by the series' position
    /// and the point's X.
    /// </summary>
    private List<List<DataPoint>> _dataPointsList = new();

    public ChartViewModel(string title, List<(string, double)> data, double yCenter, double yLimitLow, double yLimitHigh, double yStep, Action<int> highlightAction, Action<int> clickAction)
    {
        Title = title;
        List<double> plotData = new();
        foreach (var item in data)
        {
            plotData.Add(item.Item2);
        }

        SeriesCollection = new SeriesCollection();

        AddDataSet(data);

        var minValue = yLimitLow;
        var maxValue = yLimitHigh;
        var range = maxValue - minValue;
        // Both limits at zero means auto-scale: the half-range is the larger distance from yCenter
        // to the data extremes, grown by 20% and kept at least 0.1. Example: yCenter 1.0 and
        // values 0.9 to 1.05 give 0.1, then 0.12, so the axis spans 0.88 to 1.12. Empty data makes
        // Min throw here.
        if (yLimitLow == 0 && yLimitHigh == 0)
        {
            range = Math.Max(Math.Abs(yCenter - plotData.Min()), Math.Abs(plotData.Max() - yCenter));
            range *= 1.2;
            range = Math.Max(range, 0.1);
            minValue = yCenter - range;
            maxValue = yCenter + range;
        }

        var step = yStep;
        // With no step given, separators sit one range apart: with auto-scaling that is the lower
        // limit, the centre and the upper limit.
        if (yStep == 0)
        {
            step = range;
        }

        AxisY = new()
        {
            new LiveCharts.Wpf.Axis()
            {
                MinValue = minValue,
                MaxValue = maxValue,
                LabelFormatter = value => $"{value:F2}",
                Separator = new LiveCharts.Wpf.Separator()
                {
                    Step = step
                }
            }
        };

        _highlightAction = highlightAction;
        _clickAction = clickAction;

        if (!_isInitialized)
        {
            _isInitialized = true;
            // X is the point's position in its series, so a clicked or labelled point's X maps
            // back to its index in the source list.
            var mapper = Mappers.Xy<DataPoint>()
                .X((item, index) => index)
                .Y((item) => item.Value)
                .Stroke(item => null);

            LiveCharts.Charting.For<DataPoint>(mapper);
        }
    }

    protected override void OnViewAttached(object view, object context)
    {
        if (view is FrameworkElement fe)
        {
            // Without this resource, right-clicks open no menu, but clicks are still reported.
            if (fe.TryFindResource("PopupMenu") is ContextMenu cm)
            {
                _contextMenu = cm;
            }
        }

        if (view is ChartView chartView)
        {
            _chart = chartView.Chart;
            // Removed again in OnDeactivateAsync.
            _chart.DataClick += OnDataClick;
        }

        base.OnViewAttached(view, context);
    }

    public void AddDataSet(List<(string, double)> data)
    {
        List<DataPoint> dataPoints = new();
        foreach (var item in data)
        {
            dataPoints.Add(new DataPoint()
            {
                Name = item.Item1,
                Value = item.Item2
            });
        }

        // The label lambda below captures this index, so each series reads its own points even
        // after more sets are added.
        var dataIndex = _dataPointsList.Count;
        _dataPointsList.Add(dataPoints);

        Func<LiveCharts.ChartPoint, string> pointLabel = v =>
        {
            var dataPoint = _dataPointsList[dataIndex][(int)v.X];
            if (dataPoint != null)
            {
                var value = dataPoint.Value;
                // Title is read when the label is produced, not when the series is built.
                return $"{dataPoint.Name}\r\n{Title}: {value:F2}";
            }
            return "";
        };

        var series = new LiveCharts.Wpf.LineSeries()
        {
            Title = "Images",
            PointGeometry = LiveCharts.Wpf.DefaultGeometries.Circle,
            Values = new ChartValues<DataPoint>(dataPoints),
            PointForeground = Brushes.AliceBlue,
            PointGeometrySize = 12,
            Fill = Brushes.Transparent,
            LineSmoothness = 0.8,
            DataLabels = false,
            LabelPoint = pointLabel
        };
        SeriesCollection.Add(series);
    }

    public void AddDataSet(List<double> data)
    {
        // Plain doubles use LiveCharts' built-in mapping, get no names or custom labels, and are
        // not stored in _dataPointsList.
        var dataSerie = new LiveCharts.Wpf.LineSeries()
        {
            Values = new LiveCharts.ChartValues<double>(data),
        };
        SeriesCollection.Add(dataSerie);
    }

    protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
    {
        _chart.DataClick -= OnDataClick;
        return base.OnDeactivateAsync(close, cancellationToken);
    }

    private void OnDataClick(object sender, LiveCharts.ChartPoint chartPoint)
    {
        // Only a right-button click opens the menu at the mouse, and the point's index is kept in
        // Tag for OnHighlightImage; the click callback runs for every button.
        if (_contextMenu is not null && Mouse.RightButton == MouseButtonState.Pressed)
        {
            _contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            _contextMenu.PlacementTarget = (sender as UIElement);
            _contextMenu.IsOpen = true;
            _contextMenu.Tag = (int)chartPoint.X;
        }
        _clickAction?.Invoke((int)chartPoint.X);
    }

    public void OnHighlightImage()
    {
        // Uses the index left in Tag by the last right-click on a point.
        _highlightAction?.Invoke((int)_contextMenu.Tag);
    }

    public string Title { get; private set; }
    public LiveCharts.SeriesCollection SeriesCollection { get; set; }
    public LiveCharts.Wpf.AxesCollection AxisY { get; set; }

    private double _height = 200;
    /// <summary>
    /// Raises change notification, unlike Title and the collections.
    /// </summary>
    public double Height
    {
        get => _height;
        set
        {
            Set(ref _height, value);
        }
    }
}

/// <summary>
/// One labelled value: Name becomes the first line of the point's label and Value its Y.
/// </summary>
class DataPoint
{
    public double Value { get; set; }
    public string Name { get; set; }
}
