/*
 * Lets a user inspect and hand-tune the gain of image previews in a color-balancing topology.
 * Images sit in numbered lines, and each image node links to a front, a back, two previous-line
 * and two next-line neighbours through overlap connections. Update loads the topologies, and
 * UpdateTopology fills the shared state: nodes, previews, sidelap and connection lists. From then
 * on the selected line number drives the image list, the charts and the canvas graphs, and the
 * selected image index drives the labels, the overlap images and the gain. Gain edits go from
 * GainInt through a sampled LiveGain notification into OnLiveGain, which rewrites the preview,
 * re-analyses its connections and reselects it. Nothing is drawn until OnViewLoaded supplies the
 * canvas.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Caliburn.Micro;
using Emgu.CV;
using Emgu.CV.Structure;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiTitleBar;
using P1WindowsFoundation.Window;
using RestoreWindowPlace;
using Application = System.Windows.Application;
using BitmapSource = System.Windows.Media.Imaging.BitmapSource;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Clipboard = System.Windows.Clipboard;
using DispatcherSynchronizationContext = System.Windows.Threading.DispatcherSynchronizationContext;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using FileDialogResult = System.Windows.Forms.DialogResult;
using Key = System.Windows.Input.Key;
using Keyboard = System.Windows.Input.Keyboard;
using Line = System.Windows.Shapes.Line;
using LineSegment = System.Windows.Media.LineSegment;
using Orientation = System.Windows.Controls.Orientation;
using Path = System.Windows.Shapes.Path;
using PathFigure = System.Windows.Media.PathFigure;
using PathFigureCollection = System.Windows.Media.PathFigureCollection;
using PathGeometry = System.Windows.Media.PathGeometry;
using PathSegmentCollection = System.Windows.Media.PathSegmentCollection;
using Point = System.Windows.Point;
using RoutedEventArgs = System.Windows.RoutedEventArgs;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using SizeChangedEventArgs = System.Windows.SizeChangedEventArgs;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using Visibility = System.Windows.Visibility;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;

/// <summary>
/// Implements IDataEventHandler so that changes to the mid-tones event of the color-balancing group
/// reach HandleDataEvent through the dispatcher built in the constructor.
/// </summary>
class
    ColorBalancingInspectionWindowViewModel :
        UiWindow,
        IDataEventHandler
{
    /// <summary>
    /// Client ids given when subscribing; each one comes back as clientId in HandleDataEvent so the
    /// handler can tell events apart.
    /// </summary>
    enum EventId
    {
        kEnableMidTones = 0,
    }

    /// <summary>
    /// Sorted, distinct line numbers of the current topology, rebuilt by UpdateTopology.
    /// LineListIndex indexes into this list, and HandleImageClick looks line numbers up in it.
    /// </summary>
    public List<int> LineList { get; set; } = new List<int>();
    /// <summary>
    /// Holds 0 to n-1, one entry per topology passed to Update, so the view can choose a topology
    /// by index through TopologyListIndex.
    /// </summary>
    public List<int> TopologyList { get; private set; } = new List<int>();
    /// <summary>
    /// Built lazily by RunOverlapJob and set back to null by UpdateTopology, so a newly loaded
    /// topology gets a new job.
    /// </summary>
    OverlapJob _overlapJob = null;
    /// <summary>
    /// Toggled with the G key; when set, ShowAllImages shows each neighbour's side of an overlap
    /// instead of the selected image's side.
    /// </summary>
    bool _showOtherOverlapImages = false;
    public TitleBarViewModel TitleBar { get; private set; }
    /// <summary>
    /// The neighbour labels start as placeholder text until OnSelectImage selects an image that has
    /// a topology node; after that, a neighbour with no connection gets an empty label.
    /// </summary>
    public string  LuminosityFront   { get; private set; } = "Front";
    public string  Luminosity        { get; private set; } = "Center";
    public string  LuminosityBack    { get; private set; } = "Back";
    public string  LuminosityLeft0   { get; private set; } = "L0";
    public string  LuminosityLeft1   { get; private set; } = "L1";
    public string  LuminosityRight0  { get; private set; } = "R0";
    public string  LuminosityRight1  { get; private set; } = "R1";
    /// <summary>
    /// Rebuilt by InitializeCharts for the selected line; stays empty when that line has no
    /// previews.
    /// </summary>
    public BindableCollection<ChartViewModel> Charts { get; } = new();
    readonly ProjectManager                       _projectManager;
    readonly ColorBalancingEventGroup             _colorBalancingEventGroup;
    readonly ImageSelection                       _imageSelection;
    /// <summary>
    /// Assigned in the constructor; it marshals subscribed data events to HandleDataEvent.
    /// </summary>
    DataEventDispatcher _dataEventDispatcher     = null!;
    readonly IDisposable                       _observable;
    /// <summary>
    /// Both stay null until OnViewLoaded, which is why every drawing method returns early on a null
    /// canvas.
    /// </summary>
    ColorBalancingInspectionWindowView _view;
    Canvas _canvas;
    /// <summary>
    /// Wires two inputs: the mid-tones data event, which goes through the dispatcher, and the
    /// sampled LiveGain stream that drives live gain edits.
    /// </summary>
    public ColorBalancingInspectionWindowViewModel(
        IPreviewKeyboardHandler keyboardHandler,
        ProjectManager          projectManager,
        ColorBalancingEventGroup colorBalancingEventGroup,
        string                  title,
        ImageSelection imageSelection)
        : base("Inspection"+title, title, keyboardHandler)
    {
        _projectManager           = projectManager;
        _imageSelection           = imageSelection;
        _colorBalancingEventGroup = colorBalancingEventGroup;
        // Uses the dispatcher of the constructing thread, so data events are handled on that
        // thread at Normal priority.
        _dataEventDispatcher = new
            DataEventDispatcher(
                this,
                System.Windows.Threading.Dispatcher.CurrentDispatcher,
                System.Windows.Threading.DispatcherPriority.Normal);
        // The client id passed here is the one HandleDataEvent compares against to decide it
        // should reselect the image.
        _colorBalancingEventGroup.EnableMidTonesDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kEnableMidTones);
        SynchronizationContext uiContext = new DispatcherSynchronizationContext();
        // Only LiveGain change notifications pass the filter, and the GainInt setter is what
        // raises them. Sample forwards at most the latest change in each 1400 ms window, so a
        // dragged gain slider causes one re-analysis per window instead of one per step. Sample
        // emits on its own scheduler, so OnUIThreadAsync moves the call back to the UI thread.
        _observable = Observable
                      .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                          h => PropertyChanged += h, h => PropertyChanged -= h)
                      .Where(e => e.EventArgs.PropertyName == nameof(LiveGain))
                      .ObserveOn(uiContext)
                      .Sample(TimeSpan.FromMilliseconds(1400))
                      .Subscribe(_ => Caliburn.Micro.Execute.OnUIThreadAsync(() =>
                       {
                           OnLiveGain();
                           return Task.CompletedTask;
                       })
                          );
    }

    /// <summary>
    /// Creates the title bar and caches the view's canvas and histogram canvases that the drawing
    /// code needs.
    /// </summary>
    protected override void OnViewLoaded(object view)
    {
        // The title bar is created here rather than in the constructor, so the property change has
        // to be announced for the binding to pick it up.
        TitleBar = new TitleBarViewModel(
            this,
            () => TryCloseAsync(),
            false)
        {
            MinimizeButtonVisibility = Visibility.Collapsed
        };
        NotifyOfPropertyChange(nameof(TitleBar));
        if (view is ColorBalancingInspectionWindowView cbiwv)
        {
            _view            = cbiwv;
            _canvas          = cbiwv.Canvas;
            _histogramCanvas[0] = cbiwv.Histogram0;
            _histogramCanvas[1] = cbiwv.HistogramF;
            _histogramCanvas[2] = cbiwv.HistogramB;
            _histogramCanvas[3] = cbiwv.HistogramL0;
            _histogramCanvas[4] = cbiwv.HistogramL1;
            _histogramCanvas[5] = cbiwv.HistogramR0;
            _histogramCanvas[6] = cbiwv.HistogramR1;
        }

        base.OnViewLoaded(view);
    }

    public  void OnClose()
    {
        TryCloseAsync();
    }

    /// <summary>
    /// The mid-tones flag changes how GetLuminosityLabel computes its gain ratio, so reselecting
    /// the image rebuilds the labels under the new setting.
    /// </summary>
    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        if(clientId==(int)EventId.kEnableMidTones)
        {
            OnSelectImage();
        }
    }

    #region Actions

    /// <summary>
    /// Handled is set to true up front, and every key this window acts on returns before the end.
    /// Space and any key not listed fall through to the end, which sets Handled back to false and
    /// passes the key to the base handler.
    /// </summary>
    public override void OnPreviewKeyDown(object sender, KeyEventArgs args)
    {
        args.Handled = true;
        bool controlIsPressed            = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        bool shiftIsPressed              = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        switch (args.Key)
        {
            // Space breaks out of the switch instead of returning, so it reaches the base handler
            // unhandled.
            case Key.Space:
                args.Handled = false;
                break;
            // With Ctrl, left and right step through lines; without it, they step through images.
            // Up and Down below always step lines, with Up going to the next line.
            case Key.Left:
                if (controlIsPressed)
                {
                    OnPreviousLine();
                    return;
                }
                OnPreviousImage();
                return;
            case Key.Right:
                if (controlIsPressed)
                {
                    OnNextLine();
                    return;
                }
                OnNextImage();
                return;
            case Key.Up:
                OnNextLine();
                return;
            case Key.Down:
                OnPreviousLine();
                return;
            // Numpad 8 and 2 show the front or back overlap once, without changing the
            // ShowFrontOverlap setting that OnSelectImage uses.
            case Key.NumPad8:
                OnShowFrontOverlap();
                return;
            case Key.NumPad2:
                OnShowBackOverlap();
                return;
            // Setting a tab that is already shown does nothing in its setter, so the explicit
            // OnRefresh makes the key redraw the canvas in that case as well.
            case Key.L:
                ShowLineTab = true;
                OnRefresh();
                return;
            // Charts are not drawn on the canvas, so this key needs no refresh.
            case Key.C:
                ShowChartsTab = true;
                return;
            case Key.I:
                ShowImageTab = true;
                OnRefresh();
                return;
            case Key.A:
                ShowLinesTab = true;
                OnRefresh();
                return;
            case Key.O:
                ShowImageInfoTab = true;
                OnRefresh();
                return;
            case Key.T:
                ShowAllImagesTab = true;
                OnRefresh();
                return;
            // ShowAllImages is rerun only when its tab is showing; otherwise the new flag takes
            // effect the next time that tab is filled.
            case Key.G:
                _showOtherOverlapImages = !_showOtherOverlapImages;
                if (ShowAllImagesTab)
                {
                    ShowAllImages();
                }

                return;
            case Key.R:
                OnRefresh();
                return;
            // Goes through the property so that the setter refills the image tab.
            case Key.H:
                ShowImageHistograms = !_showImageHistograms;
                return;
            // Shift+M focuses the selected image once. Plain M toggles automatic focusing on
            // selection, and that setter also focuses or clears immediately.
            case Key.M:
                if (shiftIsPressed)
                {
                    if (_selectedImageIndex >= 0 && _selectedImageIndex < _imageList.Count)
                    {
                        string imageName = _imageList.ElementAt(_selectedImageIndex).Key;
                        _imageSelection.SetFocusedImage(imageName);
                    }
                }
                else
                {
                    HighlightWhenSelectingImage = !HighlightWhenSelectingImage;
                }
                return;
            case Key.J:
                RunOverlapJob();
                return;
            // GainInt is log2 of the gain times 1000, so a step of 100 multiplies the gain by
            // 2^0.1, about 1.072, and D1 returns to gain 1.0. The resulting LiveGain notification
            // starts the sampled live update; D1 at an already-zero GainInt changes nothing and
            // sends no notification.
            case Key.D0:
                GainInt -= 100;
                return;
            case Key.D1:
                GainInt = 0;
                return;
            case Key.D2:
                GainInt += 100;
                return;
            // These factors scale every preview of the selected line relative to its current gain.
            // The minus factors are 1/1.1 and 1/1.05, so a plus followed by the matching minus
            // restores the original gain.
            case Key.OemPlus:
                if (shiftIsPressed)
                {
                    GainLine(1.1);
                    return;
                }
                GainLine(1.05);
                return;
            case Key.OemMinus:
                if (shiftIsPressed)
                {
                    GainLine(0.9090909090909091);
                    return;
                }
                GainLine(0.9523809523809523);
                return;
            // The debug log line runs with or without Shift; Shift only adds the adjustments
            // printout.
            case Key.P:
                if (shiftIsPressed)
                {
                    OnPrintAdjustments();
                }

                Logger.LogDebug($"{_selectedPreview?.ImageData.NiceName}: {_selectedPreview?.FlightDirection}");
                return;
        }

        args.Handled = false;
        base.OnPreviewKeyDown(sender, args);
    }


    /// <summary>
    /// Wraps a single topology into a one-element list so that both overloads share the same
    /// loading path.
    /// </summary>
    public void Update(ITopologyInfo topologyInfoList)
    {
        List<ITopologyInfo> list = new List<ITopologyInfo>() {topologyInfoList};
        Update(list);
    }

    /// <summary>
    /// Shared state loaded by UpdateTopology. _topology is keyed by image UniqueID, and
    /// _previewList is indexed with the same UniqueID keys throughout.
    /// </summary>
    List<ITopologyInfo> _topologyInfoList                 = null;
    Dictionary<string, IImageNode>? _topology       = null;
    Dictionary<string, Preview>? _previewList        = null;
    List<LineSidelapInfo>?    _sidelapInfoList       = null;
    /// <summary>
    /// _lineListIndex is a position in LineList, and _selectedLineNo is the line number at that
    /// position; the latter filters every per-line view.
    /// </summary>
    int _lineListIndex;
    int _selectedLineNo;
    int _topologyListIndex;
    List<Connection>? _connectionList        = null;

    /// <summary>
    /// Replaces the list of topologies, rebuilds the index list for the picker and loads the first
    /// topology if there is one; an empty list leaves the previous topology state in place.
    /// </summary>
    public void Update(List<ITopologyInfo> topologyInfoList)
    {
        _topologyInfoList = topologyInfoList;
        // If the index was non-zero, this setter call already loads topology 0 from the new list
        // before the loop below runs.
        TopologyListIndex = 0;
        TopologyList.Clear();
        for (int i = 0; i < _topologyInfoList.Count; ++i)
        {
            TopologyList.Add(i);
        }
        if (_topologyInfoList.Count > 0)
        {
            UpdateTopology(topologyInfoList[0]);
        }
    }
    /// <summary>
    /// Copies the topology's collections into the shared fields, then picks the lowest line number
    /// and rebuilds the image list, charts and canvas for it.
    /// </summary>
    void UpdateTopology(ITopologyInfo topologyInfo)
    {
        _topology         = topologyInfo.Topology;
        _previewList      = topologyInfo.PreviewList;
        _sidelapInfoList  = topologyInfo.SidelapInfoList;
        _connectionList   = topologyInfo.ConnectionList;
        // Dropping the job makes the next RunOverlapJob build one against the new topology and
        // previews.
        _overlapJob       = null;
        InitializeImageList();
        InitializeCharts();
        // Collects each distinct line number once; sorting afterwards makes LineList ascending, so
        // index 0 is the lowest line.
        List<int> lineNoList = new List<int>();
        foreach (IImageNode imageNode in _topology!.Values)
        {
            int lineNo = imageNode.ImageData.LineNo;
            if (!lineNoList.Contains(lineNo))
            {
                lineNoList.Add(lineNo);
            }
        }

        lineNoList.Sort();
        LineList          = lineNoList;
        _lineListIndex = 0;
        // The topology must contain at least one node; with an empty one, lineNoList[0] throws
        // ArgumentOutOfRangeException.
        _selectedLineNo   = lineNoList[0];
        NotifyOfPropertyChange(nameof(LineList));
        NotifyOfPropertyChange(nameof(LineListIndex));
        // Runs after _selectedLineNo is set, so the image list and charts reflect the first line
        // of the new topology.
        InitializeImageList();
        InitializeCharts();
        OnRefresh();
    }

    /// <summary>
    /// Applies the current _gain to the selected preview and re-analyses its overlaps. It is called
    /// from the sampled LiveGain subscription and directly by OnResetGain.
    /// </summary>
    void OnLiveGain()
    {
        Stopwatch watch = new Stopwatch();
        watch.Start();
        if (_selectedPreview != null)
        {
            // _gain is absolute: it replaces the preview's gain instead of multiplying it, so
            // earlier relative changes from GainLine or SetPreviewGain are overwritten.
            _selectedPreview.ReplaceWithAbsoluteGain(_gain);
             _selectedPreview.SaveImage( _projectManager.PreviewAnalysisPreviewSetId, false);
             // All six connections are re-analysed before OnSelectImage recomputes the labels, so
             // the neighbour luminosities and gain ratios reflect the new gain. Null connections
             // are passed as they are.
             if (_topology!.TryGetValue(_selectedPreview.ImageData.UniqueID, out IImageNode? imageNode))
             {
                 AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.Front, UseMidTones);
                 AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.Back, UseMidTones);
                 AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.PreviousLine0, UseMidTones);
                 AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.PreviousLine1, UseMidTones);
                 AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.NextLine0, UseMidTones);
                 AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.NextLine1, UseMidTones);
                 OnSelectImage();
             }
        }
        watch.Stop();
        Logger.LogDebug($"OnLiveGain took {watch.ElapsedMilliseconds}ms");            
    }
    /// <summary>
    /// Runs the job on a thread-pool task. ContinueWith is registered without options, so the
    /// completion popup appears whether Run finishes or throws.
    /// </summary>
    public void RunOverlapJob()
    {
        // The job is created once per topology and reused until UpdateTopology drops it, so
        // later runs use the topology and preview list currently shown.
        if (_overlapJob == null)
        {
            Dictionary<string, ImageData> imageDataList = new Dictionary<string, ImageData>();
            _overlapJob = new OverlapJob(_projectManager, _topology!, _previewList!, imageDataList);
        }
        // These settings are reapplied on every run, so a reused job picks up the current
        // mid-tones state of the event group.
        _overlapJob.SaveImage = true;
        _overlapJob.Algorithm = 0;
        _overlapJob.UseMidTones = _colorBalancingEventGroup.EnableMidTonesDataEvent.Data;
        Task.Run(() =>
        {
            _overlapJob!.Run();
        }
        ).ContinueWith(task =>
        {
            OnOverlapJobDone();
        });
    }

    /// <summary>
    /// Runs inside the ContinueWith continuation that RunOverlapJob registers.
    /// </summary>
    void OnOverlapJobDone()
    {
        PopupMessage.Show(PopupMessage.Severity.kInformation, "Color Balancing", "Overlap Completed");
    }
    /// <summary>
    /// Multiplies the gain of every preview in the selected line by relativeGain; for example, 1.05
    /// applied to a preview at gain 1.2 gives 1.26. Each preview is saved, and then the canvas,
    /// image list and charts are rebuilt.
    /// </summary>
    void GainLine(double relativeGain)
    {
        UiBusyCursor busyCursor = new();
        // ToList takes a snapshot before any preview is changed, so the loop does not enumerate
        // the dictionary while previews are rewritten.
        foreach (Preview? preview in _previewList!.Values.Where(p => p.ImageData.LineNo == _selectedLineNo)
                                                       .ToList())
        {
            preview.ReplaceWithAbsoluteGain(relativeGain*preview.GetGain());
            preview.SaveLargeImage( _projectManager.PreviewAnalysisPreviewSetId, false, true);
        }

        // Rebuilding the image list also reselects the image, which refreshes Gain and the
        // neighbour labels from the new preview gains.
        OnRefresh();
        InitializeImageList();
        InitializeCharts();
        busyCursor.Dispose();
    }

    /// <summary>
    /// Gain of the selected preview at the moment it became selected; OnSelectImage sets it to 1.0
    /// when nothing is selected.
    /// </summary>
    double _originalGain = 1.0;
    /// <summary>
    /// The Gain setter does not raise a LiveGain notification, so the reset is applied by calling
    /// OnLiveGain directly.
    /// </summary>
    public void OnResetGain()
    {
        Gain = _originalGain;
        OnLiveGain();
    }
    /// <summary>
    /// Resets only the selected preview, saves it through SaveLargeImage and reselects it so that
    /// gain and labels are reread.
    /// </summary>
    public void ResetPreview()
    {
        _selectedPreview?.ResetAdjustments();
        _selectedPreview?.SaveLargeImage( _projectManager.PreviewAnalysisPreviewSetId, false, true);
        OnSelectImage();
    }
    /// <summary>
    /// Resets and saves every preview in every line of the current topology.
    /// </summary>
    public void ResetAllPreviews()
    {
        foreach (Preview preview in _previewList!.Values)
        {
            preview.ResetAdjustments();
            preview.SaveImage( _projectManager.PreviewAnalysisPreviewSetId, false);
        }
    }
    /// <summary>
    /// Same filter as GainLine: every preview whose LineNo equals the selected line number is reset
    /// and saved, and then the selection is refreshed.
    /// </summary>
    public void ResetPreviewsInSelectedLine()
    {
        foreach (Preview preview in _previewList!.Values.Where(p => p.ImageData.LineNo == _selectedLineNo)
                                                       .ToList())
        {
            preview.ResetAdjustments();
            preview.SaveImage( _projectManager.PreviewAnalysisPreviewSetId, false);
        }

        OnSelectImage();
    }
    /// <summary>
    /// Reapplies the selected preview's stored adjustments, saves it and reselects it so the
    /// displayed values follow.
    /// </summary>
    public void OnReapplyAdjustments()
    {
        _selectedPreview?.ReApplyAdjustments();
        _selectedPreview?.SaveImage( _projectManager.PreviewAnalysisPreviewSetId, false);
        OnSelectImage();
    }
    /// <summary>
    /// Writes the adjustments text of the selected preview to the debug log; it is reached from
    /// Shift+P.
    /// </summary>
    public void OnPrintAdjustments()
    {
        if (_selectedPreview != null)
        {
            Logger.LogDebug($"{_selectedPreview.PrintAdjustments()}");
        }
    }
    /// <summary>
    /// Last path the CSV export saved to, offered as the default name next time; it becomes null
    /// after a cancelled or failed save.
    /// </summary>
    string       _csvFileName = "";
    /// <summary>
    /// Stays at the last image instead of wrapping around. The SelectedImageIndex setter performs
    /// the selection.
    /// </summary>
    void OnNextImage()
    {
        if (_selectedImageIndex < _imageList.Count - 1)
        {
            SelectedImageIndex += 1;
        }
    }

    void OnPreviousImage()
    {
        if (_selectedImageIndex > 0)
        {
            SelectedImageIndex -= 1;
        }
    }

    /// <summary>
    /// Stays at the last line; the LineListIndex setter rebuilds the image list, charts and canvas
    /// for the new line.
    /// </summary>
    void OnNextLine()
    {
        if (LineListIndex < LineList.Count - 1)
        {
            LineListIndex += 1;
        }
    }

    void OnPreviousLine()
    {
        if (LineListIndex > 0)
        {
            LineListIndex -= 1;
        }
    }

    /// <summary>
    /// Recomputes the selected preview's coefficients, which the trend lines in PrepareGraphData
    /// and the CSV export read back through GetCoefficientsX and GetCoefficientsY.
    /// </summary>
    public void OnRecalculate()
    {
        if (_selectedPreview == null)
        {
            Info = "No selected image";
            return;
        }
        _selectedPreview.CalculateCoefficients();
    }
    /// <summary>
    /// Exports the selected preview's X and Y intensity profiles as semicolon-separated rows, each
    /// with its ratio to GreyAverage and a normalised position, below a header that holds both
    /// trend lines and two spreadsheet LINEST formulas.
    /// </summary>
    public void OnSaveCSVFile()
    {
        if (_selectedPreview == null)
        {
            Info = "No selected image";
            return;
        }
        StringBuilder sb = new StringBuilder();
        double coeffA;
        double coeffB;
        // Both trend lines are formatted as "a x + b" with two decimals before the period
        // replacement below turns them into decimal commas.
        _selectedPreview.GetCoefficientsX(out coeffA, out coeffB);
        string tlX = $"{coeffA:F2}x + {coeffB:F2}";
        _selectedPreview.GetCoefficientsY(out coeffA, out coeffB);
        string tlY = $"{coeffA:F2}x + {coeffB:F2}";
        int     count  = _selectedPreview.IntensityY.Count;
        // The LINEST formulas cover rows 2 to count, where count is the number of Y samples. Their
        // arguments are separated by semicolons, the same separator used between fields.
        sb.AppendLine(
            $@"""No"";""X"";""Xavg"";""No"";""Y"";""Yavg"";""X Trend"";""{tlX}"";""Y Trend"";""{tlY}"";""=INDEX(LINEST(F2:F{count};D2:D{count});1)"";""=INDEX(LINEST(F2:F{count};D2:D{count});2)""");
        // Rows run to the longer of the two profiles; the shorter column is padded with empty
        // fields.
        int    max    = Math.Max(_selectedPreview.IntensityX.Count, _selectedPreview.IntensityY.Count);
        double avg    = _selectedPreview.GreyAverage;
        double sum1Y  = 0;
        double sum2Y  = 0;
        for (int i = 0; i < max; ++i)
        {
            string y1 = i < _selectedPreview.IntensityX.Count ? _selectedPreview.IntensityX[i].ToString("F2") : "";
            string y2 = i < _selectedPreview.IntensityY.Count ? _selectedPreview.IntensityY[i].ToString("F2") : "";
            // The ratios divide by GreyAverage, so an average of zero produces infinite or NaN
            // text in those cells.
            string r1 = i < _selectedPreview.IntensityX.Count ? (_selectedPreview.IntensityX[i]/avg).ToString("F8") : "";
            string r2 = i < _selectedPreview.IntensityY.Count ? (_selectedPreview.IntensityY[i]/avg).ToString("F8") : "";
            // Normalised position i/count. With count 4, rows 0 to 3 give 0.0000, 0.2500, 0.5000
            // and 0.7500; rows beyond count, when X is longer than Y, go above 1.
            string r3 = (1.0/count*i).ToString("F4");
            sb.AppendLine($"{i};{y1};{r1};{r3};{y2};{r2};");
            if (i < _selectedPreview.IntensityY.Count)
            {
                sum1Y   += _selectedPreview.IntensityY[i];
                sum2Y   += _selectedPreview.IntensityY[i]/avg;
            }
        }
        // These means of the raw Y values and of the Y ratios are only logged; with no Y samples,
        // the divisions produce NaN.
        sum1Y /= _selectedPreview.IntensityY.Count;
        sum2Y /= _selectedPreview.IntensityY.Count;
        Logger.LogDebug($"Average is Sum1:{sum1Y:F2} Sum2:{sum2Y:F2} Avg{avg:F2}");
        // Every period in the text becomes a comma, including those in the trend strings, so all
        // numbers use a decimal comma. The fields are separated by semicolons, so this does not
        // break the columns.
        sb.Replace('.', ',');
        _csvFileName = SaveCsvFile(sb.ToString(), _csvFileName);
    }

    /// <summary>
    /// Asks the user for a target path and writes csv to it as UTF-8. It returns the written path,
    /// or null when the dialog is cancelled, the dialog throws or the file cannot be written.
    /// </summary>
    public string? SaveCsvFile(string csv, string? fileName = null)
    {
        try
        {
            using SaveFileDialog saveFile = new SaveFileDialog();
            saveFile.FileName         = fileName;
            saveFile.Filter           = "CSV (*.csv)|*.csv|All files (*.*)|*.*";
            saveFile.FilterIndex      = 1;
            saveFile.DefaultExt       = "csv";
            saveFile.CheckPathExists  = true;
            saveFile.CheckFileExists  = false;
            if (saveFile.ShowFileDialog() == FileDialogResult.OK)
            {
                fileName = saveFile.FileName;
            }
            else
            {
                return null;
            }
        }
        catch (Exception ex1)
        {
            Logger.LogWarning("SaveCsvFile Exception: " + ex1.Message);
            return null;
        }
        // fileName comes from the dialog at this point, so this guard only stops a dialog that
        // returned OK with no name.
        if (fileName == null)
        {
            return null;
        }
        try
        {
            // Create replaces an existing file, which the dialog allows choosing. If the file
            // cannot be opened, only a warning is logged and null is returned.
            FileStream fileStream = File.Open(fileName, FileMode.Create);
            fileStream.Write(Encoding.UTF8.GetBytes(csv));
            fileStream.Close();
            return fileName;
        }
        catch (Exception ex)
        {
            Logger.LogWarning("SaveCsvFile: Could not open file. " + ex.Message);
            return null;
        }
    }
    /// <summary>
    /// Central refresh for the selected image: it sets the gain fields, the image tab, focus
    /// highlighting, Image1 and Image2, the Info text and all neighbour labels, and it stores the
    /// neighbour previews and gain ratios that the click handlers use.
    /// </summary>
    void OnSelectImage()
    {
        // Covers an empty line too, where InitializeImageList leaves the index at -1; the gain
        // display then falls back to 1.0.
        if (_selectedImageIndex >= _imageList.Count || _selectedImageIndex < 0)
        {
            Info = "No preview found";
            _selectedPreview = null;
             _originalGain = 1.0;
             Gain = 1.0;
            return;
        }

        try
        {
            // The index is a position in _imageList, which InitializeImageList fills for the
            // selected line in NoInLine order; the key is the image's UniqueID.
            string imageName = _imageList.ElementAt(_selectedImageIndex).Key;
            Preview preview = _previewList![imageName];
            // _originalGain is captured only when the selection changes, so OnResetGain returns to
            // the gain the image had when it was selected, even after live edits.
            if (_selectedPreview != preview)
            {
                _selectedPreview =  preview;
                _originalGain = _selectedPreview.GetGain();
            }
            // The Gain setter syncs GainInt without a LiveGain notification, so selecting an image
            // does not trigger a live gain update.
            Gain     = _selectedPreview.GetGain();
            if (ShowAllImagesTab)
            {
                ShowAllImages();
            }
            if (_highlightWhenSelectingImage)
            {
                _imageSelection.SetFocusedImage(imageName);
            }
            // Images and labels are updated only when the preview has a topology node; otherwise
            // the previous Image1, Image2 and labels remain.
            if (_topology!.TryGetValue(preview.ImageData.UniqueID, out IImageNode? imageNode))
            {
                Image1 = preview.GetImage(null, false, 255.5f).ToBitmapSource();
                this.NotifyOfPropertyChange(nameof(ShowImage1));
                // Stays 0 in the Info text when no overlap image is produced.
                double preOverlap = 0;
                // When ShowFrontOverlap is on and there is no front connection, Image2 keeps
                // whatever it showed before.
                if (_showFrontOverlap)
                {
                    if (imageNode.Front != null)
                    {
                        Image2 = preview.GetOverlapImage(imageNode.Front.Overlap, out preOverlap, out _)
                                        .ToBitmapSource();
                        this.NotifyOfPropertyChange(nameof(ShowImage2));
                    }
                }
                else if (imageNode.Back != null)
                {
                    Image2 = preview.GetOverlapImage(imageNode.Back.Overlap, out preOverlap, out _)
                                    .ToBitmapSource();
                    this.NotifyOfPropertyChange(nameof(ShowImage2));
                }

                int   iso = preview.ImageData.ISO;
                double shutter = preview.ImageData.ShutterSpeed;
                double aperture = preview.ImageData.Aperture;
                float ev = preview.ExposureDeviation;
                Info =
                    $"{preview.ImageData.NiceName} Avg={imageNode.Luminosity:F2} Front:{preOverlap:F2}  ISO={iso} Shutter={shutter:F4} Aperture={aperture:F2} Ev={ev:F2} Backward={imageNode.IsLineFlownBackwards}";
                Luminosity = $"{imageNode.ImageData.NiceName}: {preview.Luminosity:F2}";

                // Builds a neighbour label and returns the neighbour preview and a gain ratio of
                // neighbour over this image for the shared overlap. For example, luminosities of
                // 120 against 100 give 1.2, the factor a Shift-click applies through
                // SetPreviewGain. A missing connection returns an empty label, no preview and a
                // ratio of 1.0.
                string GetLuminosityLabel(Connection? connection, IImageNode thisImageNode, out Preview? otherPreview, out double gain)
                {
                    if (connection!=null)
                    {
                        preview.GetOverlapImage(connection.Overlap, out double luminosity1, out double overlap1);
                        IImageNode otherImageNode = connection.GetOtherImageNode(thisImageNode);
                        string      niceName      = otherImageNode.ImageData.NiceName;
                        otherPreview = _previewList![otherImageNode.ImageData.UniqueID];
                        otherPreview.GetOverlapImage(connection.Overlap, out double luminosity2, out double overlap2);
                        // The event group's mid-tones flag, not UseMidTones, chooses between the
                        // second overlap value (shown with "(m)") and the plain luminosity.
                        if (_colorBalancingEventGroup.EnableMidTonesDataEvent.Data)
                        {
                            gain = overlap2 / overlap1;
                            return $"{niceName} (m): {overlap2:F2} {overlap1:F2}";
                        }
                        
                        gain = luminosity2 / luminosity1;
                        return $"{niceName}: {luminosity2:F2} {luminosity1:F2}";
                    }

                    otherPreview = null;
                    gain            = 1.0;
                    return $"";
                }
                // The out fields keep the neighbour preview and ratio for each slot, and
                // OnClickedFront, OnClickedLeft0 and the other click handlers read them.
                LuminosityFront  = GetLuminosityLabel(imageNode.Front,         imageNode, out _frontPreview, out _frontGain);
                LuminosityBack   = GetLuminosityLabel(imageNode.Back,          imageNode, out _backPreview,  out _backGain);
                LuminosityLeft0  = GetLuminosityLabel(imageNode.PreviousLine0, imageNode, out _left0Preview, out _left0Gain);
                LuminosityLeft1  = GetLuminosityLabel(imageNode.PreviousLine1, imageNode, out _left1Preview, out _left1Gain);
                LuminosityRight0 = GetLuminosityLabel(imageNode.NextLine0,     imageNode, out _right0Preview, out _right0Gain);
                LuminosityRight1 = GetLuminosityLabel(imageNode.NextLine1,     imageNode, out _right1Preview, out _right1Gain);
                // The label properties have plain private setters, so each change has to be
                // announced explicitly.
                NotifyOfPropertyChange(nameof(LuminosityFront));
                NotifyOfPropertyChange(nameof(LuminosityBack));
                NotifyOfPropertyChange(nameof(Luminosity));
                NotifyOfPropertyChange(nameof(LuminosityLeft0));
                NotifyOfPropertyChange(nameof(LuminosityLeft1));
                NotifyOfPropertyChange(nameof(LuminosityRight0));
                NotifyOfPropertyChange(nameof(LuminosityRight1));
            }
        }
        catch (Exception exception)
        {
            Logger.LogWarning("OnSelectImage Exception: " + exception.Message);
            Info = "No Image";
        }
    }

    int _selectedImageIndex;
    /// <summary>
    /// Maps UniqueID to NiceName for the selected line; its entry order defines the image index
    /// used by selection, charts and keys.
    /// </summary>
    readonly Dictionary<string, string> _imageList = new();
    
    /// <summary>
    /// Builds a new list of display names on every read; HandleImageClick searches it by NiceName.
    /// </summary>
    public List<string> ImageList => _imageList.Values.ToList();
    /// <summary>
    /// The setter ignores Set's result, so assigning the current index still reselects and
    /// refreshes the image.
    /// </summary>
    public int SelectedImageIndex
    {
        get => _selectedImageIndex;
        set
        {
            Set(ref _selectedImageIndex, value);
            OnSelectImage();
        }
    }
    Preview _selectedPreview = null;

    /// <summary>
    /// Shows the front overlap once in Image2. The direction text flips for lines flown backwards,
    /// and "No ImageNode!!" also appears when the node exists but has no front connection.
    /// </summary>
    void OnShowFrontOverlap()
    {
        if (_selectedPreview == null)
        {
            return;
        }
        if (_topology!.TryGetValue(_selectedPreview.ImageData.UniqueID, out IImageNode imageNode) && imageNode.Front != null)
        {
            string direction = imageNode.IsLineFlownBackwards ? "Prev" : "next";
            Image2           = _selectedPreview.GetOverlapImage(imageNode.Front.Overlap, out double preOverlap, out _)
                                               .ToBitmapSource();
            this.NotifyOfPropertyChange(nameof(ShowImage2));
            Info             = $"{_selectedPreview.ImageData.NiceName} Avg={imageNode.Luminosity:F2} Front ({direction}):{preOverlap:F2}";
        }
        else
        {
            Image2 = null;
            this.NotifyOfPropertyChange(nameof(ShowImage2));
            Info = _selectedPreview.ImageData.NiceName + " No ImageNode!!";
        }
    }

    /// <summary>
    /// Mirror of OnShowFrontOverlap for the back connection, with the direction words reversed.
    /// </summary>
    void OnShowBackOverlap()
    {
        if (_selectedPreview == null)
        {
            return;
        }
        if (_topology!.TryGetValue(_selectedPreview.ImageData.UniqueID, out IImageNode imageNode) && imageNode.Back != null)
        {
            string direction = imageNode.IsLineFlownBackwards ? "Next" : "Prev";
            Image2 = _selectedPreview.GetOverlapImage(imageNode.Back.Overlap, out double preOverlap, out _)
                                     .ToBitmapSource();
            this.NotifyOfPropertyChange(nameof(ShowImage2));
            Info = $"{_selectedPreview.ImageData.NiceName} Avg={imageNode.Luminosity:F2} Back ({direction}):{preOverlap:F2}";
        }
        else
        {
            Image2 = null;
            this.NotifyOfPropertyChange(nameof(ShowImage2));
            Info = _selectedPreview.ImageData.NiceName + " No ImageNode!!";
        }
    }
    
    /// <summary>
    /// Slots for the all-images tab. Indexes 0 to 6 are read by the Images* and ImagesInfo*
    /// properties in the order selected, F, B, L0, L1, R0, R1.
    /// </summary>
    readonly BitmapSource?[] _images          = new BitmapSource?[13];
    readonly string[]        _imagesInfo      = new string[13];
    readonly Canvas[]        _histogramCanvas = new Canvas[13];
    /// <summary>
    /// The six tab flags exclude each other: setting one to true sets the other five to false, and
    /// their setters then only announce ShowCanvas because their values were already false or just
    /// changed. OnRefresh runs only on a real switch to true.
    /// </summary>
    public bool ShowLineTab
    {
        get => _showLineTab;
        set
        {
            if (_showLineTab != value)
            {
                Set(ref _showLineTab, value);
                if (value)
                {
                    ShowAllImagesTab = false;
                    ShowImageInfoTab = false;
                    ShowImageTab = false;
                    ShowLinesTab = false;
                    ShowChartsTab = false;
                    OnRefresh();
                }
            }
            // Announced on every assignment, because ShowCanvas depends on two of the six flags.
            NotifyOfPropertyChange(nameof(ShowCanvas));
        }
    }
    /// <summary>
    /// Selects the per-line sidelap graph that PrepareLinesGraphData draws on the canvas.
    /// </summary>
    public bool ShowLinesTab
    {
        get => _showLinesTab;
        set
        {
            if (_showLinesTab != value)
            {
                Set(ref _showLinesTab, value);
                if (value)
                {
                    ShowAllImagesTab = false;
                    ShowImageInfoTab = false;
                    ShowImageTab = false;
                    ShowLineTab = false;
                    ShowChartsTab = false;
                    OnRefresh();
                }
            }
            NotifyOfPropertyChange(nameof(ShowCanvas));
        }
    }
    /// <summary>
    /// OnRefresh draws nothing for this tab; it only hides the canvas through ShowCanvas.
    /// </summary>
    public bool ShowImageInfoTab
    {
        get => _showImageInfoTab;
        set
        { 
            if (_showImageInfoTab != value)
            {
                Set(ref _showImageInfoTab, value);
                if (value)
                {
                    ShowAllImagesTab = false;
                    ShowImageTab = false;
                    ShowLinesTab = false;
                    ShowLineTab = false;
                    ShowChartsTab = false;
                    OnRefresh();
                }
            }
            NotifyOfPropertyChange(nameof(ShowCanvas));
        }
    }
    public bool ShowImageTab
    {
        get => _showImageTab;
        set
        {
            if (_showImageTab != value)
            {
                Set(ref _showImageTab, value);
                if (value)
                {
                    ShowAllImagesTab = false;
                    ShowImageInfoTab = false;
                    ShowLinesTab = false;
                    ShowLineTab = false;
                    ShowChartsTab = false;
                    OnRefresh();
                }
            }
            NotifyOfPropertyChange(nameof(ShowCanvas));
        }
    }

    /// <summary>
    /// Its slots are filled by ShowAllImages, which OnSelectImage, the G key and the histogram
    /// toggles call while this tab is shown.
    /// </summary>
    public bool ShowAllImagesTab
    {
        get => _showAllImagesTab;
        set
        {
            if (_showAllImagesTab != value)
            {
                Set(ref _showAllImagesTab, value);
                if (value)
                {
                    ShowImageTab = false;
                    ShowImageInfoTab = false;
                    ShowLinesTab = false;
                    ShowLineTab = false;
                    ShowChartsTab = false;
                    OnRefresh();
                }
            }
            NotifyOfPropertyChange(nameof(ShowCanvas));
        }
    }
    /// <summary>
    /// Charts come from the Charts collection, not the canvas; switching here hides the canvas
    /// through ShowCanvas.
    /// </summary>
    public bool ShowChartsTab
    {
        get => _showChartsTab;
        set
        {
            if (_showChartsTab != value)
            {
                Set(ref _showChartsTab, value);
                if (value)
                {
                    ShowImageTab = false;
                    ShowImageInfoTab = false;
                    ShowLinesTab = false;
                    ShowLineTab = false;
                    ShowAllImagesTab = false;
                    OnRefresh();
                }
            }
            NotifyOfPropertyChange(nameof(ShowCanvas));
        }
    }

    /// <summary>
    /// Fills the seven image slots and their histograms for the selected preview. Slot 0 is the
    /// preview itself; slots 1 to 6 are its overlaps with the front, back, previous-line and
    /// next-line neighbours, taken either from the selected image or, with _showOtherOverlapImages,
    /// from each neighbour.
    /// </summary>
    void ShowAllImages()
    {
        // Everything is cleared first, so a slot whose connection is missing ends up empty and its
        // Show* property turns false.
        for (int i = 0; i < _images.Length; ++i)
        {
            _images[i]     = null;
            _imagesInfo[i] = "";
        }

        for (int i = 0; i < _histogramCanvas.Length; ++i)
        {
            _histogramCanvas[i]?.Children.Clear();
        }
        if (_selectedPreview != null)
        {
            _images[0]     = _selectedPreview.GetImage(null, false, 255.5f).ToBitmapSource();
            _imagesInfo[0] = $"{_selectedPreview.ImageData.NiceName} Gain={_selectedPreview.GetGain():F2}";
            // Only the slot-0 histogram depends on ShowImageHistograms; the overlap histograms
            // below are drawn either way.
            if (ShowImageHistograms)
            {
                PreviewHistogram.DrawHistogram(_histogramCanvas[0], _selectedPreview.GetImage(null, false, 255.5f), true, _showColorHistograms, true);
            }
            int              i = 0;
            if (_topology!.TryGetValue(_selectedPreview.ImageData.UniqueID, out IImageNode imageNode))
            {
                if (_showOtherOverlapImages)
                {
                    // For the front neighbour, the neighbour's own Back connection supplies the
                    // overlap, and for the back neighbour its Front connection does; the
                    // null-forgiving operators assume the neighbour has that connection.
                    IImageNode? otherImageNode = imageNode.Front?.GetOtherImageNode(imageNode);
                    if (otherImageNode != null)
                    {
                        Preview? otherPreview = _previewList![otherImageNode.ImageData.UniqueID];
                        if (otherPreview != null)
                        {
                            i = 1;
                            // The two out values are shown as a and m in the slot caption.
                            Image<Bgr, byte> image = otherPreview.GetOverlapImage(otherImageNode.Back!.Overlap, out double preOverlap, out double m);
                            _images[i]     = image.ToBitmapSource();
                            _imagesInfo[i] = $"{otherImageNode.ImageData.NiceName} a:{preOverlap:F2} m:{m:F2}";
                            PreviewHistogram.DrawHistogram(_histogramCanvas[i], image, true, _showColorHistograms, true);
                        }
                    }

                    otherImageNode = imageNode.Back?.GetOtherImageNode(imageNode);
                    if (otherImageNode != null)
                    {
                        Preview? otherPreview = _previewList![otherImageNode.ImageData.UniqueID];
                        if (otherPreview != null)
                        {
                            i = 2;
                            Image<Bgr, byte> image = otherPreview.GetOverlapImage(otherImageNode.Front!.Overlap, out double preOverlap, out double m);
                            _images[i]     = image.ToBitmapSource();
                            _imagesInfo[i] = $"{otherImageNode.ImageData.NiceName} a:{preOverlap:F2} m:{m:F2}";
                            PreviewHistogram.DrawHistogram(_histogramCanvas[i], image, true, _showColorHistograms, true);
                        }
                    }

                    // For side lines, the overlap comes from this node's connection, cut from the
                    // neighbour's preview.
                    otherImageNode = imageNode.PreviousLine0?.GetOtherImageNode(imageNode);
                    if (otherImageNode != null)
                    {
                        Preview? otherPreview = _previewList![otherImageNode.ImageData.UniqueID];
                        if (otherPreview != null)
                        {
                            i = 3;
                            Image<Bgr, byte> image = otherPreview.GetOverlapImage(imageNode.PreviousLine0!.Overlap, out double preOverlap, out double m);
                            _images[i]     = image.ToBitmapSource();
                            _imagesInfo[i] = $"{otherImageNode.ImageData.NiceName} a:{preOverlap:F2} m:{m:F2}";
                            PreviewHistogram.DrawHistogram(_histogramCanvas[i], image, true, _showColorHistograms, true);
                        }
                    }

                    otherImageNode = imageNode.PreviousLine1?.GetOtherImageNode(imageNode);
                    if (otherImageNode != null)
                    {
                        Preview? otherPreview = _previewList![otherImageNode.ImageData.UniqueID];
                        if (otherPreview != null)
                        {
                            i = 4;
                            Image<Bgr, byte> image = otherPreview.GetOverlapImage(imageNode.PreviousLine1!.Overlap, out double preOverlap, out double m);
                            _images[i]     = image.ToBitmapSource();
                            _imagesInfo[i] = $"{otherImageNode.ImageData.NiceName} a:{preOverlap:F2} m:{m:F2}";
                            PreviewHistogram.DrawHistogram(_histogramCanvas[i], image, true, _showColorHistograms, true);
                        }
                    }

                    otherImageNode = imageNode.NextLine0?.GetOtherImageNode(imageNode);
                    if (otherImageNode != null)
                    {
                        Preview? otherPreview = _previewList![otherImageNode.ImageData.UniqueID];
                        if (otherPreview != null)
                        {
                            i = 5;
                            Image<Bgr, byte> image = otherPreview.GetOverlapImage(imageNode.NextLine0!.Overlap, out double preOverlap, out double m);
                            _images[i]     = image.ToBitmapSource();
                            _imagesInfo[i] = $"{otherImageNode.ImageData.NiceName} a:{preOverlap:F2} m:{m:F2}";
                            PreviewHistogram.DrawHistogram(_histogramCanvas[i], image, true, _showColorHistograms, true);
                        }
                    }

                    otherImageNode = imageNode.NextLine1?.GetOtherImageNode(imageNode);
                    if (otherImageNode != null)
                    {
                        Preview? otherPreview = _previewList![otherImageNode.ImageData.UniqueID];
                        if (otherPreview != null)
                        {
                            i = 6;
                            Image<Bgr, byte> image = otherPreview.GetOverlapImage(imageNode.NextLine1!.Overlap, out double preOverlap, out double m);
                            _images[i]     = image.ToBitmapSource();
                            _imagesInfo[i] = $"{otherImageNode.ImageData.NiceName} a:{preOverlap:F2} m:{m:F2}";
                            PreviewHistogram.DrawHistogram(_histogramCanvas[i], image, true, _showColorHistograms, true);
                        }
                    }

                    // Adds the selected image's side of each overlap to the same histogram slot,
                    // passing false where the neighbour pass passed true, and appends its a and m
                    // values to the neighbour's caption.
                    if (_showBothHistograms)
                    {
                        if (imageNode.Front != null)
                        {
                            i = 1;
                            Image<Bgr, byte> image = _selectedPreview.GetOverlapImage(imageNode.Front.Overlap, out double preOverlap, out double m);
                            _imagesInfo[i] += $" - a:{preOverlap:F2} m:{m:F2}";
                            PreviewHistogram.DrawHistogram(_histogramCanvas[i], image, false, _showColorHistograms, true);
                        }

                        if (imageNode.Back != null)
                        {
                            i = 2;
                            Image<Bgr, byte> image = _selectedPreview.GetOverlapImage(imageNode.Back.Overlap, out double preOverlap, out double m);
                            _imagesInfo[i] += $" - a:{preOverlap:F2} m:{m:F2}";
                            PreviewHistogram.DrawHistogram(_histogramCanvas[i], image, false, _showColorHistograms, true);
                        }

                        if (imageNode.PreviousLine0 != null)
                        {
                            i = 3;
                            Image<Bgr, byte> image = _selectedPreview.GetOverlapImage(imageNode.PreviousLine0.Overlap, out double preOverlap, out double m);
                            _imagesInfo[i] += $" - a:{preOverlap:F2} m:{m:F2}";
                            PreviewHistogram.DrawHistogram(_histogramCanvas[i], image, false, _showColorHistograms, true);
                        }

                        if (imageNode.PreviousLine1 != null)
                        {
                            i = 4;
                            Image<Bgr, byte> image = _selectedPreview.GetOverlapImage(imageNode.PreviousLine1.Overlap, out double preOverlap, out double m);
                            _imagesInfo[i] += $" - a:{preOverlap:F2} m:{m:F2}";
                            PreviewHistogram.DrawHistogram(_histogramCanvas[i], image, false, _showColorHistograms, true);
                        }

                        if (imageNode.NextLine0 != null)
                        {
                            i = 5;
                            Image<Bgr, byte> image = _selectedPreview.GetOverlapImage(imageNode.NextLine0.Overlap, out double preOverlap, out double m);
                            _imagesInfo[i] += $" - a:{preOverlap:F2} m:{m:F2}";
                            PreviewHistogram.DrawHistogram(_histogramCanvas[i], image, false, _showColorHistograms, true);
                        }

                        if (imageNode.NextLine1 != null)
                        {
                            i = 6;
                            Image<Bgr, byte> image = _selectedPreview.GetOverlapImage(imageNode.NextLine1.Overlap, out double preOverlap, out double m);
                            _imagesInfo[i] += $" - a:{preOverlap:F2} m:{m:F2}";
                            PreviewHistogram.DrawHistogram(_histogramCanvas[i], image, false, _showColorHistograms, true);
                        }
                    }
                }
                else
                {
                    // Default mode: each slot shows the selected preview's own part of the overlap
                    // with that neighbour.
                    if (imageNode.Front != null)
                    {
                        i = 1;
                        Image<Bgr, byte> image = _selectedPreview.GetOverlapImage(imageNode.Front.Overlap, out double preOverlap, out double m);
                        _images[i]     = image.ToBitmapSource();
                        _imagesInfo[i] = $"a:{preOverlap:F2} m:{m:F2}";
                        PreviewHistogram.DrawHistogram(_histogramCanvas[i], image, true, _showColorHistograms, true);
                    }

                    if (imageNode.Back != null)
                    {
                        i = 2;
                        Image<Bgr, byte> image = _selectedPreview.GetOverlapImage(imageNode.Back.Overlap, out double preOverlap, out double m);
                        _images[i]     = image.ToBitmapSource();
                        _imagesInfo[i] = $"a:{preOverlap:F2} m:{m:F2}";
                        PreviewHistogram.DrawHistogram(_histogramCanvas[i], image, true, _showColorHistograms, true);
                    }

                    if (imageNode.PreviousLine0 != null)
                    {
                        i = 3;
                        Image<Bgr, byte> image = _selectedPreview.GetOverlapImage(imageNode.PreviousLine0.Overlap, out double preOverlap, out double m);
                        _images[i]     = image.ToBitmapSource();
                        _imagesInfo[i] = $"a:{preOverlap:F2} m:{m:F2}";
                        PreviewHistogram.DrawHistogram(_histogramCanvas[i], image, true, _showColorHistograms, true);
                    }

                    if (imageNode.PreviousLine1 != null)
                    {
                        i = 4;
                        Image<Bgr, byte> image = _selectedPreview.GetOverlapImage(imageNode.PreviousLine1.Overlap, out double preOverlap, out double m);
                        _images[i]     = image.ToBitmapSource();
                        _imagesInfo[i] = $"a:{preOverlap:F2} m:{m:F2}";
                        PreviewHistogram.DrawHistogram(_histogramCanvas[i], image, true, _showColorHistograms, true);
                    }

                    if (imageNode.NextLine0 != null)
                    {
                        i = 5;
                        Image<Bgr, byte> image = _selectedPreview.GetOverlapImage(imageNode.NextLine0.Overlap, out double preOverlap, out double m);
                        _images[i]     = image.ToBitmapSource();
                        _imagesInfo[i] = $"a:{preOverlap:F2} m:{m:F2}";
                        PreviewHistogram.DrawHistogram(_histogramCanvas[i], image, true, _showColorHistograms, true);
                    }

                    if (imageNode.NextLine1 != null)
                    {
                        i = 6;
                        Image<Bgr, byte> image = _selectedPreview.GetOverlapImage(imageNode.NextLine1.Overlap, out double preOverlap, out double m);
                        _images[i]     = image.ToBitmapSource();
                        _imagesInfo[i] = $"a:{preOverlap:F2} m:{m:F2}";
                        PreviewHistogram.DrawHistogram(_histogramCanvas[i], image, true, _showColorHistograms, true);
                    }
                }
            }
        }

        // The slot properties are computed from the arrays, so each one has to be announced after
        // the arrays change.
        NotifyOfPropertyChange(nameof(ShowImages0));
        NotifyOfPropertyChange(nameof(Images0));
        NotifyOfPropertyChange(nameof(ImagesInfo0));
        NotifyOfPropertyChange(nameof(ShowImagesF));
        NotifyOfPropertyChange(nameof(ImagesF));
        NotifyOfPropertyChange(nameof(ImagesInfoF));
        NotifyOfPropertyChange(nameof(ShowImagesB));
        NotifyOfPropertyChange(nameof(ImagesB));
        NotifyOfPropertyChange(nameof(ImagesInfoB));
        NotifyOfPropertyChange(nameof(ShowImagesL0));
        NotifyOfPropertyChange(nameof(ImagesL0));
        NotifyOfPropertyChange(nameof(ImagesInfoL0));
        NotifyOfPropertyChange(nameof(ShowImagesL1));
        NotifyOfPropertyChange(nameof(ImagesL1));
        NotifyOfPropertyChange(nameof(ImagesInfoL1));
        NotifyOfPropertyChange(nameof(ShowImagesR0));
        NotifyOfPropertyChange(nameof(ImagesR0));
        NotifyOfPropertyChange(nameof(ImagesInfoR0));
        NotifyOfPropertyChange(nameof(ShowImagesR1));
        NotifyOfPropertyChange(nameof(ImagesR1));
        NotifyOfPropertyChange(nameof(ImagesInfoR1));
    }

    /// <summary>
    /// Builds one data point per preview of the selected line, in NoInLine order, and adds the
    /// charts only when the line has at least one preview. The chart point index therefore matches
    /// the _imageList index that the chart callbacks receive.
    /// </summary>
    void InitializeCharts()
    {
        Charts.Clear();
        List<(string, double)> gains                   = new();
        List<(string, double)> exposures               = new();
        List<(string, double)> preScan                   = new();
        List<(string, double)> isos                    = new();
        List<(string, double)> luminosities            = new();
        List<(string, double)> clips                   = new();
        List<double> middleTones         = new();
        List<(string, double)> beforeLuminosities         = new();
        List<double> beforeLuminosities2        = new();
        List<(string, double)> afterLuminosities        = new();
        List<double> afterLuminosities2       = new();
        foreach (Preview preview in _previewList!.Values.Where(preview => preview.ImageData.LineNo == _selectedLineNo)
                                                .OrderBy(preview => preview.ImageData.NoInLine).ToList())
        {
            // Gain is plotted in stops: 1.0 becomes 0, 2.0 becomes 1 and 0.5 becomes -1.
            gains.Add((preview.ImageData.NiceName, Math.Log2(preview.GetGain())));
            exposures.Add((preview.ImageData.NiceName, preview.ExposureDeviation));
            isos.Add((preview.ImageData.NiceName, preview.ImageData.ISO));
            luminosities.Add((preview.ImageData.NiceName, preview.AverageLuminosity));
            middleTones.Add(preview.MidToneLuminosity);
            clips.Add((preview.ImageData.NiceName, preview.ClipCount));
            // The indexer throws KeyNotFoundException if a preview has no topology node.
            IImageNode imageNode      = _topology![preview.ImageData.UniqueID];
            List<double> lefts   = new();
            if (imageNode.PreviousLine0 != null)
            {
                // Ratio of the left to the right luminosity of the previous-line-0 connection; the
                // value defaults to 1.0 when that connection is missing.
                lefts.Add(imageNode.PreviousLine0.LeftLuminosity / imageNode.PreviousLine0.RightLuminosity);
            }

            double          left = 1.0;
            if (lefts.Count > 0)
            {
                left = lefts.Average();
            }

            preScan.Add(( imageNode.ImageData.NiceName, left));
            beforeLuminosities.Add((preview.ImageData.NiceName, imageNode.PreviousLineLuminosity(true)));
            beforeLuminosities2.Add(imageNode.PreviousLineLuminosity(false));
            afterLuminosities.Add((preview.ImageData.NiceName, imageNode.NextLineLuminosity(true)));
            afterLuminosities2.Add(imageNode.NextLineLuminosity(false));
        }
        // With no previews in the line, Charts stays empty after the Clear at the top.
        if (gains.Count > 0)
        {
            Charts.Add(new ChartViewModel("Gain", gains, 0, -1, 1, 1, OnImageHighlight, OnImageClick));
            Charts.Add(new ChartViewModel("Exposure Deviation", exposures, 0, -1.5, 1.5, 1.5, OnImageHighlight, OnImageClick));
            Charts.Add(new ChartViewModel("ISO", isos, 200, 0, 800, 400, OnImageHighlight, OnImageClick));
            Charts.Add(new ChartViewModel("Clipping", clips, 0, 0, 2000, 2000, OnImageHighlight, OnImageClick));
            Charts.Add(new ChartViewModel("Luminosity", luminosities, 0, 0, 200, 200, OnImageHighlight, OnImageClick));
            // The neighbour-luminosity charts carry two series: PreviousLineLuminosity(true) as
            // the labelled one and PreviousLineLuminosity(false) added as a second data set; the
            // next-line chart follows the same pattern.
            ChartViewModel luminosityChart = new ChartViewModel("Previous Luminosity", beforeLuminosities, 0, 0, 200, 200, OnImageHighlight, OnImageClick);
            luminosityChart.AddDataSet(beforeLuminosities2);
            Charts.Add(luminosityChart);
            luminosityChart = new ChartViewModel("Next Luminosity", afterLuminosities, 0, 0, 200, 200, OnImageHighlight, OnImageClick);
            luminosityChart.AddDataSet(afterLuminosities2);
            Charts.Add(luminosityChart);
        }
    }

    /// <summary>
    /// Chart callback: it focuses the image at the chart point index, which lines up with
    /// _imageList because both are built from the selected line in NoInLine order.
    /// </summary>
    void OnImageHighlight(int index)
    {
        if (index < _imageList.Count)
        {
            string imageName = _imageList.ElementAt(index).Key;
            _imageSelection.SetFocusedImage(imageName);
        }
    }

    void OnZoomToActiveImageOfPoint(int index)
    {

    }

    /// <summary>
    /// Selects the clicked point's image; holding Shift selects without moving the focus.
    /// </summary>
    void OnImageClick(int index)
    {
        if (index < _imageList.Count)
        {
            SelectedImageIndex = index;
        }
        if (!(Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
        {
            OnImageHighlight(index);
        }
    }
    /// <summary>
    /// Rebuilds the UniqueID-to-name map for the selected line in NoInLine order, clamps the
    /// selected index and reselects.
    /// </summary>
    void InitializeImageList()
    {
        _imageList.Clear();
        foreach (Preview? preview in _previewList!.Values.Where(preview => preview.ImageData.LineNo == _selectedLineNo)
                                                       .OrderBy(preview => preview.ImageData.NoInLine).ToList())
        {
            _imageList.Add(preview.ImageData.UniqueID, preview.ImageData.NiceName);
        }

        // When the list shrank, the index is clamped to the last entry; for an empty line this
        // becomes -1, which OnSelectImage treats as no selection.
        if (_selectedImageIndex >= _imageList.Count)
        {
            SelectedImageIndex = _imageList.Count - 1;
        }

        this.NotifyOfPropertyChange(nameof(ImageList));
        // Runs even when the clamp above already reselected, so the selection always reflects the
        // rebuilt list.
        OnSelectImage();
    }
    /// <summary>
    /// Redraws the canvas for whichever canvas tab is active; the other four tabs draw nothing
    /// here.
    /// </summary>
    public void OnRefresh()
    {
        if (ShowLineTab)
        {
            PrepareGraphData();
        }
        else if (ShowLinesTab)
        {
            PrepareLinesGraphData();
        }
    }

    /// <summary>
    /// Canvas drawing uses ActualWidth and ActualHeight, so every resize redraws.
    /// </summary>
    public void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        OnRefresh();
    }
    /// <summary>
    /// Plots one group of three values per line number: the sidelap toward the previous line, the
    /// line luminosity and the sidelap toward the next line. The values are centred on the mean
    /// luminosity and scaled by ten.
    /// </summary>
    void PrepareLinesGraphData()
    {
        if (_canvas == null)
        {
            return;
        }
        // Unlike PrepareGraphData, this view also needs sidelap data.
        if (_topology == null || _topology.Count == 0 || _previewList == null || _previewList.Count == 0 || _sidelapInfoList == null || _sidelapInfoList.Count == 0)
        {
            Info = "Nothing to display";
            _canvas.Children.Clear();
            return;
        }
        // A SortedDictionary keyed by line number, so groups are drawn in ascending line order.
        SortedDictionary<int, double[]>? dict         = new SortedDictionary<int, double[]>();
        List<double>?            luminosities = new List<double>();
        List<string>?            labels       = new List<string>();
        foreach (LineSidelapInfo sidelapInfo in _sidelapInfoList.OrderBy(sidelap => sidelap.ThisLineNo))
        {
            int    thisLine  = sidelapInfo.ThisLineNo;
            int    otherLine = sidelapInfo.OtherLineNo;
            double[]? thisLine2 = new[]
            {
                sidelapInfo.ThisLuminosity, 
                sidelapInfo.ThisLuminosity,  // we intentionally draw the average over three positions
                sidelapInfo.ThisLuminosity
            };
            // A line first seen here gets its luminosity in all three positions, so a side with no
            // sidelap entry shows the line's own luminosity.
            if (!dict.ContainsKey(thisLine))
            {
                dict.Add(thisLine, thisLine2);
            }

            if (!dict.ContainsKey(otherLine))
            {
                double[] otherLine2 = new[]
                {
                    sidelapInfo.OtherLuminosity, 
                    sidelapInfo.OtherLuminosity,
                    sidelapInfo.OtherLuminosity
                };
                dict.Add(otherLine, otherLine2);
            }

            // Each entry fills the right side of its own line and the left side of the other line;
            // a later entry for the same side overwrites an earlier one.
            dict[thisLine][1] = sidelapInfo.ThisLuminosity;
            dict[thisLine][2] = sidelapInfo.ThisSidelap;
            dict[otherLine][0] = sidelapInfo.OtherSidelap;
            // Only ThisLuminosity values go into the average, so a line that only ever appears as
            // OtherLineNo does not shift the centre.
            luminosities.Add(sidelapInfo.ThisLuminosity);
        }
        List<double>? values = new List<double>();
        foreach (KeyValuePair<int, double[]> kvp in dict)
        {
            foreach (double value in kvp.Value)
            {
                values.Add(value);
            }
            // Labels are built from the unscaled arrays, so they show raw luminosities while the
            // graph shows scaled deviations.
            labels.Add($"L{kvp.Key} [{kvp.Value[0]:F0} {kvp.Value[1]:F0} {kvp.Value[2]:F0}]");
        }
        // Worked example: with an average of 100, a value of 103 becomes 30 and is drawn 30 pixels
        // above the centre axis, because DrawGraph subtracts the data from the middle height.
        double average        = luminosities.Average();
        double magnitude             = 10;
        for (int i = 0; i < values.Count; ++i)
        {
            values[i] = (values[i] - average) * magnitude;
        }

        double height = _canvas.ActualHeight;
        double x0      = 0;
        double y0      = height / 2;
        // DrawAxis clears the canvas, so it has to run before the labels and the graph are added.
        DrawAxis();
        DrawLabels(labels, x0, y0, Brushes.White);
        DrawGraph(values, Brushes.White, 3);
    }
    /// <summary>
    /// Plots the selected line image by image as groups of three: luminosity of the overlap with
    /// the previous image, image luminosity, and luminosity of the overlap with the next image. The
    /// values are centred on the mean image luminosity and scaled by ten, and optional X and Y
    /// trend lines are drawn on top.
    /// </summary>
    void PrepareGraphData()
    {
        if (_canvas == null)
        {
            return;
        }

        if (_topology == null || _topology.Count == 0 || _previewList == null || _previewList.Count == 0)
        {
            Info = "Nothing to display";
            _canvas.Children.Clear();
            return;
        }
        int    selectedLine = _selectedLineNo;
        double magnitude    = 10;
        Info= $"Line {selectedLine}";
        SortedDictionary<int, double[]>?                         dict  = new SortedDictionary<int, double[]>();
        SortedDictionary<int, string>?                           dict2 = new SortedDictionary<int, string>();
        SortedDictionary<int, string>?                           dict3 = new SortedDictionary<int, string>();
        List<double>?                                      values1 = new List<double>();
        // Keys are NoInLine, so the sorted dictionaries order images along the line; two nodes
        // with the same NoInLine in one line would make Add throw ArgumentException.
        foreach (IImageNode imageNode in _topology.Values.Where(node => node.ImageData.LineNo == selectedLine))
        {
            double[] imageValues = new double[3];
            imageValues[0] = imageNode.PreviousInLineOverlapLuminosity;
            imageValues[1] = imageNode.Luminosity;
            imageValues[2] = imageNode.NextInLineOverlapLuminosity;
            values1.Add(imageNode.Luminosity);
            dict.Add(imageNode.ImageData.NoInLine, imageValues);
            {
                // Two label sets: short "#n" labels placed on the axis, and longer labels with
                // optional exposure parameters, raw luminosities and direction placed at the top
                // of the canvas.
                string label = $"#{imageNode.ImageData.NoInLine}";
                dict2.Add(imageNode.ImageData.NoInLine, label);
            }
            {
                string label = $"#{imageNode.ImageData.NoInLine}";
                ImageData imageData = imageNode.ImageData;
                if (_showExposureParametersInLabels)
                {
                    label += $"\nISO:{imageData.ISO}\nAv:{imageData.Aperture:F2}\nTv:{imageData.ShutterSpeed:F4}";
                }
                if (_showLuminosityInLabels)
                {
                    string direction = imageNode.IsLineFlownBackwards ? "Bwd" : "Fwd"; 
                    label = $"{label}\n[{imageValues[0]:F0} {imageValues[1]:F0} {imageValues[2]:F0}]";
                    label = $"{label}\n{direction}";
                }
                dict3.Add(imageNode.ImageData.NoInLine, label);
            }
        }
        List<string>?                                      labels = new List<string>();
        List<string>?                                      labels3 = new List<string>();
        List<double>?                                      values = new List<double>();
        foreach (KeyValuePair<int, double[]> kvp in dict)
        {
            labels.Add(dict2[kvp.Key]);
            labels3.Add(dict3[kvp.Key]);
            foreach (double value in kvp.Value)
            {
                values.Add(value);
            }
        }
        // The average covers only the image luminosities; if the selected line has no nodes,
        // Average throws InvalidOperationException.
        double average            = values1.Average();
        for (int i = 0; i < values.Count; ++i)
        {
            values[i] = (values[i] - average) *magnitude;
        }

        double height = _canvas.ActualHeight;
        double x0      = 0;
        double y0      = height / 2;
        DrawAxis();
        DrawLabels(labels, x0, y0, Brushes.White);
        DrawGraph(values, Brushes.White, 3);
        double y2      = 0;
        DrawLabels(labels3, x0, y2, Brushes.White);
        // The Y trend is evaluated at the line's ends as b at position 0 and a + b at position 1,
        // then turned into a luminosity deviation. With a = 0.1, b = 0.95 and luminosity 100, the
        // ends are -5 and +5. The pair order is reversed for lines flown backwards.
        if (_drawTrendLineY)
        {
            List<double> values2 = new List<double>();
            foreach (IImageNode imageNode in _topology.Values.Where(node => node.ImageData.LineNo == selectedLine)
                                                       .OrderBy(node => node.ImageData.NoInLine))
            {
                if (_previewList.TryGetValue(imageNode.ImageData.UniqueID, out Preview? preview))
                {
                    preview.GetCoefficientsY(out double a, out double b);
                    double yB  = a + b;
                    double yA = b;
                    if (imageNode.IsLineFlownBackwards)
                    {
                        values2.Add(imageNode.Luminosity * yA- imageNode.Luminosity);
                        values2.Add(imageNode.Luminosity * yB- imageNode.Luminosity);
                    }
                    else
                    {
                        values2.Add(imageNode.Luminosity * yB - imageNode.Luminosity);
                        values2.Add(imageNode.Luminosity * yA - imageNode.Luminosity);
                    }
                }
            }
            // The trend values are neither centred on the average nor multiplied by magnitude,
            // unlike the main graph.
            DrawTrendGraph(values2, Brushes.Silver);
        }
        // Same evaluation for the X coefficients; here IsLeftSideNext decides the pair order.
        if (_drawTrendLineX)
        {
            List<double> values2 = new List<double>();
            foreach (IImageNode imageNode in _topology.Values.Where(node => node.ImageData.LineNo == selectedLine))
            {
                if (_previewList.TryGetValue(imageNode.ImageData.UniqueID, out Preview? preview))
                {
                    preview.GetCoefficientsX(out double a, out double b);
                    double xB  = a + b;
                    double xA = b;
                    if (imageNode.IsLeftSideNext)
                    {
                        values2.Add(imageNode.Luminosity * xB- imageNode.Luminosity);
                        values2.Add(imageNode.Luminosity * xA- imageNode.Luminosity);
                    }
                    else
                    {
                        values2.Add(imageNode.Luminosity * xA - imageNode.Luminosity);
                        values2.Add(imageNode.Luminosity * xB - imageNode.Luminosity);
                    }
                }
            }
            DrawTrendGraph(values2, Brushes.Yellow);
        }

        Info = $"Line {selectedLine} Avg: {average:F2}";
    }

    /// <summary>
    /// Clears the whole canvas and draws a horizontal grey line at half height, the zero level of
    /// every graph.
    /// </summary>
    void DrawAxis()
    {
        if (_canvas == null)
        {
            return;
        }
        _canvas.Children.Clear();
        SolidColorBrush color  = Brushes.DarkGray;
        double       height = _canvas.ActualHeight;
        double       width  = _canvas.ActualWidth;
        double       y0     = height / 2;
        double       x0     = 0;
        Line? lineElement = new Line
        {
            Stroke = color,
            X1     = x0,
            X2     = width,
            Y1     = y0,
            Y2     = y0,
            StrokeThickness = 1
        };
        _canvas.Children.Add(lineElement);
    }
    /// <summary>
    /// Spreads the labels evenly across the canvas width, each cell width / count wide and offset 2
    /// pixels from its left edge, all at height y0.
    /// </summary>
    void DrawLabels(List<string> labelList, double x0, double y0, Brush graphColor)
    {
        if (_canvas == null)
        {
            return;
        }
        _ = _canvas.ActualHeight;
        double width  = _canvas.ActualWidth;
        int    length = labelList.Count;
        double dx     = width / length;
        double x      = x0;
        for (int i = 0; i < length; ++i)
        {
            string label = labelList[i];
            TextBlock? labelElement = new TextBlock();
            labelElement.Text       = label;
            labelElement.Foreground = graphColor;
            labelElement.Margin     = new System.Windows.Thickness(0,0,0,0);
            Canvas.SetLeft(labelElement, x+2);
            Canvas.SetTop(labelElement, y0);
            _canvas.Children.Add(labelElement);
            x += dx;
        }
    }

    /// <summary>
    /// Draws each value as a flat step width / count wide at y0 - value. The vertical segment into
    /// a value is stroked only when its index is not a multiple of linesPerImage, so with 3 the
    /// jumps between image groups are left undrawn while the rises inside a group are drawn.
    /// </summary>
    void DrawGraph(List<double> graphData, Brush graphColor, int linesPerImage = 3)
    {
        if (_canvas == null)
        {
            return;
        }
        if (graphData == null)
        {
            return;
        }

        double height       = _canvas.ActualHeight;
        double width        = _canvas.ActualWidth;
        double y0     = height / 2;
        double x0     = 0;
        int    count  = graphData.Count;
        // An empty list gives an infinite dx, but the loop then adds no segments.
        double dx     = width / count;
        double y = y0;
        double x = x0;
        PathFigure pathFigure 
            = new PathFigure()
        {
            StartPoint = new Point(x0, y0)
        };
        PathSegmentCollection pathSegments 
            = new PathSegmentCollection();
        y = y0;
        x = x0;
        for (int i = 0; i < count; ++i)
        {
            double data   = graphData[i];
            bool    subtle = (i % linesPerImage) != 0;
            y = y0 - data;
            LineSegment? lineSegment = new LineSegment(new Point(x, y), subtle);
            pathSegments.Add(lineSegment);
            x += dx;
            lineSegment = new LineSegment(new Point(x, y), true);
            pathSegments.Add(lineSegment);
        }

        pathFigure.Segments = pathSegments;
        PathFigureCollection pathFigureCollection 
            = new PathFigureCollection();
        pathFigureCollection.Add(pathFigure);
        PathGeometry pathGeometry 
            = new PathGeometry();
        pathGeometry.Figures = pathFigureCollection;
        Path graph 
            = new Path()
        {
            Stroke    = graphColor,
            StrokeThickness = 1
        };
        graph.Data = pathGeometry;
        _canvas.Children.Add(graph);
    }

    /// <summary>
    /// Treats the data as pairs and draws each pair as a sloped segment across one cell of width /
    /// (count / 2), moving unstroked to the start of each pair. A trailing odd value is ignored.
    /// </summary>
    void DrawTrendGraph(List<double> graphData, Brush graphColor)
    {
        if (_canvas == null)
        {
            return;
        }
        if (graphData == null)
        {
            return;
        }

        double height       = _canvas.ActualHeight;
        double width        = _canvas.ActualWidth;
        double y0     = height / 2;
        double x0     = 0;
        int    count  = graphData.Count/2;
        double dx     = width / count;
        double y = y0;
        double x = x0;
        PathFigure pathFigure = new PathFigure()
        {
            StartPoint = new Point(x0, y0)
        };
        PathSegmentCollection pathSegments = new PathSegmentCollection();
        int i = 0;
        for (int index = 0; index < count; ++index)
        {
            double data  = graphData[i++];
            double data2 = graphData[i++];
            y = y0 - data;
            LineSegment? lineSegment = new LineSegment(new Point(x, y), false);
            pathSegments.Add(lineSegment);
            y = y0 - data2;
            x += dx;
            lineSegment = new LineSegment(new Point(x, y), true);
            pathSegments.Add(lineSegment);
        }

        pathFigure.Segments = pathSegments;
        PathFigureCollection pathFigureCollection = new PathFigureCollection();
        pathFigureCollection.Add(pathFigure);
        PathGeometry pathGeometry = new PathGeometry();
        pathGeometry.Figures = pathFigureCollection;
        Path graph = new Path()
        {
            Stroke    = graphColor,
            StrokeThickness = 1
        };
        graph.Data = pathGeometry;
        _canvas.Children.Add(graph);
    }
    /// <summary>
    /// Multiplies the selected preview's current gain by gain; for example, 0.9 on a preview at 1.2
    /// gives 1.08. It then saves the preview, re-analyses its six connections and reselects it.
    /// </summary>
    public void SetPreviewGain(double gain)
    {
        if (_selectedPreview != null)
        {
            double    curGain   = _selectedPreview.GetGain();
            gain           *= curGain;
            // Setting Gain only syncs GainInt and raises no LiveGain notification, so OnLiveGain
            // does not apply the gain a second time.
            Gain           =  gain;
            _selectedPreview.ReplaceWithAbsoluteGain(gain);
            _selectedPreview.SaveLargeImage( _projectManager.PreviewAnalysisPreviewSetId, false, true);
            if (_topology!.TryGetValue(_selectedPreview.ImageData.UniqueID, out IImageNode? imageNode))
            {
                AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.Front, UseMidTones);
                AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.Back, UseMidTones);
                AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.PreviousLine0, UseMidTones);
                AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.PreviousLine1, UseMidTones);
                AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.NextLine0, UseMidTones);
                AnalysisUtilities.AnalyzeConnection(_projectManager.IsPasPana, _previewList, imageNode.NextLine1, UseMidTones);
                OnSelectImage();
            }
        }
    }

    /// <summary>
    /// Shift-click applies the stored neighbour ratio to the selected preview; a plain click jumps
    /// to the neighbour's line and image.
    /// </summary>
    void HandleImageClick(Preview? preview, double gain)
    {
        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
        {
            if (_selectedPreview!=null)
            {
                SetPreviewGain(gain);
            }

            return;
        }
        // Else set other image active!
        if (preview == null)
        {
            return;
        }
        int lineNo  = preview.ImageData.LineNo;
        int noInLine = preview.ImageData.NoInLine;
        // The neighbour's line is looked up in LineList; setting LineListIndex rebuilds the image
        // list before the image index is searched.
        int lineIndex = LineList.IndexOf(lineNo);
        if (lineIndex < 0)
        {
            return;
        }
        LineListIndex = lineIndex;
        // Searches by display name and takes the first match in the rebuilt list.
        int imageIndex = ImageList.IndexOf(preview.ImageData.NiceName);
        if (imageIndex < 0)
        {
            return;
        }
        SelectedImageIndex = imageIndex;

    }

    /// <summary>
    /// Neighbour previews recorded by OnSelectImage; they are null when that connection is missing,
    /// so a plain click on that slot does nothing.
    /// </summary>
    Preview? _frontPreview, _backPreview, _left0Preview, _left1Preview, _right0Preview, _right1Preview;
    /// <summary>
    /// Each click handler forwards the preview and gain ratio that OnSelectImage stored for its
    /// slot.
    /// </summary>
    public void OnClickedLeft0()
    {
        HandleImageClick(_left0Preview, _left0Gain);
    }

    public void OnClickedLeft1()
    {
        HandleImageClick(_left1Preview, _left1Gain);
    }

    public void OnClickedRight0()
    {
        HandleImageClick(_right0Preview, _right0Gain);
    }

    public void OnClickedRight1()
    {
        HandleImageClick(_right1Preview, _right1Gain);
    }

    public void OnClicked()
    {

    }

    public void OnClickedFront()
    {
        HandleImageClick(_frontPreview, _frontGain);
    }

    public void OnClickedBack()
    {
        HandleImageClick(_backPreview, _backGain);
    }

    #endregion

    /// <summary>
    /// The setter runs its refreshes even when the value is unchanged. An index at or beyond the
    /// list end keeps the previous line number but still rebuilds the views.
    /// </summary>
    public int LineListIndex
    {
        get => _lineListIndex;
        set
        {
            Set(ref _lineListIndex, value);
            if (_lineListIndex < LineList.Count)
            {
                _selectedLineNo = LineList[_lineListIndex];
            }
            OnRefresh();
            InitializeImageList();
            InitializeCharts();
        }
    }
    /// <summary>
    /// Loads a topology only when the index actually changes, clamping an index past the end to the
    /// last topology.
    /// </summary>
    public int TopologyListIndex
    {
        get => _topologyListIndex;
        set
        {
            if (Set(ref _topologyListIndex, value))
            {
                if (_topologyListIndex>=TopologyList.Count)
                {
                    _topologyListIndex = TopologyList.Count - 1;
                }
                UpdateTopology(_topologyInfoList[_topologyListIndex]);
            }
        }
    }
    BitmapSource? _image1;

    /// <summary>
    /// Setting an image also announces the matching ShowImage flag, which is computed from whether
    /// the image is null.
    /// </summary>
    public BitmapSource? Image1
    {
        get => _image1;
        set
        {
            Set(ref _image1, value);
            NotifyOfPropertyChange(nameof(ShowImage1));
        }
    }

    BitmapSource? _image2;

    public BitmapSource? Image2
    {
        get => _image2;
        set
        {
            Set(ref _image2, value);
            NotifyOfPropertyChange(nameof(ShowImage2));
        }
    }

    public bool ShowImage1
    {
        get => Image1 != null;
    }

    public bool ShowImage2
    {
        get => Image2 != null;
    }
    /// <summary>
    /// The per-slot image properties read _images directly, so they change only through the
    /// notifications at the end of ShowAllImages.
    /// </summary>
    public BitmapSource? Images0 => _images[0];

    public bool ShowImages0
    {
        get => Images0 != null;
    }

    public BitmapSource? ImagesF => _images[1];

    public bool ShowImagesF
    {
        get => ImagesF != null;
    }

    public BitmapSource? ImagesB => _images[2];

    public bool ShowImagesB
    {
        get => ImagesB != null;
    }

    public BitmapSource? ImagesL0 => _images[3];

    public bool ShowImagesL0
    {
        get => ImagesL0 != null;
    }

    public BitmapSource? ImagesL1 => _images[4];
    public bool ShowImagesL1
    {
        get => ImagesL1 != null;
    }

    public BitmapSource? ImagesR0 => _images[5];

    public bool ShowImagesR0
    {
        get => ImagesR0 != null;
    }

    public BitmapSource? ImagesR1 => _images[6];

    public bool ShowImagesR1
    {
        get => ImagesR1 != null;
    }

    /// <summary>
    /// Slot captions set by ShowAllImages; they are empty strings when a slot is unused.
    /// </summary>
    public string ImagesInfo0 => _imagesInfo[0];

    public string ImagesInfoF => _imagesInfo[1];

    public string ImagesInfoB => _imagesInfo[2];

    public string ImagesInfoL0 => _imagesInfo[3];

    public string ImagesInfoL1 => _imagesInfo[4];

    public string ImagesInfoR0 => _imagesInfo[5];

    public string ImagesInfoR1 => _imagesInfo[6];
    int _imageWidth = 320;

    public int ImageWidth
    {
        get => _imageWidth;
        set => Set(ref _imageWidth, value);
    }

    /// <summary>
    /// The canvas is visible only for the two tabs that OnRefresh draws on it.
    /// </summary>
    public bool ShowCanvas
    {
        get=> _showLineTab||_showLinesTab;
    }
    string _info = "";

    public string Info
    {
        get => _info;
        set => this.Set(ref _info, value);
    }
    /// <summary>
    /// Every toggle refills the all-images tab when it is shown.
    /// </summary>
    bool _showImageHistograms = true;
    public bool ShowImageHistograms
    {
        get => _showImageHistograms;
        set
        {
            Set(ref _showImageHistograms, value);
            if (ShowAllImagesTab)
            {
                ShowAllImages();
            }
        }
    }
    bool _showColorHistograms = false;
    public bool ShowColorHistograms
    {
        get => _showColorHistograms;
        set
        {
            Set(ref _showColorHistograms, value);
            if (ShowAllImagesTab)
            {
                ShowAllImages();
            }
        }
    }
    bool _showBothHistograms = true;
    public bool ShowBothHistograms
    {
        get => _showBothHistograms;
        set
        {
            Set(ref _showBothHistograms, value);
            if (ShowAllImagesTab)
            {
                ShowAllImages();
            }
        }
    }

    /// <summary>
    /// Chooses front or back overlap for Image2 in OnSelectImage; OnRefresh does not reselect, so
    /// Image2 follows at the next selection.
    /// </summary>
    bool _showFrontOverlap = true;

    public bool ShowFrontOverlap
    {
        get => _showFrontOverlap;
        set
        {
            Set(ref _showFrontOverlap, value);
            OnRefresh();
        }
    }

    /// <summary>
    /// Toggles the trend lines in PrepareGraphData; OnRefresh redraws them only when the line tab
    /// is active.
    /// </summary>
    bool _drawTrendLineX = false;
    public bool ShowTrendX
    {
        get => _drawTrendLineX;
        set
        {
            Set(ref _drawTrendLineX, value);
            OnRefresh();
        }
    }

    bool _drawTrendLineY = false;

    public bool ShowTrendY
    {
        get => _drawTrendLineY;
        set
        {
            Set(ref _drawTrendLineY, value);
            OnRefresh();
        }
    }
    /// <summary>
    /// Label options for PrepareGraphData's top labels; each change redraws through OnRefresh.
    /// </summary>
    bool _showLuminosityInLabels = true;

    public bool ShowLuminosityInLabels
    {
        get => _showLuminosityInLabels;
        set
        {
            Set(ref _showLuminosityInLabels, value);
            OnRefresh();
        }
    }

    bool _showExposureParametersInLabels = false;
    public bool ShowExposureParametersInLabels
    {
        get => _showExposureParametersInLabels;
        set
        {
            Set(ref _showExposureParametersInLabels, value);
            OnRefresh();
        }
    }

    /// <summary>
    /// The line tab is the initially active tab; the others start hidden.
    /// </summary>
    bool _showLineTab = true;
    bool _showImageInfoTab = false;
    bool _showLinesTab = false;
    bool _showAllImagesTab = false;
    private bool _showImageTab;
    private bool _showChartsTab;
    // Gain
    double _gain     =  1.0;
    /// <summary>
    /// Neighbour-over-selected ratios written by GetLuminosityLabel; 1 means no connection.
    /// </summary>
    double _frontGain   = 1;
    double _backGain    = 1;
    double _left0Gain   = 1;
    double _left1Gain   = 1;
    double _right0Gain   = 1;
    double _right1Gain   = 1;
    bool   _highlightWhenSelectingImage = false;

    /// <summary>
    /// Turning it on focuses the selected image at once, and turning it off passes an empty name to
    /// SetFocusedImage. OnSelectImage reads the flag on later selections.
    /// </summary>
    public bool HighlightWhenSelectingImage
    {
        get => _highlightWhenSelectingImage;
        set
        { 
            Set(ref _highlightWhenSelectingImage, value);
            if (value)
            {
                if (_selectedImageIndex < ImageList.Count)
                {
                    string imageName = _imageList.ElementAt(_selectedImageIndex).Key;
                    _imageSelection.SetFocusedImage(imageName);
                }
                else
                {
                    Logger.LogDebug("Selected index is out of range!");
                }
            }
            else
            {
                _imageSelection.SetFocusedImage("");                
            }
        }
    }
    
    int _gainInt = 0;

    /// <summary>
    /// Integer slider form of the gain: log2 of the gain times 1000. For example, 1000 gives 2.0,
    /// -1000 gives 0.5 and 100 gives about 1.072.
    /// </summary>
    public int GainInt
    {
        get => _gainInt;
        set
        {
            if (Set(ref _gainInt, value))
            {
                double gain = Math.Pow(2.0, (_gainInt / 1000.0));
                _gain   = gain;
                NotifyOfPropertyChange(nameof(GainText));
                // The LiveGain notification is what the constructor's sampled subscription listens
                // for, so only changes made through GainInt start OnLiveGain.
                NotifyOfPropertyChange(nameof(LiveGain));
            }
        }
    }

    /// <summary>
    /// The value itself is never read here; only change notifications under this name matter.
    /// </summary>
    public int LiveGain { get; set; }

    /// <summary>
    /// Sets the absolute gain and back-computes GainInt by rounding log2 times 1000, so 0.5 gives
    /// -1000. A gain of 0 gives negative infinity, which makes Convert.ToInt32 throw, and the catch
    /// sets GainInt to 0.
    /// </summary>
    double Gain
    {
        get => _gain;
        set
        {
            _gain = value;
            try
            {
                _gainInt = Convert.ToInt32(Math.Round(Math.Log2(_gain) * 1000.0));
            }
            catch (Exception)
            {
                _gainInt = 0;
            }
            NotifyOfPropertyChange(nameof(GainInt));
            NotifyOfPropertyChange(nameof(GainText));
        }
    }
    /// <summary>
    /// Gain with three decimals, announced by both gain setters.
    /// </summary>
    public string GainText => $"{_gain:F3}";
    /// <summary>
    /// Passed to AnalyzeConnection in OnLiveGain and SetPreviewGain; the labels and the overlap job
    /// read the event group's mid-tones data instead.
    /// </summary>
    public bool UseMidTones { get; set; } = false;
}
