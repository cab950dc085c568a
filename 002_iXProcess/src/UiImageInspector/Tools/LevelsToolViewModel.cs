/*
 * Drives a levels editor drawn over a histogram: three vertical lines mark the black, white and
 * midtone levels, each held as a two-point PointCollection whose first point stays at the top and
 * whose second point, at the bottom, is the one that moves, with a 10×10 marker centered on it.
 * Mouse handlers pick a line near the pointer, drag its bottom point and write the resulting level
 * into the BlackValue, WhiteValue or MidtoneValue text properties. Those setters reposition the
 * line from the value, keep the midtone at its ratio between black and white, and call
 * SignalChange. SignalChange stores black and white on a 0–255 scale and the midtone as a ratio
 * from -1 at white to 1 at black, then raises OnChanged for the owner. GetAuto, Initialize and
 * Reset place all three lines from outside values; most placements read the width from the
 * HistogramWidth application resource, while the mouse handlers use the rendered width of the
 * histogram view.
 */
#pragma warning disable CS8602
#pragma warning disable CS8629
#pragma warning disable CS8767
#pragma warning disable CS8604
#pragma warning disable CS8603
#pragma warning disable CS8601
#pragma warning disable CS8625
#pragma warning disable CS8602
#pragma warning disable CS8618
#pragma warning disable CS8600
#pragma warning restore CS8600
using Caliburn.Micro;
using iXProcess.EventGroups;
using DalveRix.DataEvents;
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using static iXProcess.UiImageInspector.Tools.LevelsToolViewModel;

namespace iXProcess.UiImageInspector.Tools
{
    /// <summary>
    /// Screen comes from Caliburn.Micro and supplies NotifyOfPropertyChange and GetView, used
    /// throughout for bindings and for the popup.
    /// </summary>
    internal class LevelsToolViewModel : Screen
    {
        /// <summary>
        /// Raised by SignalChange after ScaledBlackPoints, ScaledWhitePoints and
        /// ScaledMidtonePoints are updated; listeners read those properties, as the event carries
        /// no arguments.
        /// </summary>
        public event Action OnChanged;

        /// <summary>
        /// Each marker collection is cleared and refilled with one RectItem whenever its line
        /// moves, so a bound items control draws a single handle per line.
        /// </summary>
        public ObservableCollection<RectItem> BlackPoint { get; set; } = new ObservableCollection<RectItem>();
        public ObservableCollection<RectItem> WhitePoint { get; set; } = new ObservableCollection<RectItem>();
        public ObservableCollection<RectItem> MidtonePoint { get; set; } = new ObservableCollection<RectItem>();
        /// <summary>
        /// True between OnMouseDown and OnMouseUp; OnMouseMove ignores movement while it is false.
        /// </summary>
        private bool _mouseDown;
        /// <summary>
        /// Holds the latest pointer position seen during a drag, not the position of the press.
        /// </summary>
        private Point _mouseDownPosition;
        /// <summary>
        /// Midtone ratio: 0 when the midtone sits halfway between the black and white bottoms, 1 at
        /// black, -1 at white; MidtonePointMove reads it to keep the midtone at the same relative
        /// spot when the other lines move.
        /// </summary>
        private double _scaledMidtone;
        private PointCollection _black;
        /// <summary>
        /// Text shown for each level after the setters clamp it: black and white hold 0..255,
        /// midtone -1..1.
        /// </summary>
        private string _blackValue;
        private string _whiteValue;
        private string _midtoneValue;
        /// <summary>
        /// Receives the LevelsDragged and LevelsDraggedStop signals that bracket a mouse drag.
        /// </summary>
        private UiImageInspectorEventGroup _uiImageInspectorEventGroup;
        /// <summary>
        /// ViewModel for the leveles tool
        /// </summary>
        public LevelsToolViewModel(UiImageInspectorEventGroup uiImageInspectorEventGroup)
        {
            _uiImageInspectorEventGroup = uiImageInspectorEventGroup;
            //Define width of the histogram
            List<double> xTickStops = new List<double>();

            // A missing resource makes FindResource throw, which is logged and leaves the tick
            // list empty; a resource that is not a double also leaves it empty.
            try
            {
                object widthResource = Application.Current.FindResource("HistogramWidth");

                if (widthResource is double)
                {
                    double width = (double)widthResource;

                    // Five evenly spaced ticks; for a width of 400 they fall at 0, 100, 200, 300
                    // and 400.
                    xTickStops.Add(0);
                    xTickStops.Add(width / 4);
                    xTickStops.Add(width / 2);
                    xTickStops.Add(width / 4 * 3);
                    xTickStops.Add(width);
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning(e, "Cannot find resource HistogramWidth", Array.Empty<object>());
            }

            //Define height of the histogram
            List<double> yTickStops = new List<double>();

            try
            {
                object heightResource = Application.Current.FindResource("HistogramInLevelsHeight");

                if (heightResource is double)
                {
                    double height = (double)heightResource;

                    // Same spacing on the vertical axis, e.g. height 200 gives 0, 50, 100, 150 and
                    // 200.
                    yTickStops.Add(0);
                    yTickStops.Add(height / 4);
                    yTickStops.Add(height / 2);
                    yTickStops.Add(height / 4 * 3);
                    yTickStops.Add(height);
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning(e, "Cannot find resource HistogramInLevelsHeight", Array.Empty<object>());
            }

            // Reset builds the three lines that every handler indexes into, so it runs last; it
            // also assigns the value properties, whose setters call SignalChange while OnChanged
            // still has no subscribers.
            HistogramView = new HistogramViewModel(xTickStops, yTickStops);
            Reset();
        }

        /// <summary>
        /// Triggered on mouse down in the histogram
        /// Define which line the user will drag
        /// </summary>
        public void OnMouseDown(object sender
            , MouseButtonEventArgs e
        )
        {
            UIElement element = sender as UIElement;

            _mouseDown = true;

            Point? position = e.GetPosition(element);

            // Hit test within 10 pixels either side of each line's bottom X, checked midtone
            // first, then white, then black, so when lines overlap the midtone wins. Each later
            // branch clears the flags of the earlier ones; a press away from every line sets no
            // flag, and OnMouseMove can still pick a line up once the pointer comes within 25
            // pixels.
            if (position.Value.X < MidtoneLine[1].X + 10 &&
                position.Value.X > MidtoneLine[1].X - 10)
            {
                MoveMidtone = true;
            }
            else if (position.Value.X < WhiteLine[1].X + 10 &&
                        position.Value.X > WhiteLine[1].X - 10)
            {
                MoveWhite = true;
                MoveMidtone = false;
            }
            else if (position.Value.X < BlackLine[1].X + 10 &&
                position.Value.X > BlackLine[1].X - 10)
            {
                MoveBlack = true;
                MoveMidtone = false;
                MoveWhite = false;
            }

            // Signalled on every press, whether or not a line was hit.
            _uiImageInspectorEventGroup.LevelsDragged.Signal();

            // Capturing the mouse keeps move and up events coming to this element while the
            // pointer is outside it, so releasing off the histogram still ends the drag.
            element.CaptureMouse();
        }
        /// <summary>
        /// Trigerred on mouse up in the histogram
        /// Inform parent of change
        /// </summary>
        public void OnMouseUp(object sender
            , MouseButtonEventArgs e
        )
        {
            // Clearing every flag lets the next press select any line.
            _mouseDown = false;
            MoveMidtone = false;
            MoveWhite = false;
            MoveBlack = false;
            (sender as UIElement).ReleaseMouseCapture();

            // Uses the rendered width of the histogram view, not the HistogramWidth resource, to
            // convert the lines to levels; the two give the same levels only when they match.
            double width = (HistogramView.GetView() as HistogramView).ActualWidth;

            SignalChange(width);

            // Closes the drag opened by LevelsDragged in OnMouseDown.
            _uiImageInspectorEventGroup.LevelsDraggedStop.Signal();
        }
        /// <summary>
        /// Update the position of the line draged
        /// </summary>
        public void OnMouseMove(object sender,
            MouseEventArgs e)
        {
            UIElement element = sender as UIElement;
            // Rendered width, used to clamp the dragged line and convert its X to a level.
            double histogramWidth = (HistogramView.GetView() as HistogramView).ActualWidth;

            if (_mouseDown)
            {
                _mouseDownPosition = e.GetPosition(element);

                // Tolerance here is 25 pixels, wider than the 10 of OnMouseDown, and each branch
                // is blocked while another line's flag is set, so a dragged line is not swapped
                // for another one it passes. Midtone is tested first.
                if (_mouseDownPosition.X < MidtoneLine[1].X + 25 &&
                    _mouseDownPosition.X > MidtoneLine[1].X - 25 && !MoveWhite && !MoveBlack)
                {
                    MoveMidtone = true;

                    // The midtone is clamped between the black and white bottoms, then its ratio
                    // is recomputed from the new position.
                    this.MidtoneLine = MoveMidtonePoint(_mouseDownPosition, MidtoneLine);
                    _scaledMidtone = UpdateMidtoneValue();
                    NotifyOfPropertyChange(nameof(MidtoneLine));
                    MidtonePoint.Clear();
                    MidtonePoint.Add(new RectItem()
                    {
                        Height = 10,
                        Width = 10,
                        X = MidtoneLine[1].X - 5,
                        Y = MidtoneLine[1].Y - 5
                    });
                    // Assigning the text runs the MidtoneValue setter, which takes the ratio
                    // rounded to two decimals, re-places the line through InjectMidtonePoint and
                    // calls SignalChange, so OnChanged fires on every move of the midtone.
                    MidtoneValue = $"{Math.Round(_scaledMidtone, 2)}";
                    NotifyOfPropertyChange(nameof(MidtoneValue));
                }
                else if (_mouseDownPosition.X < WhiteLine[1].X + 25 &&
                    _mouseDownPosition.X > WhiteLine[1].X - 25 && !MoveMidtone && !MoveBlack)
                {
                    MoveWhite = true;

                    // MovePoint clamps the bottom to 0..histogramWidth; nothing here keeps black
                    // left of white, so the two lines may cross.
                    this.WhiteLine = MovePoint(_mouseDownPosition, WhiteLine, histogramWidth);
                    NotifyOfPropertyChange(nameof(WhiteLine));
                    WhitePoint.Clear();
                    WhitePoint.Add(new RectItem()
                    {
                        Height = 10,
                        Width = 10,
                        X = WhiteLine[1].X - 5,
                        Y = WhiteLine[1].Y - 5
                    });
                    // The floored level goes through the WhiteValue setter, which moves the line
                    // again to that whole level using the HistogramWidth resource, so the line
                    // snaps to integer levels: with both widths 400, a pointer at 301 gives
                    // floor(191.9) = 191 and the line moves to 400 * 191 / 255 ≈ 299.6.
                    WhiteValue = $"{Math.Floor(ScaleX(WhiteLine[1].X, histogramWidth))}";
                    NotifyOfPropertyChange(nameof(WhiteValue));

                    // Keeps the midtone at its ratio between the new black and white positions.
                    MidtonePointMove(histogramWidth);
                }
                else if (_mouseDownPosition.X < BlackLine[1].X + 25 &&
                    _mouseDownPosition.X > BlackLine[1].X - 25 && !MoveMidtone && !MoveWhite)
                {
                    MoveBlack = true;

                    this.BlackLine = MovePoint(_mouseDownPosition, BlackLine, histogramWidth);
                    NotifyOfPropertyChange(nameof(BlackLine));
                    BlackPoint.Clear();
                    BlackPoint.Add(new RectItem()
                    {
                        Height = 10,
                        Width = 10,
                        X = BlackLine[1].X - 5,
                        Y = BlackLine[1].Y - 5
                    });
                    // Same snapping as for white: the BlackValue setter re-places the line at the
                    // floored level and calls SignalChange.
                    BlackValue = $"{Math.Floor(ScaleX(BlackLine[1].X, histogramWidth))}";
                    NotifyOfPropertyChange(nameof(BlackValue));

                    MidtonePointMove(histogramWidth);
                }
            }
        }
        /// <summary>
        /// Function used to define the midtone level according
        /// to black and white levels
        /// </summary>
        public void MidtonePointMove(double width)
        {
            // middle is halfway between the black and white bottoms; the midtone goes to middle -
            // (middle - black) * ratio, then MovePoint clamps it to 0..width. E.g. black 100,
            // white 300, ratio 0.5: middle 200, midtone 200 - 100 * 0.5 = 150.
            double middle = BlackLine[1].X + ((WhiteLine[1].X - BlackLine[1].X) / 2);
            MidtoneLine = MovePoint(new Point(middle - ((middle - BlackLine[1].X) * _scaledMidtone), 0), MidtoneLine, width);
            NotifyOfPropertyChange(nameof(MidtoneLine));
            MidtonePoint.Clear();
            MidtonePoint.Add(new RectItem()
            {
                Height = 10,
                Width = 10,
                X = MidtoneLine[1].X - 5,
                Y = MidtoneLine[1].Y - 5
            });
        }
        /// <summary>
        /// Function used to define position of the line midtone
        /// Return a pointCollection
        /// </summary>
        public PointCollection MoveMidtonePoint(Point points, PointCollection line)
        {
            // Keeps the top point and the bottom Y, and clamps the X of points between the black
            // and white bottoms.
            List<Point> list = new List<Point>();
            list.Add(new Point(line[0].X, line[0].Y));

            // Both orderings are handled because black and white can cross; e.g. black 300, white
            // 100 and a pointer at 350 gives 300.
            if (BlackLine[1].X < WhiteLine[1].X)
            {
                if (points.X <= BlackLine[1].X)
                {
                    list.Add(new Point(BlackLine[1].X, line[1].Y));
                }
                else if (points.X >= WhiteLine[1].X)
                {
                    list.Add(new Point(WhiteLine[1].X, line[1].Y));
                }
                else
                {
                    list.Add(new Point(points.X, line[1].Y));
                }
            }
            else
            {
                if (points.X >= BlackLine[1].X)
                {
                    list.Add(new Point(BlackLine[1].X, line[1].Y));
                }
                else if (points.X <= WhiteLine[1].X)
                {
                    list.Add(new Point(WhiteLine[1].X, line[1].Y));
                }
                else
                {
                    list.Add(new Point(points.X, line[1].Y));
                }
            }
            return new PointCollection(list);
        }
        /// <summary>
        /// Function used to define position of the line top black and white
        /// </summary>
        public PointCollection MovePoint(Point points, PointCollection line, double width)
        {
            // Clamps the X of points into 0..width; e.g. width 400 and X -12 gives 0, X 450 gives
            // 400. The top point and the bottom Y are kept, so a moved line slants from its fixed
            // top.
            List<Point> list = new List<Point>();
            list.Add(new Point(line[0].X, line[0].Y));

            if (points.X < 0)
            {
                list.Add(new Point(0, line[1].Y));
            }
            else if (points.X > width)
            {
                list.Add(new Point(width, line[1].Y));
            }
            else
            {
                list.Add(new Point(points.X, line[1].Y));
            }
            return new PointCollection(list);
        }
        /// <summary>
        /// Update the value of midtone level
        /// </summary>
        public double UpdateMidtoneValue()
        {
            // Inverse of ScaleMidtone: (middle - midtone) / (middle - black). With black 0 and
            // white 400, a midtone at 200 gives 0, 100 gives 0.5, 0 gives 1 and 400 gives -1.
            double middle = BlackLine[1].X + ((WhiteLine[1].X - BlackLine[1].X) / 2);
            return (middle - MidtoneLine[1].X) / (middle - BlackLine[1].X);
        }
        /// <summary>
        /// Update midtone level value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private double ScaleMidtone(double value)
        {
            double middle = BlackLine[1].X + ((WhiteLine[1].X - BlackLine[1].X) / 2);
            // Rearranged form of middle - value * (middle - black); with black 0, white 400 and
            // value 0.5 it gives 200 - 100 = 100, the X that UpdateMidtoneValue maps back to 0.5.
            return -middle * value + BlackLine[1].X * value + middle;
        }
        /// <summary>
        /// Inform parent of change
        /// Save variable because wait for a function
        /// </summary>
        public void SignalChange(double width)
        {
            // Levels are stored unfloored, unlike the text properties; e.g. width 400 and black at
            // 150 gives 95.625.
            ScaledBlackPoints = ScaleX(BlackLine[1].X, width);
            ScaledWhitePoints = ScaleX(WhiteLine[1].X, width);
            // Rounded to two decimals, matching what MidtoneValue shows.
            ScaledMidtonePoints = Math.Round(_scaledMidtone, 2);

            OnChanged?.Invoke();
        }

        /// <summary>
        /// Reset tool to autocontrast
        /// </summary>
        public void GetAuto(double blackValue
            , double whiteValue
            , int length
        )
        {
            double width = 0;

            try
            {
                object widthResource = Application.Current.FindResource("HistogramWidth");

                if (widthResource is double)
                {
                    double w = (double)widthResource;
                    width = w;
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning(e, "Cannot find resource HistogramWidth", Array.Empty<object>());
            }

            // Converts from histogram bins to pixels as value / length * width; e.g. black 64 with
            // length 256 and width 400 gives X 100, which MovePoint then clamps to 0..width.
            Point position = new Point(blackValue / (double)length * width, 0);
            Point position2 = new Point(whiteValue / (double)length * width, 0);
            this.BlackLine = MovePoint(position, BlackLine, width);
            NotifyOfPropertyChange(nameof(BlackLine));
            BlackPoint.Clear();
            BlackPoint.Add(new RectItem()
            {
                Height = 10,
                Width = 10,
                X = BlackLine[1].X - 5,
                Y = BlackLine[1].Y - 5
            });
            // The BlackValue setter then re-places the line at the floored level and calls
            // SignalChange, so OnChanged fires here and again for white.
            BlackValue = $"{Math.Floor(ScaleX(BlackLine[1].X, width))}";
            NotifyOfPropertyChange(nameof(BlackValue));

            this.WhiteLine = MovePoint(position2, WhiteLine, width);
            NotifyOfPropertyChange(nameof(WhiteLine));
            WhitePoint.Clear();
            WhitePoint.Add(new RectItem()
            {
                Height = 10,
                Width = 10,
                X = WhiteLine[1].X - 5,
                Y = WhiteLine[1].Y - 5
            });
            WhiteValue = $"{Math.Floor(ScaleX(WhiteLine[1].X, width))}";
            NotifyOfPropertyChange(nameof(WhiteValue));

            // Re-places the midtone at its current ratio between the new black and white
            // positions.
            MidtonePointMove(width);
        }
        /// <summary>
        /// Initialize tool with the given black, white and midtone values
        /// </summary>
        public void Initialize(double blackValue
            , double whiteValue
            , double midtoneValue
            , int length
        )
        {
            double width = 0;

            try
            {
                object widthResource = Application.Current.FindResource("HistogramWidth");

                if (widthResource is double)
                {
                    double w = (double)widthResource;
                    width = w;
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning(e, "Cannot find resource HistogramWidth", Array.Empty<object>());
            }

            Point position = new Point(blackValue / (double)length * width, 0);
            Point position2 = new Point(whiteValue / (double)length * width, 0);

            // Maps the midtone ratio to X as if black sat at 0 and white at width: width/2 - ratio
            // * width/2; e.g. width 400 and ratio 0.5 gives 100. MoveMidtonePoint then clamps it
            // between the current black and white bottoms.
            double scaledMidtone = (width / 2) - (midtoneValue * (width / 2));

            Point position3 = new Point(scaledMidtone, 0);

            this.MidtoneLine = MoveMidtonePoint(position3, MidtoneLine);
            // Set before the black and white moves so each MidtonePointMove below re-places the
            // midtone from this ratio against the new lines.
            _scaledMidtone = midtoneValue;
            NotifyOfPropertyChange(nameof(MidtoneLine));
            MidtonePoint.Clear();
            MidtonePoint.Add(new RectItem()
            {
                Height = 10,
                Width = 10,
                X = MidtoneLine[1].X - 5,
                Y = MidtoneLine[1].Y - 5
            });
            // The MidtoneValue setter re-places the midtone from the two-decimal ratio and calls
            // SignalChange.
            MidtoneValue = $"{Math.Round(_scaledMidtone, 2)}";
            NotifyOfPropertyChange(nameof(MidtoneValue));

            this.BlackLine = MovePoint(position, BlackLine, width);
            NotifyOfPropertyChange(nameof(BlackLine));
            BlackPoint.Clear();
            BlackPoint.Add(new RectItem()
            {
                Height = 10,
                Width = 10,
                X = BlackLine[1].X - 5,
                Y = BlackLine[1].Y - 5
            });
            BlackValue = $"{Math.Floor(ScaleX(BlackLine[1].X, width))}";
            NotifyOfPropertyChange(nameof(BlackValue));

            // Called after black and again after white so the midtone follows each step.
            MidtonePointMove(width);

            this.WhiteLine = MovePoint(position2, WhiteLine, width);
            NotifyOfPropertyChange(nameof(WhiteLine));
            WhitePoint.Clear();
            WhitePoint.Add(new RectItem()
            {
                Height = 10,
                Width = 10,
                X = WhiteLine[1].X - 5,
                Y = WhiteLine[1].Y - 5
            });
            WhiteValue = $"{Math.Floor(ScaleX(WhiteLine[1].X, width))}";
            NotifyOfPropertyChange(nameof(WhiteValue));

            MidtonePointMove(width);
        }

        /// <summary>
        /// Used to open popups like the help or settings
        /// </summary>
        public void OnPopup(object sender, RoutedEventArgs e)
        {
            // Returns when the view is not attached or is not a FrameworkElement.
            if (GetView() is not FrameworkElement view)
            {
                return;
            }

            // PopupMenu must resolve to a ContextMenu from the view's resources; otherwise nothing
            // opens.
            var contextMenu = view.FindResource("PopupMenu") as ContextMenu;

            if (contextMenu != null)
            {
                // Opens at the pointer, anchored to the element that raised the event.
                contextMenu.PlacementTarget = sender as UIElement;
                contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                contextMenu.IsOpen = true;
            }
        }
        /// <summary>
        /// Reset tool to initial position
        /// </summary>
        public void OnRestore()
        {
            Reset();
        }

        #region TextBox

        public string BlackValue
        {
            get
            {
                return _blackValue;
            }

            set
            {
                // Text that does not parse becomes 0, and parsed values are clamped to 0..255; the
                // stored text is rewritten in those cases so the box shows the corrected value.
                _blackValue = value;

                double valueDouble = 0;
                if (!double.TryParse(_blackValue, out valueDouble))
                {
                    valueDouble = 0;
                    _blackValue = valueDouble.ToString();
                }
                if (valueDouble > 255)
                {
                    valueDouble = 255;
                    _blackValue = valueDouble.ToString();
                }
                if (valueDouble < 0)
                {
                    valueDouble = 0;
                    _blackValue = valueDouble.ToString();
                }

                double width = 0;

                try
                {
                    object widthResource = Application.Current.FindResource("HistogramWidth");

                    if (widthResource is double)
                    {
                        double w = (double)widthResource;
                        width = w;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogWarning(e, "Cannot find resource HistogramWidth", Array.Empty<object>());
                }

                // InjectPoint places the bottom at width * level / 255; e.g. width 400 and level
                // 128 gives about 200.8.
                BlackLine = InjectPoint(valueDouble, BlackLine, width);
                NotifyOfPropertyChange(nameof(BlackLine));

                BlackPoint.Clear();
                BlackPoint.Add(new RectItem()
                {
                    Height = 10,
                    Width = 10,
                    X = BlackLine[1].X - 5,
                    Y = BlackLine[1].Y - 5
                });

                // The midtone follows at its current ratio before SignalChange reports the levels.
                MidtonePointMove(width);

                SignalChange(width);

                // Raised last so bindings read the corrected text.
                NotifyOfPropertyChange(() => BlackValue);
            }
        }
        public string WhiteValue
        {
            get
            {
                return _whiteValue;
            }

            set
            {
                // Unparseable text becomes 255 here, not 0, so a cleared box puts white at the
                // right edge.
                _whiteValue = value;

                double valueDouble = 0;
                if (!double.TryParse(_whiteValue, out valueDouble))
                {
                    valueDouble = 255;
                    _whiteValue = valueDouble.ToString();
                }
                if (valueDouble > 255)
                {
                    valueDouble = 255;
                    _whiteValue = valueDouble.ToString();
                }
                if (valueDouble < 0)
                {
                    valueDouble = 0;
                    _whiteValue = valueDouble.ToString();
                }

                double width = 0;

                try
                {
                    object widthResource = Application.Current.FindResource("HistogramWidth");

                    if (widthResource is double)
                    {
                        double w = (double)widthResource;
                        width = w;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogWarning(e, "Cannot find resource HistogramWidth", Array.Empty<object>());
                }

                WhiteLine = InjectPoint(valueDouble, WhiteLine, width);
                NotifyOfPropertyChange(nameof(WhiteLine));

                WhitePoint.Clear();
                WhitePoint.Add(new RectItem()
                {
                    Height = 10,
                    Width = 10,
                    X = WhiteLine[1].X - 5,
                    Y = WhiteLine[1].Y - 5
                });

                // The midtone follows at its current ratio before SignalChange reports the levels.
                MidtonePointMove(width);

                SignalChange(width);

                NotifyOfPropertyChange(() => WhiteValue);
            }
        }
        public string MidtoneValue
        {
            get
            {
                return _midtoneValue;
            }

            set
            {
                // Range is -1..1, and unparseable text becomes 0.
                _midtoneValue = value;

                double valueDouble = 0;
                if (!double.TryParse(_midtoneValue, out valueDouble))
                {
                    valueDouble = 0;
                    _midtoneValue = valueDouble.ToString();
                }
                if (valueDouble > 1)
                {
                    valueDouble = 1;
                    _midtoneValue = valueDouble.ToString();
                }
                if (valueDouble < -1)
                {
                    valueDouble = -1;
                    _midtoneValue = valueDouble.ToString();
                }
                // Rewrites any zero, such as "0.00" or "-0", as the text of 0 itself.
                if (valueDouble == 0)
                {
                    valueDouble = 0;
                    _midtoneValue = valueDouble.ToString();
                }

                // Stored before the line moves, so later MidtonePointMove calls use the typed
                // ratio.
                _scaledMidtone = valueDouble;

                double width = 0;

                try
                {
                    object widthResource = Application.Current.FindResource("HistogramWidth");

                    if (widthResource is double)
                    {
                        double w = (double)widthResource;
                        width = w;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogWarning(e, "Cannot find resource HistogramWidth", Array.Empty<object>());
                }

                // The midtone is placed straight from the ratio against the current black and
                // white bottoms through ScaleMidtone, so no MidtonePointMove is needed here.
                MidtoneLine = InjectMidtonePoint(valueDouble, MidtoneLine, width);
                NotifyOfPropertyChange(nameof(MidtoneLine));
                MidtonePoint.Clear();
                MidtonePoint.Add(new RectItem()
                {
                    Height = 10,
                    Width = 10,
                    X = MidtoneLine[1].X - 5,
                    Y = MidtoneLine[1].Y - 5
                });

                SignalChange(width);

                NotifyOfPropertyChange(() => MidtoneValue);
            }
        }

        /// <summary>
        /// Set only by Reset, from the top X of the black and white lines.
        /// </summary>
        public string BlackTopValue { get; set; }
        public string WhiteTopValue { get; set; }
        /// <summary>
        /// Written by SignalChange for OnChanged listeners: black and white on 0..255, midtone as a
        /// two-decimal ratio.
        /// </summary>
        public double ScaledBlackPoints { get; set; }
        public double ScaledWhitePoints { get; set; }
        public double ScaledMidtonePoints { get; set; }

        #endregion


        /// <summary>
        /// Created once in the constructor with the tick stops; Clear delegates to it and the mouse
        /// handlers read its view's ActualWidth.
        /// </summary>
        public HistogramViewModel HistogramView { get; private set; }
        /// <summary>
        /// Black level line
        /// </summary>
        public PointCollection BlackLine
        {
            get
            {
                return _black;
            }

            set
            {
                // Raises change notification itself, unlike WhiteLine and MidtoneLine, whose
                // callers notify after assigning.
                _black = value;
                NotifyOfPropertyChange(() => BlackLine);
            }
        }
        /// <summary>
        /// White level line
        /// </summary>
        public PointCollection WhiteLine { get; private set; }
        /// <summary>
        /// Midtone level line
        /// </summary>
        public PointCollection MidtoneLine { get; private set; }
        /// <summary>
        /// Move midtone line
        /// </summary>
        public bool MoveMidtone { get; private set; }
        /// <summary>
        /// Move white line
        /// </summary>
        public bool MoveWhite { get; private set; }
        /// <summary>
        /// Move black line
        /// </summary>
        public bool MoveBlack { get; private set; }
        /// <summary>
        /// Ticks
        /// </summary>
        public class RectItem
        {
            /// <summary>
            /// Top-left corner of a marker; every marker is built 5 back from a line's bottom point
            /// so the 10×10 box is centered on it.
            /// </summary>
            public double X { get; set; }
            public double Y { get; set; }
            public double Width { get; set; }
            public double Height { get; set; }
        }
        /// <summary>
        /// Scale a value by histogram width
        /// </summary>
        private double ScaleX(double x, double width)
        {
            // Pixel X to a 0..255 level, equal to 255 * x / width; e.g. x 200 and width 400 give
            // 127.5. An x of 0 gives 0 for a positive width, since width / 0 is infinity.
            return (255.0) / (width / x);
        }
        /// <summary>
        /// Scale a value by histogram height
        /// </summary>
        private double ScaleY(double y, double height)
        {
            // Gives 256 at y 0 and 0 at the full height; e.g. y 50 and height 200 give 256 - 64 =
            // 192.
            return 256 - ((256.0) / (height / y));
        }
        /// <summary>
        /// Scale a value by histogram
        /// </summary>
        private double ScaleXLine(double v, double width)
        {
            // Inverse of ScaleX: level 255 maps to width and 0 to 0.
            return width * v / 255.0;
        }
        /// <summary>
        /// Function use to define position of a line 
        /// point used when we change black, white, midtone in parameters
        /// Return a pointCollection
        /// </summary>
        public PointCollection InjectPoint(double point, PointCollection line, double width)
        {
            // Keeps the top point and the bottom Y and sets the bottom X from the level.
            List<Point> list = new List<Point>();
            list.Add(new Point(line[0].X, line[0].Y));
            double num = ScaleXLine(point, width);
            list.Add(new Point(num, line[1].Y));

            return new PointCollection(list);
        }
        /// <summary>
        /// Like the simple version but this one take component values
        /// </summary>
        public PointCollection InjectMidtonePoint(double point, PointCollection line, double width)
        {
            List<Point> list = new List<Point>();
            list.Add(new Point(line[0].X, line[0].Y));
            // The ratio goes through ScaleMidtone against the current black and white bottoms, so
            // width is not used.
            double num = ScaleMidtone(point);
            list.Add(new Point(num, line[1].Y));

            return new PointCollection(list);
        }
        #region Textbox Control

        /// <summary>
        /// Trigerred when you press enter in textbox for update value
        /// </summary>
        public void TextBoxEnterUpdate(ActionExecutionContext context)
        {
            // Keys other than Return are ignored, and so is any source that is not a TextBox.
            KeyEventArgs eventArgs = context.EventArgs as KeyEventArgs;

            TextBox textBox = context.Source as TextBox;

            if (textBox == null)
            {
                return;
            }

            if (eventArgs.Key == Key.Return)
            {
                DependencyProperty dp = TextBox.TextProperty;
                // Pushes the typed text to the bound source property now, running the setters that
                // clamp the value and move the line.
                BindingExpression bindingExpr = BindingOperations.GetBindingExpression(textBox, dp);
                if (bindingExpr != null)
                {
                    // Trigger a manual update of the binding
                    bindingExpr.UpdateSource();
                    // Clearing keyboard focus and then focusing the nearest focusable ancestor
                    // moves focus out of the box.
                    Keyboard.ClearFocus();
                }

                // Starts from the logical parent, then climbs the visual tree.
                DependencyObject parent = textBox.Parent;
                while (parent != null)
                {
                    UIElement parentElement = parent as UIElement;
                    if (parentElement != null && parentElement.Focusable)
                    {
                        parentElement.Focus();
                        break;
                    }

                    parent = VisualTreeHelper.GetParent(parent);
                }
            }
        }
        /// <summary>
        /// Check if the value is not integers
        /// </summary>
        public void CheckText(object sender, EventArgs e)
        {
            if (e is TextCompositionEventArgs args)
            {
                // Marks the input handled, which drops it, when it holds any character other than
                // a digit; this tests each typed piece, not the box's whole text.
                args.Handled = Regex.IsMatch(args.Text, "[^0-9]+");
            }
        }
        /// <summary>
        /// Check if is number or integer
        /// </summary>
        public void CheckText2(object sender, EventArgs e)
        {
            if (e is TextCompositionEventArgs args)
            {
                // Also lets '.' and '-' through so decimals and negative values can be typed;
                // their position and count are not checked here.
                args.Handled = Regex.IsMatch(args.Text, "[^0-9.-]+");
            }
        }

        #endregion

        /// <summary>
        /// Clear histogram
        /// </summary>
        public void Clear()
        {
            // Delegates to the histogram; the lines and values are left as they are.
            HistogramView.Clear();
        }
        /// <summary>
        /// Reset the lines to their initial position
        /// </summary>
        public void Reset()
        {
            double histogramWidth = 0;

            try
            {
                object widthResource = Application.Current.FindResource("HistogramWidth");

                if (widthResource is double)
                {
                    double width = (double)widthResource;
                    histogramWidth = width;
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning(e, "Cannot find resource HistogramWidth", Array.Empty<object>());
            }

            double histogramHeight = 0;

            try
            {
                object heightResource = Application.Current.FindResource("HistogramInLevelsHeight");

                if (heightResource is double)
                {
                    double height = (double)heightResource;
                    histogramHeight = height;
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning(e, "Cannot find resource HistogramInLevelsHeight", Array.Empty<object>());
            }

            // Lines start vertical: black at X 0, white at the full width, midtone halfway, each
            // from Y 0 at the top to the histogram height at the bottom.
            this.BlackLine = new PointCollection()
            {
                new Point(0,0),
                new Point(0,histogramHeight),
            };
            NotifyOfPropertyChange(nameof(BlackLine));
            this.WhiteLine = new PointCollection()
            {
                new Point(histogramWidth,0),
                new Point(histogramWidth,histogramHeight),
            };
            NotifyOfPropertyChange(nameof(WhiteLine));
            this.MidtoneLine = new PointCollection()
            {
                new Point(histogramWidth/2,0),
                new Point(histogramWidth/2,histogramHeight),
            };
            NotifyOfPropertyChange(nameof(MidtoneLine));

            BlackPoint.Clear();
            BlackPoint.Add(new RectItem()
            {
                Height = 10,
                Width = 10,
                X = BlackLine[1].X - 5,
                Y = BlackLine[1].Y - 5
            });
            WhitePoint.Clear();
            WhitePoint.Add(new RectItem()
            {
                Height = 10,
                Width = 10,
                X = WhiteLine[1].X - 5,
                Y = WhiteLine[1].Y - 5
            });
            MidtonePoint.Clear();
            MidtonePoint.Add(new RectItem()
            {
                Height = 10,
                Width = 10,
                X = MidtoneLine[1].X - 5,
                Y = MidtoneLine[1].Y - 5
            });

            // These assignments run the setters, so black becomes 0 and white 255 and each calls
            // SignalChange; the black and white setters re-place the midtone with the previous
            // ratio until MidtoneValue resets it below.
            BlackValue = $"{Math.Floor(ScaleX(BlackLine[1].X, histogramWidth))}";
            BlackTopValue = $"{Math.Floor(ScaleX(BlackLine[0].X, histogramWidth))}";
            NotifyOfPropertyChange(nameof(BlackValue));
            NotifyOfPropertyChange(nameof(BlackTopValue));

            WhiteValue = $"{Math.Floor(ScaleX(WhiteLine[1].X, histogramWidth))}";
            WhiteTopValue = $"{Math.Floor(ScaleX(WhiteLine[0].X, histogramWidth))}";
            NotifyOfPropertyChange(nameof(WhiteValue));
            NotifyOfPropertyChange(nameof(WhiteTopValue));

            // Cleared before MidtoneValue so the setter and any later MidtonePointMove use ratio
            // 0, placing the midtone halfway.
            _scaledMidtone = 0;
            MidtoneValue = $"{Math.Round(_scaledMidtone, 2)}";
            NotifyOfPropertyChange(nameof(MidtoneValue));
        }
    }
}
