/*
 * Inspector tab that shows text reports about AI data sets. One report is a list of per-overlap
 * error rows kept in _errorList; the other is a per-image dump of values, gains and neighbour
 * luminosities. Data sets pushed by the project manager are stored and appended to the rows. A
 * fresh data set can also be built on demand from the inspector's image nodes. Keys C, I, D and T,
 * with Shift for the fresh-data-set variants, mirror the menu entries registered in the
 * constructor. All output goes to Info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using iXProcess.Project;
using iXProcess.UiInfo.UiGlobalColorBalancing.AI;
using iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;
using DalveRix.Logging;
using IImageNode = iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.IImageNode;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector;

internal class TabAIViewModel : Tab
{
  private AIDataSet? _dataSet;
  private string _info = "Hello";
  /// <summary>
  /// Holds one row per overlap plus two total rows. Later data sets with the same overlap count
  /// widen these rows instead of adding new ones (see ShowDataSet).
  /// </summary>
  private readonly List<string> _errorList = new();
  private readonly ProjectManager _projectManager;

  public TabAIViewModel(string title, int no, InspectorViewModel inspector, ProjectManager projectManager) : base(title, no, inspector)
  {
    _projectManager = projectManager;
    _projectManager.OnAIDataSetChanged += OnNewDataSet;

    AddActionMenu("Clear", "C", Clear);
    AddActionMenu("Info", "I", ShowInfo);
    AddActionMenu("InfoClean", "Shift-I", ShowInfoNewDataSet);
    AddActionMenu("Dump", "D", DumpCurrentDataSet);
    AddActionMenu("DumpClean", "Shift-D", DumpNewDataSet);
    AddActionMenu("Test", "T", Test);
  }

  public override void OnPreviewKeyDown(object? sender, KeyEventArgs args)
  {
    bool ctrl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
    bool shift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

    // Only C, I, D and T are handled here; any other key leaves args.Handled as it came in.
    switch (args.Key)
    {
      case Key.C:
        {
          Clear();
          args.Handled = true;
          break;
        }

      case Key.I:
        {
          if (shift)
            ShowInfoNewDataSet();
          else
            ShowInfo();
          args.Handled = true;
          break;
        }

      case Key.D:
        {
          if (shift)
            DumpNewDataSet();
          else
            DumpCurrentDataSet();
          args.Handled = true;
          break;
        }

      case Key.T:
        {
          Test();
          args.Handled = true;
          break;
        }
    }
  }

  public override void OnRefresh()
  {
    if (IsVisible)
      LoadInfo();
  }

  private void Clear()
  {
    _errorList.Clear();
    // With the rows emptied, the LoadInfo call below shows "No data".
    _projectManager.AIDataSet = null;
    LoadInfo();
  }

  private void ShowInfo()
  {
    LoadInfo();
  }

  private void ShowInfoNewDataSet()
  {
    AIDataSet dataSet = BuildDataSet();
    ShowDataSet(dataSet);
  }

  private void DumpCurrentDataSet()
  {
    // Dumps the last data set received from the project manager; nothing happens until one has
    // arrived.
    if (_dataSet != null)
      DumpDataSet(_dataSet);
  }

  private void DumpNewDataSet()
  {
    AIDataSet dataSet = BuildDataSet();
    DumpDataSet(dataSet);
  }

  private void Test()
  {
    Info = "No test implemented";
  }

  private void DumpDataSet(AIDataSet dataSet)
  {
    var sb = new StringBuilder();
    sb.AppendLine("Image        Value Gain Gain ");
    // Writes one line per image, sorted by display name. Each line holds the value, the gain and
    // the preview gain. Next, for each overlap, comes the partner's name with this image's v/g
    // followed by the partner's. After "|" come the sidelap luminosities, with this image's value
    // first.
    foreach (AIImage image in dataSet.Images.OrderBy(i => i.ImageNode.ImageData.NiceName))
    {
      var preview = image.ImageNode.Preview!;
      var sb1 = new StringBuilder(); // Left-Right overlaps
      foreach (AIOverlap overlap in image.Overlaps)
      {
        if (overlap.Left == image)
          sb1.Append($"  {overlap.Right.ImageNode.ImageData.NiceName + ":",-7}: ");
        else
          sb1.Append($"  {overlap.Left.ImageNode.ImageData.NiceName + ":",-7}: ");

        string v1 = "";
        string v2 = "";

        // If several connection entries belong to the same side, the later one overwrites the
        // earlier text.
        foreach (var connection in overlap.Connections)
        {
          if (connection.Key == image)
            v1 = $" v={connection.Value.Value,4:F1} g={connection.Value.Gain,4:F2}";
          else
            v2 = $" v={connection.Value.Value,4:F1} g={connection.Value.Gain,4:F2}";
        }

        sb1.Append($" {v1} {v2} ");
      }

      var sb2 = new StringBuilder(); // Sidelap overlaps

      // Captures image and sb2; a null neighbour connection adds nothing.
      void DumpConnection(Connection? connection)
      {
        if (connection == null)
        {
          return;
        }

        if (connection.LeftImage == image.ImageNode)
          sb2.Append($"  {connection.RightImage.ImageData.NiceName}: {connection.LeftLuminosity,4:F1} {connection.RightLuminosity,4:F1}");
        else
          sb2.Append($"  {connection.LeftImage.ImageData.NiceName}: {connection.RightLuminosity,4:F1} {connection.LeftLuminosity,4:F1}");
      }

      DumpConnection(image.ImageNode.NextLine0);
      DumpConnection(image.ImageNode.NextLine1);
      DumpConnection(image.ImageNode.PreviousLine0);
      DumpConnection(image.ImageNode.PreviousLine1);

      sb.AppendLine(
        $"{image.ImageNode.ImageData.NiceName,-12} {image.Value,4:F1} {image.Gain,4:F2} {preview.GetGain(),4:F2} {sb1} | {sb2}");
    }

    Info = sb.ToString();
  }

  /// <summary>
  /// Wraps every inspector image node in an AIImage, keyed as in the inspector's list. For each
  /// image it then offers up to four line-neighbour connections to AddOverlap, passing this image's
  /// luminosity first. Partners are looked up by ImageData.UniqueID, so the inspector dictionary
  /// must use that ID as its key, or the indexer throws KeyNotFoundException. Each connection is
  /// seen from both of its images, and only non-null AddOverlap results are collected.
  /// </summary>
  private AIDataSet BuildDataSet()
  {
    void AddConnection(List<Connection> list, Connection? connection)
    {
      if (connection != null)
        list.Add(connection);
    }

    Dictionary<string, IImageNode> imageNodeList = Inspector.ImageNodeList;

    var images = new Dictionary<string, AIImage>();
    foreach (var pair in imageNodeList)
    {
      images.Add(pair.Key, new AIImage(pair.Value));
    }

    var overlaps = new List<AIOverlap>();
    foreach (var pair in images)
    {
      AIImage image = pair.Value;
      var node = image.ImageNode;
      var list = new List<Connection>();
      AddConnection(list, node.NextLine0);
      AddConnection(list, node.NextLine1);
      AddConnection(list, node.PreviousLine0);
      AddConnection(list, node.PreviousLine1);

      foreach (var connection in list)
      {
        AIOverlap? overlap;

        if (connection.LeftImage == node)
        {
          overlap = image.AddOverlap(images[connection.RightImage.ImageData.UniqueID], connection.LeftLuminosity, connection.RightLuminosity);
        }
        else
        {
          overlap = image.AddOverlap(images[connection.LeftImage.ImageData.UniqueID], connection.RightLuminosity, connection.LeftLuminosity);
        }
        if (overlap != null)
          overlaps.Add(overlap);
      }
    }

    return new AIDataSet(images.Values.ToList(), overlaps);
  }

  private void OnNewDataSet(AIDataSet dataSet)
  {
    _dataSet = dataSet;
    ShowDataSet(dataSet);
  }

  private void ShowDataSet(AIDataSet dataSet)
  {
    // A null data set blanks Info but leaves the accumulated rows untouched.
    if (dataSet == null)
    {
      Info = "";
      return;
    }

    int i = 0;
    double totalError = 0;
    string alignment = "                      ";
    string format = "                     ";

    // When the row count equals this set's overlaps plus the two total rows, the new figures are
    // appended to the existing rows as extra columns, matched by sort order. Otherwise new rows
    // are added below the old ones. Example: after a set with 3 overlaps there are 5 rows. A next
    // set with 3 overlaps widens those 5 rows, while one with 4 overlaps adds 6 rows, giving 11.
    if (_errorList.Count == dataSet.Overlaps.Count + 2)
    {
      // Sorting by the left name joined with the right name keeps the same pairs in the same row
      // order from set to set.
      foreach (AIOverlap overlap in dataSet.Overlaps.OrderBy(o => o.Left.ImageNode.ImageData.NiceName + o.Right.ImageNode.ImageData.NiceName))
      {
        totalError += overlap.Error;
        _errorList[i++] += GetInfo(overlap);
      }

      // Two summary rows: the running sum of overlap.Error, then the data set's own CalculateError
      // result.
      _errorList[i++] += alignment + ToString(totalError) + format;
      _errorList[i++] += alignment + ToString(dataSet.CalculateError()) + format;
    }
    else
    {
      foreach (AIOverlap overlap in dataSet.Overlaps.OrderBy(o => o.Left.ImageNode.ImageData.NiceName + o.Right.ImageNode.ImageData.NiceName))
      {
        totalError += overlap.Error;
        _errorList.Add(GetInfo(overlap));
      }

      _errorList.Add(alignment + ToString(totalError) + format);
      _errorList.Add(alignment + ToString(dataSet.CalculateError()) + format);
    }

    LoadInfo();
  }

  private string GetInfo(AIOverlap overlap)
  {
    // Recomputes the overlap's error so the row's Error and the later pass use the updated value.
    overlap.CalculateError();
    string info = overlap.Left.ImageNode.ImageData.NiceName + "->" + overlap.Right.ImageNode.ImageData.NiceName + ":";

    return $"{info,-20} {ToString(overlap.Error)} L:{ToString(overlap.Left.Value)} R:{ToString(overlap.Right.Value)}   ";
  }

  /// <summary>
  /// Formats to two decimals and left-pads to 6 characters so the columns line up; for example,
  /// 3.14159 becomes "  3.14".
  /// </summary>
  private string ToString(double value, string format = "0.00")
  {
    return value.ToString(format).PadLeft(6);
  }

  protected override void OnVisible()
  {
    LoadInfo();
  }

  private void LoadInfo()
  {
    if (_errorList.Count == 0)
    {
      Info = "No data";
      return;
    }

    var sb = new StringBuilder();

    foreach (string line in _errorList)
    {
      sb.AppendLine($" {line}");
    }

    Info = sb.ToString();
  }

  public string Info
  {
    get => _info;
    set => Set(ref _info, value);
  }
}
