// Stand-in for the LiveCharts.Wpf package (0.9): the chart controls, series and axes the program uses.
// They hold their data and draw nothing.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    public class Separator
    {
        public double Step { get; set; } = double.NaN;
    }

    public class Axis
    {
        public double MinValue { get; set; } = double.NaN;
        public double MaxValue { get; set; } = double.NaN;
        public Func<double, string>? LabelFormatter { get; set; }
        public Separator Separator { get; set; } = new();

        /// <summary>The range shown: the set limits (NaN while unset, as nothing is laid out).</summary>
        public double ActualMinValue => MinValue;
        public double ActualMaxValue => MaxValue;
    }

    public class AxesCollection : ObservableCollection<Axis> { }

    public class VisualElement
    {
        public UIElement? UIElement { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class VisualElementsCollection : ObservableCollection<VisualElement> { }

    public static class DefaultGeometries
    {
        public static Geometry Circle => new EllipseGeometry(new Point(0, 0), 1, 1);
    }

    public abstract class Series : ISeriesView
    {
        private IChartValues _values = new ChartValues<double>();
        public string? Title { get; set; }
        public IChartValues Values { get => _values; set => _values = value ?? new ChartValues<double>(); }
        public IChartValues ActualValues => _values;
        public Brush? Stroke { get; set; }
        public Brush? Fill { get; set; }
        public bool DataLabels { get; set; }
        public Func<ChartPoint, string>? LabelPoint { get; set; }
    }

    public class LineSeries : Series
    {
        public Geometry? PointGeometry { get; set; }
        public double PointGeometrySize { get; set; } = 8;
        public Brush? PointForeground { get; set; }
        public double LineSmoothness { get; set; } = 0.7;
    }

    public class CartesianChart : Charts.Base.Chart { }
}

namespace LiveCharts.Wpf.Charts.Base
{
    /// <summary>A chart: keeps its series, axes and visual elements; draws nothing, so it raises no clicks or ticks.</summary>
    public abstract class Chart : UserControl, LiveCharts.Definitions.Charts.IChartView
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(nameof(Series), typeof(SeriesCollection), typeof(Chart));
        public static readonly DependencyProperty AxisXProperty = DependencyProperty.Register(nameof(AxisX), typeof(AxesCollection), typeof(Chart));
        public static readonly DependencyProperty AxisYProperty = DependencyProperty.Register(nameof(AxisY), typeof(AxesCollection), typeof(Chart));

        protected Chart()
        {
            Series = new();
            AxisX = new();
            AxisY = new();
        }

        /// <summary>Bindable, as in the package, so a view can hand the chart its view model's series and axes.</summary>
        public SeriesCollection Series { get => (SeriesCollection)GetValue(SeriesProperty); set => SetValue(SeriesProperty, value); }
        public AxesCollection AxisX { get => (AxesCollection)GetValue(AxisXProperty); set => SetValue(AxisXProperty, value); }
        public AxesCollection AxisY { get => (AxesCollection)GetValue(AxisYProperty); set => SetValue(AxisYProperty, value); }
        public VisualElementsCollection VisualElements { get; set; } = new();
        public LiveCharts.Charts.ChartCore Model { get; } = new();
        public event DataClickHandler? DataClick;
        public event UpdaterTickHandler? UpdaterTick;

        /// <summary>Nothing is redrawn; the update is still reported to UpdaterTick.</summary>
        public void Update(bool restartAnimations = false, bool allowAnimation = true) => UpdaterTick?.Invoke(this);
    }
}
