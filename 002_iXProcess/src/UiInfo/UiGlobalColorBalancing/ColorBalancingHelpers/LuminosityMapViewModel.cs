/*
 * Window view model that draws the luminosity of overlap data as a grid of gray squares. The
 * constructor puts a gradient placeholder from CreateMap into Image1, and the title bar is created
 * only once the view loads. A caller passes in the overlap dictionary through SetOverlapInfoList.
 * Each OnRefresh then groups the entries by line and position, paints one square per image from
 * its clamped Average, and replaces Image1 and Info.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using iXProcess.Project;
using DalveRix;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiTitleBar;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;

/// <summary>
/// Shows a map of the average luminosity of the overlapping images.
/// </summary>
internal class LuminosityMapViewModel : UiWindow
{
    #region Input Fields and Properties

    private string _info = "";
    public TitleBarViewModel TitleBar { get; private set; }
    public string Info { get { return _info; } set { Set(ref _info, value); } }

    ImageAnalysisWindowViewModel _analysis;
    Dictionary<ulong, ImageOverlapInfo> _overlapInfoList;

    #endregion

    #region Image Display
    private BitmapSource _image1;
    /// <summary>
    /// Also raises ShowImage1, because that flag is computed from Image1 and has no setter of its
    /// own to notify bindings.
    /// </summary>
    public BitmapSource Image1 { get { return _image1; } set { Set(ref _image1, value); NotifyOfPropertyChange("ShowImage1"); } }

    private BitmapSource _image2;
    public BitmapSource Image2 { get { return _image2; } set { Set(ref _image2, value); NotifyOfPropertyChange("ShowImage2"); } }
    public bool ShowImage1 { get { return Image1 != null; } }
    public bool ShowImage2 { get { return Image2 != null; } }

    #endregion

    public LuminosityMapViewModel(IPreviewKeyboardHandler keyboardHandler, ImageAnalysisWindowViewModel imageAnalysisWindowViewModel) : 
        base("LuminosityMap", "Luminosity Map", keyboardHandler)
    {
        _analysis = imageAnalysisWindowViewModel;
        CreateMap();
    }

    protected override void OnViewLoaded(object view)
    {
        // The title bar is built on load rather than in the constructor, so the notification below
        // is needed to update bindings that are already attached to the view.
        TitleBar = new TitleBarViewModel(this, () => { TryCloseAsync(); }) { MinimizeButtonVisibility = Visibility.Hidden };
        NotifyOfPropertyChange("TitleBar");
        base.OnViewLoaded(view);
    }

    /// <summary>
    /// Closes the window
    /// </summary>
    public void OnClose()
    {
        TryCloseAsync();
    }

    public void OnRefresh()
    {
        // Null means SetOverlapInfoList has not been called yet.
        if (_overlapInfoList == null || _overlapInfoList.Count == 0)
        {
            Info = "No overlaps available";
            return;
        }

        // Create a map from the overlap info list

        SortedDictionary<int, SortedDictionary<int, ImageOverlapInfo>> sortedIndexList = new SortedDictionary<int, SortedDictionary<int, ImageOverlapInfo>>();
        foreach (var item in _overlapInfoList)
        {
            var imgData = item.Value.ImageData;
            int lineNo = imgData.LineNo;
            int noInLine = imgData.NoInLine;

            // Builds a map from line number to a map from position in the line to info. Each inner
            // dictionary gets its first entry right after it is created, so the Keys.Min and
            // Keys.Max calls below never run on an empty set.
            if (!sortedIndexList.ContainsKey(lineNo))
            {
                SortedDictionary<int, ImageOverlapInfo> newData = new SortedDictionary<int, ImageOverlapInfo>();
                sortedIndexList.Add(lineNo, newData);
            }

            SortedDictionary<int, ImageOverlapInfo> lineInfo = sortedIndexList[lineNo];
            // When two overlaps share the same line and position, TryAdd keeps the first one and
            // silently drops the later ones.
            lineInfo.TryAdd(noInLine, item.Value);
        }

        //search all images 
        int maxNumberOfImages = 0;
        int minNumberOfImages = 1000;
        int maxNumberOfImagesIndex = 0;
        foreach (var lineInfo in sortedIndexList)
        {
            maxNumberOfImages = Math.Max(maxNumberOfImages, lineInfo.Value.Count);
            minNumberOfImages = Math.Min(minNumberOfImages, lineInfo.Value.Keys.Min());
            maxNumberOfImagesIndex = Math.Max(maxNumberOfImagesIndex, lineInfo.Value.Keys.Max());
        }

        int numberOfLines = sortedIndexList.Count();

        Info = $"NoOfLines={numberOfLines} NoOfImages={maxNumberOfImages}";

        int maxImageWidth = 1000;
        // Squares are sized so that the longer side stays within 1000 pixels. For example, 3 lines
        // with at most 5 images give 1000/5 = 200, which makes a 600 x 1000 image.
        int squareSize = maxImageWidth / Math.Max(numberOfLines, maxNumberOfImages);
        int width = squareSize * numberOfLines;
        int height = squareSize * maxNumberOfImages;
        Emgu.CV.Image<Gray, byte> img = new Emgu.CV.Image<Gray, byte>(width, height);
        int xx = 0;
        int yy = 0;
        // Each line becomes a column and each image a row within it. Squares are placed by their
        // rank among the sorted keys, so gaps in LineNo or NoInLine are closed up and shorter
        // lines leave their lower squares unpainted.
        foreach (var LineInfo in sortedIndexList.OrderBy(i => i.Key)) // X axis
        {
            foreach (var imageInfo in LineInfo.Value.OrderBy(i => i.Key))
            {
                ImageOverlapInfo foi = imageInfo.Value;
                int posx = xx * squareSize;
                int posy = yy * squareSize;
                System.Drawing.Point[] pts1 = new System.Drawing.Point[4];
                pts1[0] = new System.Drawing.Point(posx, posy);
                pts1[1] = new System.Drawing.Point(posx + squareSize, posy);
                pts1[2] = new System.Drawing.Point(posx + squareSize, posy + squareSize);
                pts1[3] = new System.Drawing.Point(posx, posy + squareSize);
                const byte black = 0;

                byte color = black;
                try
                {
                    // Average is clamped to 0..255 and rounded by Convert.ToByte. A NaN passes
                    // through the clamp and makes ToByte throw, so that square stays black and a
                    // warning is logged.
                    color = Convert.ToByte(Math.Clamp(foi.Average, 0, 255));
                }
                catch (Exception e)
                {
                    Logger.LogWarning("OnRefresh Exception: " + e.Message);
                }
                Gray gray1 = new Gray(color);
                img.FillConvexPoly(pts1, gray1);
                yy++;
            }
            xx++;
            yy = 0;
        }
        Image1 = img.Mat.ToBitmapSource();

    }

    /// <summary>
    /// Stores the caller's dictionary itself, so entries the caller adds or removes later show up
    /// on the next OnRefresh.
    /// </summary>
    public void SetOverlapInfoList(ref Dictionary<ulong, ImageOverlapInfo> overlapInfoList)
    {
        _overlapInfoList = overlapInfoList;
    }

    private void CreateMap()
    {
        Emgu.CV.Image<Gray, byte> img = new Emgu.CV.Image<Gray, byte>(400, 400);
        for (int x = 0; x < img.Cols; x++)
        {
            for (int y = 0; y < img.Rows; y++)
            {
                // The value grows with x from 0 up to 255/400*399 ≈ 254.4, which Convert.ToByte
                // rounds to 254; y does not affect it.
                double Intensity = (255.0 / img.Rows) * x;
                img.Data[x, y, 0] = Convert.ToByte(Intensity);
            }
        }
        Image1 = img.Mat.ToBitmapSource();
    }

}
