/*
 * Shows two previews of the same image side by side, an amplified difference image and a graph,
 * and runs gain experiments on them. Update receives the image dictionary and groups it by line.
 * InitializeImageList and OnSelectImage then load the left and right previews for the chosen set
 * ids, LoadImagesFromPreview turns them into bitmaps, and CalculateDifference builds the
 * difference and the graph. The gain analysis runs as an asynchronous chain: each step requests a
 * new preview from the previews manager and resumes in NextPreviewCreated once that preview
 * exists, until EndTest saves the CSV. Most methods share _imageData, _preview1 and _preview2, so
 * any action that reloads them changes what the others work on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;

using Caliburn.Micro;

using Emgu.CV;

using iXProcess.PreviewsManagement;
using iXProcess.Project;
using iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;
using iXProcess.Utils;

using P1.ImageSdk;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiTitleBar;
using P1WindowsFoundation.Window;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;

class PreviewCompareWindowViewModel : UiWindow
{
    // Image to use
    int _imageIndex = 0;

    // Test run
    int _testNo = 0;
    /// <summary>
    /// Gain applied at the current analysis step, computed in GoToNextStep as 2^(_testNo *
    /// kTestStep).
    /// </summary>
    double _stepGain;
    /// <summary>
    /// Gain that ExposureUtility derives from _stepGain and the gained preview's luminosity; it
    /// goes into the conversion config for the new preview and into the CSV row.
    /// </summary>
    float _correctedGain = 0;
    /// <summary>
    /// Activity scope for the step in progress; GoToNextStep disposes it before opening the next
    /// one.
    /// </summary>
    ScopedActivity? _testActivityId;
    /// <summary>
    /// Image under analysis, kept apart from _imageData so NextPreviewCreated can match the created
    /// preview and restore _imageData even if the user selected another image in the meantime.
    /// </summary>
    ImageData _testImageData;

    /// <summary>
    /// Range of analysis steps per image: _testNo runs from -10 to 10 inclusive, which is 21 steps,
    /// and with kTestStep 0.1 the step gain goes from 2^-1 = 0.5 to 2^1 = 2.
    /// </summary>
    const int kStartTestNo = -10;
    const int kEndTestNo = 10;
    const double kTestStep = 0.1;
    /// <summary>
    /// Rows of the gain analysis, started with the header in OnGainAnalysis and saved in EndTest.
    /// </summary>
    StringBuilder _csv;

    ProjectManager _projectManager;
    PreviewCompareWindowView _view;
    /// <summary>
    /// Every image handed to Update, keyed by unique id; the line list and the image list are both
    /// derived from it.
    /// </summary>
    Dictionary<string, ImageData> _imageDataList;

    /// <summary>
    /// The project manager supplies the set ids, the flight plan path and the previews manager that
    /// every loading and test method uses.
    /// </summary>
    public PreviewCompareWindowViewModel(
        IPreviewKeyboardHandler keyboardHandler,
        ProjectManager projectManager)
        : base("PreviewCompare", "Preview Compare", keyboardHandler)
    {
        _projectManager = projectManager;
    }

    protected override void OnViewLoaded(object view)
    {
        // The title bar gets a close callback and hides its minimize button; it is notified by
        // name because its setter is private and raises nothing.
        TitleBar = new TitleBarViewModel(this, () => TryCloseAsync(), false, "")
        {
            MinimizeButtonVisibility = System.Windows.Visibility.Collapsed
        };
        NotifyOfPropertyChange("TitleBar");
        // The typed view is kept only if the loaded view has the expected type; otherwise _view
        // keeps its previous value.
        if (view is PreviewCompareWindowView uc)
        {
            _view = uc;
        }

        base.OnViewLoaded(view);
    }

    public void OnClose()
    {
        TryCloseAsync();
    }

    public List<string> LineNameList { get; set; } = new();

    public override void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs args)
    {
        // Every key is marked handled, including keys not listed below, so handlers that skip
        // handled events do not see them.
        args.Handled = true;
        bool ctrlDown = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)
                        || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl);
        switch (args.Key)
        {
            case System.Windows.Input.Key.Left:
                if (ctrlDown)
                    OnPreviousLine();
                else
                    OnPreviousImage();
                break;

            case System.Windows.Input.Key.Right:
                if (ctrlDown)
                    OnNextLine();
                else
                    OnNextImage();
                break;

            case System.Windows.Input.Key.Up:
                OnNextLine();
                break;

            case System.Windows.Input.Key.Down:
                OnPreviousLine();
                break;

            case System.Windows.Input.Key.T:
                TestSetup();
                break;

            case System.Windows.Input.Key.G:
                Test();
                break;

            case System.Windows.Input.Key.I:
                CreatePreviewFromIIQ();
                break;
        }
    }

    /// <summary>
    /// Stops at the last image of the line; going through the property rather than the field
    /// reloads the previews.
    /// </summary>
    void OnNextImage()
    {
        if (_selectedImageIndex < _imageList.Count - 1)
        {
            SelectedImageIndex++;
        }
    }

    void OnPreviousImage()
    {
        if (_selectedImageIndex > 0)
        {
            SelectedImageIndex--;
        }
    }

    /// <summary>
    /// Line navigation is bounded the same way, and the LineListIndex setter rebuilds the image
    /// list for the new line.
    /// </summary>
    void OnNextLine()
    {
        if (_lineListIndex < _lineList.Count - 1)
        {
            LineListIndex++;
        }
    }

    void OnPreviousLine()
    {
        if (_lineListIndex > 0)
        {
            LineListIndex--;
        }
    }

    public void Update(Dictionary<string, ImageData> imageDataList)
    {
        _imageDataList = imageDataList;

        // Gather line numbers
        List<int> lineList = new();
        foreach (ImageData id in _imageDataList.Values)
        {
            int lineNo = id.LineNo;
            if (!lineList.Contains(lineNo))
                lineList.Add(lineNo);
        }

        lineList.Sort();
        _lineList = lineList;
        // The fields are set directly, not through LineListIndex, so the image list is built only
        // once, by InitializeImageList below.
        _lineListIndex = 0;
        _selectedLineNo = lineList[0];

        // LineNameList is cleared and refilled in place, without a change notification of its own.
        LineNameList.Clear();
        foreach (int lineNo in lineList)
        {
            LineNameList.Add($"Line {lineNo}");
        }

        NotifyOfPropertyChange("LineListIndex");

        InitializeImageList();
    }

    /// <summary>
    /// Resolves a path stored for an image: absolute paths are normalised, and anything else is
    /// joined to the flight plan folder.
    /// </summary>
    string GetFullyQualifiedPath(string path)
    {
        if (Path.IsPathFullyQualified(path) && Path.IsPathRooted(path))
        {
            // the param path is fully qualified, starts with drive letter eg. 'C:\xx\x.x'
            return Path.GetFullPath(path);
        }
        else
        {
            // The param path does not start with the driver letter, its relative to the FlightPlan dir eg "Input\106_0278A.iiq"
            return Path.Join(_projectManager.FullFlightPlanPath, path);
        }
    }

    /// <summary>
    /// Returns null when the previews manager has no high-resolution file for this image and set,
    /// or when the loaded preview is not valid; callers treat null as no image.
    /// </summary>
    Preview? LoadPreview(ImageData imageData, string setId)
    {
        var paths = _projectManager.PreviewsManager.GetPreviewPath(imageData.UniqueID, setId);
        if (string.IsNullOrEmpty(paths.HighRes))
        {
            return null;
        }

        string fileName = paths.HighRes;

        Preview preview = new(_projectManager, imageData, fileName, _previewOptions);
        if (preview.IsValid)
            return preview;
        return null;
    }

    void OnSelectImage()
    {
        // An index of -1 occurs when the current line has no images, see InitializeImageList.
        if (_selectedImageIndex >= _imageList.Count || _selectedImageIndex < 0)
        {
            this.Info = "No preview found";
            return;
        }

        try
        {
            // Find ImageData object
            string imageUniqueId = this._imageList.ElementAt(_selectedImageIndex).Key;
            // The key comes from _imageList, which is built from _imageDataList; a missing key
            // would throw and end in the catch below.
            _imageData = this._imageDataList[imageUniqueId];
            if (_imageData == null)
            {
                this.Info = "No imageData";
                Image1 = null;
                Image2 = null;
                Image3 = null;
                return;
            }

            // Maps the radio selections to set ids: the left side shows new IIQ previews or
            // analysis previews, the right side shows proofread or analysis previews.
            string setId1 = (_leftSetId == SetIdNo.IIQPreviews)
                ? this._projectManager.NewIIQPreviewSetId
                : this._projectManager.PreviewAnalysisPreviewSetId;
            string setId2 = (_rightSetId == SetIdNo.ProofRead)
                ? this._projectManager.ProofReadPreviewSetId
                : this._projectManager.PreviewAnalysisPreviewSetId;
            // Load the Images
            _preview1 = LoadPreview(_imageData, setId1);
            _preview2 = LoadPreview(_imageData, setId2);

            LoadImagesFromPreview();
        }
        catch (Exception ex)
        {
            Logger.LogWarning($"OnSelectImage Exception: {ex.Message}");
            this.Info = "No Image";
        }
    }

    /// <summary>
    /// Converts the loaded previews to bitmaps and writes the status line; the difference image is
    /// rebuilt only when both previews exist and is cleared otherwise.
    /// </summary>
    void LoadImagesFromPreview()
    {
        // Luminosities default to 0 for a missing side, so the status line shows 0.00 there.
        double l1 = 0;
        double l2 = 0;

        if (_preview1 != null)
        {
            Image1 = _preview1.GetImage().ToBitmapSource();
            l1 = _preview1.Luminosity;
        }
        else
            Image1 = null;

        if (_preview2 != null)
        {
            Image2 = _preview2.GetImage().ToBitmapSource();
            l2 = _preview2.Luminosity;
        }
        else
            Image2 = null;

        string s = "";
        if (_preview2 != null && _preview1 != null)
        {
            s = CalculateDifference(_preview1, _preview2);
        }
        else
            Image3 = null;

        // Produces, for example, "name AnalyzedPreviews:True (0.45)  ProofRead:True (0.50)
        // Diff:True scaled".
        Info = $"{_imageData.NiceName} {_leftSetId}:{ShowImage1} ({l1:F2})  {_rightSetId}:{ShowImage2} ({l2:F2}) Diff:{ShowImage3} {s}";
    }

    /// <summary>
    /// Returns a status word rather than a result: empty when the sizes match, "scaled" after the
    /// second image was resized. Image3 and Image4 are set as side effects, and the property
    /// setters that call this put the returned word into Info.
    /// </summary>
    string CalculateDifference(Preview preview1, Preview preview2)
    {
        string ss = "";
        if (preview2 == null || preview1 == null)
            return "no images to compare";

        var image1 = preview1.GetImage();
        var image2 = preview2.GetImage();

        // resize second if different size
        if (image1.Cols != image2.Cols ||
            image1.Rows != image2.Rows)
        {
            // Nearest-neighbour resize to the first image's size, so pixels can be subtracted one
            // for one.
            image2 = image2.Resize(image1.Cols, image1.Rows, Emgu.CV.CvEnum.Inter.Nearest);
            ss = "scaled";
        }

        // recheck size, might be the same anyway
        if (image1.Cols == image2.Cols &&
            image1.Rows == image2.Rows)
        {
            Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte> image3;
            // Byte subtraction clamps negative results to zero, so the darker image is subtracted
            // from the brighter one; the product with _differenceGain also clamps, at 255. E.g.
            // pixels 120 and 100 with gain 4 give 80.
            if (preview2.Luminosity > preview1.Luminosity)
                image3 = (image2.Sub(image1)).Mul(this._differenceGain);
            else
                image3 = (image1.Sub(image2)).Mul(this._differenceGain);

            Image3 = image3.Mat.ToBitmapSource();

            // Trend draws the coefficient lines; Difference and Gain draw per-intensity channel
            // curves.
            if (_graphType == GraphType.Trend)
            {
                DrawTrendGraphs(preview1, preview2);
            }
            else
            {
                DrawGainGraphs(image1, image2);
            }
        }
        else
            ss = "different sizes";

        return ss;
    }

    /// <summary>
    /// Draws each preview's X and Y coefficient pairs as straight lines across a 256 by 201 graph,
    /// the first preview in silver and the second in blue. Each line starts at the second
    /// coefficient on the left edge and adds the first times _graphGain on the right edge; rows
    /// count from the top, so heights are subtracted from Rows. E.g. 20 and slope 3 with gain 10
    /// give heights 70 at row 131 and 100 at row 101.
    /// </summary>
    void DrawTrendGraphs(Preview preview1, Preview preview2)
    {
        _gainGraph =
        new Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte>(256, 201, new Emgu.CV.Structure.Bgr(System.Drawing.Color.Black));
        var colorA = new Emgu.CV.Structure.Bgr(System.Drawing.Color.Blue);
        var colorB = new Emgu.CV.Structure.Bgr(System.Drawing.Color.Silver);

        List<System.Drawing.Point> points = new();
        
        preview1.GetCoefficientsX(out var x1, out var y1);
        int y10 = Convert.ToInt32(Math.Round(y1)); // left side
        int y11 = Convert.ToInt32(Math.Round(y1 + (x1 * _graphGain))); // right side
        int lx = 0;
        int rx = _gainGraph.Cols;
        // X lines are raised by 50 and Y lines by 150, which places Y above X as the Info text
        // says.
        int offset = 50;
        points.Add(new System.Drawing.Point(lx, _gainGraph.Rows - (y10 + offset)));
        points.Add(new System.Drawing.Point(rx, _gainGraph.Rows - (y11 + offset)));
        _gainGraph.DrawPolyline(points.ToArray(), false, colorB, 1);

        preview2.GetCoefficientsX(out var x2, out var y2);
        y10 = Convert.ToInt32(Math.Round(y2)); // left side
        y11 = Convert.ToInt32(Math.Round(y2 + (x2 * _graphGain))); // right side
        offset = 50;
        points.Clear();
        points.Add(new System.Drawing.Point(lx, _gainGraph.Rows - (y10 + offset)));
        points.Add(new System.Drawing.Point(rx, _gainGraph.Rows - (y11 + offset)));
        _gainGraph.DrawPolyline(points.ToArray(), false, colorA, 1);

        preview1.GetCoefficientsY(out var y2c, out var y2d);
        y10 = Convert.ToInt32(Math.Round(y2d)); // left side
        y11 = Convert.ToInt32(Math.Round(y2d + (y2c * _graphGain))); // right side
        lx = 0;
        rx = _gainGraph.Cols;
        offset = 150;
        points.Clear();
        points.Add(new System.Drawing.Point(lx, _gainGraph.Rows - (y10 + offset)));
        points.Add(new System.Drawing.Point(rx, _gainGraph.Rows - (y11 + offset)));
        _gainGraph.DrawPolyline(points.ToArray(), false, colorB, 1);

        preview2.GetCoefficientsY(out var y2a, out var y2b);
        y10 = Convert.ToInt32(Math.Round(y2b)); // left side
        y11 = Convert.ToInt32(Math.Round(y2b + (y2a * _graphGain))); // right side
        offset = 150;
        points.Clear();
        points.Add(new System.Drawing.Point(lx, _gainGraph.Rows - (y10 + offset)));
        points.Add(new System.Drawing.Point(rx, _gainGraph.Rows - (y11 + offset)));
        _gainGraph.DrawPolyline(points.ToArray(), false, colorA, 1);

        Info = $"Y above, X below";

        this.Image4 = _gainGraph.Mat.ToBitmapSource();
    }

    /// <summary>
    /// Draws per-intensity curves for three channels, computes the same curve for the channel mean
    /// without drawing it, and reports channel averages and both previews' luminosities in
    /// GraphInfo. The images are stored in _n because CalculateChannelGraph reads them from there.
    /// </summary>
    void DrawGainGraphs(
        Emgu.CV.Image<
            Emgu.CV.Structure.Bgr,
            byte> image1,
        Emgu.CV.Image<
            Emgu.CV.Structure.Bgr,
            byte> image2)
    {
        _n.image1 = image1;
        _n.image2 = image2;

        // Create 3 traces
        _gainGraph =
            new Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte>(256, 201, new Emgu.CV.Structure.Bgr(System.Drawing.Color.Black));

        // One-pixel band at row 100, the baseline where a Difference curve shows no change and a
        // Gain curve shows a ratio of 1.
        System.Drawing.Rectangle graphBox =
            new(0, 100, 256, 1);
        var colorRed = new Emgu.CV.Structure.Bgr(System.Drawing.Color.Red);
        var colorGreen = new Emgu.CV.Structure.Bgr(System.Drawing.Color.Green);
        var colorBlue = new Emgu.CV.Structure.Bgr(System.Drawing.Color.Blue);
        var colorSilver = new Emgu.CV.Structure.Bgr(System.Drawing.Color.Silver);
        var background = new Emgu.CV.Structure.Bgr(System.Drawing.Color.FloralWhite);
        _gainGraph.Draw(graphBox, background, 1);
        _n.x = 0;
        _n.y = 0;
        // Each call draws one channel's curve and returns the populated intensities with their
        // mean values; Average throws if a channel has no populated bin.
        var (rx, ry) = CalculateChannelGraph(0, colorRed);
        double averageRed = ry.Average();
        (rx, ry) = CalculateChannelGraph(1, colorGreen);
        double averageGreen = ry.Average();
        (rx, ry) = CalculateChannelGraph(2, colorBlue);
        double averageBlue = ry.Average();
        double averageTotal = (averageRed + averageGreen + averageBlue) / 3;

        (rx, ry) = CalculateChannelGraph(-1, colorSilver, false);
        rx.RemoveRange(0, 5);
        ry.RemoveRange(0, 5);
        MathNet.Numerics.Fit.Polynomial(rx.ToArray(), ry.ToArray(), 2);

        GraphInfo = $"{_graphType.ToString()}: R:{averageRed:F2} G:{averageGreen:F2} B:{averageBlue:F2} Avg:{averageTotal:F2} Luma: {_preview1.Luminosity:F2} {_preview2.Luminosity:F2} Mid: {_preview1.MidToneLuminosity:F2} {_preview2.MidToneLuminosity:F2}";

        this.Image4 = _gainGraph.Mat.ToBitmapSource();
    }

    /// <summary>
    /// Fills the image list with the selected line's images. If the previous index no longer fits,
    /// it moves to the last entry, or to -1 for an empty line. The setter then loads that image,
    /// and OnSelectImage at the end loads the selection again.
    /// </summary>
    void InitializeImageList()
    {
        _imageList.Clear();
        foreach (var imageData in _imageDataList.Values.Where(imageData => imageData.LineNo == _selectedLineNo))
        {
            this._imageList.Add(imageData.UniqueID, imageData.NiceName);
        }

        if (_selectedImageIndex >= _imageList.Count)
        {
            SelectedImageIndex = _imageList.Count - 1;
        }

        NotifyOfPropertyChange("ImageList");
        OnSelectImage();
    }

    /// <summary>
    /// Compares two histograms of the left preview: byte counts gathered by visiting every pixel,
    /// and DenseHistogram results over the float planes with 256 bins across 0 to 255. Each output
    /// line lists one intensity with both values per channel, and the histogram text then replaces
    /// the graph.
    /// </summary>
    public void OnHistogram()
    {
        StringBuilder csv = new();
        if (_preview1 == null)
        {
            this.HistogramInfo = "No preview available";
            return;
        }

        // Calculate histogram
        int[] blue = new int[256];
        int[] green = new int[256];
        int[] red = new int[256];
        var image = _preview1.GetImage();
        for (int col = 0; col < image.Width; ++col)
        {
            for (int row = 0; row < image.Height; ++row)
            {
                // get rgb values of the pixel
                byte r = image.Data[row, col, 2];
                byte g = image.Data[row, col, 1];
                byte b = image.Data[row, col, 0];

                red[r]++;
                green[g]++;
                blue[b]++;
            }
        }

        float[] histBlue = new float[256];
        float[] histGreen = new float[256];
        float[] histRed = new float[256];

        // The float planes are taken in the order 0, 1, 2 and stored as blue, green and red,
        // matching the byte indices used in the loop above.
        var test = _preview1.GetImageAsFloats();
        var histogram = new Emgu.CV.DenseHistogram(256, new Emgu.CV.Structure.RangeF(0, 255));
        var c1 = test[0];
        var c2 = test[1];
        var c3 = test[2];
        histogram.Calculate(new[] { c1 }, true,
            null);
        histogram.Mat.CopyTo(histBlue);
        // Calculate is called with accumulate set to true, so the bins are cleared to keep one
        // channel's counts from adding to the next.
        histogram.Clear();
        histogram.Calculate(new[] { c2 }, true,
            null);
        histogram.Mat.CopyTo(histGreen);
        histogram.Clear();
        histogram.Calculate(new[] { c3 }, true,
            null);
        histogram.Mat.CopyTo(histRed);

        for (int i = 0; i < 256; ++i)
        {
            // One line per intensity, e.g. "012  r=00034 34.0  g=00020 20.0 b=00011 11.0".
            csv.AppendLine($"{i:D3}  r={red[i]:D5} {histRed[i]:F1}  g={green[i]:D5} {histGreen[i]:F1} b={blue[i]:D5} {histBlue[i]:F1}");
        }

        this.HistogramInfo = csv.ToString();
        ShowHistogramInfo = true;
        ShowGraph = false;
    }

    /// <summary>
    /// Switches back from the histogram text to the graph.
    /// </summary>
    public void OnClearHistogram()
    {
        ShowHistogramInfo = false;
        ShowGraph = true;
    }

    /// <summary>
    /// Requests a new proofread preview of the current image from its raw file with gain _testGain,
    /// using a clone of the default config so the image's own settings stay unchanged. The
    /// subscription is made before the request so OnPreviewCreated can pick up the result and
    /// reload the right side.
    /// </summary>
    public void CreatePreviewFromIIQ()
    {
        if (_imageData == null)
            return;

        PreviewsManager previewsManager = _projectManager.PreviewsManager;
        ConvertConfig convertConfig = _imageData.DefaultConfig.Clone();
        convertConfig.Gain = (float)this._testGain;

        previewsManager.PreviewCreated += OnPreviewCreated;
        previewsManager.RequestNewPreview(
            _imageData,
            convertConfig,
            _projectManager.ProofReadPreviewSetId);
        Info = $"Creating new preview from IIQ with gain={this._testGain:F2}...";
    }

    #region Test

    /// <summary>
    /// Handles previews created by CreatePreviewFromIIQ and TestGainMapIIQ. Events for other images
    /// are ignored. For the current image it unsubscribes, then on the UI dispatcher reloads the
    /// right preview from the proofread set and refreshes the images and the status.
    /// </summary>
    void OnPreviewCreated(string setId, string imageUniqueId)
    {
        bool related = imageUniqueId == _imageData.UniqueID;
        if (related)
        {
            _projectManager.PreviewsManager.PreviewCreated -= OnPreviewCreated;
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                _preview2 = LoadPreview(_imageData, _projectManager.ProofReadPreviewSetId);
                LoadImagesFromPreview();
                Info = $"l1={_preview1?.Luminosity:F2} l2={_preview2?.Luminosity:F2}";
            });
        }
    }

    /// <summary>
    /// Loads the same proofread preview into both sides, so Test can change the left one in memory
    /// and compare it with an unchanged copy.
    /// </summary>
    public void TestSetup()
    {
        try
        {
            // load the old one and make a copy
            _preview1 = LoadPreview(_imageData, _projectManager.ProofReadPreviewSetId);
            _preview2 = LoadPreview(_imageData, _projectManager.ProofReadPreviewSetId);
            LoadImagesFromPreview();
        }
        catch (Exception ex)
        {
            Logger.LogWarning("TestSetup Exception: " + ex.Message);
        }
    }

    /// <summary>
    /// Applies _testGain to the in-memory left preview and redraws; nothing is written to disk.
    /// </summary>
    public void Test()
    {
        if (_preview1 == null)
            return;
        _preview1.Gain(this._testGain);

        LoadImagesFromPreview();
    }

    /// <summary>
    /// Loads the new IIQ preview into both sides and applies a gain map to the left one in memory.
    /// With _testGain 1, ax = 1 and bx = 2^-1 = 0.5, while ay and by stay 0 and 1.
    /// </summary>
    public void TestGainMap()
    {
        if (_imageData == null)
            return;
        try
        {
            // load the old one and make a copy
            _preview1 = LoadPreview(_imageData, _projectManager.NewIIQPreviewSetId);
            _preview2 = LoadPreview(_imageData, _projectManager.NewIIQPreviewSetId);
        }
        catch (Exception ex)
        {
            Logger.LogWarning("TestGainMap Exception: " + ex.Message);
        }

        double ax = _testGain;
        double bx = Math.Pow(2.0, -_testGain);
        double ay = 0.0;
        double by = 1.0;

        _preview1.GainMap(false, ax, bx, ay, by);
        LoadImagesFromPreview();
        Info = $"Creating new preview with gain map: ax={ax:F4} bx={bx:F4} ay={ay:F4} by={by:F4} ...";
    }

    /// <summary>
    /// Applies the same in-memory gain map as TestGainMap, then also requests a proofread preview
    /// from the raw file with the map placed at the end of its pipeline and ax shifted by _p1. E.g.
    /// _testGain 1 and _p1 0.5 give ax 1.5 and bx = 2^-1.5 ≈ 0.354. The result comes back through
    /// OnPreviewCreated.
    /// </summary>
    public void TestGainMapIIQ()
    {
        if (_imageData == null)
            return;

        try
        {
            // load the old one and make a copy
            _preview1 = LoadPreview(_imageData, _projectManager.NewIIQPreviewSetId);
            _preview2 = LoadPreview(_imageData, _projectManager.NewIIQPreviewSetId);
            LoadImagesFromPreview();
        }
        catch (Exception ex)
        {
            Logger.LogWarning("TestGainMapIIQ Exception: " + ex.Message);
        }

        double ax = _testGain;
        double bx = Math.Pow(2.0, -_testGain);
        double ay = 0.0;
        double by = 1.0;


        _preview1.GainMap(false, ax, bx, ay, by);

        PreviewsManager previewsManager = _projectManager.PreviewsManager;
        ConvertConfig convertConfig = _imageData.DefaultConfig.Clone();

        // bx is recomputed from the shifted ax so the pair keeps bx = 2^-ax.
        ax = ax + _p1;
        bx = Math.Pow(2.0, -(ax));
        convertConfig.SetPolynomialTransformationNormalized_EndPipeline(
            0.0f,
            (float)ax, (float)bx,
            0.0f,
            (float)ay, (float)by);

        previewsManager.PreviewCreated += OnPreviewCreated;
        previewsManager.RequestNewPreview(
            _imageData,
            convertConfig,
            _projectManager.ProofReadPreviewSetId);

        GraphInfo =
            $"Creating new preview from IIQ with gain map: ax={ax:F4} bx={bx:F4} ay={ay:F4} by={by:F4} ...";
    }

    /// <summary>
    /// Starts the gain analysis over all images: resets the image counter, writes the CSV header
    /// and hands control to GoToNextImage. The run continues through preview-created events, not
    /// inside this call.
    /// </summary>
    public void OnGainAnalysis()
    {
        _imageIndex = 0;

        _csv = new StringBuilder();
        _csv.AppendLine(
            "\"Name\";\"Step\";\"Gain\";\"New Gain\";\"LumaDiff\";\"MidDiff\";\"Luma1\";\"Mid1\";\"Luma2\";\"Mid2\";");

        GoToNextImage();
    }

    /// <summary>
    /// Takes the next image, resets its step counter to kStartTestNo and starts its first step;
    /// once all images are done it finishes with EndTest.
    /// </summary>
    private void GoToNextImage()
    {
        if (_imageIndex < _imageDataList.Count)
        {
            _imageData = _imageDataList.ElementAt(_imageIndex).Value;
            _testImageData = _imageData;
            _imageIndex++;
            _testNo = kStartTestNo;

            GoToNextStep();
        }
        else
        {
            EndTest();
        }
    }

    /// <summary>
    /// Runs one analysis step. It gains the image's new IIQ preview in memory by _stepGain, derives
    /// a corrected gain for the raw conversion and requests a proofread preview with it, and
    /// NextPreviewCreated then continues with AnalyzeGain. _testNo is incremented before the
    /// request, so the step just requested is _testNo - 1.
    /// </summary>
    private void GoToNextStep()
    {
        if (_testActivityId != null)
        {
            _testActivityId.Dispose();
            _testActivityId = null;
        }


        if (_testNo <= kEndTestNo)
        {
            // E.g. _testNo -10 gives 2^-1 = 0.5, 0 gives 1, and 5 gives 2^0.5 ≈ 1.41.
            _stepGain = Math.Pow(2.0, (double)_testNo * kTestStep);
            this._testActivityId =
                new ScopedActivity($"Analyzing image {_imageData.NiceName} Gain={_stepGain:F1}");
            _testNo++;

            // load the old one and make a copy
            _preview1 = LoadPreview(_imageData, _projectManager.NewIIQPreviewSetId);
            // Without a source preview the image is skipped: pushing _testNo past the end makes
            // the recursive call move on to the next image.
            if (_preview1 == null)
            {
                _testNo = kEndTestNo + 1;
                GoToNextStep();
                return;
            }
            _preview1.Gain(_stepGain);

            PreviewsManager previewsManager = _projectManager.PreviewsManager;
            ConvertConfig convertConfig = _imageData.DefaultConfig.Clone();
            this._correctedGain = ExposureUtility.CalculateConvertConfigGain(_stepGain, _preview1.Luminosity);
            convertConfig.Gain = this._correctedGain;
            previewsManager.PreviewCreated += NextPreviewCreated;
            previewsManager.RequestNewPreview(_imageData, convertConfig, _projectManager.ProofReadPreviewSetId);
        }
        else
        {
            GoToNextImage();
        }
    }

    /// <summary>
    /// Waits for the preview of _testImageData and ignores others. It unsubscribes at once, since
    /// GoToNextStep subscribes again for every step, and runs AnalyzeGain on the UI dispatcher.
    /// </summary>
    private void NextPreviewCreated(string setId, string imageUniqueId)
    {
        bool related = imageUniqueId == _testImageData?.UniqueID;
        if (related)
        {
            _projectManager.PreviewsManager.PreviewCreated -= NextPreviewCreated;
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                _imageData = _testImageData;
                AnalyzeGain();
            });
        }
    }

    /// <summary>
    /// Compares the newly created proofread preview with the gained in-memory one: lfactor and
    /// mfactor are ratios of overall and midtone luminosity, e.g. 0.52 over 0.50 gives 1.04.
    /// Appends one CSV row in the header's column order, shows it, and starts the next step.
    /// </summary>
    private void AnalyzeGain()
    {
        // load the old one and make a copy
        _preview2 = LoadPreview(_imageData, _projectManager.ProofReadPreviewSetId);

        double lfactor = _preview2.Luminosity / _preview1.Luminosity;
        double mfactor = _preview2.MidToneLuminosity / _preview1.MidToneLuminosity;

        string s =
            $"{_imageData.NiceName};{_testNo - 1};{_stepGain:F2};{_correctedGain:F2};{lfactor:F2};{mfactor:F2};{_preview1.Luminosity:F2};{_preview1.MidToneLuminosity:F2};{_preview2.Luminosity:F2};{_preview2.MidToneLuminosity:F2}";
        _csv.AppendLine(s);
        Info = s;

        GoToNextStep();
    }


    /// <summary>
    /// Turns every period into a comma, which suits decimal-comma spreadsheets because the fields
    /// are separated by semicolons.
    /// </summary>
    void EndTest()
    {
        PopupMessage.Show(15, "Comparator", "Test Completed");

        _csv.Replace('.', ',');
        SaveCsvFile(_csv.ToString());
    }

    #endregion

    /// <summary>
    /// Compares analysis and proofread previews for every image that has both, giving luminosity
    /// and midtone ratios alongside the image's conversion gain. Readable lines go to MoreInfo and
    /// semicolon rows go to a CSV file. _preview1 and _preview2 are left holding the last image
    /// loaded.
    /// </summary>
    public void OnCreateStatistics()
    {
        StringBuilder csv1 = new();
        StringBuilder csv = new();
        csv.AppendLine("\"Name\";\"Gain\";\"LumaDiff\";\"MidDiff\";");

        foreach (ImageData imageData in _imageDataList.Values)
        {
            _preview1 = LoadPreview(imageData, _projectManager.PreviewAnalysisPreviewSetId);
            _preview2 = LoadPreview(imageData, _projectManager.ProofReadPreviewSetId);

            if (_preview1 == null || _preview2 == null)
                continue;

            ConvertConfig cc = imageData.GetConvertConfig();
            double lfactor = _preview2.Luminosity / _preview1.Luminosity;
            double mfactor = _preview2.MidToneLuminosity / _preview1.MidToneLuminosity;

            csv1.AppendLine(
                $"{imageData.NiceName} Gain:{cc.Gain:F2} Luma:{_preview1.Luminosity:F2} {_preview2.Luminosity:F2} ({lfactor:F2}) Mid:{_preview1.MidToneLuminosity:F2} {_preview2.MidToneLuminosity:F2} ({mfactor:F2})");
            csv.AppendLine($"{imageData.NiceName};{cc.Gain:F2};{lfactor:F2};{mfactor:F2}");
        }

        MoreInfo = csv1.ToString();
        csv.Replace('.', ',');
        SaveCsvFile(csv.ToString());
    }

    /// <summary>
    /// Asks the user for a target file and writes the text as UTF-8. Returns the chosen path, or
    /// null when the dialog is cancelled or opening or writing fails; failures are logged, not
    /// thrown.
    /// </summary>
    public string SaveCsvFile(string csv, string fileName = null)
    {
        try
        {
            using (var dialog = new System.Windows.Forms.SaveFileDialog())
            {
                dialog.FileName = fileName;
                dialog.Filter = "CSV (*.csv)|*.csv|All files (*.*)|*.*";
                dialog.FilterIndex = 1;
                dialog.DefaultExt = "csv";
                dialog.CheckPathExists = true;
                dialog.CheckFileExists = false;

                if (dialog.ShowFileDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    fileName = dialog.FileName;
                }
                else
                {
                    return null;
                }
            }

            if (fileName == null)
                return null;

            try
            {
                // Create replaces an existing file, which the dialog has already confirmed.
                FileStream fs = System.IO.File.Open(fileName, FileMode.Create);
                fs.Write(UTF8Encoding.UTF8.GetBytes(csv));
                fs.Close();
                return fileName;
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"SaveCsvFile: Could not open file. {ex.Message}");
            }

            return null;
        }
        catch (Exception ex)
        {
            Logger.LogWarning($"SaveCsvFile Exception: {ex.Message}");
        }

        return null;
    }

    public void OnRefresh()
    {
        OnSelectImage();
    }

    public void OnResetDifferenceGain()
    {
        DifferenceGain = 1;
    }

    /// <summary>
    /// Resets the graph gain to 10, the value of kEndTestNo.
    /// </summary>
    public void OnResetGraphGain()
    {
        GraphGain = kEndTestNo;
    }

    /// <summary>
    /// Sets the slider to 10, which is _testGain 1.0, see TestGain.
    /// </summary>
    public void OnResetTestGain()
    {
        TestGain = kEndTestNo;
    }

    public TitleBarViewModel TitleBar { get; private set; }

    #region Properties

    string _info = "";

    public string Info
    {
        get { return _info; }
        set { Set(ref _info, value); }
    }

    string _moreInfo = "";

    public string MoreInfo
    {
        get { return _moreInfo; }
        set { Set(ref _moreInfo, value); }
    }

    string _histogramInfo = "";

    public string HistogramInfo
    {
        get { return _histogramInfo; }
        set { Set(ref _histogramInfo, value); }
    }

    string _graphInfo = "";

    public string GraphInfo
    {
        get { return _graphInfo; }
        set { Set(ref _graphInfo, value); }
    }

    bool _showGraph = true;

    public bool ShowGraph
    {
        get { return _showGraph; }
        set { Set(ref _showGraph, value); }
    }

    bool _showHistogramInfo = false;

    public bool ShowHistogramInfo
    {
        get { return _showHistogramInfo; }
        set { Set(ref _showHistogramInfo, value); }
    }


    /// <summary>
    /// Built anew from _imageList on every read, in the same enumeration order that OnSelectImage
    /// indexes with ElementAt.
    /// </summary>
    public List<string> ImageList
    {
        get { return _imageList.Values.ToList(); }
    }

    Preview.Options _previewOptions = new();

    // Image data
    Dictionary<string, string> _imageList = new();

    int _selectedImageIndex = 0;

    /// <summary>
    /// The setter reloads the previews even when the value is unchanged, since OnSelectImage runs
    /// after every assignment.
    /// </summary>
    public int SelectedImageIndex
    {
        get { return _selectedImageIndex; }
        set
        {
            Set(ref _selectedImageIndex, value);
            OnSelectImage();
        }
    }

    ImageData _imageData = null;

    List<int> _lineList = new();

    int _lineListIndex = 0;

    /// <summary>
    /// An out-of-range index leaves the line number unchanged but still refreshes. The refresh
    /// first uses the current image list, then the list is rebuilt for the new line, which selects
    /// an image again.
    /// </summary>
    public int LineListIndex
    {
        get { return _lineListIndex; }
        set
        {
            Set(ref _lineListIndex, value);
            if (_lineListIndex < _lineList.Count)
            {
                _selectedLineNo = _lineList[_lineListIndex];
            }

            OnRefresh();
            InitializeImageList();
        }
    }

    int _selectedLineNo = 0;

    Preview _preview1 = null;
    Preview _preview2 = null;

    BitmapSource _image1 = null;

    /// <summary>
    /// Each image setter also notifies its ShowImage flag, which is computed from the image and has
    /// no setter of its own.
    /// </summary>
    public BitmapSource Image1
    {
        get { return _image1; }
        set
        {
            Set(ref _image1, value);
            NotifyOfPropertyChange("ShowImage1");
        }
    }

    BitmapSource _image2 = null;

    public BitmapSource Image2
    {
        get { return _image2; }
        set
        {
            Set(ref _image2, value);
            NotifyOfPropertyChange("ShowImage2");
        }
    }

    BitmapSource _image3 = null;

    public BitmapSource Image3
    {
        get { return _image3; }
        set
        {
            Set(ref _image3, value);
            NotifyOfPropertyChange("ShowImage3");
        }
    }

    BitmapSource _image4 = null;

    public BitmapSource Image4
    {
        get { return _image4; }
        set
        {
            Set(ref _image4, value);
            NotifyOfPropertyChange("ShowImage4");
        }
    }

    public bool ShowImage1
    {
        get { return this.Image1 != null; }
    }

    public bool ShowImage2
    {
        get { return this.Image2 != null; }
    }

    public bool ShowImage3
    {
        get { return this.Image3 != null; }
    }

    public bool ShowImage4
    {
        get { return this.Image4 != null; }
    }

    /// <summary>
    /// The gain sliders bind to ints backed by double fields; setting one redraws the difference
    /// and the graph and puts the returned status word into Info.
    /// </summary>
    double _differenceGain = 1;

    public int DifferenceGain
    {
        get { return Convert.ToInt32(_differenceGain); }
        set
        {
            _differenceGain = value;
            NotifyOfPropertyChange("DifferenceGain");
            Info = CalculateDifference(_preview1, _preview2);
        }
    }

    double _graphGain = 1;

    public int GraphGain
    {
        get { return Convert.ToInt32(_graphGain); }
        set
        {
            _graphGain = value;
            NotifyOfPropertyChange("GraphGain");
            Info = CalculateDifference(_preview1, _preview2);
        }
    }

    double _testGain = 1;

    /// <summary>
    /// Slider units are tenths: 15 sets _testGain to 1.5 and reads back as 15.
    /// </summary>
    public int TestGain
    {
        get { return Convert.ToInt32(_testGain * 10); }
        set
        {
            _testGain = value / 10.0;
            NotifyOfPropertyChange("TestGain");
            NotifyOfPropertyChange("TestGainString");
        }
    }

    public string TestGainString
    {
        get { return $"{_testGain:F1}"; }
    }

    double _p1 = 0.0;

    /// <summary>
    /// Slider value v maps to _p1 = (v - 25) / 100, so 25 means 0, 75 means 0.5 and 0 means -0.25;
    /// the getter reverses the mapping.
    /// </summary>
    public int P1
    {
        get { return Convert.ToInt32(_p1 * 100 + 25); }
        set
        {
            _p1 = (double)(value - 25) / 100;
            NotifyOfPropertyChange("P1");
            NotifyOfPropertyChange("P1String");
        }
    }

    public string P1String
    {
        get { return $"{_p1:F2}"; }
    }

    /// <summary>
    /// The left side uses IIQPreviews or AnalyzedPreviews, and the right side uses ProofRead or
    /// AnalyzedPreviews.
    /// </summary>
    enum SetIdNo
    {
        IIQPreviews,
        AnalyzedPreviews,
        ProofRead
    }

    SetIdNo _leftSetId = SetIdNo.AnalyzedPreviews;
    SetIdNo _rightSetId = SetIdNo.ProofRead;

    /// <summary>
    /// Each pair of properties is two views of one field, as radio buttons would bind them:
    /// clearing one selects the other, both are notified, and the previews reload.
    /// </summary>
    public bool LeftIsIIQ
    {
        get
        {
            return _leftSetId == SetIdNo.IIQPreviews;
        }

        set
        {
            _leftSetId = (value ? SetIdNo.IIQPreviews : SetIdNo.AnalyzedPreviews);
            NotifyOfPropertyChange("LeftIsIIQ");
            NotifyOfPropertyChange("LeftIsAnalyzedPreviews");
            OnRefresh();
        }
    }

    public bool LeftIsAnalyzedPreviews
    {
        get
        {
            return _leftSetId == SetIdNo.AnalyzedPreviews;
        }

        set
        {
            _leftSetId = (value ? SetIdNo.AnalyzedPreviews : SetIdNo.IIQPreviews);
            NotifyOfPropertyChange("LeftIsIIQ");
            NotifyOfPropertyChange("LeftIsAnalyzedPreviews");
            OnRefresh();
        }
    }

    public bool RightIsProofRead
    {
        get
        {
            return _rightSetId == SetIdNo.ProofRead;
        }

        set
        {
            _rightSetId = (value ? SetIdNo.ProofRead : SetIdNo.AnalyzedPreviews);
            NotifyOfPropertyChange("RightIsProofRead");
            NotifyOfPropertyChange("RightIsAnalyzedPreviews");
            OnRefresh();
        }
    }

    public bool RightIsAnalyzedPreviews
    {
        get
        {
            return _rightSetId == SetIdNo.AnalyzedPreviews;
        }

        set
        {
            _rightSetId = (value ? SetIdNo.AnalyzedPreviews : SetIdNo.ProofRead);
            NotifyOfPropertyChange("RightIsProofRead");
            NotifyOfPropertyChange("RightIsAnalyzedPreviews");
            OnRefresh();
        }
    }

    /// <summary>
    /// Difference and Gain select the curve mode in CalculateChannelGraph; Trend draws coefficient
    /// lines instead.
    /// </summary>
    enum GraphType
    {
        Difference,
        Gain,
        Trend
    } 

    GraphType _graphType = GraphType.Trend;
    /// <summary>
    /// Listed in enum order, so a position in this list equals the enum's numeric value, which
    /// GraphTypeIndex relies on.
    /// </summary>
    public List<string> GraphTypeStrings { get; } = new List<string> { GraphType.Difference.ToString(), GraphType.Gain.ToString(), GraphType.Trend.ToString() };

    public string GraphTypeString
    {
        get
        {
            return _graphType.ToString();
        }

        set
        {
            // Names that do not parse are ignored and leave the graph type unchanged.
            if(Enum.TryParse(value, out GraphType gt))
            {
                _graphType = gt;
                NotifyOfPropertyChange("GraphTypeString");
                Info = CalculateDifference(_preview1, _preview2);
            }
        }
    }


    int _graphTypeIndex = (int)GraphType.Trend;

    public int GraphTypeIndex
    {
        get { return _graphTypeIndex; }
        set
        {
            Set(ref _graphTypeIndex, value);
            // An index outside the list throws from the indexer.
            GraphTypeString = GraphTypeStrings[_graphTypeIndex];
        }
    }

    #endregion

    /// <summary>
    /// Canvas for Image4; the drawing methods replace it with a new 256 by 201 black image before
    /// each drawing.
    /// </summary>
    Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte> _gainGraph =
        new Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte>(256, 100, new Emgu.CV.Structure.Bgr(System.Drawing.Color.Black));

    // State shared by the graph drawing
    private struct NInternal
    {
        /// <summary>
        /// Loop counters for the pixel and bin loops, which CalculateChannelGraph also reuses as
        /// coordinates of plotted points.
        /// </summary>
        public int x;
        public int y;

        public Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte> image1;
        public Emgu.CV.Image<Emgu.CV.Structure.Bgr, byte> image2;
    }
    NInternal _n;

    /// <summary>
    /// Bins every pixel by the first image's value in one channel, or by the three-channel mean for
    /// -1, and averages per bin either the difference v2 - v1 or the ratio v2 / v1, depending on
    /// _graphType. Pixels whose first value is 0 are skipped, which avoids dividing by zero.
    /// Returns the populated intensities and their means, draws the curve if asked, and logs a
    /// quadratic fit.
    /// </summary>
    private (List<double>, List<double>) CalculateChannelGraph(
        int colorChannel, 
        Emgu.CV.Structure.Bgr color,
        bool drawLine = true)
    {
        double[] graph1 = new double[256];
        int[] graph2 = new int[256];
        _n.x = 0;
        while (_n.x < _n.image1.Cols)
        {
            _n.y = 0;
            while (_n.y < _n.image1.Rows)
            {
                int v1;
                int v2;
                // Integer mean, e.g. 10, 20 and 31 give 61 / 3 = 20.
                if (colorChannel == -1)
                {
                    v1 = (_n.image1.Data[_n.y, _n.x, 0] + _n.image1.Data[_n.y, _n.x, 1] + _n.image1.Data[_n.y, _n.x, 2]) / 3;
                    v2 = (_n.image2.Data[_n.y, _n.x, 0] + _n.image2.Data[_n.y, _n.x, 1] + _n.image2.Data[_n.y, _n.x, 2]) / 3;
                }
                else
                {
                    v1 = _n.image1.Data[_n.y, _n.x, colorChannel];
                    v2 = _n.image2.Data[_n.y, _n.x, colorChannel];
                }

                double diff = 1;
                if (_graphType == GraphType.Difference)
                {
                    diff = 0;
                    if (v1 > 0)
                    {
                        diff = (double)v2 - v1;
                        graph1[v1] += diff;
                        graph2[v1] = graph2[v1] + 1;
                    }
                }
                else if (_graphType == GraphType.Gain)
                {
                    diff = 1;
                    if (v1 > 0)
                    {
                        diff = ((double)v2) / v1;
                        graph1[v1] += diff;
                        graph2[v1] = graph2[v1] + 1;
                    }
                }

                _n.y++;
            }
            _n.x++;
        }

        System.Collections.Generic.List<System.Drawing.Point> pnts = new();
        List<double> x = new();
        List<double> y = new();
        _n.x = 0;
        while (_n.x < 256)
        {
            if (graph2[_n.x] > 0)
            {
                double g = graph1[_n.x] / graph2[_n.x];
                graph1[_n.x] = g;
                y.Add(g);
                x.Add((double)_n.x);
                if (_graphType == GraphType.Difference)
                {
                    // Difference is plotted around row 100, scaled by _graphGain: a mean
                    // difference of 5 with gain 1 lands on row 95.
                    _n.y = (int)Math.Round(g * _graphGain);
                    pnts.Add(new System.Drawing.Point(
                        _n.x,
                        100 - _n.y));
                }
                else if (_graphType == GraphType.Gain)
                {
                    // Gain is plotted as (g*10 - 10) * _graphGain above row 100: a ratio of 1.1
                    // with gain 1 lands on row 99, and a ratio of 1 lands on the baseline.
                    _n.y = (int)Math.Round((g * 10 - 10) * _graphGain);
                    pnts.Add(new System.Drawing.Point(
                        _n.x,
                        100 - _n.y));
                }
            }
            _n.x++;
        }

        if (drawLine)
            _gainGraph.DrawPolyline(pnts.ToArray(), false, color, 1);

        // The coefficients come back lowest order first, so p[2] is the squared term.
        var p = MathNet.Numerics.Fit.Polynomial(x.ToArray(), y.ToArray(), 2);
        Logger.LogDebug($"ax2={p[2]:F8} bx={p[1]:F6}  c={p[0]:F4} ");

        return (x, y);
    }
}
