/*
 * Implements a curve editor over a histogram. Control points are kept in MousePoints as pixel
 * positions with Y growing downward, and SignalChange republishes them as 0–255 values in
 * ScaledMousePoints before raising OnChanged. The mouse handlers share state: OnMouseDown sets
 * _mouseDown, OnMouseMove drags the point under the cursor and sets _move, and OnMouseUp adds a
 * new point only when no drag took place. OnPopup records the click position that OnRemove later
 * uses to pick the point to delete. RectItems mirrors the committed points as 10×10 handles, and
 * MoveRectItems holds the single handle shown during a drag.
 */
using Caliburn.Micro;
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace iXProcess.UiImageInspector.Tools;

class CurvesToolViewModel : Screen
{
    /// <summary>
    /// Last floored 0–255 cursor coordinates shown, so MouseX and MouseY are only reassigned when
    /// the whole-number value changes.
    /// </summary>
    private double oldMouseX;
    private double oldMouseY;
    /// <summary>
    /// Set by OnMouseDown and cleared by OnMouseUp; OnMouseMove edits points only while it is true.
    /// </summary>
    private bool _mouseDown;
    private string _mouseX;
    private string _mouseY;
    /// <summary>
    /// Set when a move event drags an existing point; OnMouseUp reads it to skip adding a point at
    /// release, then clears it.
    /// </summary>
    private bool _move;
    /// <summary>
    /// Receives CurveDragged on press and CurveDraggedStop on release.
    /// </summary>
    private EventGroups.UiImageInspectorEventGroup _uiImageInspectorEventGroup;

    /// <summary>
    /// Rebuilt in place by SignalChange, so bindings keep the same collection instance.
    /// </summary>
    public PointCollection ScaledMousePoints { get; private set; } = new PointCollection();

    /// <summary>
    /// Handle rectangles whose top-left corner is the point minus 5, which centres them;
    /// OnMouseMove restores MousePoints from these, so they hold the last committed point set.
    /// </summary>
    public ObservableCollection<RectItem> RectItems { get; set; } = new ObservableCollection<RectItem>();
    public ObservableCollection<RectItem> MoveRectItems { get; set; } = new ObservableCollection<RectItem>();
    
    /// <summary>
    /// Last cursor position from press, move or popup; OnRemove relies on the value recorded by
    /// OnPopup.
    /// </summary>
    private Point _mouseDownPosition = new Point(128, 128);
    private Point _movePoint = new Point(0, 0);

    public CurvesToolViewModel( EventGroups.UiImageInspectorEventGroup uiImageInspectorEventGroup = null)
    {
        _uiImageInspectorEventGroup = uiImageInspectorEventGroup;
        // Five evenly spaced ticks from 0 to the full size; for example, a width of 256 gives 0,
        // 64, 128, 192 and 256. If the resource is missing or not a double, the list stays empty.
        var widthList = new List<double>();
        try
        {
            if (System.Windows.Application.Current.FindResource("HistogramWidth") is double Width)
            {
                widthList.Add(0);
                widthList.Add(Width / 4);
                widthList.Add(Width / 2);
                widthList.Add(Width / 4 * 3);
                widthList.Add(Width);
            }
        }
        catch (Exception exception)
        {
            // FindResource throws when the key is not found, so a missing resource only logs a
            // warning.
            Logger.LogWarning(exception, "Cannot find resource HistogramWidth");
        }
        var heightList = new List<double>();
        try
        {
            if (System.Windows.Application.Current.FindResource("HistogramInCurvesHeight") is double Height)
            {
                heightList.Add(0);
                heightList.Add(Height / 4);
                heightList.Add(Height / 2);
                heightList.Add(Height / 4 * 3);
                heightList.Add(Height);
            }
        }
        catch (Exception exception)
        {
            Logger.LogWarning(exception, "Cannot find resource HistogramInCurvesHeight");
        }

        HistogramView = new HistogramViewModel(widthList, heightList);
        // Starts with the default two-point diagonal curve.
        Reset();
    }

    public event Action OnChanged;

    public void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        var element = sender as UIElement;
        _mouseDown = true;
        _uiImageInspectorEventGroup.CurveDragged.Signal();
        // Capturing keeps move and up events arriving here while the cursor is outside the
        // element.
        element.CaptureMouse();
    }
    public void OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        try
        {
            // A release without a matching press on this element does nothing.
            if (_mouseDown)
            {
                _mouseDown = false;

                var element = sender as UIElement;
                _mouseDownPosition = e.GetPosition(element);
                element.ReleaseMouseCapture();

                // Bounds come from the rendered histogram view, not from the resource sizes.
                var histoFrameElement = this.HistogramView.GetView() as HistogramView;
                var histoHeight = histoFrameElement.ActualHeight;
                var histoWidth = histoFrameElement.ActualWidth;

                // A point is added only when no drag happened, the release is inside the area, and
                // no existing point lies within 10 px horizontally. With points at x=0 and x=256,
                // a release at x=5 is rejected because 0+10>5, while one at x=100 is accepted.
                if ((!_move) && _mouseDownPosition.X >= 0 && _mouseDownPosition.X <= histoWidth
                    && _mouseDownPosition.Y >= 0 && _mouseDownPosition.Y <= histoHeight
                    && !MousePoints.Any(p => p.X + 10 > _mouseDownPosition.X && p.X - 10 < _mouseDownPosition.X))
                {
                    MousePoints = InitMousePoints(_mouseDownPosition);
                    NotifyOfPropertyChange("MousePoints");
                }

                // Republishes even when nothing was added, then rebuilds the handles so RectItems
                // matches the committed points.
                SignalChange(histoWidth, histoHeight);
                RectItems.Clear();
                foreach (var p in MousePoints)
                {
                    RectItems.Add(new RectItem { Height = 10, Width = 10, X = p.X - 5, Y = p.Y - 5 });
                }
                MoveRectItems.Clear();
                _move = false;
                _uiImageInspectorEventGroup.CurveDraggedStop.Signal();
            }
        }
        catch (Exception ex)
        {
            Logger.LogInformation("Something went wrong in curves " + ex.Message);
        }


    }
    public void OnMouseMove(object sender, MouseEventArgs e)
    {
        var element = sender as UIElement;
        try
        {
            var histoFrameElement = this.HistogramView.GetView() as HistogramView;
            var histoHeight = histoFrameElement.ActualHeight;
            var histoWidth = histoFrameElement.ActualWidth;
            if (_mouseDown)
            {
                _mouseDownPosition = e.GetPosition(element);
                // Outside the area the method returns before updating the coordinate readout.
                if ((_mouseDownPosition.X < 0 || _mouseDownPosition.X > histoWidth || _mouseDownPosition.Y < 0 || _mouseDownPosition.Y > histoHeight))
                {
                    return;
                }
                // Ignores the 8 px corner squares at bottom-left and top-right, which cover every
                // grab position around the endpoints (0,height) and (width,0) that Reset creates,
                // so those endpoints cannot be dragged.
                if ((_mouseDownPosition.X < 8 && _mouseDownPosition.Y > histoHeight - 8) ||
                        (_mouseDownPosition.X > (histoWidth - 8) && _mouseDownPosition.Y < 8))
                {
                    return;
                }
                // Keeps dragged points off the leftmost pixel and the two rightmost pixels.
                if (_mouseDownPosition.X < 1 || _mouseDownPosition.X > histoWidth - 2)
                {
                    return;
                }
                // A point is grabbed when the cursor is strictly within 8 px of it on both axes.
                if (MousePoints.Any(p => _mouseDownPosition.X < p.X + 8 && _mouseDownPosition.X > p.X - 8 && _mouseDownPosition.Y < p.Y + 8 && _mouseDownPosition.Y > p.Y - 8))
                {

                    _movePoint = MousePoints.FirstOrDefault(p => _mouseDownPosition.X < p.X + 8 && _mouseDownPosition.X > p.X - 8 && _mouseDownPosition.Y < p.Y + 8 && _mouseDownPosition.Y > p.Y - 8);
                    // The point is replaced by the cursor position. On the next move event it is
                    // again the point under the cursor, so it follows the drag; re-sorting by X
                    // lets it pass its neighbours.
                    MousePoints = MovePoint(_mouseDownPosition, _movePoint);
                    NotifyOfPropertyChange("MousePoints");
                    _move = true;


                    SignalChange(histoWidth, histoHeight);
                    MoveRectItems.Clear();
                    double x;
                    double y;
                    if (_mouseDownPosition.X < 0)
                    {
                        x = 0;
                    }
                    else if (_mouseDownPosition.X > histoWidth)
                    {
                        x = histoWidth;
                    }
                    else
                    {
                        x = _mouseDownPosition.X;
                    }

                    if (_mouseDownPosition.Y < 0)
                    {
                        y = 0;
                    }
                    else if (_mouseDownPosition.Y > histoHeight)
                    {
                        y = histoHeight;
                    }
                    else
                    {
                        y = _mouseDownPosition.Y;
                    }

                    // Drag handle centred on the cursor; the clamping above keeps it inside the
                    // area.
                    MoveRectItems.Add(new RectItem { Height = 10, Width = 10, X = x - 5, Y = y - 5 });
                }
                else
                {
                    // With no point under the cursor, for example after a fast move leaves the 8
                    // px box, MousePoints is rebuilt from RectItems (handle X 95 becomes point X
                    // 100). This reverts an unfinished drag to the points as they were at the last
                    // release.
                    MousePoints.Clear();
                    foreach (var p in RectItems)
                    {
                        MousePoints.Add(new Point(p.X + 5, p.Y + 5));
                    }
                    SignalChange(histoWidth, histoHeight);

                    MoveRectItems.Clear();
                }
            }

            // The readout is updated on every move, pressed or not.
            var scaleX = Math.Floor(ScaleX(Mouse.GetPosition(element).X, histoWidth));
            var scaleY = Math.Floor(ScaleY(Mouse.GetPosition(element).Y, histoHeight));

            if (scaleX != oldMouseX)
            {
                MouseX = $"{scaleX}";
                oldMouseX = Math.Floor(ScaleX(Mouse.GetPosition(element).X, histoWidth));
            }
            if (scaleY != oldMouseY)
            {
                MouseY = $"{scaleY}";
                oldMouseY = Math.Floor(ScaleY(Mouse.GetPosition(element).Y, histoHeight));
            }
        }
        catch (Exception ex)
        {
            Logger.LogInformation("Could not update curves " + ex.Message);
        }
    }
    public void OnPopup(object sender, RoutedEventArgs e)
    {
        // Only mouse-button events open a menu.
        var element = e as MouseButtonEventArgs;
        if (element is null)
        {
            return;
        }
        var elementMouseDown = sender as UIElement;
        elementMouseDown.CaptureMouse();
        // Stored for OnRemove, which runs when a menu item is chosen.
        _mouseDownPosition = element.GetPosition(elementMouseDown);
        elementMouseDown.ReleaseMouseCapture();
        var histoFrameElement = this.HistogramView.GetView() as HistogramView;
        var histoHeight = histoFrameElement.ActualHeight;
        var histoWidth = histoFrameElement.ActualWidth;
        // No menu is shown for the fixed corner endpoints.
        if ((_mouseDownPosition.X < 8 && _mouseDownPosition.Y > histoHeight - 8) ||
                (_mouseDownPosition.X > (histoWidth - 8) && _mouseDownPosition.Y < 8))
        {
            return;
        }

        var source = element.OriginalSource as FrameworkElement;
        if (source is null)
        {
            return;
        }
        var fe = this.GetView() as FrameworkElement;
        if (fe is null)
        {
            return;
        }

        ContextMenu popupContext = null;

        // The menu is shown only when the click's original source is a Rectangle.
        switch (source)
        {
            case System.Windows.Shapes.Rectangle _:
                popupContext = fe.FindResource("PointPopupMenu") as ContextMenu;
                break;
        }

        if (popupContext is null)
        {
            return;
        }
        popupContext.PlacementTarget = sender as UIElement;
        // Opens at the mouse pointer.
        popupContext.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
        popupContext.IsOpen = true;
    }
    public void OnRestore()
    {
        Reset();
    }
    /// <summary>
    /// Removes every point within 8 px of the position recorded by OnPopup, then republishes and
    /// rebuilds the handles. The corner test depends only on that position, so a click in a corner
    /// removes nothing.
    /// </summary>
    public void OnRemove()
    {
        var histoFrameElement = this.HistogramView.GetView() as HistogramView;
        var histoHeight = histoFrameElement.ActualHeight;
        var histoWidth = histoFrameElement.ActualWidth;
        // Iterates a snapshot because MousePoints is replaced inside the loop.
        foreach (var p in MousePoints.ToList())
        {
            if ((_mouseDownPosition.X < 8 && _mouseDownPosition.Y > histoHeight - 8) ||
                (_mouseDownPosition.X > (histoWidth - 8) && _mouseDownPosition.Y < 8))
            {
                continue;
            }
            if (_mouseDownPosition.X < p.X + 8 && _mouseDownPosition.X > p.X - 8 && _mouseDownPosition.Y < p.Y + 8 && _mouseDownPosition.Y > p.Y - 8)
            {
                MousePoints = RemoveMousePoints(p);
                NotifyOfPropertyChange("MousePoints");
            }
        }
        SignalChange(histoWidth, histoHeight);
        RectItems.Clear();
        foreach (var p in MousePoints)
        {
            RectItems.Add(new RectItem { Height = 10, Width = 10, X = p.X - 5, Y = p.Y - 5 });
        }

        MoveRectItems.Clear();
    }

    /// <summary>
    /// The setter prefixes the text, so assigning "128" stores "X 128".
    /// </summary>
    public string MouseX
    {
        get
        {
            return _mouseX;
        }

        set
        {
            _mouseX = "X " + value;
            NotifyOfPropertyChange("MouseX");
        }
    }
    /// <summary>
    /// The setter prefixes the text, so assigning "128" stores "Y 128".
    /// </summary>
    public string MouseY
    {
        get
        {
            return _mouseY;
        }

        set
        {
            _mouseY = "Y " + value;
            NotifyOfPropertyChange("MouseY");
        }
    }

    /// <summary>
    /// Replaced with new collections by the helper methods, and change notification is raised by
    /// hand after each replacement.
    /// </summary>
    public PointCollection MousePoints { get; private set; }
    public HistogramViewModel HistogramView { get; private set; }
    /// <summary>
    /// Line segments built by SetPoints.
    /// </summary>
    public PathSegmentCollection Points { get; private set; }
    
    /// <summary>
    /// Default curve from bottom-left (0,height) to top-right (width,0), which scales to (0,0) and
    /// (255,255). Sizes come from the resources and fall back to 0 when a lookup fails.
    /// </summary>
    public void Reset()
    {
        var histoHeight = 0.0;
        var histoWidth = 0.0;

        try
        {
            if (System.Windows.Application.Current.FindResource("HistogramWidth") is double Width)
            {
                histoWidth = Width;
            }
        }
        catch (Exception exception)
        {
            Logger.LogWarning(exception, "Cannot find resource HistogramWidth");
        }

        try
        {
            if (System.Windows.Application.Current.FindResource("HistogramInCurvesHeight") is double Height)
            {
                histoHeight = Height;
            }
        }
        catch (Exception exception)
        {
            Logger.LogWarning(exception, "Cannot find resource HistogramInCurvesHeight");
        }

        MousePoints = new PointCollection
        {
            new Point(0, histoHeight),
            new Point(histoWidth, 0)
        };

        NotifyOfPropertyChange("MousePoints");
        SignalChange(histoWidth, histoHeight);
        RectItems.Clear();
        foreach (var p in MousePoints) {
            RectItems.Add(new RectItem { Height = 10, Width = 10, X = p.X - 5, Y = p.Y - 5 });
        }
        MoveRectItems.Clear();
    }

    /// <summary>
    /// Takes points normalised to 0–1 with Y pointing up and does not sort them. With width 256 and
    /// height 100, (0.5, 0.25) becomes (128, 75).
    /// </summary>
    public void Initialize(P1.ImageSdk.Point2D[] points)
    {
        var histoHeight = 0.0;
        var histoWidth = 0.0;

        try
        {
            if (System.Windows.Application.Current.FindResource("HistogramWidth") is double Width)
            {
                histoWidth = Width;
            }
        }
        catch (Exception exception)
        {
            Logger.LogWarning(exception, "Cannot find resource HistogramWidth");
        }

        try
        {
            if (System.Windows.Application.Current.FindResource("HistogramInCurvesHeight") is double Height)
            {
                histoHeight = Height;
            }
        }
        catch (Exception exception)
        {
            Logger.LogWarning(exception, "Cannot find resource HistogramInCurvesHeight");
        }

        var pc = new PointCollection();
        foreach(var p in points)
        {
            pc.Add(new Point(p.x * histoWidth,  histoHeight - p.y * histoHeight));
        }

        MousePoints = pc;
        NotifyOfPropertyChange("MousePoints");
        SignalChange(histoWidth, histoHeight);
        RectItems.Clear();
        foreach (var p in MousePoints)
        {
            RectItems.Add(new RectItem { Height = 10, Width = 10, X = p.X - 5, Y = p.Y - 5 });
        }

        MoveRectItems.Clear();
    }

    /// <summary>
    /// Delegates to the histogram view model.
    /// </summary>
    public void Clear()
    {
        HistogramView.Clear();
    }

    /// <summary>
    /// Callers pass either the rendered size or the resource size. ScaleX and ScaleY map each point
    /// to 0–255 with Y flipped before listeners are notified.
    /// </summary>
    public void SignalChange(double width, double height)
    {
        ScaledMousePoints.Clear();
        foreach (var p in MousePoints)
        {
            ScaledMousePoints.Add(new Point(ScaleX(p.X, width), ScaleY(p.Y, height)));
        }
        OnChanged?.Invoke();
    }

    /// <summary>
    /// Works on a copy: removes the first point equal to oldPoint, adds newPoint, sorts by X and
    /// drops exact duplicates. If oldPoint is absent, the new point is simply added.
    /// </summary>
    public PointCollection MovePoint(Point newPoint, Point oldPoint)
    {
        var tempPC = new List<Point>();
        foreach(var p in MousePoints)
        {
            tempPC.Add(new Point(p.X, p.Y));
        }
        tempPC.Remove(oldPoint);
        tempPC.Add(new Point(newPoint.X, newPoint.Y));
        tempPC = tempPC.OrderBy(p => p.X).Distinct().ToList();
        return new PointCollection(tempPC);
    }
    /// <summary>
    /// Returns a sorted copy with the extra point added; an exact duplicate is dropped by Distinct.
    /// </summary>
    public PointCollection InitMousePoints(Point points)
    {
        var tempPC = new List<Point>();
        foreach (var p in MousePoints)
        {
            tempPC.Add(new Point(p.X, p.Y));
        }
        tempPC.Add(new Point(points.X, points.Y));
        tempPC = tempPC.OrderBy(p => p.X).Distinct().ToList();
        return new PointCollection(tempPC);
    }
    /// <summary>
    /// Returns a sorted copy without the first point equal to the argument.
    /// </summary>
    public PointCollection RemoveMousePoints(Point points)
    {
        var tempPC = new List<Point>();
        foreach (var p in MousePoints)
        {
            tempPC.Add(new Point(p.X, p.Y));
        }
        tempPC.Remove(new Point(points.X, points.Y));
        tempPC = tempPC.OrderBy(p => p.X).Distinct().ToList();
        return new PointCollection(tempPC);
    }

    /// <summary>
    /// Sample i maps to x = i/255 × width and y = value/max × height, without the Y flip used for
    /// MousePoints. An empty array makes Max throw.
    /// </summary>
    public void SetPoints(double[] curvePoints)
    {
        var histoHeight = 0.0;
        var histoWidth = 0.0;

        try
        {
            if (System.Windows.Application.Current.FindResource("HistogramWidth") is double Width)
            {
                histoWidth = Width;
            }
        }
        catch (Exception exception)
        {
            Logger.LogWarning(exception, "Cannot find resource HistogramWidth");
        }

        try
        {
            if (System.Windows.Application.Current.FindResource("HistogramInCurvesHeight") is double Height)
            {
                histoHeight = Height;
            }
        }
        catch (Exception exception)
        {
            Logger.LogWarning(exception, "Cannot find resource HistogramInCurvesHeight");
        }

        var max = curvePoints.Max();

        var points = new PathSegmentCollection();
        for (int i = 0; i < curvePoints.Length; i ++)
        {
            // For example, with width 256, index 255 gives x=256; a value of 50 with max 200 and
            // height 100 gives y=25.
            points.Add(new LineSegment(new Point((i / 255.0) * histoWidth, (curvePoints[i] / max) * histoHeight), true));
        }

        Points = points;
        NotifyOfPropertyChange(() => Points);
    }
    /// <summary>
    /// Equals 255·x/width, so 0 maps to 0 and width maps to 255. With width 512, x=128 gives 63.75,
    /// which callers floor to 63.
    /// </summary>
    private double ScaleX(double x, double width)
    {
        return 255.0 / (width / x);
    }
    /// <summary>
    /// Flips the axis so that y=0 gives 255 and y=height gives 0. With height 200, y=50 gives
    /// 191.25.
    /// </summary>
    private double ScaleY(double y, double height)
    {
        return 255.0 - (255.0 / (height / y));
    }

    /// <summary>
    /// Plain position and size holder with no change notification, so the collections are cleared
    /// and refilled instead of editing items.
    /// </summary>
    public class RectItem
    {
        public double X { get; set; }
        public double Y { get; set; }

        public double Width { get; set; }
        public double Height { get; set; }
    }

}
