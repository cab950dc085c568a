/*
 * Draws a luminosity profile of the currently selected line onto a canvas, with three points per
 * image: the previous-overlap value, the image's own value and the next-overlap value. Points are
 * centred on the line's mean luminosity and amplified before drawing, and optional label text and
 * two trend graphs can be added. Every redraw goes through LoadChart, which runs when the view
 * supplies its canvas, when the tab becomes visible on a different line, when the selected image
 * moves to another line, on resize, and whenever a display option or scale changes. Menu entries
 * and keyboard shortcuts drive the same properties and methods, and nothing is drawn until
 * OnViewAvailable has provided the canvas.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;
using System.Windows;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector
{
    class TabLineViewModel : Tab
    {
        private TabLineView _view;
        private Canvas _canvas;
        /// <summary>
        /// Starts at -1, so the first OnVisible sees a difference from any non-negative
        /// LineListIndex and loads the chart.
        /// </summary>
        private int _lineIndex = -1;
        private bool _showExposureParametersInLabels = false;
        private bool _showLuminosityInLabels = false;
        /// <summary>
        /// Holds one of the TabCanvasLineLuminosityMode constants and decides which values replace
        /// the topology luminosities in LoadChart.
        /// </summary>
        private int _showLuminosityMode = TabCanvasLineLuminosityMode.ShowOriginal;
        /// <summary>
        /// 0 fits the canvas (MinWidth 0), 1 gives 30 px per image, and any other value gives 100
        /// px per image; 2 is the starting value.
        /// </summary>
        private int _scale = 2;
        private bool _drawTrendLineY = false;
        private bool _drawTrendLineX = false;


        /// <summary>
        /// The shortcut letters passed to the menu match the keys handled in OnPreviewKeyDown, and
        /// option entries receive property names through nameof, so renaming a property keeps the
        /// menu link intact.
        /// </summary>
        public TabLineViewModel(string title, int no, InspectorViewModel inspector) : base(title, no, inspector)
        {
            AddOptionMenu("Show Exp Parameter", "E", nameof(ShowExposureParametersInLabels));
            AddOptionMenu("Show Luminosity", "L", nameof(ShowLuminosityInLabels));
            AddOptionMenu("Show Trend X", "X", nameof(DrawTrendLineX));
            AddOptionMenu("Show Trend Y", "Y", nameof(DrawTrendLineY));
            AddMenuSeparator();
            AddOptionMenu("Show Average", "A", nameof(ShowAverage));
            AddOptionMenu("Show MidTones", "M", nameof(ShowMidTones));
            AddOptionMenu("Automatic Avg/Mid", "O", nameof(ShowOriginal));
            AddMenuSeparator();
            AddActionMenu("Large Scale", "+", SetScaleLarge);
            AddActionMenu("Small Scale", "-", SetScaleSmall);
            AddActionMenu("Fit", "F", SetScaleAll);
        }

        /// <summary>
        /// Toggles go through the properties so their setters trigger the redraw; A, M and O select
        /// a mode instead of toggling. Each recognised key is marked handled, while any other key
        /// is left for other handlers.
        /// </summary>
        public override void OnPreviewKeyDown(object sender, KeyEventArgs args)
        {
            switch (args.Key)
            {
                case Key.E:
                    ShowExposureParametersInLabels = !ShowExposureParametersInLabels;
                    args.Handled = true;
                    break;
                case Key.Y:
                    DrawTrendLineY = !DrawTrendLineY;
                    args.Handled = true;
                    break;
                case Key.L:
                    ShowLuminosityInLabels = !ShowLuminosityInLabels;
                    args.Handled = true;
                    break;
                case Key.X:
                    DrawTrendLineX = !DrawTrendLineX;
                    args.Handled = true;
                    break;
                case Key.F:
                    SetScaleAll();
                    args.Handled = true;
                    break;
                case Key.Add:
                case Key.OemPlus:
                    SetScaleLarge();
                    args.Handled = true;
                    break;
                case Key.Subtract:
                case Key.OemMinus:
                    SetScaleSmall();
                    args.Handled = true;
                    break;
                case Key.A:
                    SetLuminosityMode(TabCanvasLineLuminosityMode.ShowAverage, true);
                    args.Handled = true;
                    break;
                case Key.M:
                    SetLuminosityMode(TabCanvasLineLuminosityMode.ShowMidTones, true);
                    args.Handled = true;
                    break;
                case Key.O:
                    SetLuminosityMode(TabCanvasLineLuminosityMode.ShowOriginal, true);
                    args.Handled = true;
                    break;
                default: 
                    break;
            }
        }

        /// <summary>
        /// Redraws only when the inspector's line index differs from the one last drawn, so
        /// returning to the same line keeps the existing chart.
        /// </summary>
        protected override void OnVisible()
        {
            Inspector.SelectedImageIndexChanged += OnSelectedImageChanged;
            if (_lineIndex != Inspector.LineListIndex) {
                _lineIndex = Inspector.LineListIndex;
                LoadChart();
            }
        }

        /// <summary>
        /// Any view that is not a TabLineView is ignored, and LoadChart stays a no-op until this
        /// has stored the canvas.
        /// </summary>
        protected override void OnViewAvailable(object view)
        {
            if (view is TabLineView tabLineView)
            {
                _view = tabLineView;
                _canvas = tabLineView.Canvas;
                LoadChart();
            }
        }

        /// <summary>
        /// Changing the image within the same line does not redraw; only a change of line does.
        /// </summary>
        private void OnSelectedImageChanged(int lineIndex, int imageIndex)
        {
            if (_lineIndex != lineIndex) {
                _lineIndex = lineIndex;
                LoadChart();
            }
        }

        public void OnSizeChanged(object sender) => LoadChart();

        private void LoadChart()
        {
            // Called from many places, including before the view exists.
            if (_canvas == null) {
                return;
            }
            // With no topology or previews, the canvas is cleared so stale graphs do not remain.
            if (Inspector.Topology == null ||
                Inspector.Topology.Count == 0 ||
                Inspector.PreviewList == null ||
                Inspector.PreviewList.Count == 0) {
                Inspector.Status = "Nothing to display";
                _canvas.Children.Clear();
                return;
            }

            // _lineIndex is a position in LineList, and the value found there is the line number
            // compared with each node's LineNo below.
            var selectedLine = Inspector.LineList[_lineIndex];
            Inspector.Status = $"Line {selectedLine}";

            // Deviations from the mean are multiplied by this; with a mean of 120, a value of 130
            // is plotted as 100.
            var gain = 10.0;
            // The sorted dictionaries are keyed by NoInLine, so images come out in in-line order
            // whatever order Topology enumerates them in; a repeated NoInLine on one line makes
            // Add throw.
            var dict = new SortedDictionary<int, double[]>();
            var labels = new SortedDictionary<int, string>();
            var labels2 = new SortedDictionary<int, string>();
            var yValues = new List<double>();
            foreach (var node in Inspector.Topology.Values.Where(n => n.ImageData.LineNo == selectedLine)) {
                // The order is previous overlap, own value, next overlap, giving the three steps
                // drawn per image.
                var coords = new double[] {
                    node.PreviousInLineOverlapLuminosity,
                    node.Luminosity,
                    node.NextInLineOverlapLuminosity
                };
                // Images without a preview keep the topology values. In the other modes, the Front
                // overlap replaces index 2 and the Back overlap replaces index 0, each only when
                // GetOverlapImage returns non-null.
                if (Inspector.PreviewList.TryGetValue(node.ImageData.UniqueID, out var preview)) {
                    switch (_showLuminosityMode) {
                        case TabCanvasLineLuminosityMode.ShowOriginal:
                            break;
                        case TabCanvasLineLuminosityMode.ShowAverage: {
                                coords[1] = preview.AverageLuminosity;
                                if (node.Front != null)
                                    if (preview.GetOverlapImage(node.Front.Overlap, out var frontLuminosity, out _) != null)
                                        coords[2] = frontLuminosity;
                                if (node.Back != null)
                                    if (preview.GetOverlapImage(node.Back.Overlap, out var backLuminosity, out _) != null)
                                        coords[0] = backLuminosity;
                            }
                            break;
                        // Same substitution as the average mode, but it reads the second out value
                        // of GetOverlapImage.
                        case TabCanvasLineLuminosityMode.ShowMidTones: {
                                coords[1] = preview.MidToneLuminosity;
                                if (node.Front != null)
                                    if (preview.GetOverlapImage(node.Front.Overlap, out _, out var frontMidTone) != null)
                                        coords[2] = frontMidTone;
                                if (node.Back != null)
                                    if (preview.GetOverlapImage(node.Back.Overlap, out _, out var backMidTone) != null)
                                        coords[0] = backMidTone;
                            }
                            break;
                        default:
                            break;
                    }
                }
                // This takes the topology luminosity, not the substituted coords, so the centring
                // mean does not change with the luminosity mode.
                yValues.Add(node.Luminosity);
                dict.Add(node.ImageData.NoInLine, coords);

                var xText = $"#{node.ImageData.NoInLine}";
                labels.Add(node.ImageData.NoInLine, xText);

                var imageData = node.ImageData;
                var diagText = $"#{imageData.NoInLine}";
                if (_showExposureParametersInLabels)
                    diagText += $"\nISO:{imageData.ISO}\nAv:{imageData.Aperture:F2}\nTv:{imageData.ShutterSpeed:F4}";
                if (_showLuminosityInLabels) {
                    var Direction = node.IsLineFlownBackwards ? "Bwd" : "Fwd";
                    // Prints the coords after any mode substitution, rounded to whole numbers.
                    diagText += $"\n[{coords[0]:F0} {coords[1]:F0} {coords[2]:F0}]";
                    diagText += "\n" + Direction;
                }
                labels2.Add(node.ImageData.NoInLine, diagText);
            }

            var xLabels = new List<string>();
            var xLabels2 = new List<string>();
            var points = new List<double>();
            // Flattens to three points per image in NoInLine order; two images yield two labels of
            // each kind and six points.
            foreach (var kvp in dict) {
                xLabels.Add(labels[kvp.Key]);
                xLabels2.Add(labels2[kvp.Key]);
                foreach (var point in kvp.Value)
                    points.Add(point);
            }
            // Enumerable.Average throws on an empty sequence, so at least one node must belong to
            // the selected line. With luminosities 110 and 130, the mean is 120, and those points
            // become -100 and 100.
            var avgTotal = yValues.Average();
            for (var i = 0; i < points.Count; i++)
                points[i] = (points[i] - avgTotal) * gain;

            var height = _canvas.ActualHeight;

            var unitX = dict.Count;
            // For 12 images, scale 1 sets MinWidth to 360 and the default scale sets it to 1200.
            switch (_scale) {
                case 0:
                    _canvas.MinWidth = 0;
                    break;
                case 1:
                    _canvas.MinWidth = unitX * 30;
                    break;
                default:
                    _canvas.MinWidth = unitX * 100;
                    break;
            }

            var x1 = 0d;
            var x2 = height / 2d;

            CanvasDrawing.DrawAxis(_canvas);
            CanvasDrawing.DrawLabels(_canvas, xLabels, x1, x2, Brushes.White);
            CanvasDrawing.DrawStepGraph(_canvas, points, Brushes.White, 3);

            // The diagnostic labels are drawn as a second row, at position 0 rather than half the
            // height.
            var y2 = 0d;
            CanvasDrawing.DrawLabels(_canvas, xLabels2, x1, y2, Brushes.White);

            // Each image adds two values: H = A0 + Ax and L = Ax, each plotted as Luminosity *
            // factor - Luminosity. With luminosity 100, A0 0.1 and Ax 0.95, this gives 5 and -5.
            // These values are neither centred on avgTotal nor multiplied by gain.
            if(_drawTrendLineY) {
                var values2 = new List<double>();
                // Ordered by NoInLine so the trend segments line up with the step graph; the X
                // trend below uses the same order.
                foreach (var node in Inspector.Topology.Values.Where(n => n.ImageData.LineNo == selectedLine).OrderBy(node => node.ImageData.NoInLine)) {
                    if (Inspector.PreviewList.TryGetValue(node.ImageData.UniqueID, out var preview)) {
                        preview.GetCoefficientsY(out var A0, out var Ax);
                        var valueH = A0 + Ax;
                        var valueL = Ax;
                        // Backward-flown images put L first; forward ones put H first.
                        if (node.IsLineFlownBackwards) {
                            values2.Add(node.Luminosity * valueL - node.Luminosity);
                            values2.Add(node.Luminosity * valueH - node.Luminosity);
                        }
                        else {
                            values2.Add(node.Luminosity * valueH - node.Luminosity);
                            values2.Add(node.Luminosity * valueL - node.Luminosity);
                        }
                    }
                }
                CanvasDrawing.DrawTrendGraph(_canvas, values2, Brushes.Silver);
            }
            if(_drawTrendLineX) {
                var values2 = new List<double>();
                // Uses IsLeftSideNext to pick the order: H first when true, L first otherwise.
                foreach (var node in Inspector.Topology.Values.Where(n => n.ImageData.LineNo == selectedLine).OrderBy(node => node.ImageData.NoInLine)) {
                    if (Inspector.PreviewList.TryGetValue(node.ImageData.UniqueID, out var preview)) {
                        preview.GetCoefficientsX(out var A0, out var Ax);
                        var valueH = A0 + Ax;
                        var valueL = Ax;
                        if (node.IsLeftSideNext) {
                            values2.Add(node.Luminosity * valueH - node.Luminosity);
                            values2.Add(node.Luminosity * valueL - node.Luminosity);
                        }
                        else {
                            values2.Add(node.Luminosity * valueL - node.Luminosity);
                            values2.Add(node.Luminosity * valueH - node.Luminosity);
                        }
                    }
                }
                CanvasDrawing.DrawTrendGraph(_canvas, values2, Brushes.Yellow);
            }

            // Replaces the earlier "Line N" status once drawing has finished.
            Inspector.Status = $"Line {selectedLine} Avg: {avgTotal:F2}";
        }

        /// <summary>
        /// Each scale method sets _scale and redraws at once; this one restores the starting scale.
        /// </summary>
        public void SetScaleLarge()
        {
            _scale = 2;
            LoadChart();
        }
        public void SetScaleSmall()
        {
            _scale = 1;
            LoadChart();
        }


        public void SetScaleAll()
        {
            _scale = 0;
            LoadChart();
        }

        /// <summary>
        /// The chart is redrawn only when Set reports that the value changed.
        /// </summary>
        public bool ShowExposureParametersInLabels
        {
            get => _showExposureParametersInLabels; set { if (Set(ref _showExposureParametersInLabels, value)) LoadChart(); }
        }
        public bool ShowLuminosityInLabels
        {
            get => _showLuminosityInLabels; set { if (Set(ref _showLuminosityInLabels, value)) LoadChart(); }
        }
        public bool DrawTrendLineY
        {
            get => _drawTrendLineY; set { if (Set(ref _drawTrendLineY, value)) LoadChart(); }
        }
        public bool DrawTrendLineX
        {
            get => _drawTrendLineX; set { if (Set(ref _drawTrendLineX, value)) LoadChart(); }
        }

        /// <summary>
        /// Assigning either true or false selects this mode, because SetLuminosityMode does not
        /// read its bool argument.
        /// </summary>
        public bool ShowAverage
        {
            get => _showLuminosityMode == TabCanvasLineLuminosityMode.ShowAverage;
            set => SetLuminosityMode(TabCanvasLineLuminosityMode.ShowAverage, value);
        }
        public bool ShowMidTones
        {
            get => _showLuminosityMode == TabCanvasLineLuminosityMode.ShowMidTones;
            set => SetLuminosityMode(TabCanvasLineLuminosityMode.ShowMidTones, value);
        }
        public bool ShowOriginal
        {
            get => _showLuminosityMode == TabCanvasLineLuminosityMode.ShowOriginal;
            set => SetLuminosityMode(TabCanvasLineLuminosityMode.ShowOriginal, value);
        }
        /// <summary>
        /// All three mode properties are notified because selecting one mode changes what the other
        /// two getters return.
        /// </summary>
        private void SetLuminosityMode(int mode, bool v)
        {
            _showLuminosityMode = mode;
            NotifyOfPropertyChange(nameof(ShowAverage));
            NotifyOfPropertyChange(nameof(ShowMidTones));
            NotifyOfPropertyChange(nameof(ShowOriginal));
            LoadChart();
        }
    }
}
