/*
 * Builds five curve editors (RGB, Luma, Red, Green, Blue) as tabs and keeps them in step with the
 * point lists held in the shared inspector event group. Loading runs from the group to the
 * editors: SetUpCurves reads each stored list, discretizes it and pushes the result into the
 * matching editor. Editing runs the other way: each editor's OnChanged calls its Get…Histogram
 * method, which divides the editor's points by 255 and writes them into the group. The attached
 * view is kept so the right-click handler can find the popup menu resource.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.UiSettings;
using P1.ImageSdk;
using DalveRix.Logging;

namespace iXProcess.UiImageInspector.Tools;

/// <summary>
/// Initializes all Curves Tools
/// </summary>
internal class SettingsCurvesViewModel : Settings2Item, IViewAware
{
    /// <summary>
    /// Set by AttachView and read by OnPopup to look up the popup menu.
    /// </summary>
    private object _view;
    /// <summary>
    /// Tab items are kept in fields so Clear can switch between them.
    /// </summary>
    private HistogramItem _rgbCurvesHistogramTab;
    private HistogramItem _lumaCurvesHistogramTab;
    private HistogramItem _redCurvesHistogramTab;
    private HistogramItem _greenCurvesHistogramTab;
    private HistogramItem _blueCurvesHistogramTab;

    private readonly UiImageInspectorEventGroup _uiImageInspectorEventGroup;

    public SettingsCurvesViewModel(UiImageInspectorEventGroup uiImageInspectorEventGroup)
    {
        _uiImageInspectorEventGroup = uiImageInspectorEventGroup;

        RgbCurvesViewModel = new CurvesToolViewModel(_uiImageInspectorEventGroup);
        // Handlers are attached before SetUpCurves runs at the end of the constructor, so anything
        // the editors raise while taking their first points already reaches them.
        RgbCurvesViewModel.OnChanged += GetRGBHistogram;

        LumaCurvesViewModel = new CurvesToolViewModel(_uiImageInspectorEventGroup);
        LumaCurvesViewModel.OnChanged += GetLumaHistogram;

        RedCurvesViewModel = new CurvesToolViewModel(_uiImageInspectorEventGroup);
        // Only the colour channel editors get a fill flag; RGB and Luma leave it unset.
        RedCurvesViewModel.HistogramView.FillRed = true;
        RedCurvesViewModel.OnChanged += GetRedHistogram;

        GreenCurvesViewModel = new CurvesToolViewModel(_uiImageInspectorEventGroup);
        GreenCurvesViewModel.HistogramView.FillGreen = true;
        GreenCurvesViewModel.OnChanged += GetGreenHistogram;

        BlueCurvesViewModel = new CurvesToolViewModel(_uiImageInspectorEventGroup);
        BlueCurvesViewModel.HistogramView.FillBlue = true;
        BlueCurvesViewModel.OnChanged += GetBlueHistogram;

        // Tabs appear in the order they are added below: RGB, Luma, Red, Green, Blue. Each tab's
        // Content is its editor.
        _rgbCurvesHistogramTab = new HistogramItem(TabGroup.Rgb) { Header = "RGB", Content = RgbCurvesViewModel };
        _lumaCurvesHistogramTab = new HistogramItem(TabGroup.Luma) { Header = "Luma", Content = LumaCurvesViewModel };
        _redCurvesHistogramTab = new HistogramItem(TabGroup.Red) { Header = "Red", Content = RedCurvesViewModel };
        _greenCurvesHistogramTab = new HistogramItem(TabGroup.Green) { Header = "Green", Content = GreenCurvesViewModel };
        _blueCurvesHistogramTab = new HistogramItem(TabGroup.Blue) { Header = "Blue", Content = BlueCurvesViewModel };

        CurvesHistogramTabs.Add(_rgbCurvesHistogramTab);
        CurvesHistogramTabs.Add(_lumaCurvesHistogramTab);
        CurvesHistogramTabs.Add(_redCurvesHistogramTab);
        CurvesHistogramTabs.Add(_greenCurvesHistogramTab);
        CurvesHistogramTabs.Add(_blueCurvesHistogramTab);

        // RGB is the first tab selected. SetUpCurves then loads every editor, not just the
        // selected one.
        SelectedCurvesHistogram = _rgbCurvesHistogramTab;
        SetUpCurves();
    }

    /// <summary>
    /// Caliburn.Micro calls this when it binds the view. The event is raised with null arguments.
    /// </summary>
    public void AttachView(object view, object context = null)
    {
        _view = view;

        ViewAttached?.Invoke(this, null);
    }

    /// <summary>
    /// The context is ignored; only one view is kept.
    /// </summary>
    public object GetView(object context = null)
    {
        return _view;
    }

    public event EventHandler<ViewAttachedEventArgs> ViewAttached;

    /// <summary>
    /// Set up the curves from settings
    /// </summary>
    public void SetUpCurves()
    {
        // The string picks the target editor and must match a case in SetCurveHistogram, or that
        // editor is not loaded.
        this.SetCurveHistogram(_uiImageInspectorEventGroup.RGBPoints.Data, "RGB");
        this.SetCurveHistogram(_uiImageInspectorEventGroup.LumaPoints.Data, "Luma");
        this.SetCurveHistogram(_uiImageInspectorEventGroup.RedPoints.Data, "Red");
        this.SetCurveHistogram(_uiImageInspectorEventGroup.GreenPoints.Data, "Green");
        this.SetCurveHistogram(_uiImageInspectorEventGroup.BluePoints.Data, "Blue");
    }

    /// <summary>
    /// Uses the curve points to generate a list points along the curve
    /// which are then sent to ImageSdk and mapped to give the proper points.
    /// </summary>
    public Point2D[] SetCurveHistogram(List<Point> list, string color)
    {
        // The list is walked before the try block, so a null list throws to the caller instead of
        // being logged.
        var collection = new PointCollection();

        foreach (var item in list)
        {
            collection.Add(new Point(item.X, item.Y));
        }

        // The returned array holds the input points one for one, not discretized; an empty list
        // gives an empty array.
        var points = new Point2D[list.Count];

        for (var x = 0; x < list.Count; x++)
        {
            points[x] = new Point2D();
            points[x].x = collection[x].X;
            points[x].y = collection[x].Y;
        }


        try
        {
            // The discretized result, not the raw points, goes to the editor. An exception from
            // Discretize or SetPoints is logged, and the raw array is still returned.
            var result = ConvertConfig.Discretize(points, 8);
            // An unknown colour string matches no case, so nothing is set and nothing is logged.
            switch (color)
            {
                case "RGB":
                    RgbCurvesViewModel.SetPoints(result);
                    break;
                case "Luma":
                    LumaCurvesViewModel.SetPoints(result);
                    break;
                case "Red":
                    RedCurvesViewModel.SetPoints(result);
                    break;
                case "Green":
                    GreenCurvesViewModel.SetPoints(result);
                    break;
                case "Blue":
                    BlueCurvesViewModel.SetPoints(result);
                    break;
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning($"Could not move curve point. {ex.Message}");
        }

        return points;
    }

    /// <summary>
    /// Sends the Rgb Curves
    /// </summary>
    public void GetRGBHistogram()
    {
        // A null point list leaves the stored RGB points as they were.
        var list = RgbCurvesViewModel.ScaledMousePoints;

        if (list is null)
        {
            return;
        }

        var tempPoints = new List<Point>();

        foreach (var item in list)
        {
            // Both coordinates are divided by 255, so an editor point (128, 64) becomes about
            // (0.502, 0.251). This is the form SetUpCurves later reads back from the group.
            tempPoints.Add(new Point(1.0 * item.X / 255, 1.0 * item.Y / 255));
        }

        // A new list is assigned rather than changing the stored one, so the Data setter always
        // runs.
        _uiImageInspectorEventGroup.RGBPoints.Data = tempPoints;
    }

    /// <summary>
    /// Sends the Luma Curves
    /// </summary>
    public void GetLumaHistogram()
    {
        var list = LumaCurvesViewModel.ScaledMousePoints;

        if (list is null)
        {
            return;
        }

        var tempPoints = new List<Point>();

        foreach (var item in list)
        {
            tempPoints.Add(new Point(1.0 * item.X / 255, 1.0 * item.Y / 255));
        }

        // Same scaling as the RGB method; only the Luma editor's points reach LumaPoints.
        _uiImageInspectorEventGroup.LumaPoints.Data = tempPoints;
    }

    /// <summary>
    /// Sends the Red Curves
    /// </summary>
    public void GetRedHistogram()
    {
        var list = RedCurvesViewModel.ScaledMousePoints;

        if (list is null)
        {
            return;
        }

        var tempPoints = new List<Point>();

        foreach (var item in list)
        {
            tempPoints.Add(new Point(1.0 * item.X / 255, 1.0 * item.Y / 255));
        }

        // Only the Red editor's points, divided by 255, reach RedPoints.
        _uiImageInspectorEventGroup.RedPoints.Data = tempPoints;
    }

    /// <summary>
    /// Sends the Green Curves
    /// </summary>
    public void GetGreenHistogram()
    {
        var list = GreenCurvesViewModel.ScaledMousePoints;

        if (list is null)
        {
            return;
        }

        var tempPoints = new List<Point>();

        foreach (var item in list)
        {
            tempPoints.Add(new Point(1.0 * item.X / 255, 1.0 * item.Y / 255));
        }

        // Only the Green editor's points, divided by 255, reach GreenPoints.
        _uiImageInspectorEventGroup.GreenPoints.Data = tempPoints;
    }

    /// <summary>
    /// Sends the Blue Curves
    /// </summary>
    public void GetBlueHistogram()
    {
        var list = BlueCurvesViewModel.ScaledMousePoints;

        if (list is null)
        {
            return;
        }

        var tempPoints = new List<Point>();

        foreach (var item in list)
        {
            tempPoints.Add(new Point(1.0 * item.X / 255, 1.0 * item.Y / 255));
        }

        // Only the Blue editor's points, divided by 255, reach BluePoints.
        _uiImageInspectorEventGroup.BluePoints.Data = tempPoints;
    }

    /// <summary>
    /// handles curve right click events
    /// </summary>
    public void OnPopup(object sender, RoutedEventArgs e)
    {
        // Only mouse button events are handled; any other routed event passed in is ignored.
        if (e is not MouseButtonEventArgs mouseButtonEventArgs)
        {
            return;
        }

        if (mouseButtonEventArgs.OriginalSource is not FrameworkElement frameworkElement)
        {
            return;
        }

        if (this.GetView() is not FrameworkElement view)
        {
            return;
        }

        // Clicks whose source is a Rectangle do not open the menu.
        if (frameworkElement is System.Windows.Shapes.Rectangle)
        {
            return;
        }

        ContextMenu? popup = null;
        // FindResource throws if the key is found nowhere, so the null check only covers a
        // resource that is not a ContextMenu.
        popup = view.FindResource("PopupMenu") as ContextMenu;
        if (popup != null)
        {
            popup.PlacementTarget = sender as UIElement;
            // The menu opens at the pointer, anchored to the element that raised the event.
            popup.Placement = PlacementMode.MousePoint;
            popup.IsOpen = true;
        }
    }

    /// <summary>
    /// resets all of the modifications made to the curves
    /// </summary>
    public void OnRestore()
    {
        // All five editors are reset, including tabs that are not shown.
        RgbCurvesViewModel.Reset();
        LumaCurvesViewModel.Reset();
        RedCurvesViewModel.Reset();
        GreenCurvesViewModel.Reset();
        BlueCurvesViewModel.Reset();
    }

    /// <summary>
    /// Clear method to flush the view in touch mode
    /// </summary>
    public void Clear()
    {
        // SelectedCurvesHistogram does not notify on its own. Switching to another tab and back,
        // with a notification each time, makes the bound view redraw. RGB is always left selected,
        // whatever tab was open before.
        SelectedCurvesHistogram = _redCurvesHistogramTab;
        NotifyOfPropertyChange(() => SelectedCurvesHistogram);
        SelectedCurvesHistogram = _rgbCurvesHistogramTab;
        NotifyOfPropertyChange(() => SelectedCurvesHistogram);
    }

    /// <summary>
    /// Controls the Rgb Curves view
    /// </summary>
    public CurvesToolViewModel RgbCurvesViewModel { get; private set; }

    /// <summary>
    /// Controls the Luma Curves view
    /// </summary>
    public CurvesToolViewModel LumaCurvesViewModel { get; private set; }

    /// <summary>
    /// Controls the red histogram
    /// </summary>
    public CurvesToolViewModel RedCurvesViewModel { get; private set; }

    /// <summary>
    /// Controls the green histogram
    /// </summary>
    public CurvesToolViewModel GreenCurvesViewModel { get; private set; }

    /// <summary>
    /// Controls the blue histogram
    /// </summary>
    public CurvesToolViewModel BlueCurvesViewModel { get; private set; }

    /// <summary>
    /// Controls how many tabs of curves will be shown
    /// </summary>
    public ObservableCollection<HistogramItem> CurvesHistogramTabs { get; } = new();

    /// <summary>
    /// Controls the currently selected tab of curves to show
    /// </summary>
    public HistogramItem SelectedCurvesHistogram { get; set; }
}
