using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DalveRix.Logging;
using ObvoNo.Model;
using ObvoNo.Model.Geo;
using ObvoNo.Model.Line;
using ObvoNo.Utility;

namespace ObvoNo.View;

/// <summary>
/// Element with no template content of its own: everything it shows is either painted in OnRender
/// (background, tile frames, compass) or held in the visual collections reported through
/// VisualChildrenCount and GetVisualChild.
/// </summary>
public class TimeAndPlaceView : FrameworkElement
{
    /// <summary>
    /// Both size properties bind two-way by default and are written from ActualWidth/ActualHeight
    /// at the end of OnRenderSizeChanged, so a bound source learns the current view size.
    /// </summary>
    public static readonly DependencyProperty ViewWidthProperty;
    public static readonly DependencyProperty ViewHeightProperty;

    /// <summary>
    /// Both collection properties affect render and have callbacks that move the CollectionChanged
    /// subscription from the old to the new collection and rebuild the matching visuals.
    /// </summary>
    public static readonly DependencyProperty GeoPointsProperty;
    public static readonly DependencyProperty SelectedClusterLinesProperty;

    /// <summary>
    /// The change callbacks copy these flags into _showTiled and _showHeat, which the drawing code
    /// reads instead of calling GetValue.
    /// </summary>
    public static readonly DependencyProperty IsTileModeProperty;
    public static readonly DependencyProperty IsHeatModeProperty;

    public static readonly DependencyProperty ShowCompassClockProperty;
    /// <summary>
    /// RevealPointId is matched against either the Index or the EventId of the captures in a
    /// point's GeoPointSet, depending on PointReveal; the found point gets a ring drawn around it.
    /// </summary>
    public static readonly DependencyProperty PointRevealModeProperty;
    public static readonly DependencyProperty RevealPointIdProperty;

    /// <summary>
    /// SelectedClusterIndex and MultiSelectedClusterIndeces are written by DoBoundarySelection and
    /// bind two-way, so a click selection is pushed back to the bound source; kNoSelectedCluster
    /// marks no selection.
    /// </summary>
    public static readonly DependencyProperty SelectedClusterIndexProperty;
    public static readonly DependencyProperty MultiSelectedClusterIndecesProperty;
    public static readonly DependencyProperty ObveTiaClustersProperty;

    /// <summary>
    /// Id of the point currently drawn with a reveal ring, or -1 when none; kept so the old ring
    /// can be erased when another id arrives or the id is reset.
    /// </summary>
    private int _revealPointId = -1;
    /// <summary>
    /// Mirror of PointReveal, used to look up the previously revealed point and by heat-mode
    /// redraws to keep its ring.
    /// </summary>
    private PointRevealMode _pointRevealedBy = PointRevealMode.ByIndex;

    /// <summary>
    /// Read by DoBoundarySelection: selected lines are only cleared on a cluster change while
    /// neither this flag nor _isPanning is set.
    /// </summary>
    private bool _isLeftMouseButtonDown;

    /// <summary>
    /// Placed-mode projection used everywhere: screen = RenderSize * normalized coordinate * _scale
    /// + _translate. Example: width 800, X 0.5, _scale 2 and _translate.X -400 give 800 * 0.5 * 2 -
    /// 400 = 400.
    /// </summary>
    private double _scale = 1.0;
    private Point _translate = new(0, 0);

    /// <summary>
    /// Shift-click selection state; a cluster and its boundary visual are added to and removed from
    /// these two lists together in DoBoundarySelection.
    /// </summary>
    private List<ObveTiaCluster> _selectedClusters = new();
    private List<ClusterBoundaryVisual> _selectedBoundaryVisuals = new();
    /// <summary>
    /// Boundaries under the last left click; with Shift held it is not cleared, so hits accumulate
    /// over several clicks and are all re-selected each time.
    /// </summary>
    private readonly List<ClusterBoundaryVisual> _hitBoundaryVisuals = new();
    /// <summary>
    /// Outlier visuals (ClusterIndex below zero) parked by CreateClusterVisualPointsTiled;
    /// UpdateVisualPoints appends them back into _visualPoints and empties this list.
    /// </summary>
    private readonly List<GeoPointVisual> _outlierPointVisuals = new();
    private readonly Brush _selectionBrush = Brushes.Orange;
    
    /// <summary>
    /// Offsets applied to the tooltip relative to the mouse position, since it is placed with
    /// PlacementMode.MousePoint.
    /// </summary>
    private const int kTooltipHorizontalOffset = 275;
    private const int kTooltipVerticalOffset   = -225;

    /// <summary>
    /// The live collections; only these count as visual children, so only their visuals are drawn
    /// and hit-tested.
    /// </summary>
    private VisualCollection _visualPoints;
    private VisualCollection _visualBoundaries;
    private VisualCollection _visualLines;
    
    /// <summary>
    /// Holding areas for visuals moved out by FilterVisuals(true) while zoomed to one boundary;
    /// FilterVisuals(false) moves them back to the live collections.
    /// </summary>
    private VisualCollection _visualLinesHidden;
    private VisualCollection _visualPointsHidden;
    private VisualCollection _visualBoundariesHidden;

    /// <summary>
    /// Snapshot of the bound ObveTiaClusters taken in CreateClusters; boundaries, tiles and tiled
    /// points are built by walking it in order.
    /// </summary>
    private List<ObveTiaCluster> _clusters = new();

    /// <summary>
    /// Set by DoBoundarySelection; a double-click only zooms while it is non-null, and
    /// FilterVisuals(true) keeps the visuals whose ClusterIndex equals its ClusterIndex.
    /// </summary>
    private ObveTiaCluster _selectedCluster;
    private ObveTiaCluster _prevSelectedCluster;
    
    /// <summary>
    /// Boundary last selected without Ctrl; this is the target of ZoomToBoundary, also when the
    /// size changes while zoomed.
    /// </summary>
    private ClusterBoundaryVisual _selectedBoundaryVisual;

    /// <summary>
    /// Created and frozen in Surface_Loaded, so they are null until the element has loaded.
    /// </summary>
    private SolidColorBrush _backBrush;
    private SolidColorBrush _tileBrush;
    
    /// <summary>
    /// Normal and hover colours for lines; HighlightHoveredLine and the hit-test callback swap a
    /// line between the two by re-rendering it.
    /// </summary>
    private readonly Brush kLineBrush         = new SolidColorBrush(Color.FromArgb(125, 150, 150, 150));
    private readonly Brush kLineBrushSelected = new SolidColorBrush(Color.FromArgb(200, 200, 200, 200));

    /// <summary>
    /// Indexed by ClusterIndex: slot 0 holds the outlier brush or pen and slot i holds cluster i,
    /// see CreateClusterBrushes.
    /// </summary>
    private SolidColorBrush[] _clusterBrushes;
    private SolidColorBrush[] _heatmapBrushes;
    private static readonly SolidColorBrush kSelectionFillBrush = new(Color.FromArgb(20, 100, 100, 100));
    private static readonly SolidColorBrush kOutlierPointBrush = Brushes.LightGray;

    /// <summary>
    /// Unlike the heatmap brushes, _clusterPens is filled through ClusterPens and read directly for
    /// reveal and hover rings.
    /// </summary>
    private Pen[] _clusterPens;
    private Pen[] _heatmapPens;
    private static readonly Pen kOutlierPointPen = new(kOutlierPointBrush, 1);

    /// <summary>
    /// Number of clusters from the last boundary rebuild; CreateClusterTiles makes one tile per
    /// cluster from it.
    /// </summary>
    private int _clusterCount = 0;
    private bool _showHeat = false;
    private bool _showTiled = false;
    
    /// <summary>
    /// Every fit computation lets content fill 85% of the target width or height, leaving a margin
    /// around it.
    /// </summary>
    private const double kAreaFillFactor = 0.85;
    /// <summary>
    /// Boundary extreme-point markers are drawn with radius kSitePointSize * kPointSize = 4 * 1.25
    /// = 5.
    /// </summary>
    private const int kSitePointSize = 4;
    private const double kPointSize = 1.25;

    /// <summary>
    /// Set by ZoomToBoundary and cleared by a right click, a wheel turn or a tile-mode change;
    /// while set, single left clicks do not select and tile frames are not painted.
    /// </summary>
    private bool _isZoomedToBoundary = false;
    /// <summary>
    /// Only written in the tiled branch of ZoomToBoundary.
    /// </summary>
    private double _zoomedToBoundaryFactor = 0;
    
    /// <summary>
    /// One shared tooltip whose content is rebuilt on every tooltip timer tick.
    /// </summary>
    private ToolTip _tooltip;
    private DispatcherTimer _hitTestTimer;
    private DispatcherTimer _tooltipTimer;
    /// <summary>
    /// Radius of the hover hit-test circle and of the ring drawn around a hovered point.
    /// </summary>
    private const double kHitTestRadius = 5.0;
    /// <summary>
    /// Line start markers: an outer disc in the line colour with a black inner disc, leaving a 4 px
    /// ring; the reveal ring uses the outer radius times 1.1.
    /// </summary>
    private const double kLineTerminalRadiusOuter = 12.0;
    private const double kLineTerminalRadiusInner = 8.0;
    private const double kFontSize = 12.0;

    /// <summary>
    /// One rectangle per cluster in row-major order, built by CreateClusterTiles; emptied when tile
    /// mode is off.
    /// </summary>
    private List<Rect> _tiles = new();
    
    /// <summary>
    /// One reusable visual for the hover ring around a point; it is built on a placeholder point at
    /// -1000 and retargeted by HighlightHoveredGeoPoint.
    /// </summary>
    private GeoPointVisual _pointHighlightVisual;
    /// <summary>
    /// Line currently drawn in the hover colour; OnRender reads its line's StartToEndAngle for the
    /// compass hand, so it starts as a visual around a placeholder line instead of null.
    /// </summary>
    private LineVisual _lineHighlightVisual;
    
    /// <summary>
    /// Set by HitTestResultCallback and read by the tooltip timer tick to decide what to describe.
    /// </summary>
    private GeoPointVisual _hoveredGeoPointVisual;
    private LineVisual _hoveredLineVisual;
    
    /// <summary>
    /// Set only when the mouse moves more than kMouseMoveThreshold on one axis; the hit-test timer
    /// does nothing until it is set, then clears it.
    /// </summary>
    private bool _mouseMoved = false;
    /// <summary>
    /// Example: from (100,100) a move to (103,102) is ignored, while one to (105,100) counts
    /// because 5 &gt; 4 on X.
    /// </summary>
    private const double kMouseMoveThreshold = 4.0;
    
    /// <summary>
    /// Panning state: _startPanPosition is the mouse point of the last applied pan step, and
    /// _prevMousePosition is the last point that passed the movement threshold.
    /// </summary>
    private bool _isPanning = false;
    private Point _startPanPosition;
    private Point  _prevMousePosition;
    private Point  _currMousePosition;
    
    /// <summary>
    /// Shown in tooltips when a point has no Site.
    /// </summary>
    private const string kUnknownSiteText = "--";

    /// <summary>
    /// Selection index meaning none; also the argument of the placeholder line that
    /// _lineHighlightVisual starts with.
    /// </summary>
    private const int kNoSelectedCluster = -1;
    /// <summary>
    /// Radius of every point dot, so a dot is 2 px across.
    /// </summary>
    private const int kPointRadius = 1; // Define the radius of the small ellipse

    /// <summary>
    /// Registers all dependency properties once per type; their callbacks cast the sender to this
    /// view and forward to instance methods.
    /// </summary>
    static TimeAndPlaceView()
    {
        ViewWidthProperty  = DependencyProperty.Register("ViewWidth",  typeof(double),       typeof(TimeAndPlaceView), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        ViewHeightProperty = DependencyProperty.Register("ViewHeight", typeof(double),       typeof(TimeAndPlaceView), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        
        GeoPointsProperty               = DependencyProperty.Register("GeoPoints",               typeof(ObservableCollection<GeoPoint>),  typeof(TimeAndPlaceView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnGeoPointsChanged));
        SelectedClusterLinesProperty    = DependencyProperty.Register("SelectedClusterLines",    typeof(ObservableCollection<DetectedLine>), typeof(TimeAndPlaceView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnSelectedClusterLinesChanged));
        
        IsTileModeProperty              = DependencyProperty.Register("IsTileMode",           typeof(bool),          typeof(TimeAndPlaceView), new PropertyMetadata(false, OnIsTileModeChanged));
        IsHeatModeProperty              = DependencyProperty.Register("IsHeatMode",           typeof(bool),          typeof(TimeAndPlaceView), new PropertyMetadata(false, OnIsHeatModeChanged));

        ShowCompassClockProperty        = DependencyProperty.Register("ShowCompassClock",     typeof(bool),          typeof(TimeAndPlaceView), new PropertyMetadata(false, OnShowCompassClockChanged));
        // Registered under the name PointReveal so XAML bindings match the CLR wrapper; a binding
        // sets the value without the wrapper, which is why the change callback also copies it into
        // _pointRevealedBy.
        PointRevealModeProperty         = DependencyProperty.Register("PointReveal",          typeof(PointRevealMode), typeof(TimeAndPlaceView),                   new PropertyMetadata(PointRevealMode.ByIndex, OnPointRevealModeChanged));
        RevealPointIdProperty           = DependencyProperty.Register("RevealPointId",        typeof(int),           typeof(TimeAndPlaceView), new PropertyMetadata(-1, OnRevealPointIdChanged));

        // Neither selection property has a change callback: the view writes them but does not
        // react when a bound source changes them.
        SelectedClusterIndexProperty    = DependencyProperty.Register("SelectedClusterIndex", typeof(int),           typeof(TimeAndPlaceView), new FrameworkPropertyMetadata(kNoSelectedCluster, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        MultiSelectedClusterIndecesProperty= DependencyProperty.Register("MultiSelectedClusterIndeces",     typeof(List<int>),     typeof(TimeAndPlaceView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        ObveTiaClustersProperty         = DependencyProperty.Register("ObveTiaClusters",      typeof(ObservableCollection<ObveTiaCluster>), typeof(TimeAndPlaceView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnObveTiaClustersChanged));
        // Makes style lookup use this type as its default style key.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(TimeAndPlaceView), new FrameworkPropertyMetadata(typeof(TimeAndPlaceView)));
    }

    /// <summary>
    /// All six collections take this element as parent, so visuals added to them are attached to
    /// this element's visual tree.
    /// </summary>
    public TimeAndPlaceView()
    {
        _visualPoints = new VisualCollection(this);
        _visualBoundaries = new VisualCollection(this);
        _visualLines  = new VisualCollection(this);
        
        _visualPointsHidden = new VisualCollection(this);
        _visualBoundariesHidden = new VisualCollection(this);
        _visualLinesHidden = new VisualCollection(this);

        // Placeholder point far off-screen so the highlight visual has a non-null GeoPoint before
        // the first hover.
        int offScr = -1000;
        _pointHighlightVisual = new GeoPointVisual(new GeoPoint(offScr, offScr, offScr, "Highlight", 0, 0, offScr));
        _lineHighlightVisual  = new LineVisual(new DetectedLine(kNoSelectedCluster));
        
        // Started at construction and ticking every 300 ms from then on; each tick only acts after
        // the mouse has moved past the threshold.
        _hitTestTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
        _hitTestTimer.Tick += HitTestTimerTick;
        _hitTestTimer.Start();

        _tooltip = new ToolTip();
        _tooltip.FontFamily = new FontFamily("Courier New");
        _tooltip.FontWeight = FontWeights.Bold;
        
        // One-shot delay before the tooltip: the hit-test callback restarts it whenever the
        // hovered item changes, and the tick handler stops it first.
        _tooltipTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
        _tooltipTimer.Tick += OnTooltipTimerTick;

        Loaded += Surface_Loaded;
    }

    /// <summary>
    /// Runs once on the first Loaded event and then unhooks itself.
    /// </summary>
    private void Surface_Loaded(object sender, RoutedEventArgs e)
    {
        Loaded -= Surface_Loaded;

        // Focus is needed for OnKeyDown and for the focus handlers that capture the mouse.
        this.Focusable = true;
        
        _backBrush = new SolidColorBrush(Colors.Black);
        _backBrush.Freeze();
        _tileBrush = new SolidColorBrush(Color.FromRgb(40, 40, 40));
        _tileBrush.Freeze();
    }

    public int SelectedClusterIndex
    {
        get { return (int) GetValue(SelectedClusterIndexProperty); }
        set { SetValue(SelectedClusterIndexProperty, value); }
    }

    public List<int> MultiSelectedClusterIndeces
    {
        get { return (List<int>) GetValue(MultiSelectedClusterIndecesProperty); }
        set { SetValue(MultiSelectedClusterIndecesProperty, value); }
    }

    public ObservableCollection<ObveTiaCluster> ObveTiaClusters
    {
        get { return (ObservableCollection<ObveTiaCluster>) GetValue(ObveTiaClustersProperty); }
        set { SetValue(ObveTiaClustersProperty, value); }
    }

    /// <summary>
    /// Swaps the CollectionChanged subscription to the new collection and builds visuals for its
    /// current content; assigning null only unsubscribes and leaves the existing boundaries as they
    /// are.
    /// </summary>
    private static void OnObveTiaClustersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        TimeAndPlaceView view = (TimeAndPlaceView) d;

        // Unsubscribe from old collection
        if (e.OldValue is ObservableCollection<ObveTiaCluster> oldCollection)
        {
            oldCollection.CollectionChanged -= view.OnObveTiaClustersCollectionChanged;
        }

        // Subscribe to new collection
        if (e.NewValue is ObservableCollection<ObveTiaCluster> newCollection)
        {
            newCollection.CollectionChanged += view.OnObveTiaClustersCollectionChanged;
            // Initial build: CreateClusters copies the items and rebuilds boundaries, brushes and
            // point layout.
            view.CreateClusters(newCollection); // Handle initial collection
        }
    }

    /// <summary>
    /// Item changes only repaint; boundaries and tiles are rebuilt only when the property is given
    /// a new collection.
    /// </summary>
    private void OnObveTiaClustersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        this.InvalidateVisual();
    }
    
    /// <summary>
    /// Lays out one equally sized tile per cluster in a grid whose column count follows the view's
    /// aspect ratio, then pushes the new rectangles into existing boundary visuals.
    /// </summary>
    private void CreateClusterTiles()
    {
        _tiles.Clear();
        
        // Example: an 800x400 view with 5 clusters has ratio 2, so cols = ceil(sqrt(10)) = 4 and
        // rows = ceil(5/4) = 2, giving 200x200 tiles with one cell left empty.
        double surfaceRatio = RenderSize.Width / RenderSize.Height;
        // More columns than rows
        int cols = (int)Math.Ceiling(Math.Sqrt(_clusterCount * surfaceRatio));
        int rows = (int)Math.Ceiling((double)(_clusterCount) / cols);

        double tileWidth  = RenderSize.Width  / cols;
        double tileHeight = RenderSize.Height / rows;
        
        for (int i = 0; i < _clusterCount; i++)
        {
            // Row-major fill: with 4 columns, index 5 lands in row 1, column 1.
            int row = i / cols;
            int col = i % cols;

            Rect tile = new Rect(col * tileWidth, row * tileHeight, tileWidth, tileHeight);
            _tiles.Add(tile);
        }

        // If tiles are created after (!) boundaries - assign the tiles to boundaries
        if (_visualBoundaries != null)
        {
            foreach (var visual in _visualBoundaries)
            {
                if (visual is ClusterBoundaryVisual boundaryVisual)
                {
                    // Tile lookup by ClusterIndex - 1, so cluster indexes are expected to run
                    // 1..count in the same order as _clusters; index 0 is the outlier slot
                    // elsewhere.
                    Rect tile = _tiles[boundaryVisual.Cluster.ClusterIndex - 1];
                    boundaryVisual.Tile = tile;
                }
            }
        }
    }

    /// <summary>
    /// Entries that are not ObveTiaCluster are added as null.
    /// </summary>
    private void CreateClusters(ICollection clusters)
    {
        // Rebuilds the whole snapshot from scratch and then regenerates every boundary visual from
        // it.
        _clusters.Clear();
        foreach (var o in clusters)
        {
            var cluster = o as ObveTiaCluster;
            _clusters.Add(cluster);
        }
        CreateVisualClusterBoundaries(_clusters);
    }

    /// <summary>
    /// Full rebuild of brushes, point layout and boundaries. Brushes come first because both the
    /// tiled and placed point paths read ClusterBrushes, and points come before lines because lines
    /// draw from the freshly written XScaled/YScaled.
    /// </summary>
    private void CreateVisualClusterBoundaries(List<ObveTiaCluster> clusters)
    {
        _visualBoundaries.Clear();
        // Tile count and brush count follow the snapshot size, so entries are expected to be
        // non-null clusters here.
        _clusterCount = clusters.Count;
        CreateClusterBrushes(clusters.Count);

        // Tiled layout needs at least one cluster; otherwise points are reprojected in placed mode
        // and tiles are cleared, which lets boundaries render untiled because their tile is then
        // empty.
        if (_showTiled && _clusters.Any())
        {
            CreateClusterTiles();
            CreateClusterVisualPointsTiled();
        }
        else
        {
            _tiles.Clear();
            UpdateVisualPoints();
        }

        // Here tiles are paired with clusters by list position, while CreateClusterTiles and the
        // resize code pair them by ClusterIndex - 1; the two agree when indexes run 1..count in
        // list order.
        int tileIndex = 0;
        foreach (var cluster in _clusters)
        {
            ObveTiaBoundary boundary = cluster.SiteBoundary;
            Rect tile = default(Rect);
            if (_tiles != null && _tiles.Any())
            {
                tile = _tiles[tileIndex];
            }

            // Brushes are fetched by ClusterIndex because slot 0 holds the outlier colour.
            var boundaryVisual = new ClusterBoundaryVisual(cluster, ClusterBrushes[cluster.ClusterIndex], tile);
            boundaryVisual.RenderBoundary(RenderSize, _scale, _translate, kAreaFillFactor, ClusterBrushes[boundary.ClusterIndex]);
            _visualBoundaries.Add(boundaryVisual);
            tileIndex++;
        }

        // Lines are re-rendered because point coordinates may have changed in the step above.
        foreach (var visual in _visualLines)
        {
            if (visual is LineVisual lineVisual)
            {
                lineVisual.Render(kLineBrush);
            }
        }

        this.InvalidateVisual();
    }

    /// <summary>
    /// Builds count+1 brushes and pens: distinct colours for the clusters, shifted up one slot so
    /// index 0 holds the outlier colour. Example: 3 clusters give 4 entries, and ClusterBrushes[1]
    /// is the first generated colour.
    /// </summary>
    private void CreateClusterBrushes(int clusterCount)
    {
        var brushes = new SolidColorBrush[clusterCount];
        Color[] colors = ColorGenerator.GetDistinctColors(clusterCount);
        var pens = new Pen[clusterCount];

        for (int i = 0; i < brushes.Length; i++)
        {
            var brush = new SolidColorBrush(colors[i]);
            brush.Freeze();
            brushes[i] = brush;

            // Pen outlines use the cluster colour brightened by 1.3 so hover and reveal rings
            // stand out against points of the same cluster.
            var penBrush = new SolidColorBrush(ColorGenerator.BrightenColor(colors[i], 1.3));
            pens[i] = new Pen(penBrush, 1);
        }

        // Index 0 is reserved for outliers
        var brushList = brushes.ToList();
        // Insert at 0 shifts every generated colour up by one, so the arrays are indexed directly
        // by ClusterIndex.
        brushList.Insert(0, kOutlierPointBrush);
        var penList = pens.ToList();
        penList.Insert(0, new Pen(kOutlierPointBrush, 1));

        ClusterBrushes = brushList.ToArray();
        ClusterPens = penList.ToArray();
    }

    public double ViewWidth
    {
        get { return (double) GetValue(ViewWidthProperty); }
        set { SetValue(ViewWidthProperty, value); }
    }

    public double ViewHeight
    {
        get { return (double)GetValue(ViewHeightProperty); }
        set { SetValue(ViewHeightProperty, value); }
    }

    public ObservableCollection<GeoPoint> GeoPoints
    {
        get { return (ObservableCollection<GeoPoint>) GetValue(GeoPointsProperty); }
        set { SetValue(GeoPointsProperty, value); }
    }
    
    /// <summary>
    /// Swaps the CollectionChanged subscription and, for a non-null collection, rebuilds all point
    /// visuals; that rebuild also clears boundaries, lines and the cluster snapshot and resets
    /// zoom.
    /// </summary>
    private static void OnGeoPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var view = d as TimeAndPlaceView;
        if (view == null)
            return;

        if (e.OldValue is ObservableCollection<GeoPoint> oldCollection)
        {
            oldCollection.CollectionChanged -= view.OnGeoPointsCollectionChanged;
        }

        if (e.NewValue is ObservableCollection<GeoPoint> newCollection)
        {
            newCollection.CollectionChanged += view.OnGeoPointsCollectionChanged;
            // Clusters and lines must be supplied again afterwards, because CreateVisualPoints
            // empties their collections.
            view.CreateVisualPoints(newCollection);
        }
        view.InvalidateVisual();
    }
    
    private void OnGeoPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Update the visual representation
        this.InvalidateVisual();
    }

    public ObservableCollection<DetectedLine> SelectedClusterLines
    {
        get { return (ObservableCollection<DetectedLine>) GetValue(SelectedClusterLinesProperty); }
        set { SetValue(SelectedClusterLinesProperty, value); }
    }

    /// <summary>
    /// Same pattern as for points: resubscribe, then rebuild line visuals from the new collection's
    /// current content.
    /// </summary>
    private static void OnSelectedClusterLinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var view = d as TimeAndPlaceView;
        if (view == null)
            return;

        if (e.OldValue is ObservableCollection<DetectedLine> oldCollection)
        {
            oldCollection.CollectionChanged -= view.OnSelectedClusterLinesCollectionChanged;
        }

        if (e.NewValue is ObservableCollection<DetectedLine> newCollection)
        {
            newCollection.CollectionChanged += view.OnSelectedClusterLinesCollectionChanged;
            // Lines draw from the points' XScaled/YScaled, so they land in the right place only
            // when the points have already been projected.
            view.CreateVisualClusterLines(newCollection);
        }
        view.InvalidateVisual();
    }
    
    private void OnSelectedClusterLinesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Update the visual representation
        this.InvalidateVisual();
    }
    
    public bool IsTileMode
    {
        get { return (bool) GetValue(IsTileModeProperty); }
        set { SetValue(IsTileModeProperty, value); }
    }

    private static void OnIsTileModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        TimeAndPlaceView view = (TimeAndPlaceView)d;
        bool showTiles = (bool) e.NewValue;

        view.OnIsTileModeChanged(showTiles);
    }

    /// <summary>
    /// Closes any open tooltip and leaves boundary zoom before rebuilding, so hidden visuals are
    /// back in the live collections when the layout is recreated for the new mode.
    /// </summary>
    private void OnIsTileModeChanged(bool isActive)
    {
        _showTiled = isActive;

        if (_tooltip.IsOpen)
        {
            _tooltip.IsOpen = false;
            ClearHoveredGeoPointHighlight();
        }
        
        // FilterVisuals(false) restores hidden points, boundaries and lines; without it they would
        // stay out of the visual tree after the rebuild.
        if (_isZoomedToBoundary)
        {
            _isZoomedToBoundary = false;
            FilterVisuals(false);
        }
        
        // The rebuild reads _showTiled, set just above, to choose between grid tiles and the
        // shared projection.
        CreateVisualClusterBoundaries(_clusters);
        
        InvalidateVisual();
    }

    public bool IsHeatMode
    {
        get { return (bool) GetValue(IsHeatModeProperty); }
        set { SetValue(IsHeatModeProperty, value); }
    }
    
    private static void OnIsHeatModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        TimeAndPlaceView view = (TimeAndPlaceView)d;
        bool showHeat = (bool) e.NewValue;

        view.OnIsHeatModeChanged(showHeat);
    }

    /// <summary>
    /// Turning heat on recomputes the colour scale from the smallest and largest capture count over
    /// all live point visuals; turning it off keeps the old brushes. In both cases placed points
    /// are redrawn with the brush the mode selects.
    /// </summary>
    private void OnIsHeatModeChanged(bool isActive)
    {
        _showHeat = isActive;

        if (_showHeat)
        {
            int min = int.MaxValue;
            int max = int.MinValue;
            
            // Get the min and max Count values from all GeoPoints
            foreach (GeoPointVisual visual in _visualPoints)
            {
                if (visual.GeoPoint.DataPoint != null) // it can be null! 
                {
                    int count = visual.GeoPoint.DataPoint.GeoPointSet.Count;
                    if (count < min)
                    {
                        min = count;
                    }
                    if (count > max)
                    {
                        max = count;
                    }
                }
            }

            // No point had a DataPoint, so a 1..1 range is used instead of the untouched extremes.
            // Example: counts 1, 3 and 7 give min 1 and max 7.
            if (min == int.MaxValue && max == int.MinValue) // no valid visual was found earlier
            {
                min = 1;
                max = 1;
            }
            // The four colours are passed in order from lowest to highest count to the generator,
            // which builds HeatmapBrushes for the min..max range.
            HeatmapBrushes = HeatMapColorGenerator.GenerateBrushes(min, max, new []{ Colors.Blue, Colors.Green, Colors.Yellow, Colors.Red });
        }

        // The revealed visual is looked up before redrawing so its ring is drawn again instead of
        // being wiped by the plain redraw.
        var revealedVisual = _revealPointId >= 0 ? FindPointVisual(_revealPointId, _pointRevealedBy) : null;
        // Tiled points are always drawn in cluster colours, so only placed points are redrawn,
        // hidden ones included.
        foreach (var visual in _visualPoints.OfType<GeoPointVisual>().Concat(_visualPointsHidden.OfType<GeoPointVisual>())
                     .Where(v => v != _pointHighlightVisual && v.Transform is TranslateTransform).ToList())
        {
            DrawSingleGeoPointVisual(visual, visual == revealedVisual);
        }
        
        InvalidateVisual();
    }

    public bool ShowCompassClock
    {
        get { return (bool) GetValue(ShowCompassClockProperty); }
        set { SetValue(ShowCompassClockProperty, value); }
    }

    private static void OnShowCompassClockChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        TimeAndPlaceView view = (TimeAndPlaceView)d;
        bool show = (bool)e.NewValue;

        view.OnShowCompassClockChanged(show);
    }

    private void OnShowCompassClockChanged(bool show)
    {
        InvalidateVisual();
    }
    
    public PointRevealMode PointReveal
    {
        get { return (PointRevealMode)GetValue(PointRevealModeProperty); }
        // The wrapper updates _pointRevealedBy directly; bindings bypass it and reach the field
        // through OnPointRevealModeChanged.
        set { SetValue(PointRevealModeProperty, value); _pointRevealedBy = value; }
    }

    /// <summary>
    /// Only records the new mode; the currently revealed point is not redrawn until the next
    /// RevealPointId change.
    /// </summary>
    private static void OnPointRevealModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        TimeAndPlaceView view = (TimeAndPlaceView)d;
        view.OnRevealPointModeChanged();
    }

    public int RevealPointId
    {
        get { return (int)GetValue(RevealPointIdProperty); }
        set { SetValue(RevealPointIdProperty, value); }
    }

    private static void OnRevealPointIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        TimeAndPlaceView view = (TimeAndPlaceView)d;
        int id = (int)e.NewValue;

        view.OnRevealPointIdChanged(id);
    }

    private void OnRevealPointIdChanged(int id)
    {
        // An id of -1 erases the current ring; any other id moves the ring to the first point with
        // a matching capture.
        RevealPointVisual(id);
    }

    private void OnRevealPointModeChanged()
    {
        _pointRevealedBy = PointReveal; 
    }

    /// <summary>
    /// Plain field wrappers with no change notification; the view sets these arrays itself when
    /// clusters or heat mode change.
    /// </summary>
    public SolidColorBrush[] ClusterBrushes
    {
        get { return _clusterBrushes; }
        set { _clusterBrushes = value; }
    }
    
    public Pen[] ClusterPens
    {
        get { return _clusterPens; }
        set { _clusterPens = value; }
    }
    
    public SolidColorBrush[] HeatmapBrushes
    {
        get { return _heatmapBrushes; }
        set { _heatmapBrushes = value; }
    }
    
    public Pen[] HeatmapPens
    {
        get { return _heatmapPens; }
        set { _heatmapPens = value; }
    }

    /// <summary>
    /// Returns the first point visual whose GeoPointSet holds a capture with this Index or EventId,
    /// depending on the mode. Returns null when none matches. Visuals without a DataPoint are
    /// skipped.
    /// </summary>
    private GeoPointVisual FindPointVisual(int id, PointRevealMode revealMode)
    {
        // Linear scan in child order over every capture of every live point, so the first visual
        // whose set contains the id wins; hidden visuals are not searched.
        foreach (var visualChild in _visualPoints)
        {
            if (visualChild != null)
            {
                if (visualChild is GeoPointVisual geoPointVisual && geoPointVisual.GeoPoint.DataPoint != null)
                {
                    switch (revealMode)
                    {
                        case PointRevealMode.ByIndex:
                            foreach (var gp in geoPointVisual.GeoPoint.DataPoint.GeoPointSet)
                            {
                                if (gp.Index == id)
                                {
                                    return geoPointVisual;
                                }
                            }
                            break;
                        case PointRevealMode.ByEventId:
                            foreach (var gp in geoPointVisual.GeoPoint.DataPoint.GeoPointSet)
                            {
                                if (gp.EventId == id)
                                {
                                    return geoPointVisual;
                                }
                            }
                            break;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Reprojects placed points and collapses each capture set to one visual. Only the visual whose
    /// Index equals its set's first capture is redrawn, and its screen position is copied to every
    /// capture in the set; other members of a set are collected and removed. Visuals without a
    /// DataPoint are left untouched.
    /// </summary>
    public void UpdateVisualPoints()
    {
        var geoPointVisuals = new List<GeoPointVisual>();

        double xa = 0;
        double ya = 0;
        foreach (var visualChild in _visualPoints)
        {
            if (visualChild == null)
            {
                Logger.LogInformation($"Lost child! -> visualChild");
            }
            else
            {
                if (visualChild is GeoPointVisual pointVisual)
                {
                    GeoPoint geoPoint = pointVisual.GeoPoint;
                    if (geoPoint == null)
                    {
                        Logger.LogInformation($"NULL GeoPointVisual.GeoPoint discovered!");
                    }
                    else
                    {
                        if (geoPoint.DataPoint != null)
                        {
                            // xa/ya remember the coordinates of the last representative drawn; a
                            // removed member whose X/Y differ from them is logged, which presumes
                            // set members follow their first capture in _visualPoints order.
                            if (geoPoint.Index == geoPoint.DataPoint.GeoPointSet[0].Index)
                            {
                                xa = geoPoint.X;
                                ya = geoPoint.Y;

                                // Same projection as elsewhere. Example: RenderSize 1000x500, X
                                // 0.2, Y 0.4, scale 1, translate 0 give (200, 200).
                                var scaledX = this.RenderSize.Width * geoPoint.X * _scale + _translate.X;
                                var scaledY = this.RenderSize.Height * geoPoint.Y * _scale + _translate.Y;

                                // Set the same scaled coordinates to the whole pointGroup.
                                foreach (var gp in pointVisual.GeoPoint.DataPoint.GeoPointSet)
                                {
                                    // Every capture of the set gets the same screen position, so
                                    // lines and tooltips that start from any capture land on the
                                    // one drawn dot.
                                    gp.XScaled = scaledX;
                                    gp.YScaled = scaledY;
                                }

                                Brush pointBrush = GetPointBrush(geoPoint, _showHeat);

                                using (DrawingContext dc = pointVisual.RenderOpen())
                                {
                                    if (dc != null && pointVisual != null && geoPoint != null)
                                    {
                                        dc.DrawEllipse(
                                            pointBrush,
                                            null, // no outline
                                            new Point(0, 0),
                                            kPointRadius,
                                            kPointRadius);

                                        // The dot is drawn at the local origin and moved with a
                                        // TranslateTransform; later pan and zoom only change that
                                        // transform's X/Y.
                                        pointVisual.Transform = new TranslateTransform(geoPoint.XScaled,
                                                                                       geoPoint.YScaled);
                                    }
                                }
                            }
                            else
                            {
                                // A non-representative member is removed whether its coordinates
                                // match or not; the comparison only decides whether to log.
                                if (geoPoint.X != xa || geoPoint.Y != ya)
                                {
                                    var gp = geoPoint.DataPoint.GeoPointSet.FirstOrDefault(p => p.Index == geoPoint.Index);
                                    if (gp != null)
                                    {
                                        Logger.LogInformation($"geoPoint {gp.Index} is member of GeoPointSet but has unexpected coords!");
                                    }
                                    else
                                    {
                                        Logger.LogInformation($"geoPoint {geoPoint.Index} is NOT member of GeoPointSet and has unexpected coords!");
                                    }
                                }

                                // Collected instead of removed here because _visualPoints is being
                                // enumerated.
                                geoPointVisuals.Add(pointVisual);
                            }
                        }
                    }
                }
                else
                {
                    Logger.LogInformation($"NULL GeoPointVisual discovered!");
                }
            }
        }

        // Removal happens after the loop, once enumeration is done.
        if (geoPointVisuals.Any())
        {
            RemovePointVisuals(geoPointVisuals);
            Logger.LogInformation($"RemovePointVisuals called!");
        }

        // Add outlier points
        foreach (var pv in _outlierPointVisuals)
        {
            // Outliers parked by the tiled builder are appended after the clustered points and the
            // parking list is emptied.
            _visualPoints.Add(pv);
        }

        _outlierPointVisuals.Clear();
    }

    /// <summary>
    /// Chooses a point colour. In heat mode the capture count of the point's set picks a heatmap
    /// slot; in cluster mode the ClusterIndex indexes ClusterBrushes directly.
    /// </summary>
    private SolidColorBrush GetPointBrush(GeoPoint geoPoint, bool showHeatColorNotClusterColor)
    {
        SolidColorBrush pointBrush;

        if (showHeatColorNotClusterColor)
        {
            if (geoPoint.DataPoint == null)
            {
                // A point without a DataPoint has no capture count to colour by, so it gets the
                // generator's default brush.
                return HeatMapColorGenerator.DefaultBrush;
            }

            // HeatmapBrushes is null until heat mode has been switched on once; then points fall
            // back to light grey.
            pointBrush = HeatmapBrushes != null
                       ? HeatmapBrushes[HeatMapColorGenerator.GetBrushIndex(geoPoint.DataPoint.GeoPointSet.Count)]
                       : kOutlierPointBrush;
        }
        else
        {
            // Negative ClusterIndex marks an outlier, and a missing brush array has nothing to
            // index, so both fall back to the outlier grey.
            pointBrush = ClusterBrushes != null && geoPoint.ClusterIndex >= 0
                       ? ClusterBrushes[geoPoint.ClusterIndex]
                       : kOutlierPointBrush;
        }

        return pointBrush;
    }
    
    /// <summary>
    /// Moves the reveal ring. The stored id is updated only when the new id matches a point, so an
    /// unknown id leaves the previous ring and id in place.
    /// </summary>
    private void RevealPointVisual(int geoPointId)
    {
        // Reset request: redraw the old point without its ring, looked up with the mode in use
        // when it was revealed.
        if (geoPointId == -1)
        {
            if (_revealPointId >= 0)
            {
                GeoPointVisual revealedGeoPointVisual = FindPointVisual(_revealPointId, _pointRevealedBy);
                if (revealedGeoPointVisual != null)
                {
                    DrawSingleGeoPointVisual(revealedGeoPointVisual, false);
                }
            }

            _revealPointId = -1;
            return;
        }

        // The new point is looked up with the current PointReveal value, the old one with
        // _pointRevealedBy.
        var geoPointVisual = FindPointVisual(geoPointId, PointReveal);
        if (geoPointVisual != null)
        {
            // The old ring is erased only when the id differs; revealing the same id again just
            // redraws the same point.
            if (_revealPointId >= 0 && _revealPointId != geoPointId)
            {
                GeoPointVisual previouslyRevealedGeoPointVisual = FindPointVisual(_revealPointId, _pointRevealedBy);
                if (previouslyRevealedGeoPointVisual != null)
                {
                    DrawSingleGeoPointVisual(previouslyRevealedGeoPointVisual, false);
                }
            }
        
            _revealPointId = geoPointId;
            DrawSingleGeoPointVisual(geoPointVisual, true);
        }
    }

    /// <summary>
    /// Redraws one placed point at its local origin and re-applies its TranslateTransform from
    /// XScaled/YScaled, so it suits only points positioned by transform, not tiled ones drawn at
    /// absolute coordinates.
    /// </summary>
    private void DrawSingleGeoPointVisual(GeoPointVisual geoPointVisual, bool isRevealed)
    {
        if (geoPointVisual == null)
        {
            return;
        }

        GeoPoint geoPoint = geoPointVisual.GeoPoint;
        Brush pointBrush = GetPointBrush(geoPoint, _showHeat);

        using (DrawingContext dc = geoPointVisual.RenderOpen())
        {
            dc.DrawEllipse(
                pointBrush,
                null, // no outline
                new Point(0, 0),
                kPointRadius,
                kPointRadius);

            if (isRevealed)
            {
                // The ring uses the cluster's brightened pen; its radius is 12 * 1.1 = 13.2 px,
                // just outside a line terminal's outer disc.
                var pen = geoPoint.ClusterIndex >= 0 ? _clusterPens[geoPoint.ClusterIndex] : kOutlierPointPen;
                
                dc.DrawEllipse(
                    null, // no fill
                    pen,
                    new Point(0, 0),
                    kLineTerminalRadiusOuter * 1.1,
                    kLineTerminalRadiusOuter * 1.1);
            }

            // XScaled/YScaled must be current, since they are the only position source here.
            geoPointVisual.Transform = new TranslateTransform(geoPoint.XScaled, geoPoint.YScaled);
        }
    }

    /// <summary>
    /// Rebuilds all point visuals from a new GeoPoints collection and resets view state: zoom and
    /// pan go back to identity and every live and hidden collection, plus the cluster snapshot, is
    /// emptied.
    /// </summary>
    private void CreateVisualPoints(ICollection geoPoints)
    {
        // Zoom resets first, so the projections below use scale 1 and no translation.
        _scale = 1.0;
        _translate = new Point(0, 0);
        _isZoomedToBoundary = false;
        
        _visualPoints.Clear();
        _visualBoundaries.Clear();
        _visualLines.Clear();
        _visualPointsHidden.Clear();
        _visualBoundariesHidden.Clear();
        _visualLinesHidden.Clear();

        // Clusters belong to the previous point set, so their snapshot is dropped along with their
        // boundaries and lines.
        _clusters.Clear();
        VisualCollection newVisualPoints = new VisualCollection(this);
        
        foreach (var point in geoPoints)
        {
            if (point is GeoPoint geoPoint)
            {
                GeoPointVisual geoPointVisual = new GeoPointVisual(geoPoint);

                Brush pointBrush = GetPointBrush(geoPoint, _showHeat);

                // Screen coordinates are stored on the model point because lines, highlights and
                // hit-based code read them from there.
                geoPointVisual.GeoPoint.XScaled = this.RenderSize.Width  * geoPoint.X * _scale + _translate.X;
                geoPointVisual.GeoPoint.YScaled = this.RenderSize.Height * geoPoint.Y * _scale + _translate.Y;
                
                using (DrawingContext dc = geoPointVisual.RenderOpen())
                {
                    dc.DrawEllipse(
                        pointBrush,
                        null, // no outline
                        new Point(0, 0), // center
                        kPointRadius,
                        kPointRadius);

                    // Dot drawn at the origin and positioned by a TranslateTransform, matching
                    // UpdateVisualCollectionTransforms, which only updates visuals that carry one.
                    geoPointVisual.Transform = new TranslateTransform(this.RenderSize.Width  * geoPoint.X * _scale + _translate.X, 
                                                                      this.RenderSize.Height * geoPoint.Y * _scale + _translate.Y);
                }

                newVisualPoints.Add(geoPointVisual);
            }
        }

        // Swap new collection for old one.
        _visualPoints = newVisualPoints;

        // Items that are not GeoPoint are skipped, so the new collection can hold fewer visuals
        // than the bound collection has items.
        this.InvalidateVisual();
    }
    
    /// <summary>
    /// Rebuilds clustered point visuals for tile mode: outliers are parked for UpdateVisualPoints,
    /// then each cluster's data points are fitted into its tile. The new visuals draw at absolute
    /// coordinates with no transform, so pan and zoom transform updates and heat redraws leave them
    /// alone.
    /// </summary>
    private void CreateClusterVisualPointsTiled()
    {
        // ToList before Clear because the query reads _visualPoints lazily.
        var outliers = _visualPoints.OfType<GeoPointVisual>().Where(v => v.GeoPoint.ClusterIndex < 0).ToList();
        _visualPoints.Clear();
        foreach (GeoPointVisual visual in outliers)
        {
            _outlierPointVisuals.Add(visual);
        }

        VisualCollection newVisualPoints = new VisualCollection(this);

        int tileIndex = 0;
        foreach (var cluster in _clusters)
        {
            // Tiles are taken by list position, so _tiles must hold at least one rectangle per
            // cluster in _clusters.
            Rect tile = _tiles[tileIndex];
            
            var boundaryBox = cluster.SiteBoundary.Box;
            double originalGeoWidth = boundaryBox.Width;
            double originalGeoHeight = boundaryBox.Height;
            
            // Fits the cluster's SiteBoundary box into 85% of the tile. Example: a 200x200 tile
            // and a 0.1x0.05 box give scaleX 1700 and scaleY 3400, so fitScale is 1700 and the box
            // spans 170x85 px.
            double scaleX = (tile.Width * kAreaFillFactor) / originalGeoWidth;
            double scaleY = (tile.Height * kAreaFillFactor) / originalGeoHeight;
            double fitScale = Math.Min(scaleX, scaleY);
            
            // Centres the fitted box in the tile and shifts it so the box's left/top edge lands
            // there; continuing the example, translateX = tile.X + (200 - 170) / 2 - Left * 1700.
            double translateX = tile.X + (tile.Width  - (originalGeoWidth * fitScale)) / 2 - boundaryBox.Left * fitScale;
            double translateY = tile.Y + (tile.Height - (originalGeoHeight * fitScale)) / 2 - boundaryBox.Top * fitScale;
            
            foreach (var dataPoint in cluster.DataPoints)
            {
                var g = dataPoint.GeoPoint;

                if (g != null)
                {
                    double drawX = translateX + (g.X * fitScale);
                    double drawY = translateY + (g.Y * fitScale);
                    
                    g.XScaled = drawX;
                    g.YScaled = drawY;
                    
                    Brush pointBrush;
                    // A ClusterIndex beyond the brush array gets Aqua; inside it, negative indexes
                    // still fall back to outlier grey.
                    if (ClusterBrushes != null && g.ClusterIndex < ClusterBrushes.Length)
                    {
                        pointBrush = ClusterBrushes != null && g.ClusterIndex >= 0
                                   ? ClusterBrushes[g.ClusterIndex]
                                   : kOutlierPointBrush;
                    }
                    else
                    {
                        pointBrush = Brushes.Aqua;
                    }
                    
                    GeoPointVisual visual = new GeoPointVisual(g);
                    using (DrawingContext dc = visual.RenderOpen())
                    {
                        // Drawn at its final position in the drawing itself rather than at the
                        // origin with a transform.
                        dc.DrawEllipse(
                            pointBrush,
                            null, // no outline
                            new Point(drawX, drawY), // center
                            kPointRadius,
                            kPointRadius);
                    }

                    newVisualPoints.Add(visual);
                    
                }
            }
            tileIndex++;
        }

        // Swap new collection for old one.
        _visualPoints = newVisualPoints;
    }
    
    /// <summary>
    /// Empties each line's drawing and removes it from the live collection; lines are collected
    /// first because the collection cannot change while it is enumerated.
    /// </summary>
    private void RemoveExistingVisualClusterLines()
    {
        List<LineVisual> lvs = new List<LineVisual>();
        
        foreach (var visual in _visualLines)
        {
            if (visual is LineVisual lv)
            {
                // Erase the previously drawn line
                lv.RenderOpen().Close();
                lvs.Add(lv);
            }
        }
        // Hidden lines are not touched here, only the live collection.
        foreach (var lineVisual in lvs)
        {
            _visualLines.Remove(lineVisual);
        }
    }

    /// <summary>
    /// Replaces the line visuals with one per DetectedLine in the new collection; an empty
    /// collection leaves no lines at all.
    /// </summary>
    private void CreateVisualClusterLines(ICollection lines)
    {
        RemoveExistingVisualClusterLines();

        // Early return after removal, so an empty collection clears the old lines without creating
        // new ones.
        if (lines.Count == 0)
        {
            return;
        }
        _visualLines = new VisualCollection(this);
        VisualCollection newVisualLines = new VisualCollection(this);
        
        foreach (var line in lines)
        {
            if (line is DetectedLine detectedLine)
            {
                LineVisual lineVisual = new LineVisual(detectedLine);
                // Rendered right away from the points' current XScaled/YScaled.
                lineVisual.Render(kLineBrush);
                newVisualLines.Add(lineVisual);
            }
        }
        // Swap new collection for old one.
        _visualLines = newVisualLines;
    }

    /// <summary>
    /// This function renders all GeoPointVisuals of the cluster of 
    /// selectedBoundary into a grid cell (rect) 
    /// by transforming their GeoPoint.X / Y values.
    /// </summary>
    /// <param name="selectedBoundary"></param>
    /// <param name="rect"></param>
    /// <param name="brush">The brush used to render the points.</param>
    private void RenderDataPointsInRect(ClusterBoundaryVisual selectedBoundary, Rect rect, Brush brush)
    {
        // 1. Determine the geographic bounding box of dataPoints.
        ObveTiaCluster cluster = selectedBoundary.Cluster;
        // Unlike CreateClusterVisualPointsTiled, the fit here uses the extent of the cluster's own
        // data points rather than SiteBoundary.Box, so points and boundary can be scaled
        // differently after a resize.
        var dataPoints = cluster.DataPoints;
        double minX = dataPoints.Min(dp => dp.GeoPoint.X);
        double maxX = dataPoints.Max(dp => dp.GeoPoint.X);
        double minY = dataPoints.Min(dp => dp.GeoPoint.Y);
        double maxY = dataPoints.Max(dp => dp.GeoPoint.Y);

        // Protect against zero-width or zero-height, just in case
        if (maxX == minX) { maxX += 0.01; }
        // Padding one side by 0.01 keeps the fit finite when every point shares an X or Y; width
        // then is 0.01, not zero.
        if (maxY == minY) { maxY += 0.01; }

        double originalGeoWidth = (maxX - minX);
        double originalGeoHeight = (maxY - minY);
        double scaleX = (rect.Width  * kAreaFillFactor) / originalGeoWidth;
        double scaleY = (rect.Height * kAreaFillFactor) / originalGeoHeight;
        // The smaller axis scale keeps the whole cluster inside 85% of the rect without
        // distortion.
        double fitScale = Math.Min(scaleX, scaleY);
        
        // Centres the scaled extent in the rect, then subtracts minX * fitScale so the westmost
        // point sits on the centred left edge.
        double translateX = rect.X + (rect.Width  - (originalGeoWidth * fitScale)) / 2 - minX * fitScale;
        double translateY = rect.Y + (rect.Height - (originalGeoHeight * fitScale)) / 2 - minY * fitScale;
                
        // 2. Re-draw the GeoPointVisuals that belong to 'cluster' into 'rect'
        foreach (var visual in _visualPoints.OfType<GeoPointVisual>().Where(v => v.GeoPoint.ClusterIndex == cluster.ClusterIndex).ToList())
        {
            // Only live visuals of this cluster are redrawn; hidden ones keep their old drawing.
            double drawX = translateX + (visual.GeoPoint.X * fitScale);
            double drawY = translateY + (visual.GeoPoint.Y * fitScale);
            
            visual.GeoPoint.XScaled = drawX;
            visual.GeoPoint.YScaled = drawY;
            using (DrawingContext dc = visual.RenderOpen())
            {
                // Drawn at absolute coordinates, so any TranslateTransform a visual still carries
                // would shift it further; the XScaled/YScaled written above are the untransformed
                // positions.
                dc.DrawEllipse(brush, null, new Point(drawX, drawY), kPointRadius, kPointRadius);
            }
        }
    }

    /// <summary>
    /// Removes the given visuals from the live point collection only.
    /// </summary>
    private void RemovePointVisuals(List<GeoPointVisual> visuals)
    {
        foreach (var v in visuals)
        {
            _visualPoints.Remove(v);
        }
    }

    /// <summary>
    /// Hidden collections are left out of the count, which keeps their visuals out of rendering and
    /// hit tests.
    /// </summary>
    protected override int VisualChildrenCount => _visualPoints.Count + _visualBoundaries.Count + _visualLines.Count;

    protected override Visual GetVisualChild(int index)
    {
        if (index < _visualBoundaries.Count)
        {
            return _visualBoundaries[index];
        }

        // Points come last and so are drawn over lines and boundaries.
        int modulatedIndex = index - _visualBoundaries.Count;
        if (modulatedIndex < _visualLines.Count)
        {
            return _visualLines[modulatedIndex];
        }

        modulatedIndex = modulatedIndex - _visualLines.Count;
        if (modulatedIndex < _visualPoints.Count)
        {
            return _visualPoints[modulatedIndex];
        }

        throw new ArgumentOutOfRangeException($"GetVisualChild: index {index} overshot the range!");
    }

    /// <summary>
    /// Paints the element's own content, which WPF places beneath all visual children: background,
    /// tile frames and the optional compass.
    /// </summary>
    protected override void OnRender(DrawingContext dc)
    {
        var rect = new Rect(0, 0, ActualWidth, ActualHeight);
        dc.PushClip(new RectangleGeometry(rect));
        // The background brush is null until Loaded, so nothing is filled before then.
        dc.DrawRectangle(_backBrush, null, new Rect(RenderSize));

        if (_showTiled)
        {
            // Tile frames are skipped while zoomed to one boundary, because that view uses the
            // whole element as its only area.
            if (_tiles.Any() && _clusters.Any() && !_isZoomedToBoundary)
            {
                var cp = new Pen(_tileBrush, 1);
                foreach (var r in _tiles)
                {
                    dc.DrawRectangle(null, cp, r);
                }
            }
        }

        // Draw the clock face angles
        if (ShowCompassClock)
        {
            // Without points the compass hand sits at 0 degrees fully opaque; otherwise it follows
            // the angle of the hovered line's placeholder or highlighted line at half opacity.
            if (_visualPoints.Count == 0)
            {
                DrawClockFaceAngles(dc, ActualWidth, ActualHeight,  0, false);
            }
            else
            {
                if (_lineHighlightVisual != null)
                {
                    DrawClockFaceAngles(dc, ActualWidth, ActualHeight, _lineHighlightVisual.Line.StartToEndAngle, true);
                }
            }
        }
        
        dc.Pop();
    }

    /// <summary>
    /// Draws twelve labelled spokes every 30 degrees on an ellipse inset 50 px from each edge, then
    /// a yellow hand at handAngle.
    /// </summary>
    private void DrawClockFaceAngles(DrawingContext dc, double width, double height, double handAngle, bool semiTransparent = false)
    {
        Point CreatePointOnCircle(Point origin, double radiusX, double radiusY, double angleDegrees)
        {
            // Adding 270 makes 0 degrees point up and larger angles turn clockwise on screen,
            // because Y grows downward. Example: 0 gives 270 deg, so (cos, sin) = (0, -1),
            // straight up; 90 gives 360 deg, so (1, 0), to the right.
            double adjustedRadians = (angleDegrees + 270) / 180.0 * Math.PI;

            return new Point(
                x: origin.X + (Math.Cos(adjustedRadians) * radiusX),
                y: origin.Y + (Math.Sin(adjustedRadians) * radiusY));
        }
        
        // Subtracting 100 from each dimension leaves room for labels at the spoke ends.
        double viewWidth  = width  - 100;
        double viewHeight = height - 100;

        Pen pen = new Pen(new SolidColorBrush(Colors.Aqua), 1.0);
        pen.Brush.Opacity = semiTransparent ? 0.5 : 1.0;

        Point center  = new Point(width / 2, height / 2);
        double radiusX = viewWidth / 2.0;
        double radiusY = viewHeight / 2.0;

        // Each label shows the spoke number and its angle, such as "3 a: 90.00".
        for (int i = 0; i < 12; i++) 
        {
            double angle = i * 30;
            Point point = CreatePointOnCircle(center, radiusX, radiusY, angle);

            dc.DrawLine(pen, center, point);

            var text       = new FormattedText( $"{i} a: {angle:0.00}", CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), kFontSize, Brushes.White, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            dc.DrawText(text, point);
        }

        var handPoint  = CreatePointOnCircle(center, radiusX, radiusY, handAngle);

        Pen handPen = new Pen(new SolidColorBrush(Colors.Yellow), 1.0);
        handPen.Brush.Opacity = semiTransparent ? 0.5 : 1.0;
        
        dc.DrawLine(handPen, center, handPoint);
        
        var handText = new FormattedText($"\t   a: {handAngle:0.00}", CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), kFontSize, Brushes.Yellow, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        dc.DrawText(handText, handPoint);
    }

    /// <summary>
    /// Re-applies the current _scale and _translate to every live visual: boundaries re-render,
    /// transform-positioned points get new transform offsets and XScaled/YScaled, and lines
    /// re-render last so they follow the new point positions.
    /// </summary>
    private void UpdateVisualCollectionTransforms()
    {
        foreach (var visual in _visualBoundaries)
        {
            if (visual is ClusterBoundaryVisual boundaryVisual)
            {
                // _selectionBrush is only used by RenderBoundary when a boundary has no
                // ClusterBrush; boundaries with a tile render tiled instead.
                boundaryVisual.RenderBoundary(RenderSize, _scale, _translate, kAreaFillFactor, _selectionBrush);
            }
        }

        foreach (var visualChild in _visualPoints)
        {
            if (visualChild is GeoPointVisual pointVisual)
            {
                // Points without a TranslateTransform were drawn at absolute coordinates by the
                // tiled or fit paths and are skipped.
                if (pointVisual.Transform is TranslateTransform translate)
                {
                    var scaledX = this.RenderSize.Width  * pointVisual.GeoPoint.X * _scale + _translate.X;
                    var scaledY = this.RenderSize.Height * pointVisual.GeoPoint.Y * _scale + _translate.Y;

                    translate.X = scaledX;
                    translate.Y = scaledY;

                    pointVisual.GeoPoint.XScaled = scaledX;
                    pointVisual.GeoPoint.YScaled = scaledY;
                }
            }
        }

        // Lines must come after the points, because they draw from the XScaled/YScaled written
        // above.
        foreach (var visual in _visualLines)
        {
            if (visual is LineVisual lineVisual)
            {
                lineVisual.Render(kLineBrush);
            }
        }
    }
    
    /// <summary>
    /// Returns the projection to identity and re-applies it to all live visuals.
    /// </summary>
    private void ResetZoom()
    {
        _scale = 1.0;
        _translate = new Point(0, 0);

        UpdateVisualCollectionTransforms();
    }

    /// <summary>
    /// The element captures the mouse while focused, so it keeps receiving mouse input even outside
    /// its bounds; losing focus releases it.
    /// </summary>
    protected override void OnGotFocus(RoutedEventArgs e)
    {
        base.OnGotFocus(e);
        Mouse.Capture(this);
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
        base.OnLostFocus(e);
        Mouse.Capture(null);
    }

    /// <summary>
    /// Clipping to the arranged size keeps child visuals that are zoomed or panned outside the
    /// element from drawing over neighbours.
    /// </summary>
    protected override Size ArrangeOverride(Size finalSize)
    {
        Clip = new RectangleGeometry(new Rect(0.0, 0.0, finalSize.Width, finalSize.Height));
        return base.ArrangeOverride(finalSize);
    }

    /// <summary>
    /// Relayouts for the new size along one of three paths: zoomed to a boundary, it re-runs that
    /// zoom; in tile mode it rebuilds tiles and refits points and boundaries per tile; otherwise it
    /// reprojects transform-positioned points and boundaries. Lines are then re-rendered and the
    /// size is published through ViewWidth/ViewHeight.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        // ResetZoom first, so the boundary's BoxScaled is recomputed at scale 1 before
        // ZoomToBoundary fits it to the new size.
        if (_isZoomedToBoundary)
        {
            // In this case the content is already zoomed to boundary and just needs 
            // to be rescaled.
            ResetZoom();
            ZoomToBoundary(_selectedBoundaryVisual, sizeInfo.NewSize);
        }
        else
        {
            // Tiles depend on the size, so they are recomputed before each boundary is matched
            // with its rectangle.
            if (_showTiled)
            {
                // We have to (re)create the tiles, if their number is more than zero.
                CreateClusterTiles();

                foreach (var visual in _visualBoundaries)
                {
                    if (visual is ClusterBoundaryVisual boundaryVisual)
                    {
                        // Tile and brush are found by ClusterIndex, tile at index - 1 and brush at
                        // index because of the outlier slot.
                        Rect rect = _tiles[boundaryVisual.Cluster.ClusterIndex - 1];
                        Brush clusterBrush = ClusterBrushes[boundaryVisual.Cluster.ClusterIndex];
                        
                        // Rerender all the points within the specified tile (grid cell).
                        RenderDataPointsInRect(boundaryVisual, rect, clusterBrush);
                        
                        // Boundary drawn into the same tile; its fit uses SiteBoundary.Box while
                        // the points were fitted to their own extent.
                        boundaryVisual.RenderBoundaryTiled(rect, sizeInfo.NewSize, _scale, _translate, kAreaFillFactor);
                    }
                }
                
                this.InvalidateVisual();
            }
            else
            {
                foreach (var visual in _visualPoints)
                {
                    if (visual is GeoPointVisual pointVisual)
                    {
                        if (pointVisual.Transform is TranslateTransform translate)
                        {
                            // Only the changed axis is recomputed, using the new size from
                            // sizeInfo since RenderSize may not be updated yet.
                            if (sizeInfo.WidthChanged) translate.X = sizeInfo.NewSize.Width * pointVisual.GeoPoint.X * _scale + _translate.X;
                            if (sizeInfo.HeightChanged) translate.Y = sizeInfo.NewSize.Height * pointVisual.GeoPoint.Y * _scale + _translate.Y;

                            pointVisual.GeoPoint.XScaled = translate.X;
                            pointVisual.GeoPoint.YScaled = translate.Y;
                        }
                    }
                }

                foreach (var visual in _visualBoundaries)
                {
                    if (visual is ClusterBoundaryVisual boundaryVisual)
                    {
                        boundaryVisual.RenderBoundary(sizeInfo.NewSize, _scale, _translate, kAreaFillFactor);
                    }
                }
            }
        }

        // Runs after every branch, because all three may have moved the points that the lines
        // connect.
        foreach (var visual in _visualLines)
        {
            if (visual is LineVisual lineVisual)
            {
                lineVisual.Render(kLineBrush);
            }
        }
        
        base.OnRenderSizeChanged(sizeInfo);
        
        // Reads ActualWidth/ActualHeight after the base call to publish the current size.
        ViewWidth = ActualWidth;
        ViewHeight = ActualHeight;
    }

    /// <summary>
    /// Zooms about the mouse by 1.1 per wheel event, whatever the delta's size, keeping the scale
    /// at 1 or above; the tooltip is closed first even when tile mode then blocks the zoom.
    /// </summary>
    protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
    {
        // Direction only: a positive delta zooms in by 1.1 and a negative delta zooms out by
        // 1/1.1.
        var zoomFactor = e.Delta > 0 ? 1.1 : 1.0 / 1.1;

        if (_tooltip.IsOpen)
        {
            _tooltip.IsOpen = false;
            ClearHoveredGeoPointHighlight();
        }

        // Tile mode has no wheel zoom.
        if (_showTiled)
        {
            //zoom only works in single mode
            return;
        }
        
        // Leaving boundary zoom restores the hidden visuals, and the wheel step then applies to
        // the boundary zoom's scale and translation.
        if (_isZoomedToBoundary)
        {
            // In this case the content is currently zoomed to boundary and thus must 
            // be switched to normal size ("not zoomed") mode.
            FilterVisuals(false);
            _isZoomedToBoundary = false;
        }
        
        // Three cases follow: zoom out that stays above 1, zoom out to 1 or below (snap back to
        // identity), and zoom in.
        var newScale = _scale * zoomFactor;
        
        // Only zoom if the new scale remains between 1 and infinity
        if (newScale < _scale && newScale > 1)
        {
            var pos = _currMousePosition;
            var normalized = new Point(pos.X / this.RenderSize.Width, pos.Y / this.RenderSize.Height);

            // Keeps the content under the mouse fixed: t' = (t - m) * f + m. Example: t = 0, mouse
            // at 400, f = 1.1 give t' = -40, and content at 400 moves to 400 * 1.1 - 40 = 400.
            _translate.X = (_translate.X - normalized.X * this.RenderSize.Width) * zoomFactor + normalized.X * this.RenderSize.Width;
            _translate.Y = (_translate.Y - normalized.Y * this.RenderSize.Height) * zoomFactor + normalized.Y * this.RenderSize.Height;

            _scale = newScale;
        }
        else if (newScale <= 1)
        {
            // Example: scale 1.05 zoomed out gives 1.05 / 1.1 = 0.95, so scale snaps to 1 and
            // translation to zero, showing the whole extent.
            _scale = 1.0;
            _translate = new Point(0, 0);
        }
        else
        {
            var pos = _currMousePosition;
            var normalized = new Point(pos.X / this.RenderSize.Width, pos.Y / this.RenderSize.Height);

            _translate.X = (_translate.X - normalized.X * this.RenderSize.Width) * zoomFactor + normalized.X * this.RenderSize.Width;
            _translate.Y = (_translate.Y - normalized.Y * this.RenderSize.Height) * zoomFactor + normalized.Y * this.RenderSize.Height;

            _scale = newScale;
        }

        UpdateVisualCollectionTransforms();
        
        e.Handled = true;

        this.InvalidateVisual();
    }

    /// <summary>
    /// Right click leaves boundary zoom and resets pan and zoom; a single left click selects
    /// boundaries under the mouse; a double left click with a selected cluster zooms to that
    /// boundary and hides the other clusters.
    /// </summary>
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        _isLeftMouseButtonDown = false;
        
        if (_tooltip.IsOpen)
        {
            _tooltip.IsOpen = false;
            ClearHoveredGeoPointHighlight();
        }

        if (e.RightButton == MouseButtonState.Pressed)
        {
            // Order matters: flag cleared, hidden visuals restored, then ResetZoom re-applies
            // identity to the restored visuals as well.
            if (e.ClickCount == 1)
            {
                _isZoomedToBoundary = false;
                FilterVisuals(false);
                ResetZoom();

                // In tile mode the points and boundaries are refitted into freshly computed tiles,
                // since ResetZoom alone only moves transform-positioned points.
                if (_showTiled)
                {
                    CreateClusterTiles();
                    foreach (var visual in _visualBoundaries)
                    {
                        if (visual is ClusterBoundaryVisual boundaryVisual)
                        {
                            Rect rect = _tiles[boundaryVisual.Cluster.ClusterIndex - 1];
                            Brush clusterBrush = ClusterBrushes[boundaryVisual.Cluster.ClusterIndex];
                            
                            RenderDataPointsInRect(boundaryVisual, rect, clusterBrush);
                            
                            boundaryVisual.RenderBoundaryTiled(rect, this.RenderSize, _scale, _translate, kAreaFillFactor);
                        }
                    }

                    foreach (var visual in _visualLines)
                    {
                        if (visual is LineVisual lineVisual)
                        {
                            lineVisual.Render(kLineBrush);
                        }
                    }
                }

                this.InvalidateVisual();
                return;
            }
        }
        else if (e.LeftButton == MouseButtonState.Pressed)
        {
            Point mousePos = e.GetPosition(this);

            if (e.ClickCount == 1)
            {
                // Clicks are ignored while zoomed; a right click or wheel turn has to leave
                // boundary zoom first.
                if (_isZoomedToBoundary)
                {
                    return;
                }

                _isLeftMouseButtonDown = true;
                
                // The previous selection is kept and the current one cleared; DoBoundarySelection
                // sets it again if a boundary is hit.
                _prevSelectedCluster = _selectedCluster;
                _selectedCluster = null;
                
                bool ctrlKey = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
                bool shiftKey = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

                // Without Shift a click starts a new hit list; with Shift the new hits are added
                // to earlier ones.
                if (!shiftKey)
                {
                    _hitBoundaryVisuals.Clear();
                }

                foreach (var visual in _visualBoundaries)
                {
                    if (visual is ClusterBoundaryVisual boundaryVisual)
                    {
                        // The hit test uses BoxScaled, the screen rectangle written by the last
                        // boundary render.
                        if (boundaryVisual.Boundary.BoxScaled.Contains(mousePos))
                        {
                            _hitBoundaryVisuals.Add(boundaryVisual);
                        }
                    }
                }

                if (!_hitBoundaryVisuals.Any())
                {
                    return;
                }

                // Single selection takes the smallest hit box, so a click inside nested boundaries
                // picks the innermost one.
                if (!shiftKey) // Single selection
                {
                    // Order by area size, the smallest boundary first
                    var boundaryVisual = _hitBoundaryVisuals
                        .OrderBy((ClusterBoundaryVisual b) => b.Boundary.Area).FirstOrDefault();
                    if (boundaryVisual != null)
                    {
                        DoBoundarySelection(boundaryVisual, ctrlKey, shiftKey);
                    }
                    
                    // Every boundary is re-rendered; the chosen one is selected again (without
                    // Ctrl) and all others are deselected, so a Ctrl click toggles the hit
                    // boundary but still clears other selections.
                    foreach (var visual in _visualBoundaries)
                    {
                        if (visual is ClusterBoundaryVisual bv)
                        {
                            bv.RenderBoundary(RenderSize, _scale, _translate, kAreaFillFactor);

                            if (bv == boundaryVisual)
                            {
                                if (!ctrlKey)
                                {
                                    DoBoundarySelection(bv, ctrlKey, shiftKey);
                                }
                            }
                            else
                            {
                                // Deselecting writes IsSelected on the cluster model, which is
                                // shared with bound code.
                                bv.UpdateSelect(false, null, RenderSize, _scale, _translate);
                            }
                        }
                    }
                }
                else // Multi selection
                {
                    // The multi-selection lists are rebuilt from the whole accumulated hit list on
                    // every Shift click.
                    ClearMultiSelections();

                    foreach (var boundaryVisual in _hitBoundaryVisuals)
                    {
                        if (boundaryVisual is ClusterBoundaryVisual bv)
                        {
                            // Without Ctrl each hit is selected; with Ctrl each is toggled. A
                            // boundary hit twice appears twice in the hit list, but the Exists
                            // check in DoBoundarySelection keeps the lists free of duplicates.
                            DoBoundarySelection(bv, ctrlKey, shiftKey);
                        }
                    }

                    foreach (var visual in _visualBoundaries)
                    {
                        if (visual is ClusterBoundaryVisual boundaryVisual)
                        {
                            // Boundaries in the multi-selection are redrawn; every other boundary
                            // is deselected and redrawn plain.
                            if (_selectedBoundaryVisuals.Exists(v => v == boundaryVisual))
                            {
                                boundaryVisual.RenderBoundary(RenderSize, _scale, _translate, kAreaFillFactor);
                            }
                            else
                            {
                                boundaryVisual.UpdateSelect(false, null, RenderSize, _scale, _translate);
                            }
                            
                        }
                    }
                }
            }
            else if (e.ClickCount == 2)
            {
                // The first click of the double click has already run selection, so
                // _selectedCluster reflects the boundary under the mouse.
                if (_selectedCluster != null)
                {
                    // Show only the visuals of the selected boundary.
                    FilterVisuals(true);

                    ResetZoom();
                    // Hidden visuals first, then reset, then zoom: ResetZoom recomputes the
                    // boundary's BoxScaled at scale 1, which ZoomToBoundary then fits to the view.
                    ZoomToBoundary(_selectedBoundaryVisual, this.RenderSize);
                    
                    foreach (var v in _visualLines)
                    {
                        if (v is LineVisual lineVisual)
                        {
                            lineVisual.Render(kLineBrush);
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Records the mouse position on every move; significant moves arm the hit-test timer and,
    /// while panning, shift _translate by the distance since the last pan step.
    /// </summary>
    protected override void OnPreviewMouseMove(MouseEventArgs e)
    {
        // Stored on every event, since wheel zoom and hit testing read the latest position even
        // below the threshold.
        _currMousePosition = e.GetPosition(this);

        //  Only update if the mouse has moved significantly
        if (Math.Abs(_currMousePosition.X - _prevMousePosition.X) > kMouseMoveThreshold || Math.Abs(_currMousePosition.Y - _prevMousePosition.Y) > kMouseMoveThreshold)
        {
            // Example: a drag from (100,100) to (110,104) passes the threshold on X and shifts
            // _translate by (10, 4) relative to the last pan position.
            _mouseMoved = true;
            _prevMousePosition = _currMousePosition;

            if (_isPanning)
            {
                if (this.Cursor != Cursors.SizeAll)
                {
                    this.Cursor = Cursors.SizeAll;
                }
                
                // The offset is measured from the last applied pan point, not from the start of
                // the drag, so moves add up step by step.
                var offsetX = _currMousePosition.X - _startPanPosition.X;
                var offsetY = _currMousePosition.Y - _startPanPosition.Y;
                
                _translate.X += offsetX;
                _translate.Y += offsetY;
                
                // Moving the anchor prevents the same distance being applied again on the next
                // move.
                _startPanPosition = _currMousePosition;

                UpdateVisualCollectionTransforms();
            }
        }
    }
    
    protected override void OnMouseLeave(MouseEventArgs e)
    {
        // Closes the tooltip and removes the point hover ring when the mouse leaves; line
        // highlight is left alone.
        _tooltip.IsOpen = false;
        ClearHoveredGeoPointHighlight();
        
        base.OnMouseLeave(e);
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        // Panning starts on any left press outside tile mode, including clicks that also select a
        // boundary.
        _isLeftMouseButtonDown = true;

        if (_showTiled)
        {
            // Panning is deactivated in tiled mode.
            return;
        }
        
        _isPanning = true;
        _startPanPosition = e.GetPosition(this);
        // Mouse capture keeps move and up events coming while the pointer leaves the element
        // during a drag.
        CaptureMouse();
        e.Handled = true;
    }
    
    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        _isLeftMouseButtonDown = false;

        if (_showTiled)
        {
            // Panning is deactivated in tiled mode.
            return;
        }
        
        _isPanning = false;
        if (this.Cursor != Cursors.Arrow)
        {
            this.Cursor = Cursors.Arrow;
        }
        // The capture taken at button down is released here, along with the cursor going back to
        // the arrow.
        ReleaseMouseCapture();
        e.Handled = true;
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.Key == Key.Space)
        {
            this.InvalidateVisual();
        }
        
        // Every key is marked handled after the base call, so keys do not bubble past this view;
        // Space additionally forces a repaint.
        e.Handled = true;
    }

    /// <summary>
    /// Fills and opens the tooltip for the hovered point, else for the hovered line, else closes it
    /// and clears both highlights.
    /// </summary>
    private void OnTooltipTimerTick(object? sender, EventArgs e)
    {
        // Stopped first so each hover change produces one tooltip refresh.
        _tooltipTimer.Stop();
        
        if (_hoveredGeoPointVisual != null)
        {
            var geoPoint = _hoveredGeoPointVisual.GeoPoint;
            string siteTag = geoPoint.Site != null ? geoPoint.Site.Tag : kUnknownSiteText;
            // Timestamp is passed to the single-argument DateTime constructor, which takes it as
            // ticks.
            var time = new DateTime(_hoveredGeoPointVisual.GeoPoint.Timestamp);

            if (geoPoint.DataPoint != null)
            {
                // Capture statistics of the point's set: count, first and last capture Index, and
                // the distinct event ids and camera serials, each sorted and comma-joined.
                var capts = geoPoint.DataPoint.GeoPointSet.Count;
                var dataPointFrom = geoPoint.DataPoint.GeoPointSet[0];
                var dataPointTo = geoPoint.DataPoint.GeoPointSet[capts - 1];
                var eventIds = geoPoint.DataPoint.GeoPointSet.Select(x => x.EventId).Distinct();
                // Example: event ids 7, 3, 7 and 5 give "3,5,7".
                var ids = string.Join(",", eventIds.Select(eid => eid).OrderBy(eid => eid));
                var cameras = geoPoint.DataPoint.GeoPointSet.Select(x => x.CameraSerialNo).Distinct();
                var cams = string.Join(",", cameras.Select(ser => ser).OrderBy(ser => ser));

                // The two branches differ only in the coordinate and speed fields: without
                // CaptureInfo the coordinates read "No CaptureInfo" and the speed rows are
                // omitted.
                if (geoPoint.CaptureInfo != null)
                {
                    _tooltip.Content = $"PointIdx:\t {geoPoint.Index}\n" +
                                       $"Event ID:\t {geoPoint.EventId}\n" +
                                       $"Image ID:\t {geoPoint.ImageID}\n" +
                                       $"Camera  :\t {geoPoint.CameraSerialNo}\n" +
                                       $"Captures:\t {geoPoint.DataPoint.GeoPointSet.Count}\n" + 
                                       $"EventIDs:\t {ids}\n" +
                                       $"Cameras :\t {cams}\n" +
                                       $"CaptIdxs:\t {dataPointFrom.Index} -> {dataPointTo.Index}\n" +
                                       $"iCluster:\t {geoPoint.ClusterIndex}\n" +
                                       $"Site Tag:\t {siteTag}\n" +
                                       $"Timestamp:\t {time}\n" +
                                       $"Latitude:\t {geoPoint.CaptureInfo.Latitude}\n" +
                                       $"Longitude:\t {geoPoint.CaptureInfo.Longitude}\n" +
                                       $"Location:\t {geoPoint.CaptureInfo.GeoLocation}\n" +
                                       $"Line Num:\t {geoPoint.DataPoint.LineNumber}\n" +
                                       $"NumInLine:\t {geoPoint.DataPoint.NumberInLine}\n" +
                                       $"GndSpPrev:\t {geoPoint.DataPoint.SpeedFromPreviousPointHorizontal}\n" +
                                       $"GndSpNext:\t {geoPoint.DataPoint.SpeedToNextPointHorizontal}\n" +
                                       $"GapPoints:\t {geoPoint.DataPoint.MissingPointsCount}";
                }
                else
                {
                    _tooltip.Content = $"PointIdx:\t {geoPoint.Index}\n" +
                                       $"Event ID:\t {geoPoint.EventId}\n" +
                                       $"Image ID:\t {geoPoint.ImageID}\n" +
                                       $"Camera  :\t {geoPoint.CameraSerialNo}\n" +
                                       $"Captures:\t {geoPoint.DataPoint.GeoPointSet.Count}\n" + 
                                       $"EventIDs:\t {ids}\n" +
                                       $"Cameras :\t {cams}\n" +
                                       $"CaptIdxs:\t {dataPointFrom.Index} -> {dataPointTo.Index}\n" +
                                       $"iCluster:\t {geoPoint.ClusterIndex}\n" +
                                       $"Site Tag:\t {siteTag}\n" +
                                       $"Timestamp:\t {time}\n" +
                                       $"Latitude:\t No CaptureInfo\n" +
                                       $"Longitude:\t No CaptureInfo\n" +
                                       $"Location:\t No CaptureInfo\n" +
                                       $"Line Num:\t {geoPoint.DataPoint.LineNumber}\n" +
                                       $"NumInLine:\t {geoPoint.DataPoint.NumberInLine}\n" +
                                       $"GapPoints:\t {geoPoint.DataPoint.MissingPointsCount}";
                }
            }
            else
            {
                // A point without a DataPoint has no capture statistics, so normalized coordinates
                // are shown instead; the null-conditional reads cope with a missing CaptureInfo.
                _tooltip.Content = $"PointIdx:\t {geoPoint.Index}\n" +
                                   $"Event ID:\t {geoPoint.EventId}\n" +
                                   $"Image ID:\t {geoPoint.ImageID}\n" +
                                   $"Camera  :\t {geoPoint.CameraSerialNo}\n" +
                                   $"iCluster:\t {geoPoint.ClusterIndex}\n" +
                                   $"Site Tag:\t {siteTag}\n" +
                                   $"Timestamp:\t {time}\n" +
                                   $"Lat Norm:\t {geoPoint.LatitudeNorm}\n" +
                                   $"Lon Norm:\t {geoPoint.LongitudeNorm}\n" +
                                   $"Latitude:\t {(object)geoPoint.CaptureInfo?.Latitude ?? "No CaptureInfo"}\n" +
                                   $"Longitude:\t {(object)geoPoint.CaptureInfo?.Longitude ?? "No CaptureInfo"}\n" +
                                   $"Location:\t {(object)geoPoint.CaptureInfo?.GeoLocation ?? "No CaptureInfo"}";
            }
            // Placed at the mouse and shifted by the fixed offsets so it does not cover the
            // hovered item.
            _tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            _tooltip.HorizontalOffset = kTooltipHorizontalOffset;
            _tooltip.VerticalOffset = kTooltipVerticalOffset;
            _tooltip.IsOpen = true;
            
            HighlightHoveredGeoPoint(_hoveredGeoPointVisual);
        }
        else if (_hoveredLineVisual != null)
        {
            var line = _hoveredLineVisual.Line;
            int pointCount = line.Points.Count;
            // Capture total summed over every point of the line; the capture range runs from the
            // first capture of the first point to the last capture of the last point.
            var capts = line.Points.Sum(p => p.GeoPointSet.Count);
            var dataPointFrom = line.Points[0];
            var dataPointTo = line.Points[pointCount - 1];
            // These reads go through GeoPoint.DataPoint.GeoPointSet and so expect every end point
            // of a line to carry a DataPoint with captures.
            var gpFrom = dataPointFrom.GeoPoint.DataPoint.GeoPointSet[0];
            var gpTo = dataPointTo.GeoPoint.DataPoint.GeoPointSet[dataPointTo.GeoPoint.DataPoint.GeoPointSet.Count - 1];
            string connectivity = line.HasContiguousEventIds ? "EventIds OK" : "EventId sequence has gaps!";
            string siteTag = dataPointFrom.GeoPoint.Site != null ? dataPointFrom.GeoPoint.Site.Tag : kUnknownSiteText;
            var time1 = new DateTime(gpFrom.Timestamp);
            var time2 = new DateTime(gpTo.Timestamp);
            
            // Lines sharing a start locale also show their pass number and partner lists; each
            // partner row is added only when its list is non-empty.
            if (line.HasSharedStartPointLocale)
            {
                var passes1 = string.Join(",", line.PassPartners);
                var passes2 = string.Join(",", line.TerminalPartners);
                string passesStr = "";
                if (passes1.Length > 0)
                {
                    passesStr = $"Passes1:\t Line(s) {passes1}\n";
                }
                if (passes2.Length > 0)
                {
                    passesStr = $"{passesStr}Passes2:\t {passes2}\n";
                }
                
                _tooltip.Content = $"Line {line.Number}\n" +
                                   $"Pass {line.Pass}\n" +
                                   $"{passesStr}" +
                                   $"iCluster:\t {dataPointFrom.ClusterIndex}\n" +
                                   $"Site Tag:\t {siteTag}\n" +
                                   $"Points:\t {pointCount}\n" +
                                   $"TotalCaps:\t {capts}\n" +
                                   $"PointCaps:\t {line.AverageCaptureCount}\n" +
                                   $"PointIdxs:\t {dataPointFrom.GeoPoint.Index} -> {dataPointTo.GeoPoint.Index}\n" +
                                   $"CaptrIdxs:\t {gpFrom.Index} -> {gpTo.Index}\n" +
                                   $"Time from:\t {time1}\n" +
                                   $"Time to  :\t {time2}\n" +
                                   $"Continuity:\t {connectivity}\n" +
                                   $"BearingName:\t {line.Bearing}" + "\n" +
                                   $"BearingAngl:\t {line.BearingAngle}" + "\n" +
                                   $"Break:\t\t {line.LineBreakInfo}";
            }
            else
            {
                _tooltip.Content = $"Line {line.Number}\n" +
                                   $"iCluster:\t {dataPointFrom.ClusterIndex}\n" +
                                   $"Site Tag:\t {siteTag}\n" +
                                   $"Points:\t {pointCount}\n" +
                                   $"TotalCaps:\t {capts}\n" +
                                   $"PointCaps:\t {line.AverageCaptureCount}\n" +
                                   $"PointIdxs:\t {dataPointFrom.GeoPoint.Index} -> {dataPointTo.GeoPoint.Index}\n" +
                                   $"CaptrIdxs:\t {gpFrom.Index} -> {gpTo.Index}\n" +
                                   $"Time from:\t {time1}\n" +
                                   $"Time to  :\t {time2}\n" +
                                   $"Continuity:\t {connectivity}\n" +
                                   $"BearingName:\t {line.Bearing}" + "\n" +
                                   $"BearingAngl:\t {line.BearingAngle}" + "\n" +
                                   $"Break:\t\t {line.LineBreakInfo}";
            }
            
            
            _tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            
            _tooltip.HorizontalOffset = kTooltipHorizontalOffset;
            _tooltip.VerticalOffset = kTooltipVerticalOffset;
            _tooltip.IsOpen = true;
            
            HighlightHoveredLine(_hoveredLineVisual);
        }
        else
        {
            // Nothing hovered: close the tooltip and remove both the point ring and the line
            // highlight.
            _tooltip.IsOpen = false;
            
            ClearHoveredGeoPointHighlight();
            ClearHoveredLineHighlight();
        }
    }

    /// <summary>
    /// Draws a ring of radius kHitTestRadius around a point using the shared highlight visual,
    /// adding that visual to the live points once.
    /// </summary>
    private void HighlightHoveredGeoPoint(GeoPointVisual geoPointVisual)
    {
        if (geoPointVisual == null)
            return;

        // Retargets the shared highlight visual, so only one point can be ringed at a time.
        _pointHighlightVisual.GeoPoint = geoPointVisual.GeoPoint;

        // Add it to the visual tree only if not already added
        if (!_visualPoints.Contains(_pointHighlightVisual))
        {
            // Added at the end of the points, so the ring draws over every dot.
            _visualPoints.Add(_pointHighlightVisual);
        }

        GeoPoint geoPoint = geoPointVisual.GeoPoint;

        // Cluster points use their cluster's brightened pen; outliers use the grey outlier pen.
        Pen pen = geoPoint.ClusterIndex >= 0 ? _clusterPens[geoPoint.ClusterIndex] : kOutlierPointPen;

        double xscal = geoPoint.XScaled;
        double yscal = geoPoint.YScaled;
        
        // The highlight visual has no transform, so the ring is drawn at absolute XScaled/YScaled.
        using (DrawingContext dc = _pointHighlightVisual.RenderOpen())
        {
            // Outline...
            dc.DrawEllipse(
                null,
                pen,
                new Point(xscal, yscal),
                kHitTestRadius,
                kHitTestRadius);
        }
    }

    /// <summary>
    /// Empties the ring's drawing and takes the highlight visual out of the live point collection.
    /// </summary>
    private void ClearHoveredGeoPointHighlight()
    {
        _pointHighlightVisual.RenderOpen().Close(); // an empty drawing clears the visual
        
        _visualPoints.Remove(_pointHighlightVisual);
    }

    /// <summary>
    /// Moves the hover colour from the previous line to the given one; null restores the previous
    /// line's normal colour and clears the field, which leaves OnRender's compass without a line to
    /// follow.
    /// </summary>
    private void HighlightHoveredLine(LineVisual lineVisual)
    {
        if (lineVisual == null)
        {
            if (_lineHighlightVisual != null)
            {
                _lineHighlightVisual.Render(kLineBrush);
                _lineHighlightVisual = null;
            }
            return;
        }

        // The previous line goes back to the normal brush only when it differs, so re-hovering the
        // same line just repaints it highlighted.
        if (_lineHighlightVisual != null && _lineHighlightVisual != lineVisual)
        {
            _lineHighlightVisual.Render(kLineBrush);
        }

        _lineHighlightVisual = lineVisual;
        _lineHighlightVisual.Render(kLineBrushSelected);
    }

    /// <summary>
    /// Restores both the highlighted and the hovered line and forgets the hovered one.
    /// </summary>
    private void ClearHoveredLineHighlight()
    {
        Logger.LogInformation($"ClearHoveredLineHighlight: ");
        
        if (_lineHighlightVisual != null)
        {
            Logger.LogInformation($"   _lineHighlightVisual != null -> Render(kLineBrush)");
            _lineHighlightVisual.Render(kLineBrush);
            // After repainting with the normal brush, the highlighted line's drawing is emptied,
            // so it stays blank until something calls Render on it again.
            _lineHighlightVisual.RenderOpen().Close();
        }

        if (_hoveredLineVisual != null)
        {
            Logger.LogInformation($"   _hoveredLineVisual != null -> Render(kLineBrush)");
            _hoveredLineVisual.Render(kLineBrush);
            _hoveredLineVisual = null;
        }
    }

    /// <summary>
    /// Runs every 300 ms and hit-tests only once per period with movement, which limits hit-test
    /// work while the mouse is still.
    /// </summary>
    private void HitTestTimerTick(object? sender, EventArgs e)
    {
        if (_mouseMoved)
        {
            _mouseMoved = false;
            PerformTimedAreaHitTest();
        }
    }

    /// <summary>
    /// Hit-tests a 5 px radius circle around the last mouse position against this element and its
    /// children, passing each hit visual to HitTestResultCallback.
    /// </summary>
    private void PerformTimedAreaHitTest()
    {
        // The circle makes 2 px dots hittable when the mouse is near, not only exactly over them.
        var geometry = new EllipseGeometry(_currMousePosition, kHitTestRadius, kHitTestRadius);

        // Create HitTestResults
        VisualTreeHelper.HitTest(
            this,
            null,
            HitTestResultCallback,
            new GeometryHitTestParameters(geometry)
        );
    }

    /// <summary>
    /// Empties both multi-selection lists together, keeping them parallel.
    /// </summary>
    private void ClearMultiSelections()
    {
        _selectedClusters.Clear();
        _selectedBoundaryVisuals.Clear();
    }

    /// <summary>
    /// Applies a boundary click. Ctrl toggles the boundary, otherwise it is selected and becomes
    /// the zoom target. Without Shift the outcome is published as SelectedClusterIndex; with Shift
    /// the multi-selection lists follow the cluster's IsSelected. MultiSelectedClusterIndeces is
    /// rewritten from the lists on every call.
    /// </summary>
    private void DoBoundarySelection(ClusterBoundaryVisual boundaryVisual, bool ctrlKey, bool shiftKey)
    {
        if (ctrlKey)
        {
            // After a toggle, _selectedCluster is the cluster only if it ended up selected.
            boundaryVisual.ToggleSelect(_selectionBrush, RenderSize, _scale, _translate);

            _selectedCluster = (boundaryVisual.Cluster.IsSelected) ? boundaryVisual.Cluster : null;
        }
        else
        {
            // A non-Ctrl click always selects, even a boundary that is already selected.
            boundaryVisual.UpdateSelect(true, _selectionBrush, RenderSize, _scale, _translate);

            _selectedCluster = boundaryVisual.Cluster;
            _selectedBoundaryVisual = boundaryVisual;
        }

        if (!shiftKey)
        {
            if (_selectedCluster != null && _selectedCluster.IsSelected)
            {
                // Shown lines are cleared only when the selected index changes and neither the
                // button flag nor panning is set.
                if (SelectedClusterIndex != _selectedCluster.ClusterIndex)
                {
                    // During a click OnMouseDown sets _isLeftMouseButtonDown before calling here,
                    // so lines are normally left for the bound source to replace.
                    if (!_isLeftMouseButtonDown && !_isPanning)
                    {
                        _visualLines.Clear();
                    }
                }

                SelectedClusterIndex = _selectedCluster.ClusterIndex;
            }
            else
            {
                SelectedClusterIndex = kNoSelectedCluster;
            }
        }
        else
        {
            // A selected cluster joins both lists once; a deselected one is removed from both.
            if (boundaryVisual.Cluster.IsSelected)
            {
                if (!_selectedBoundaryVisuals.Exists(v => v == boundaryVisual))
                {
                    _selectedBoundaryVisuals.Add(boundaryVisual);
                    _selectedClusters.Add(boundaryVisual.Cluster);
                }
            }
            else
            {
                _selectedBoundaryVisuals.Remove(boundaryVisual);
                _selectedClusters.Remove(boundaryVisual.Cluster);
            }
        }

        // A new list is assigned each time, so a two-way binding sees a changed value; it is empty
        // when no Shift selection exists.
        MultiSelectedClusterIndeces = _selectedClusters.Select(c => c.ClusterIndex).ToList();
    }

    /// <summary>
    /// Handles each visual hit by the mouse circle. Hit-test results arrive topmost first, so
    /// points are seen before lines and lines before boundaries or the element's own background.
    /// </summary>
    private HitTestResultBehavior HitTestResultCallback(HitTestResult result)
    {
        GeoPointVisual geoPointVisual = result.VisualHit as GeoPointVisual;
        if (null != geoPointVisual)
        {
            // The delay restarts only when the hovered point changes, so resting on one point
            // opens the tooltip once.
            if (_hoveredGeoPointVisual != geoPointVisual)
            {
                _hoveredGeoPointVisual = geoPointVisual;

                if (_hoveredLineVisual != null)
                {
                    _hoveredLineVisual.Render(kLineBrush);
                }

                _tooltipTimer.Stop();
                _tooltipTimer.Start();
            }

            // Stop ends the hit test at the first point, so a line underneath is not considered.
            return HitTestResultBehavior.Stop;
        }

        LineVisual lineVisual = result.VisualHit as LineVisual;
        if (null != lineVisual)
        {
            if (_hoveredLineVisual != lineVisual)
            {
                _hoveredLineVisual = lineVisual;
                _hoveredGeoPointVisual = null;

                // The old highlighted line returns to the normal colour when another line becomes
                // hovered.
                if (_lineHighlightVisual != _hoveredLineVisual)
                {
                    _lineHighlightVisual.Render(kLineBrush);
                }

                _tooltipTimer.Stop();
                _tooltipTimer.Start();
            }

            return HitTestResultBehavior.Stop;
        }
        
        // If neither interestic visual was hit, close the tooltip and reset state
        _tooltip.IsOpen           = false;
        // Any other hit, such as a boundary or the background painted in OnRender, ends hovering:
        // tooltip closed, hover state cleared, delay stopped and point ring removed.
        _hoveredGeoPointVisual     = null;

        if (_hoveredLineVisual != null)
        {
            _hoveredLineVisual.Render(kLineBrush); // Reset color
            _hoveredLineVisual     = null;
        }

        _tooltipTimer.Stop();
        
        ClearHoveredGeoPointHighlight();
        
        // Continue lets lower results pass through here too, each repeating the same reset.
        return HitTestResultBehavior.Continue;
    }

    /// <summary>
    /// True moves every live visual not belonging to _selectedCluster into fresh hidden
    /// collections; false moves all hidden visuals back. Lines belong to the cluster of their first
    /// point.
    /// </summary>
    private void FilterVisuals(bool selectedClusterOnly)
    {
        if (selectedClusterOnly)
        {
            _visualPointsHidden = new VisualCollection(this);
            // Each visual is removed from its live collection before being added to the hidden
            // one, since a visual can have only one parent at a time. _selectedCluster must be
            // set.
            var pointsToRemove = _visualPoints.OfType<GeoPointVisual>().Where(v => v.GeoPoint.ClusterIndex != _selectedCluster.ClusterIndex).ToList();
            foreach (var point in pointsToRemove)
            {
                _visualPoints.Remove(point);
                _visualPointsHidden.Add(point);
            }

            _visualBoundariesHidden = new VisualCollection(this);
            var boundariesToRemove = _visualBoundaries.OfType<ClusterBoundaryVisual>().Where(b => b.Cluster.ClusterIndex != _selectedCluster.ClusterIndex).ToList();
            foreach (var boundary in boundariesToRemove)
            {
                _visualBoundaries.Remove(boundary);
                _visualBoundariesHidden.Add(boundary);
            }

            _visualLinesHidden = new VisualCollection(this);
            // Lines are tested through Points[0], so every live line needs at least one point
            // here.
            var linesToRemove = _visualLines.OfType<LineVisual>().Where(b => b.Line.Points[0].ClusterIndex != _selectedCluster.ClusterIndex).ToList();
            foreach (var line in linesToRemove)
            {
                _visualLines.Remove(line);
                _visualLinesHidden.Add(line);
            }
        }
        else
        {
            // Restored visuals are appended after the ones still live, so their drawing order
            // differs from before filtering.
            var points = _visualPointsHidden.OfType<GeoPointVisual>().ToList();
            _visualPointsHidden.Clear();
            foreach (var p in points)
            {
                _visualPoints.Add(p);
            }

            var boundaries = _visualBoundariesHidden.OfType<ClusterBoundaryVisual>().ToList();
            _visualBoundariesHidden.Clear();
            foreach (var b in boundaries)
            {
                _visualBoundaries.Add(b);
            }

            var lines = _visualLinesHidden.OfType<LineVisual>().ToList();
            _visualLinesHidden.Clear();
            foreach (var l in lines)
            {
                _visualLines.Add(l);
            }
        }
    }

    /// <summary>
    /// Zooms to one boundary. In tile mode the whole view becomes the boundary's only tile and its
    /// points are refitted into it; otherwise _scale and _translate are set so the boundary's
    /// current BoxScaled fills 85% of the view, centred.
    /// </summary>
    private void ZoomToBoundary(ClusterBoundaryVisual selectedBoundaryVisual, Size size)
    {
        Size renderSize = size;
        
        if (_showTiled)
        {
            // RenderBoundaryTiled computes its own fit from the rect, so the scale worked out here
            // only ends up stored in _zoomedToBoundaryFactor.
            var bounds = selectedBoundaryVisual.Boundary.Box;
            var scaleX = renderSize.Width * 0.9 * bounds.Width;
            var scaleY = renderSize.Height * 0.9 * bounds.Height;
            var scale = Math.Min(scaleX, scaleY);

            _zoomedToBoundaryFactor = scale;

            // The same rect drives boundary and points, so both fill the whole view.
            selectedBoundaryVisual.RenderBoundaryTiled(new Rect(new Point(0, 0), size), size, scale, _translate, kAreaFillFactor);
            
            Brush clusterBrush = ClusterBrushes[selectedBoundaryVisual.Cluster.ClusterIndex];
            // Brush by ClusterIndex, slot 0 being outliers.
            RenderDataPointsInRect(selectedBoundaryVisual, new Rect(new Point(0, 0), size), clusterBrush);
        }
        else
        {
            // BoxScaled must come from a render at identity projection, which is why callers run
            // ResetZoom before this.
            Rect contentBounds = selectedBoundaryVisual.Boundary.BoxScaled;

            // Compute the scale factor to fit the contentBounds 
            // within withinBounds while filling areaFillPercent (e.g., 90%).
            double scaleX = (renderSize.Width * kAreaFillFactor) / contentBounds.Width;
            double scaleY = (renderSize.Height * kAreaFillFactor) / contentBounds.Height;
            double scale = Math.Min(scaleX, scaleY);

            // Calculate translation so that the scaled content is centered within withinBounds.
            double translateX = (renderSize.Width  - (contentBounds.Width  * scale)) / 2;
            double translateY = (renderSize.Height - (contentBounds.Height * scale)) / 2;

            // Example: an 800x600 view and a box at (200,150) of 100x50 give scale min(680/100,
            // 510/50) = 6.8, margins (60, 130) and _translate (-1300, -890); the box's left edge
            // maps to 200 * 6.8 - 1300 = 60.
            _translate.X = -contentBounds.X * scale + translateX;
            _translate.Y = -contentBounds.Y * scale + translateY;
            _scale = scale;

            UpdateVisualCollectionTransforms();
        }
        
        // Set in both modes; it blocks single-click selection and hides tile frames until zoom is
        // left.
        _isZoomedToBoundary = true;
        
        this.InvalidateVisual();
    }
    
    /// <summary>
    ///  A DrawingVisual for points.
    /// </summary>
    /// <remarks>
    ///   The DrawingVisual is the class that abstracts the rendering surface from the visual tree
    /// </remarks>
    private class GeoPointVisual : DrawingVisual
    {
        /// <summary>
        /// A point visual cannot be built without a point; the property stays settable so the
        /// shared highlight visual can be retargeted.
        /// </summary>
        public GeoPointVisual(GeoPoint geoPoint)
        {
            GeoPoint = geoPoint ?? throw new ArgumentNullException(nameof(geoPoint));
        }

        /// <summary>
        /// Hit testing, tooltips and filtering all reach the model through this reference.
        /// </summary>
        public GeoPoint GeoPoint { get; set; }
    }
    
    // Visual wrapper
    private class LineVisual : DrawingVisual
    {
        /// <summary>
        /// Visual for one detected line; it draws from the XScaled/YScaled of its points, so it has
        /// to be re-rendered whenever those move.
        /// </summary>
        public LineVisual(DetectedLine line)
        {
            Line = line ?? throw new ArgumentNullException(nameof(line));
        }

        /// <summary>
        /// Draws the line in the given brush: a polyline through every point's screen position, an
        /// arrowhead on the last segment and a numbered terminal at the start. Lines with fewer
        /// than two points keep their previous drawing.
        /// </summary>
        public void Render(Brush brush)
        {
            // Checking Count == 1 as well guarantees a start and an end point below.
            if (Line.Points == null || !Line.Points.Any() || Line.Points.Count == 1)
            {
                return;
            }

            var pointCount = Line.Points.Count;
            var startPoint = Line.Points[0].GeoPoint;
            var endPoint = Line.Points[pointCount - 1].GeoPoint;
            // The arrow's direction comes from the second-to-last point, or from the start when
            // the line has exactly two points.
            var endPoint1 = pointCount > 2 ? Line.Points[pointCount - 2].GeoPoint : startPoint;

            // Create the geometry
            var polyLineGeometry = new StreamGeometry();
            // One open figure without fill, starting at the first point and adding a segment to
            // each following point.
            using (StreamGeometryContext ctx = polyLineGeometry.Open())
            {
                // Create the start and end points
                ctx.BeginFigure(new Point(startPoint.XScaled, startPoint.YScaled), false, false);

                // Add one or more segments to our geometry, everyone of them originating at the start point
                for (int i = 1; i < Line.Points.Count; i++)
                {
                    // Each segment runs to the next point in order, so the polyline follows the
                    // list order.
                    var p = Line.Points[i].GeoPoint;
                    ctx.LineTo(new Point(p.XScaled, p.YScaled), true /* stroke */, true);
                }
            }
            
            // New pen per render, with fixed 1 px thickness.
            var linePen  = new Pen(brush, 1.0);
            using (DrawingContext dc = this.RenderOpen())
            {
                dc.DrawGeometry(null, linePen, polyLineGeometry);
                
                DrawArrowhead(dc, 
                              new Point(endPoint1.XScaled, endPoint1.YScaled), 
                              new Point(endPoint.XScaled, endPoint.YScaled), 
                              brush);

                DrawTerminal(dc, Line, brush);
            }
        }

        /// <summary>
        /// Draws a filled triangle at endPoint pointing along startPoint -&gt; endPoint, 15 px long
        /// with sides 30 degrees off the direction.
        /// </summary>
        public void DrawArrowhead(DrawingContext dc, Point startPoint, Point endPoint, Brush brush)
        {
            // Normalizing makes the arrow size independent of segment length.
            var direction = endPoint - startPoint;
            direction.Normalize();

            var arrowLength = 15;
            var arrowAngle = 30 * (Math.PI / 180); // 30 degrees in radians

            // The unit direction is rotated by +30 and -30 degrees with the standard 2D rotation.
            var arrowDirection1 = new Vector(
                direction.X * Math.Cos(arrowAngle) - direction.Y * Math.Sin(arrowAngle),
                direction.X * Math.Sin(arrowAngle) + direction.Y * Math.Cos(arrowAngle));

            var arrowDirection2 = new Vector(
                direction.X * Math.Cos(-arrowAngle) - direction.Y * Math.Sin(-arrowAngle),
                direction.X * Math.Sin(-arrowAngle) + direction.Y * Math.Cos(-arrowAngle));

            // Example: direction (1, 0) turns into (0.866, 0.5) and (0.866, -0.5), so the back
            // corners sit at end - (13.0, 7.5) and end - (13.0, -7.5).
            var arrowPoint1 = endPoint - arrowDirection1 * arrowLength;
            var arrowPoint2 = endPoint - arrowDirection2 * arrowLength;

            var arrowGeometry = new StreamGeometry();
            using (StreamGeometryContext ctx = arrowGeometry.Open())
            {
                // Filled, closed triangle from tip to both back corners.
                ctx.BeginFigure(endPoint, true, false);
                ctx.LineTo(arrowPoint1, true, true);
                ctx.LineTo(arrowPoint2, true, true);
                ctx.LineTo(endPoint, true, true);
            }

            dc.DrawGeometry(brush, null, arrowGeometry);
        }

        /// <summary>
        /// Start marker: a disc in the line colour, a black inner disc and the line number centred
        /// on it; lines sharing a start locale also get a cross marking an info point.
        /// </summary>
        private void DrawTerminal(DrawingContext dc, DetectedLine line, Brush backBrush)
        {
            var startPoint = line.Points[0].GeoPoint;
            Point pos = new Point(startPoint.XScaled, startPoint.YScaled);
            
            // Draw outer circle
            dc.DrawEllipse(backBrush, null, pos, kLineTerminalRadiusOuter, kLineTerminalRadiusOuter);

            // Draw inner circle
            dc.DrawEllipse(Brushes.Black, null, pos, kLineTerminalRadiusInner, kLineTerminalRadiusInner);
            
            // Render text
            var text       = new FormattedText( line.Number.ToString(), CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), kFontSize, Brushes.White, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            // Subtracting half the text size centres the number on the terminal.
            var pos2       = new Point(pos.X - text.Width / 2, pos.Y - text.Height / 2);
            dc.DrawText(text, pos2);
            
            // Only shared-start lines get an info point, so InfoPoint is written only for them.
            if (line.HasSharedStartPointLocale)
            {
                // Adding 180 and taking mod 360 turns the start-segment angle to the opposite
                // direction, placing the cross behind the line's start. Example: 90 becomes 270.
                double angle = (AngleCalculator.CalculateAngleNorth0ClockwiseScaled(line.Points[0].GeoPoint, line.Points[1].GeoPoint) + 180) % 360;
                
                // Stored on the model line, so code reading InfoPoint sees the position from the
                // latest render.
                line.InfoPoint = CreateInfoPoint(pos, 24.0, angle);
                DrawCross(dc, line.InfoPoint, 12.0, backBrush);
            }
        }
        
        /// <summary>
        /// Plus-shaped cross of the given size centred on the point, drawn with a 1.5 px pen.
        /// </summary>
        private void DrawCross(DrawingContext dc, Point center, double crossSize, Brush brush)
        {
            Pen crossPen           = new Pen(brush, 1.5);
            
            dc.DrawLine(crossPen, new Point(center.X - crossSize / 2, center.Y), new Point(center.X + crossSize / 2, center.Y));
            dc.DrawLine(crossPen, new Point(center.X, center.Y - crossSize / 2), new Point(center.X, center.Y + crossSize / 2));
        }
        
        /// <summary>
        /// Same mapping as the compass: 0 degrees points up and angles grow clockwise. Example: 270
        /// becomes 540 deg, (cos, sin) = (-1, 0), so the point lies radius px to the left.
        /// </summary>
        private Point CreateInfoPoint(Point origin, double radius, double angleDegrees)
        {
            // Convert angle to radians
            double adjustedRadians = (angleDegrees + 270) / 180.0 * Math.PI;

            return new Point(
                x: origin.X + (Math.Cos(adjustedRadians) * radius),
                y: origin.Y + (Math.Sin(adjustedRadians) * radius));
        }
        
        /// <summary>
        /// Computes a screen-space direction angle from p1 to p2 in degrees in [0, 360), with 0
        /// upward.
        /// </summary>
        public static double CalculateAngleCounterClockwiseNorth0(GeoPoint p1, GeoPoint p2)
        {
            // Calculate the difference in x and y coordinates
            var dx = p2.XScaled - p1.XScaled;
            // Y is negated because screen Y grows downward; atan2(dx, dy) then measures from up
            // toward the right. Example: p2 to the right of p1 gives 90, p2 directly above gives
            // 0.
            var dy = -(p2.YScaled - p1.YScaled);
            
            // Calculate the angle in radians using atan2
            double angleRadians = Math.Atan2(dx, dy);

            // Convert the angle to degrees
            double angleDegrees = angleRadians * (180.0 / Math.PI);

            // Ensure the angle is between 0 and 360
            if (angleDegrees < 0)
            {
                // atan2 returns -180..180, so negative results are shifted into 0..360; -90
                // becomes 270.
                angleDegrees += 360;
            }

            return angleDegrees;
        }
        
        /// <summary>
        /// Direction between two data points in their own X/Y rather than screen coordinates: the
        /// standard atan2 angle in degrees, converted with 90 - angle when zeroIsNorth, then passed
        /// through Anglizer.NormalizeAngle.
        /// </summary>
        private double CalcVectorAngle(DataPoint curr, DataPoint next, bool zeroIsNorth = true)
        {
            var dx = next.X - curr.X;
            var angle = (Math.Atan2(next.Y - curr.Y, dx) * (180.0 / Math.PI));
            if (zeroIsNorth)
            {
                // Example: dx 0 and dy 1 give 90, which 90 - 90 turns into 0.
                angle = 90 - angle;
            }
            angle = Anglizer.NormalizeAngle(angle);
            
            return angle;
        }
        
        /// <summary>
        /// Settable, but Render and the tooltip read it at the moment they run.
        /// </summary>
        public DetectedLine Line { get; set; }
    }
    
    /// <summary>
    /// Visual for one cluster's boundary box with markers at its four extreme points; it stores the
    /// screen box in Boundary.BoxScaled, which click hit tests and zoom read.
    /// </summary>
    private class ClusterBoundaryVisual : DrawingVisual
    {
        public ObveTiaCluster  Cluster      { get; set; }
        public ObveTiaBoundary Boundary     { get; set; }
        public Rect            Tile         { get; set; }
        /// <summary>
        /// Replaced in the constructor; the LightGray default only matters if something changes
        /// that.
        /// </summary>
        public Brush           ClusterBrush { get; set; } = Brushes.LightGray;

        /// <summary>
        /// The boundary is taken from the cluster when the visual is built; a later change to
        /// SiteBoundary is not seen.
        /// </summary>
        public ClusterBoundaryVisual(ObveTiaCluster cluster, Brush boundaryBrush, Rect tile)
        {
            Cluster      = cluster;
            Boundary     = cluster.SiteBoundary;
            ClusterBrush = boundaryBrush;
            Tile         = tile;
        }

        /// <summary>
        /// Draws in placed mode with the shared projection, or switches to tiled drawing when the
        /// visual has a non-empty tile.
        /// </summary>
        public void RenderBoundary(Size renderSize, double scale, Point translate, double fillFactor, Brush brush = null)
        {
            // The brush argument only fills in a missing ClusterBrush, so selection does not
            // change the outline colour; it shows through the fill and the thicker pen.
            if (ClusterBrush == null && brush != null)
            {
                ClusterBrush = brush;
            }
            
            // An empty (default) Rect has zero size, so only boundaries given a real tile take the
            // tiled path.
            if (Tile.Width > 0 && Tile.Height > 0)
            {
                RenderBoundaryTiled(Tile, renderSize, scale, translate, fillFactor, brush);
                return;
            }
            
            // Selected boundaries get a faint fill and a 1.5 px outline; unselected ones get no
            // fill and 0.75 px.
            var fillBrush   = Cluster.IsSelected ? kSelectionFillBrush : null;
            var thickness   = Cluster.IsSelected ? 1.5 : 0.75;
            var boundaryPen = new Pen(ClusterBrush, thickness);
            var markerPen   = new Pen(Brushes.DimGray, 1.0);

            using (DrawingContext dc = this.RenderOpen())
            {
                // Same projection as the points, so the box frames them in placed mode. Example:
                // an 800-wide view, Box.X 0.25, scale 1 and no translation put the left edge at
                // 200.
                var box = new Rect(x: renderSize.Width * Boundary.Box.X * scale + translate.X,
                                   y: renderSize.Height * Boundary.Box.Y * scale + translate.Y,
                                   width: renderSize.Width * Boundary.Box.Width * scale,
                                   height: renderSize.Height * Boundary.Box.Height * scale);

                // Written before drawing, so a later click test uses the box exactly as drawn.
                Boundary.BoxScaled = box;
                dc.DrawRectangle(fillBrush, boundaryPen, Boundary.BoxScaled);

                // Marker radius is 4 * 1.25 = 5 px.
                var markerSize = kPointSize;
                
                var north = new Point(x: renderSize.Width * Boundary.MostNortherly.X * scale + translate.X,
                                      y: renderSize.Height * Boundary.MostNortherly.Y * scale + translate.Y);
                dc.DrawEllipse(null, markerPen, north, kSitePointSize * markerSize, kSitePointSize * markerSize);

                var east =  new Point(x: renderSize.Width * Boundary.MostEasterly.X * scale + translate.X,
                                      y: renderSize.Height * Boundary.MostEasterly.Y * scale + translate.Y);
                dc.DrawEllipse(null, markerPen, east, kSitePointSize * markerSize, kSitePointSize * markerSize);

                var south = new Point(x: renderSize.Width * Boundary.MostSoutherly.X * scale + translate.X,
                                      y: renderSize.Height * Boundary.MostSoutherly.Y * scale + translate.Y);
                dc.DrawEllipse(null, markerPen, south, kSitePointSize * markerSize, kSitePointSize * markerSize);

                var west =  new Point(x: renderSize.Width * Boundary.MostWesterly.X * scale + translate.X,
                                      y: renderSize.Height * Boundary.MostWesterly.Y * scale + translate.Y);
                dc.DrawEllipse(null, markerPen, west, kSitePointSize * markerSize, kSitePointSize * markerSize);
            }
        }
        
        /// <summary>
        /// Draws the boundary fitted into a tile with the same fit as
        /// CreateClusterVisualPointsTiled, so its box and markers line up with points placed there.
        /// The scale and translate arguments are replaced by the fit, and viewRenderSize and brush
        /// are not read.
        /// </summary>
        public void RenderBoundaryTiled(Rect tile, Size viewRenderSize, double scale, Point translate, double fillFactor, Brush brush = null)
        {
            var boundaryBox = Boundary.Box;
            double originalGeoWidth = boundaryBox.Width;
            double originalGeoHeight = boundaryBox.Height;

            // Fits the geographic box into 85% of the tile; the smaller axis scale keeps the whole
            // box visible.
            double scaleX = (tile.Width * fillFactor) / originalGeoWidth;
            double scaleY = (tile.Height * fillFactor) / originalGeoHeight;
            double fitScale = Math.Min(scaleX, scaleY);

            // Center within tile
            scale = fitScale;
            // Centres the fitted box in the tile and subtracts Left/Top * scale so the box's own
            // edge lands there.
            var translateX = tile.X + (tile.Width  - (originalGeoWidth * scale)) / 2 - boundaryBox.Left   * scale;
            var translateY = tile.Y + (tile.Height - (originalGeoHeight * scale)) / 2 - boundaryBox.Top * scale;
            translate = new Point(translateX, translateY);
            
            var fillBrush   = Cluster.IsSelected ? kSelectionFillBrush : null;
            var thickness   = Cluster.IsSelected ? 1.5 : 0.75;
            var boundaryPen = new Pen(ClusterBrush, thickness);
            var markerPen   = new Pen(Brushes.DimGray, 1.0);
            
            using (DrawingContext dc = this.RenderOpen())
            {
                // Boundary box scaled and translated
                var box = new Rect(x: translateX + boundaryBox.X * scale,
                                   y: translateY + boundaryBox.Y * scale,
                                   width: boundaryBox.Width * scale, 
                                   height: boundaryBox.Height * scale);
                // Stored like the placed path, so click selection in tile mode tests the tiled
                // rectangle.
                Boundary.BoxScaled = box;
                dc.DrawRectangle(fillBrush, boundaryPen, Boundary.BoxScaled);

                var markerSize = kPointSize;
                
                var north = new Point(translateX + Boundary.MostNortherly.X * scale, 
                                      translateY + Boundary.MostNortherly.Y * scale);
                dc.DrawEllipse(null, markerPen, north, kSitePointSize * markerSize, kSitePointSize * markerSize);

                var east = new Point(translateX + Boundary.MostEasterly.X * scale, 
                                     translateY + Boundary.MostEasterly.Y * scale);
                dc.DrawEllipse(null, markerPen, east, kSitePointSize * markerSize, kSitePointSize * markerSize);

                var south = new Point(translateX + Boundary.MostSoutherly.X * scale, 
                                      translateY + Boundary.MostSoutherly.Y * scale);
                dc.DrawEllipse(null, markerPen, south, kSitePointSize * markerSize, kSitePointSize * markerSize);

                var west = new Point(translateX + Boundary.MostWesterly.X * scale, 
                                     translateY + Boundary.MostWesterly.Y * scale);
                dc.DrawEllipse(null, markerPen, west, kSitePointSize * markerSize, kSitePointSize * markerSize);
            }
        }

        /// <summary>
        /// Sets the cluster model's IsSelected, shared with other code through the cluster, then
        /// re-renders; the selection brush only reaches the pen if ClusterBrush is null.
        /// </summary>
        public void UpdateSelect(bool select, Brush selectionBrush, Size renderSize, double scale, Point translate)
        {
            // Written before rendering because RenderBoundary and RenderBoundaryTiled choose fill
            // and thickness from IsSelected.
            Cluster.IsSelected = select;

            Brush brush = Cluster.IsSelected ? selectionBrush : ClusterBrush;

            RenderBoundary(renderSize, scale, translate, kAreaFillFactor, brush);
        }

        /// <summary>
        /// Flips IsSelected on the cluster model and re-renders with the new state;
        /// DoBoundarySelection reads the flag afterwards to decide whether the cluster stays
        /// selected.
        /// </summary>
        public void ToggleSelect(Brush selectionBrush, Size renderSize, double scale, Point translate)
        {
            Cluster.IsSelected = !Cluster.IsSelected;

            Brush brush = Cluster.IsSelected ? selectionBrush : ClusterBrush;

            RenderBoundary(renderSize, scale, translate, kAreaFillFactor, brush);
        }
    }
}
