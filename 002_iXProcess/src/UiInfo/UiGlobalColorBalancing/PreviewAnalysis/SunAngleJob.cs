/*
 * Reads the linear X and Y coefficients of each preview and rewrites the previews' gain maps from
 * values averaged over groups of images. It does this only when the sun's direction relative to
 * the ground track stays consistent along each flight line. OnRun requires at least five previews
 * and a passing CheckImageAngles. It then either hands every node to ProcessImages at once, or
 * splits nodes into capture-time windows, merges small windows into a neighbour and processes each
 * window in turn. Each step expands a node to all images of its Parent and looks them up in
 * _previewList by UniqueID, reporting through WarningMessage, ErrorMessage, Info and Progress.
 */
using iXProcess.Project;
using iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using VelvaTo.Utils;
using DalveRix.Logging;
using P1WindowsFoundation.UiProgressBar;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis
{
  internal class SunAngleJob : AnalysisJob
  {
    ProjectManager _projectManager;
    /// <summary>
    /// Keyed by image UniqueID; every lookup uses the UniqueID of an image from a node's Parent,
    /// not the node's own key.
    /// </summary>
    Dictionary<string, iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.Preview> _previewList;
    Dictionary<string, IImageNode> _imageNodeList;
    /// <summary>
    /// Chooses how ProcessImages builds gain maps: true turns the averaged sun-projected slope
    /// toward each image's own sun direction, false reuses the window's averaged raw coefficients.
    /// </summary>
    public bool UseSunAngleDependentSlope { get; set; } = true;

    // Optional extra parameters
    public bool SaveImage { get; set; } = true;
    /// <summary>
    /// Length of a capture-time window in OnRun; 0 turns windowing off and processes all nodes
    /// together.
    /// </summary>
    public int MaxMinutesPerCalculation { get; set; } = 15;

    /// <summary>
    /// The base job receives every ImageData value, while imageNodeList drives windowing and
    /// processing and previewList limits which images are analysed.
    /// </summary>
    public SunAngleJob(ProjectManager projectManager,
                       Dictionary<string, IImageNode> imageNodeList,
                       Dictionary<string, iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis.Preview> previewList,
                       Dictionary<string, ImageData> imageList)
                                : base(imageList.Values.ToList())
    {
      this.Name = "Sun Angle";
      this._projectManager = projectManager;
      this._imageNodeList = imageNodeList;
      this._previewList = previewList;
    }

    protected override void OnRun()
    {
      // The minimum of five counts previews, not nodes; below it the job only sets a warning and
      // returns without touching Progress.
      int num = _previewList.Count;
      if (num < 5)
      {
        WarningMessage = $"Sun angle analysis requires at least {5} images, so it will be skipped.\n\nContinue anyway?";
        return;
      }

      // The maximum is the preview count; ProcessImages increments once per gain map written, and
      // the last line of OnRun snaps to the maximum.
      Progress?.SetMax(num);
      Progress?.SetTextAndProgress($"{Name}: Analyzing {num} images", 0);

      // A false result, including one caused by cancellation inside CheckImageAngles, skips all
      // processing and logs the curved-lines message.
      if (CheckImageAngles(_imageNodeList))
      {
        if (MaxMinutesPerCalculation == 0)
        {
          ProcessImages(_imageNodeList);
        }
        else
        {
          TimeSpan deltaTime = TimeSpan.FromMinutes(MaxMinutesPerCalculation);
          // Windows with fewer images than this are merged into a neighbour below.
          int maxNoOfImagesPerCalculation = 180;
          int badCaptureCount = 0;

          List<Dictionary<string, IImageNode>> listOfsubLists = new List<Dictionary<string, IImageNode>>();
          Dictionary<string, IImageNode>? currentList = null;
          // MinValue guarantees that the first image with a readable time opens a new window.
          DateTime currentStartTime = DateTime.MinValue;

          // Images whose capture time throws sort first as MinValue, then throw again on the read
          // below and are counted as bad instead of joining a window.
          foreach (var image in _imageNodeList.Values.OrderBy(i => { try { return i.ImageData.LoggedImage.Time.ToDateTime(); } catch (Exception) { return DateTime.MinValue; } }))
          {
            try
            {
              var time = image.ImageData.LoggedImage.Time;
              var imageTime = time.ToDateTime();
              // Windows are measured from their first image, not from the previous one: with 15
              // minutes, images at 10:00, 10:10, 10:16 and 10:20 form windows [10:00, 10:10] and
              // [10:16, 10:20], because 10:16 is 16 minutes after the window start.
              if (imageTime - currentStartTime > deltaTime)
              {
                if (currentList != null)
                {
                  listOfsubLists.Add(currentList);
                }

                currentList = new Dictionary<string, IImageNode>();
                currentStartTime = imageTime;
              }

              // A duplicate UniqueID makes Add throw, which is caught and counted like an
              // unreadable capture time.
              currentList?.Add((image.ImageData.UniqueID), image);
            }
            catch (Exception e)
            {
              badCaptureCount++;
              Logger.LogWarning("Finding capture time in LoggedImage: Exception: " + e.Message);
            }
          }

          if (0 < badCaptureCount)
          {
            WarningMessage = $"Found {badCaptureCount} with invalid capture time\nSun angle analysis will not apply to them";
          }

          // The last open window is never closed by a later image, so it is appended here.
          if (currentList != null)
            listOfsubLists.Add(currentList);

          //Merge small sublist
          Dictionary<string, IImageNode>? mothership = null;
          Dictionary<string, IImageNode>? fighter = null;
          int curIndex = 0;

          // Each small window is merged one step. With no earlier kept window it absorbs the next
          // window; with no next window it is poured into the earlier kept one; otherwise it joins
          // whichever side has the smaller gap. Emptied windows are skipped, and a window that
          // absorbed another becomes the new merge target even if still under the limit.
          foreach (Dictionary<string, IImageNode> curList in listOfsubLists)
          {
            if (curList.Count == 0)
              continue;


            KeyValuePair<string, IImageNode> first = curList.ElementAt(0);
            KeyValuePair<string, IImageNode> last = curList.ElementAt(curList.Count - 1);
            Logger.LogDebug($"Sun angle analysis: {first.Value.ImageData.LoggedImage.Time.ShortDateAndTime()}-{last.Value.ImageData.LoggedImage.Time.ShortDateAndTime()}, {curList.Count} images");
            if (curList.Count < maxNoOfImagesPerCalculation)
            {
                // curIndex is set to the position just after the current list, so the next list is
                // looked up.
                curIndex = listOfsubLists.IndexOf(curList) + 1;
                Logger.LogDebug("Need to join lists for sun angle analysis");

                fighter = listOfsubLists.ElementAtOrDefault(curIndex);
                if (mothership == null)
              {
                if (fighter != null)
                {
                  foreach (var f in fighter)
                    curList.Add(f.Key, f.Value);
                  fighter.Clear();
                }
              }
              else
              {
                if (fighter == null)
                {
                  foreach (var m in curList)
                    mothership.Add(m.Key, m.Value);
                  curList.Clear();
                }
                else
                {
                  // Both reference times come from the last image of their window.
                  DateTime mothershipStartTime = mothership.ElementAt(mothership.Count - 1).Value.ImageData.LoggedImage.Time.ToDateTime();
                  DateTime fighterStartTime = fighter.ElementAt(fighter.Count - 1).Value.ImageData.LoggedImage.Time.ToDateTime();

                  DateTime st = first.Value.ImageData.LoggedImage.Time.ToDateTime();
                  DateTime et = last.Value.ImageData.LoggedImage.Time.ToDateTime();
                  TimeSpan diffFirst = st - mothershipStartTime;
                  TimeSpan diffLast = fighterStartTime - et;
                  // Ties go to the earlier window. Example: earlier window ends 10:14, current
                  // spans 10:16–10:20, next window's last image is at 10:40, so diffFirst 2 min ≤
                  // diffLast 20 min and the current images move into the earlier window.
                  if (diffFirst <= diffLast)
                  {
                    foreach (var m in curList)
                      mothership.Add(m.Key, m.Value);
                    curList.Clear();
                  }
                  else
                  {
                    foreach (var f in fighter)
                      curList.Add(f.Key, f.Value);
                    fighter.Clear();
                  }
                }
              }
            }
            // Only a window that still holds images becomes the target for a later small window.
            if (0 < curList.Count)
              mothership = curList;

            curIndex++;
          }

          foreach (Dictionary<string, IImageNode> curList in listOfsubLists)
          {
            if (curList.Count == 0)
              continue;

            KeyValuePair<string, IImageNode> first = curList.ElementAt(0);
            KeyValuePair<string, IImageNode> last = curList.ElementAt(curList.Count - 1);
            string extraText = $"{first.Value.ImageData.NiceName} - {last.Value.ImageData.NiceName}:";
            Logger.LogDebug($"Sun angle analysis: {extraText} {first.Value.ImageData.LoggedImage.Time.ShortDateAndTime()}-{last.Value.ImageData.LoggedImage.Time.ShortDateAndTime()}, {curList.Count} images");
          }

          foreach (Dictionary<string, IImageNode> curList in listOfsubLists)
          {
            // Cancelling between windows returns before the final Progress update.
            if (CancellationToken.IsCancellationRequested)
              return;

            if (curList.Count > 0)
              ProcessImages(curList);
          }
        }
      }
      else
      {
        Logger.LogDebug("Sun angle compensation bypassed due to curved lines");
      }
      Progress?.SetProgress(Progress.GetMax());
    }

    /// <summary>
    /// Groups the sensor-relative sun angle of every previewed image by LineNo. Each angle must lie
    /// within 10° of its line's first angle, or of that angle turned 180° for opposite headings. An
    /// empty node list yields true and cancellation yields false. An image whose Parent is shared
    /// by several nodes is counted once per node.
    /// </summary>
    private bool CheckImageAngles(Dictionary<string, IImageNode> imageNodeList)
    {
      Dictionary<int, List<double>> offVerticalAnglesPerLineInAllLayer = [];

      CancellationToken cancellationToken;
      foreach (var kvp in imageNodeList.OrderBy(pair => pair.Key))
      {
        cancellationToken = CancellationToken;
        if (cancellationToken.IsCancellationRequested)
          return false;

        string uniqueId = kvp.Key;
        if (imageNodeList.TryGetValue(uniqueId, out IImageNode? imageNode))
        {
          foreach (var imageData in imageNode.ImageData.Parent.Images.Values)
          {
            if (_previewList.TryGetValue(imageData.UniqueID, out var preview))
            {
              double sunAngle = GetSunAngleRelatedToSensor(preview.ImageData);
              int lineNumber = imageData.LineNo;
              if (!offVerticalAnglesPerLineInAllLayer.ContainsKey(lineNumber))
                offVerticalAnglesPerLineInAllLayer.Add(lineNumber, []);
              offVerticalAnglesPerLineInAllLayer[lineNumber].Add(sunAngle);
            }
          }
        }
      }

      // First angle per line is reference
      Dictionary<int, double> verticalAngleRefPerLine = [];
      foreach (var angles in offVerticalAnglesPerLineInAllLayer)
        verticalAngleRefPerLine.Add(angles.Key, angles.Value[0]);

      int noOfGoodAngles = 0;
      int noOfBadAngles = 0;
      Dictionary<int, bool> lineIsOKToSunAngle = new Dictionary<int, bool>();
      foreach (var curLine in offVerticalAnglesPerLineInAllLayer)
      {
        int lineNumber = curLine.Key;
        lineIsOKToSunAngle.Add(lineNumber, true);
        double referenceAngle = verticalAngleRefPerLine[lineNumber];
        foreach (var curAngle in curLine.Value)
        {
          // IEEERemainder folds the difference into −180..180: current 3° against reference 355°
          // gives −352 → 8, good; current 178° against 0° fails here, but 358 → −2 passes the next
          // test.
          if (Math.Abs(Math.IEEERemainder(curAngle - referenceAngle, 360)) < 10)
          {
            noOfGoodAngles++;
          }
          else if (Math.Abs(Math.IEEERemainder(curAngle + 180 - referenceAngle, 360)) < 10)
          {
            noOfGoodAngles++;
          }
          else
          {
            noOfBadAngles++;
            lineIsOKToSunAngle[lineNumber] = false;
          }
        }
      }

      Logger.LogDebug($"SunAngle analysis: Good Angles: {noOfGoodAngles} Bad Angles: {noOfBadAngles}");
      foreach (var curAngle in lineIsOKToSunAngle)
        Logger.LogDebug($"SunAngle analysis: Line {curAngle.Key} {(curAngle.Value ? "OK" : "Bad")}");

      // One bad angle on any line rejects the whole job; the per-line results are only logged.
      return noOfBadAngles == 0;
    }

    /// <summary>
    /// Collects coefficients, sun angles and sun-projected slopes from every previewed image,
    /// averages them into Info, then writes a gain map to each preview in parallel. A NaN
    /// coefficient aborts with ErrorMessage before any gain map is written. With no previewed image
    /// at all, Average throws on the empty lists.
    /// </summary>
    private void ProcessImages(Dictionary<string, IImageNode> imageNodeList)
    {
              double ax = 0;
              double bx = 0;
              double ay = 0;
              double by = 0;
      double averageSlope = 0;
      List<double> angles = [];
      List<double> azimuthAngles = [];
      List<double> axList = [];
      List<double> bxList = [];
      List<double> ayList = [];
      List<double> byList = [];
      List<double> slopeList = [];

      CancellationToken cancellationToken;
      foreach (var kvp in imageNodeList.OrderBy(pair => pair.Key))
      {
        cancellationToken = CancellationToken;
        if (cancellationToken.IsCancellationRequested)
          return;

        string uniqueId = kvp.Key;
        if (imageNodeList.TryGetValue(uniqueId, out IImageNode? imageNode))
        {
          foreach (var imageData in imageNode.ImageData.Parent.Images.Values)
          {
            if (_previewList.TryGetValue(imageData.UniqueID, out var preview))
            {
              preview.GetCoefficientsX(out ax, out bx);
              preview.GetCoefficientsY(out ay, out by);
              if (double.IsNaN(ax) || double.IsNaN(bx) || double.IsNaN(ay) || double.IsNaN(by))
              {
                ErrorMessage = $"Could not get sun angle for {kvp.Value.ImageData.NiceName}.\nPlease exclude image and try again.";
                return;
              }

              else
              {
                double oldAx = ax;
                double oldAy = ay;

                if (imageNode.IsLineFlownBackwards)
                {
                  // For lines flown backwards the ramp a·t + b is mirrored by substituting 1 − t,
                  // giving slope −a and offset a + b, so the lists hold one orientation.
                  bx = bx + ax;
                  ax = -ax;
                  by = by + ay;
                  ay = -ay;
                }

                bxList.Add(bx);
                axList.Add(ax);
                byList.Add(by);
                ayList.Add(ay);
                angles.Add(preview.ImageData.SunAngleData);
                azimuthAngles.Add(preview.ImageData.SunAngleAzimuth);

                double sunAngle = GetSunAngleRelatedToSensor(preview.ImageData);
                if (imageNode.IsLineFlownBackwards)
                  sunAngle = MathExtended.AbsAngleDegrees(sunAngle + 180);
                // Projects the unmirrored (oldAx, oldAy) gradient onto the sun direction; at
                // sunAngle 90° only oldAy counts.
                double relativeSlope = oldAx * Math.Cos(3.1415926535897932384626433832795 * sunAngle / 180) + oldAy * Math.Sin(3.1415926535897932384626433832795 * sunAngle / 180);
                if (imageNode.IsLineFlownBackwards)
                  relativeSlope = -relativeSlope;
                slopeList.Add(relativeSlope);
              }
            }
          }
        }
        else
        {
          Logger.LogWarning("Image " + uniqueId + " without imageNode!");
        }
      }

      //Average values
      {
        ax = axList.Average();
        bx = bxList.Average();
        ay = ayList.Average();
        by = byList.Average();
        double luminance = angles.Average();
        double luminanceAzimuth = azimuthAngles.Average();
        averageSlope = slopeList.Average();
        // Reports the averaged coefficients, the mean and range of SunAngleData and
        // SunAngleAzimuth, and the mean slope.
        Info = $"ax={ax:F2} b={bx:F2} ay={ay:F2} b={by:F2} SunAngle={luminance:F2} [{angles.Min():F2} {angles.Max():F2}] SunAzimut={luminanceAzimuth:F2} [{azimuthAngles.Min():F2} {azimuthAngles.Max():F2}] Slope:{averageSlope:F2}";
      }

      double axAverage = ax;
      double bxAverage = bx;
      double ayAverage = ay;
      double byAverage = by;

      // Nodes are handled concurrently, so GainMap, SaveImage and IncrementProgress are called
      // from several threads at once.
      Parallel.ForEach(imageNodeList, pair =>
      {
        if (!CancellationToken.IsCancellationRequested)
        {
          IImageNode? imageNode = pair.Value;
          if (imageNode != null)
          {
            foreach (var imageData in imageNode.ImageData.Parent.Images.Values)
            {
              if (_previewList.TryGetValue(imageData.UniqueID, out var preview))
              {
                double axUsed;
                double bxUsed;
                double ayUsed;
                double byUsed;
                if (UseSunAngleDependentSlope)
                {
                  double sunAngle = GetSunAngleRelatedToSensor(preview.ImageData);
                  // Points a gradient of size averageSlope along this image's sun direction, and
                  // sets each offset so a·t + b averages 1 over t from 0 to 1. For example, slope
                  // 0.2 at sunAngle 0° gives ax 0.2, bx 0.9, ay 0, by 1.
                  axUsed = averageSlope * Math.Cos(3.1415926535897932384626433832795 * sunAngle / 180);
                  ayUsed = averageSlope * Math.Sin(3.1415926535897932384626433832795 * sunAngle / 180);
                  bxUsed = 1d - axUsed / 2d;
                  byUsed = 1d - ayUsed / 2d;
                }
                else
                {
                  axUsed = axAverage;
                  bxUsed = bxAverage;
                  ayUsed = ayAverage;
                  byUsed = byAverage;

                  // The same 1 − t mirror used during collection, applied here to lines flown
                  // forward.
                  if (!imageNode.IsLineFlownBackwards)
                  {
                    bxUsed = axUsed + bxUsed;
                    axUsed = -axUsed;
                    byUsed = ayUsed + byUsed;
                    ayUsed = -ayUsed;
                  }
                }

                // The product of the X and Y ramp means over 0..1, (ax/2 + bx)(ay/2 + by); the
                // example above gives 1.0 × 1.0 = 1.
                double averC = (axUsed + 2 * bxUsed) * (ayUsed + 2 * byUsed) / 4;
                if (Math.Abs(averC) > 1.1)
                  Logger.LogDebug($"{imageNode.ImageData.NiceName}: Sun Angle gain map has an unusual high average: {averC:F2}");

                //Expected values for 4 gain map coefficients are ax, bx, ay, by
                preview.GainMap(imageNode.IsLineFlownBackwards, axUsed, bxUsed, ayUsed, byUsed);
                if (SaveImage)
                  preview.SaveImage(_projectManager.PreviewAnalysisPreviewSetId);
                Progress?.IncrementProgress();
              }
            }
          }
          else
          {
            Logger.LogWarning("Image " + pair.Key + " without imageNode!");
          }
        }
      });
    }

    /// <summary>
    /// Example: track 90° with sun azimuth 180° gives 180 + 90 − 180 = 90 before AbsAngleDegrees.
    /// </summary>
    private double GetSunAngleRelatedToSensor(ImageData imageData)
    {
      // Definition: Sun angle is clock wise from north.
      double sunAngle = imageData.SunAngleAzimuth;
      double trackAngle = imageData.GetGroundTrack();

      double angleToSunFromFlightDirection = MathExtended.AbsAngleDegrees(180 + trackAngle - sunAngle);
      return angleToSunFromFlightDirection;
    }

    /// <summary>
    /// Same formula as GetSunAngleRelatedToSensor, with inputs and result logged at debug level.
    /// </summary>
    private double GetAngleDiff(double trackAngle, double sunAngle)
    {
      double angleDiff = MathExtended.AbsAngleDegrees(180 + trackAngle - sunAngle);
      Logger.LogDebug($"T={trackAngle:F2} Sun={sunAngle:F2} Angle={angleDiff:F2}");
      return angleDiff;
    }
  }
}
