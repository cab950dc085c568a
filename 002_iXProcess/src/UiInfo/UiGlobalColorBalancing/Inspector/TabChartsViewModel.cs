/*
 * Charts per-image values (gain, exposure deviation, ISO, clipping and luminosity measures) for
 * the previews of the selected line and camera position, ordered by their position in the line.
 * LoadChart gathers every series in one pass over the filtered previews, then rebuilds Charts with
 * only the series whose Show flag is set. Each Show setter stores its flag and reloads at once.
 * While the tab is visible it follows the inspector's selection event and reloads only when the
 * line or camera position changes. Clicking a chart point maps the point's index through
 * _chartPreviews back to an image and selects it in the inspector.
 */
using Caliburn.Micro;
using iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector
{
  class TabChartsViewModel : Tab
  {
    /// <summary>
    /// Rebuilt from scratch on every LoadChart; the order of the Add calls there sets the order
    /// shown.
    /// </summary>
    public BindableCollection<ChartViewModel> Charts { get; } = new BindableCollection<ChartViewModel>();

    /// <summary>
    /// These flags choose which charts LoadChart adds; clipping and the neighbouring-line
    /// luminosity charts start hidden.
    /// </summary>
    bool _showGain = true;
    bool _showExposureDeviation = true;
    bool _showISO = true;
    bool _showClipping = false;
    bool _showLuminosity = true;
    bool _showPreviousLuminosity = false;
    bool _showNextLuminosity = false;

    TabChartsView _view;

    /// <summary>
    /// Index into Inspector.LineList of the charted line, compared with Inspector.LineListIndex to
    /// detect a line change.
    /// </summary>
    int _lineIndex;

    /// <summary>
    /// The charted previews in chart order, so a clicked point maps back to its image.
    /// </summary>
    List<Preview> _chartPreviews = new List<Preview>();

    /// <summary>
    /// Camera configuration name of the charted images; a change of it forces a reload.
    /// </summary>
    string _imagePosition = "";

    public TabChartsViewModel(string title, int no, InspectorViewModel inspector) : base(title, no, inspector)
    {
      AddOptionMenu("Show Gain", "G", nameof(ShowGain));
      AddOptionMenu("Show Exp. Deviation", "E", nameof(ShowExposureDeviation));
      AddOptionMenu("Show ISO", "I", nameof(ShowISO));
      AddOptionMenu("Show Clipping", "C", nameof(ShowClipping));
      AddOptionMenu("Show Luminosity", "L", nameof(ShowLuminosity));
      AddOptionMenu("Show Prev. Luminosity", "P", nameof(ShowPreviousLuminosity));
      AddOptionMenu("Show Next Luminosity", "N", nameof(ShowNextLuminosity));
      AddMenuSeparator();
      AddActionMenu("Show All", "A", ShowAll);
    }

    public override void OnPreviewKeyDown(object sender, KeyEventArgs args)
    {
      var pressedControl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
      var pressedR = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);

      // Marked handled up front, and reset only in the default branch, so every listed shortcut is
      // consumed.
      args.Handled = true;
      switch (args.Key)
      {
        case Key.G:
          ShowGain = !ShowGain;
          break;
        case Key.E:
          ShowExposureDeviation = !ShowExposureDeviation;
          break;
        case Key.I:
          ShowISO = !ShowISO;
          break;
        case Key.C:
          ShowClipping = !ShowClipping;
          break;
        case Key.L:
          ShowLuminosity = !ShowLuminosity;
          break;
        case Key.P:
          ShowPreviousLuminosity = !ShowPreviousLuminosity;
          break;
        case Key.N:
          ShowNextLuminosity = !ShowNextLuminosity;
          break;
        case Key.A:
          ShowAll();
          break;
        default:
          args.Handled = false;
          break;
      }
    }

    /// <summary>
    /// Each setter reloads the charts, so this runs LoadChart once per flag set.
    /// </summary>
    private void ShowAll()
    {
      ShowGain = true;
      ShowExposureDeviation = true;
      ShowISO = true;
      ShowClipping = true;
      ShowLuminosity = true;
      ShowNextLuminosity = true;
      ShowPreviousLuminosity = true;
    }

    public override void OnRefresh()
    {
      // Hidden tabs skip the reload; OnVisible catches up when line or position changed meanwhile.
      if (IsVisible)
        LoadChart();
    }


    protected override void OnVisible()
    {
      // Paired with the unsubscribe in OnInvisible, so selection changes reach this tab only while
      // it is shown.
      Inspector.SelectedImageIndexChanged += OnSelectedImageChanged;

      // Only a change of line or camera position triggers a reload on showing; toggles made while
      // hidden already reloaded.
      if (_lineIndex != Inspector.LineListIndex || _imagePosition != Inspector.ImagePositionName)
      {
        _lineIndex = Inspector.LineListIndex;
        _imagePosition = Inspector.ImagePositionName;
        LoadChart();
      }
    }

    protected override void OnInvisible()
    {
      Inspector.SelectedImageIndexChanged -= OnSelectedImageChanged;
    }

    protected override void OnViewAvailable(object view)
    {
      if (view is TabChartsView v)
      {
        _view = v;
        LoadChart();
      }
    }

    public void OnSizeChanged(object sender)
    {
    }

    /// <summary>
    /// Selecting another image in the same line and position changes neither series, so no reload
    /// happens.
    /// </summary>
    private void OnSelectedImageChanged(int lineIndex, int imageIndex)
    {
      bool doLoad = false;

      if (_lineIndex != lineIndex)
      {
        _lineIndex = lineIndex;
        doLoad = true;
      }

      if (_imagePosition != Inspector.ImagePositionName)
      {
        _imagePosition = Inspector.ImagePositionName;
        doLoad = true;
      }

      if (doLoad)
        LoadChart();
    }

    /// <summary>
    /// Builds all series from the previews of the selected line number that match the current
    /// camera configuration name, sorted by NoInLine. Failures are only logged.
    /// </summary>
    private void LoadChart()
    {
      try
      {
        var gains = new List<(string id, double value)>();
        var deviation = new List<(string id, double value)>();
        var averageLeftLuminosity = new List<(string id, double value)>();
        var iso = new List<(string Id, double value)>();
        var clipping = new List<(string Id, double value)>();
        var luminosity = new List<(string Id, double value)>();
        var luminosityPrevDataSet1 = new List<double>();
        var luminosityPrev = new List<(string Id, double value)>();
        var luminosityPrevDataSet2 = new List<double>();
        var luminosityNext = new List<(string Id, double value)>();
        var luminosityNextDataSet2 = new List<double>();
        var chartPreviews = new List<Preview>();
        // _lineIndex is turned into the real line number here; an index outside LineList throws
        // and is caught below.
        var selectedLineNo = Inspector.LineList[_lineIndex];
        foreach (var preview in Inspector.PreviewList.Values
                                          .Where(preview => preview.ImageData.LineNo == selectedLineNo && preview.ImageData.LoggedImage.CameraConfiguration.Name == Inspector.ImagePositionName)
                                          .OrderBy(preview => preview.ImageData.NoInLine).ToList())

        {
          chartPreviews.Add(preview);
          // Gain is charted as log2, so a gain of 2 plots at 1, 1 at 0 and 0.5 at -1.
          gains.Add((preview.ImageData.NiceName, Math.Log2(preview.GetGain())));
          deviation.Add((preview.ImageData.NiceName, preview.ExposureDeviation));
          iso.Add((preview.ImageData.NiceName, preview.ImageData.ISO));
          luminosity.Add((preview.ImageData.NiceName, preview.AverageLuminosity));
          luminosityPrevDataSet1.Add(preview.MidToneLuminosity);

          clipping.Add((preview.ImageData.NiceName, preview.ClipCount));

          // The topology node gives access to neighbouring-line data for this image, looked up by
          // its unique ID.
          var node = Inspector.Topology[preview.ImageData.UniqueID];

          // Average of left/right ration
          var prevs = new List<double>();
          if (node.PreviousLine0 != null)
            prevs.Add(node.PreviousLine0.LeftLuminosity / node.PreviousLine0.RightLuminosity);

          var prevNormalized = 1.0;
          if (prevs.Count > 0)
            prevNormalized = prevs.Average();

          averageLeftLuminosity.Add((node.ImageData.NiceName, prevNormalized));

          // Each neighbouring-line chart gets two series, one from the true and one from the false
          // argument, added as the chart's second data set below.
          luminosityPrev.Add((preview.ImageData.NiceName, node.PreviousLineLuminosity(true)));
          luminosityPrevDataSet2.Add(node.PreviousLineLuminosity(false));
          luminosityNext.Add((preview.ImageData.NiceName, node.NextLineLuminosity(true)));
          luminosityNextDataSet2.Add(node.NextLineLuminosity(false));
        }

        // Clearing happens only after the loop, so a failure while gathering leaves the previous
        // charts and click mapping in place.
        Charts.Clear();
        // Swapped in together with the new charts, so click indices always refer to the charts on
        // screen.
        _chartPreviews = chartPreviews;
        // With no matching previews no chart is added and the collection stays empty.
        if (gains.Count > 0)
        {
          if (ShowGain)
            Charts.Add(new ChartViewModel("Gain", gains, 0, -1, 1, 1, OnImageHighlight, OnImageClick));

          if (ShowExposureDeviation)
            Charts.Add(new ChartViewModel("Exposure Deviation", deviation, 0, -1.5, 1.5, 1.5, OnImageHighlight, OnImageClick));

          if (ShowISO)
            Charts.Add(new ChartViewModel("ISO", iso, 200, 0, 800, 400, OnImageHighlight, OnImageClick));

          if (ShowClipping)
            Charts.Add(new ChartViewModel("Clipping", clipping, 0, 0, 2000, 2000, OnImageHighlight, OnImageClick));

          if (ShowLuminosity)
            Charts.Add(new ChartViewModel("Luminosity", luminosity, 0, 0, 200, 200, OnImageHighlight, OnImageClick));

          if (ShowPreviousLuminosity)
          {
            var luminosityPrevChart = new ChartViewModel("Previous Luminosity", luminosityPrev, 0, 0, 200, 200, OnImageHighlight, OnImageClick);
            luminosityPrevChart.AddDataSet(luminosityPrevDataSet2);
            Charts.Add(luminosityPrevChart);
          }

          if (ShowNextLuminosity)
          {
            var luminosityNextChart = new ChartViewModel("Next Luminosity", luminosityNext, 0, 0, 200, 200, OnImageHighlight, OnImageClick);
            luminosityNextChart.AddDataSet(luminosityNextDataSet2);
            Charts.Add(luminosityNextChart);
          }

        }
      }
      catch (Exception ex)
      {
        Logger.LogWarning("Exception: " + ex.Message);
      }
    }

    public bool ShowGain
    {
      get => _showGain;
      set
      {
        // Each Show setter stores the flag and reloads at once, also while the tab is hidden.
        _showGain = value;
        LoadChart();
      }
    }

    public bool ShowExposureDeviation
    {
      get => _showExposureDeviation;
      set
      {
        _showExposureDeviation = value;
        LoadChart();
      }
    }

    public bool ShowISO
    {
      get => _showISO;
      set
      {
        _showISO = value;
        LoadChart();
      }
    }

    public bool ShowClipping
    {
      get => _showClipping;
      set
      {
        _showClipping = value;
        LoadChart();
      }
    }

    public bool ShowLuminosity
    {
      get => _showLuminosity;
      set
      {
        _showLuminosity = value;
        LoadChart();
      }
    }

    public bool ShowPreviousLuminosity
    {
      get => _showPreviousLuminosity;
      set
      {
        _showPreviousLuminosity = value;
        LoadChart();
      }
    }

    public bool ShowNextLuminosity
    {
      get => _showNextLuminosity;
      set
      {
        _showNextLuminosity = value;
        LoadChart();
      }
    }

    private void OnImageHighlight(int index)
    {
      var id = Inspector.GetImageIdFromIndex(index);
    }

    /// <summary>
    /// The chart index counts only the charted camera position's images, so it is turned back
    /// into that image's line and position number before selecting.
    /// </summary>
    private void OnImageClick(int index)
    {
      // The index matches because _chartPreviews and every series were appended in the same loop,
      // in the same order.
      var imageData = _chartPreviews[index].ImageData;
      Inspector.SetSelectedImage(imageData.LineNo, imageData.NoInLine);
    }

  }
}
