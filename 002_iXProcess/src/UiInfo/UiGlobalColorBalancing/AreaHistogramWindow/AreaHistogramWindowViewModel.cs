/*
 * Builds one area histogram across all previews, using noise thresholds read from Options, and
 * shows it in HistogramViewModel. From that histogram it derives per-channel dehaze parameters and
 * puts them in Status. Setup must run first: it sets the preview list and options that
 * CreateHistogram, OnRefresh and OnMouseMove use without null checks. Seven colour-balancing
 * events route into HandleDataEvent, which re-reads options and recomputes only the dehaze
 * parameters. OnRefresh rebuilds the whole histogram.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.UiImageInspector;
using iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;
using static iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.DeHazeJob;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiProgressBar;
using P1WindowsFoundation.UiProgressBarDialog;
using P1WindowsFoundation.UiTitleBar;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.AreaHistogramWindow;

#pragma warning disable 0067 //warning CS0067: The event ... is never used

internal class AreaHistogramWindowViewModel : UiWindow, IDataEventHandler
{
    private AreaHistogram? _areaHistogram;
    /// <summary>
    /// Sum of all three rounded channel counts over every bin; OnMouseMove uses it to normalise bin
    /// values.
    /// </summary>
    private long _totalNoOfPixels;
    private Dictionary<string, Preview>? _previewList;

    private ColorBalancingEventGroup _colorBalancingEventGroup;
    private Options _options;

    public TitleBarViewModel TitleBar { get; private set; }

    private string _status = "";
    public string Status
    {
        get => _status;
        set => Set(ref _status, value);
    }

    public HistogramViewModel HistogramViewModel { get; set; }

    public AreaHistogramWindowViewModel(IPreviewKeyboardHandler keyboardHandler, string title, ColorBalancingEventGroup colorBalancingEventGroup) : base(title, title, keyboardHandler)
    {
        _colorBalancingEventGroup = colorBalancingEventGroup;

        // One dispatcher serves all seven subscriptions, and each of them ends up in
        // HandleDataEvent.
        var dispatcher = new DataEventDispatcher(this);
        _colorBalancingEventGroup.BackOffDataEvent.Subscribe(dispatcher);
        _colorBalancingEventGroup.BlackPointIndividualBalanceDataEvent.Subscribe(dispatcher);
        _colorBalancingEventGroup.BlackPointNoiseThresholdDataEvent.Subscribe(dispatcher);
        _colorBalancingEventGroup.BlackPointThresholdDataEvent.Subscribe(dispatcher);
        _colorBalancingEventGroup.WhitePointIndividualBalanceDataEvent.Subscribe(dispatcher);
        _colorBalancingEventGroup.WhitePointNoiseThresholdDataEvent.Subscribe(dispatcher);
        _colorBalancingEventGroup.WhitePointThresholdDataEvent.Subscribe(dispatcher);

        // Starts empty and is filled by CreateHistogram through Update.
        HistogramViewModel = new HistogramViewModel(null, null);
    }

    public void Setup(Dictionary<string, Preview> previewList)
    {
        _previewList = previewList;
        _options = new Options(_colorBalancingEventGroup);
        CreateHistogram();
    }

    protected override void OnViewLoaded(object view)
    {
        // Created on view load; its close action calls TryCloseAsync and the minimize button is
        // hidden.
        TitleBar = new TitleBarViewModel(this, () => TryCloseAsync()) { MinimizeButtonVisibility = Visibility.Collapsed };
        NotifyOfPropertyChange(() => TitleBar);

        base.OnViewLoaded(view);
    }

    public void OnClose()
    {
        TryCloseAsync();
    }

    public void OnRefresh()
    {
        // Options are rebuilt first so the histogram and dehaze values use current settings.
        _options = new Options(_colorBalancingEventGroup);
        CreateHistogram();
        PrintDeHazeParameters();
    }

    private void CreateHistogram()
    {
        var jobGroup = MultiProgressBar.Create("Area Histogram");
        var job = jobGroup.AddJob("Create Histogram");
        var cts = new CancellationTokenSource();
        var cancellationToken = cts.Token;

        // A fresh instance each time, so a refresh does not add onto earlier counts.
        _areaHistogram = new AreaHistogram();

        var noOfImages = _previewList!.Count;

        job?.SetMax(noOfImages);
        job?.SetTextAndProgress($"Calculating area histogram for {noOfImages} images", 0);
        
        foreach (var preview in _previewList.Values)
        {
            if (cancellationToken.IsCancellationRequested)
                return;

            // The noise thresholds apply only here, so changes to them take effect only on Setup
            // or OnRefresh.
            _areaHistogram.AddToHistogram(preview.GetImageAsFloats(), _options.BlackPointNoiseThreshold, _options.WhitePointNoiseThreshold);
            job?.IncrementProgress();
        }

        // The blue array's length sets the bin count used for all three channels.
        var byteCount = _areaHistogram.HistogramBlue.Length;

        var R = new int[byteCount];
        var G = new int[byteCount];
        var B = new int[byteCount];

        long pixelCount = 0;
        for (var i = 0; i < byteCount; i++)
        {
            R[i] = (int)Math.Round(_areaHistogram.HistogramRed[i]);
            G[i] = (int)Math.Round(_areaHistogram.HistogramGreen[i]);
            B[i] = (int)Math.Round(_areaHistogram.HistogramBlue[i]);
            // For example, a bin rounded to R=10, G=12, B=8 adds 30.
            pixelCount += R[i] + G[i] + B[i];
        }

        _totalNoOfPixels = pixelCount;

        HistogramViewModel.Update(R, G, B);
        PrintDeHazeParameters();

        job?.Close();
        jobGroup.Done(false);
    }

    private void PrintDeHazeParameters()
    {
        var sb = new StringBuilder();
        for (var i = 0; i < 5; i++)
        {
            // Logs the red values at bins 0, 10, 20, 30 and 40.
            sb.Append($" {i * 10}={_areaHistogram!.HistogramRed[i * 10]:F2}");
        }
        Logger.LogDebug(sb.ToString());

        // When AdjustBlackPoint or AdjustWhitePoint is off, 0 is passed as that threshold.
        var dehazeValues = _areaHistogram!.GetDeHazeParameters(
            _options.AdjustBlackPoint ? _options.BlackPointThreshold : 0,
            _options.AdjustWhitePoint ? _options.WhitePointThreshold : 0,
            _options.DehazeRedAmount,
            _options.DehazeGreenAmount,
            _options.DehazeBlueAmount,
            _options.BlackPointIndividualColorBalance,
            _options.WhitePointIndividualColorBalance,
            _options.BackOff);


        var stringBuilder = new StringBuilder();
        stringBuilder.Append("DeHaze:");
        // The result is indexed by channel row (0 red, 1 green, 2 blue); both columns of each row
        // are shown.
        stringBuilder.Append($" R: {dehazeValues[0, 0]} {dehazeValues[0, 1]}");
        stringBuilder.Append($" G: {dehazeValues[1, 0]} {dehazeValues[1, 1]}");
        stringBuilder.Append($" B: {dehazeValues[2, 0]} {dehazeValues[2, 1]}");
        Status = stringBuilder.ToString();
    }

    public void OnMouseMove(System.Windows.Input.MouseEventArgs e)
    {
        if(e.Source is FrameworkElement element)
        {
            var pos = e.GetPosition(element);
            var numBins = _areaHistogram!.HistogramBlue.Length;

            var binWidth = element.ActualWidth / numBins;
            // Example: width 1024 over 256 bins gives binWidth 4, so pos.X 104 maps to bin
            // (104-4)/4 = 25. The clamp keeps positions near either edge inside 0 to numBins-1.
            var bin = (int)Math.Round((pos.X - 4) / binWidth);
            bin = Math.Clamp(bin, 0, numBins - 1);

            // For example, 1,843,200 total pixels divided by 307,200 gives 6, so each bin value
            // shown is divided by 6.
            var noOfImages = (_totalNoOfPixels/(double)(640 * 480));

            var r = _areaHistogram.HistogramRed[bin] / noOfImages;
            var g = _areaHistogram.HistogramGreen[bin] / noOfImages;
            var b = _areaHistogram.HistogramBlue[bin] / noOfImages;

            Status = $"Row={bin} R={r:F0} G={g:F0} B={b:F0}";
        }
    }

    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        // Events that arrive before the first histogram exists are ignored.
        if (_areaHistogram != null)
        {
            _options = new Options(_colorBalancingEventGroup);
            PrintDeHazeParameters();
        }
    }
}
