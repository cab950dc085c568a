/*
 * Inspector tab that draws a step graph of per-line luminosity from the inspector's sidelap data
 * onto the view's canvas. The canvas is captured once the base Tab reports the view rendered. The
 * chart is redrawn at that moment, when the tab becomes visible, and on size changes. Each line
 * number contributes three values, which are centred on a mean and scaled before CanvasDrawing
 * draws the axis, labels and graph.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector;

internal class TabAreaViewModel : Tab
{
  private TabAreaView? _view;
  private Canvas? _canvas;

  public TabAreaViewModel(string title, int no, InspectorViewModel inspector) : base(title, no, inspector)
  {
  }

  protected override void OnVisible()
  {
    LoadChart();
  }

  protected override void OnViewAvailable(object view)
  {
    if (view is TabAreaView tabAreaView)
    {
      _view = tabAreaView;
      _canvas = tabAreaView.Canvas;
      LoadChart();
    }
  }

  public void OnSizeChanged(object sender)
  {
    LoadChart();
  }

  private void LoadChart()
  {
    // Until OnViewAvailable has supplied the canvas, redraw requests do nothing.
    if (_canvas == null)
      return;

    // Any missing or empty input clears the canvas and reports through the inspector status.
    if (Inspector.Topology == null || Inspector.Topology.Count == 0 ||
      Inspector.PreviewList == null || Inspector.PreviewList.Count == 0 ||
      Inspector.SidelapInfoList == null || Inspector.SidelapInfoList.Count == 0)
    {
      Inspector.Status = "Nothing to display";
      _canvas.Children.Clear();
      return;
    }

    var lineInfo = new SortedDictionary<int, double[]>();
    List<double> averageChannelInfo = new();
    List<string> labels = new();

    foreach (var sidelap in Inspector.SidelapInfoList.OrderBy(sidelap => sidelap.ThisLineNo))
    {
      int l0 = sidelap.ThisLineNo;
      int ln = sidelap.OtherLineNo;

      // Each line's triple is [OtherSidelap from the sidelap naming it as the other line,
      // ThisLuminosity, ThisSidelap]. A new entry starts with one luminosity in all three slots,
      // so any slot never overwritten stays at that level.
      var leftInfo = new[] { sidelap.ThisLuminosity, sidelap.ThisLuminosity, sidelap.ThisLuminosity };

      if (!lineInfo.ContainsKey(l0))
        lineInfo.Add(l0, leftInfo);
      if (!lineInfo.ContainsKey(ln))
      {
        var rightInfo = new[] { sidelap.OtherLuminosity, sidelap.OtherLuminosity, sidelap.OtherLuminosity };
        lineInfo.Add(ln, rightInfo);
      }

      lineInfo[l0][1] = sidelap.ThisLuminosity;
      lineInfo[l0][2] = sidelap.ThisSidelap;
      lineInfo[ln][0] = sidelap.OtherSidelap;

      averageChannelInfo.Add(sidelap.ThisLuminosity);
    }

    var channelInfo = new List<double>();
    foreach (var pair in lineInfo)
    {
      foreach (double value in pair.Value)
      {
        channelInfo.Add(value);
      }

      // The sorted dictionary orders the graph and the labels by line number, whatever the order
      // in which the sidelaps arrived.
      labels.Add($"L{pair.Key} [{pair.Value[0]:F0} {pair.Value[1]:F0} {pair.Value[2]:F0}]");
    }

    // Normalize values
    var average = averageChannelInfo.Average();
    // Each value becomes its deviation from the mean ThisLuminosity, times 10; with a mean of 120,
    // a value of 123 plots at 30.
    const double gain = 10;
    for (int i = 0; i < channelInfo.Count; i++)
    {
      channelInfo[i] = (channelInfo[i] - average) * gain;
    }

    // Labels start at the left edge, vertically centred at half the canvas height.
    double height = _canvas.ActualHeight;
    double absoluteLeft = 0;
    double absoluteTop = height / 2;

    CanvasDrawing.DrawAxis(_canvas);
    CanvasDrawing.DrawLabels(_canvas, labels, absoluteLeft, absoluteTop, Brushes.White);
    CanvasDrawing.DrawStepGraph(_canvas, channelInfo, Brushes.White);
  }
}
