/*
 * Builds four levels editors (RGB, Red, Green, Blue) as tabs and sends their black, white and
 * midtone values to the shared inspector event group. Each editor's OnChanged calls its Get…
 * method, which divides black and white by 255 and writes floats into the group. The RGB editor
 * writes the same values into all three channels, while each colour editor writes only its own.
 * OnAuto needs RedHistogram, GreenHistogram and BlueHistogram set from outside. It finds black and
 * white ends per channel and hands them to the colour editors between start and end signals.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.UiSettings;
using P1.ImageSdk;
using DalveRix.DataEvents;

namespace iXProcess.UiImageInspector.Tools;

/// <summary>
/// Implements IViewAware itself and stores the attached view so OnPopup can find the menu resource.
/// </summary>
internal class SettingsLevelsViewModel : Settings2Item, IViewAware
{
    private object _view;
    private HistogramItem _rgbLevelHistogramTab;
    private HistogramItem _redLevelHistogramTab;
    private HistogramItem _greenLevelHistogramTab;
    private HistogramItem _blueLevelHistogramTab;

    private readonly UiImageInspectorEventGroup _uiImageInspectorEventGroup;

    public SettingsLevelsViewModel(UiImageInspectorEventGroup uiImageInspectorEventGroup)
    {
        _uiImageInspectorEventGroup = uiImageInspectorEventGroup;

        RgbLevelsHistogram = new LevelsToolViewModel(_uiImageInspectorEventGroup);
        RgbLevelsHistogram.OnChanged += this.GetRgbLevel;

        RedLevelsHistogram = new LevelsToolViewModel(_uiImageInspectorEventGroup);
        RedLevelsHistogram.HistogramView.FillRed = true;
        RedLevelsHistogram.OnChanged += this.GetRedLevels;

        GreenLevelsHistogram = new LevelsToolViewModel(_uiImageInspectorEventGroup);
        GreenLevelsHistogram.HistogramView.FillGreen = true;
        GreenLevelsHistogram.OnChanged += this.GetGreenLevels;

        BlueLevelsHistogram = new LevelsToolViewModel(_uiImageInspectorEventGroup);
        BlueLevelsHistogram.HistogramView.FillBlue = true;
        BlueLevelsHistogram.OnChanged += this.GetBlueLevels;

        // Tabs are RGB, Red, Green and Blue, in that order; levels have no Luma tab.
        _rgbLevelHistogramTab = new HistogramItem(TabGroup.Rgb) { Header = "RGB", Content = RgbLevelsHistogram };
        _redLevelHistogramTab = new HistogramItem(TabGroup.Red) { Header = "Red", Content = RedLevelsHistogram };
        _greenLevelHistogramTab = new HistogramItem(TabGroup.Green) { Header = "Green", Content = GreenLevelsHistogram };
        _blueLevelHistogramTab = new HistogramItem(TabGroup.Blue) { Header = "Blue", Content = BlueLevelsHistogram };

        LevelHistogramTabs.Add(_rgbLevelHistogramTab);
        LevelHistogramTabs.Add(_redLevelHistogramTab);
        LevelHistogramTabs.Add(_greenLevelHistogramTab);
        LevelHistogramTabs.Add(_blueLevelHistogramTab);

        // Red, not RGB, is selected at start, and Clear returns to it.
        SelectedLevelHistogram = _redLevelHistogramTab;
    }

    public void AttachView(object view, object context = null)
    {
        _view = view;

        ViewAttached?.Invoke(this, null);
    }

    public object GetView(object context = null)
    {
        return _view;
    }

    public event EventHandler<ViewAttachedEventArgs> ViewAttached;

    /// <summary>
    /// Sets the levels according to the current image histogram
    /// </summary>
    public void OnAuto()
    {
        // The histograms are set from outside; until all three exist, Auto does nothing.
        if (RedHistogram is null || GreenHistogram is null || BlueHistogram is null)
        {
            return;
        }

        // Zero doubles as "not yet found", so a channel whose end is never found is passed to
        // GetAuto as 0.
        double redBlackEnd = 0;
        double greenBlackEnd = 0;
        double blueBlackEnd = 0;
        double redWhiteEnd = 0;
        double greenWhiteEnd = 0;
        double blueWhiteEnd = 0;

        // i stays at the last index while j walks up from 0. Bin j is tested for the black end and
        // bin i − j for the white end, stopping before the middle. Green and Blue are indexed with
        // Red's length, so they must be at least as long. Example with 256 bins: if Red[3] is the
        // first count of 5 or more and Red[250] the first from the top of 7 or more, redBlackEnd
        // becomes 3 at j = 3 and redWhiteEnd becomes 250 at j = 5.
        for (int i = RedHistogram.Length - 1, j = 0; j < i; j++)
        {
            var frontRedValue = RedHistogram[j];
            var backRedValue = RedHistogram[i - j];
            var frontGreenValue = GreenHistogram[j];
            var backGreenValue = GreenHistogram[i - j];
            var frontBlueValue = BlueHistogram[j];
            var backBlueValue = BlueHistogram[i - j];

            // The black end needs a count of at least 5 and the white end at least 7. Each end is
            // taken the first time it qualifies and then kept.
            if (frontRedValue >= 5 && redBlackEnd == 0)
            {
                redBlackEnd = j;
            }

            if (backRedValue >= 7 && redWhiteEnd == 0)
            {
                redWhiteEnd = i - j;
            }

            if (frontGreenValue >= 5 && greenBlackEnd == 0)
            {
                greenBlackEnd = j;
            }

            if (backGreenValue >= 7 && greenWhiteEnd == 0)
            {
                greenWhiteEnd = i - j;
            }

            if (frontBlueValue >= 5 && blueBlackEnd == 0)
            {
                blueBlackEnd = j;
            }

            if (backBlueValue >= 7 && blueWhiteEnd == 0)
            {
                blueWhiteEnd = i - j;
            }

            // Stops early once all six ends are found; otherwise the loop runs until j reaches i −
            // 1.
            if (redBlackEnd != 0 && redWhiteEnd != 0 &&
                greenBlackEnd != 0 && greenWhiteEnd != 0 &&
                blueBlackEnd != 0 && blueWhiteEnd != 0)
            {
                break;
            }
        }

        // The start and end signals bracket the three GetAuto calls so listeners can treat them as
        // one change.
        _uiImageInspectorEventGroup.AutoClickedStart.Signal();
        // Only the colour editors get auto values, each with its histogram's length; the RGB
        // editor is not touched.
        RedLevelsHistogram.GetAuto(redBlackEnd, redWhiteEnd, RedHistogram.Length);
        GreenLevelsHistogram.GetAuto(greenBlackEnd, greenWhiteEnd, GreenHistogram.Length);
        BlueLevelsHistogram.GetAuto(blueBlackEnd, blueWhiteEnd, BlueHistogram.Length);
        _uiImageInspectorEventGroup.AutoClickedEnd.Signal();
    }

    /// <summary>
    /// Sends the Rgb Levels
    /// </summary>
    public void GetRgbLevel()
    {
        // Black and white are divided by 255, so 51 becomes 0.2 and 255 becomes 1.0. The midtone
        // is passed through unscaled.
        var blackPoint = 1.0 * RgbLevelsHistogram.ScaledBlackPoints / 255;
        var whitePoint = 1.0 * RgbLevelsHistogram.ScaledWhitePoints / 255;
        var midPoint = RgbLevelsHistogram.ScaledMidtonePoints;

        // The RGB editor sets all nine channel values, overwriting what the colour editors last
        // sent.
        _uiImageInspectorEventGroup.BlackLevelRed.Data = (float)blackPoint;
        _uiImageInspectorEventGroup.BlackLevelGreen.Data = (float)blackPoint;
        _uiImageInspectorEventGroup.BlackLevelBlue.Data = (float)blackPoint;

        _uiImageInspectorEventGroup.WhiteLevelRed.Data = (float)whitePoint;
        _uiImageInspectorEventGroup.WhiteLevelGreen.Data = (float)whitePoint;
        _uiImageInspectorEventGroup.WhiteLevelBlue.Data = (float)whitePoint;

        _uiImageInspectorEventGroup.MidtoneLevelRed.Data = (float)midPoint;
        _uiImageInspectorEventGroup.MidtoneLevelGreen.Data = (float)midPoint;
        _uiImageInspectorEventGroup.MidtoneLevelBlue.Data = (float)midPoint;
    }

    /// <summary>
    /// Sends the Red Levels
    /// </summary>
    public void GetRedLevels()
    {
        var blackPoint = 1.0 * RedLevelsHistogram.ScaledBlackPoints / 255;
        var whitePoint = 1.0 * RedLevelsHistogram.ScaledWhitePoints / 255;
        var midPoint = RedLevelsHistogram.ScaledMidtonePoints;

        // Writes only the red values; the three colour methods differ only in channel.
        _uiImageInspectorEventGroup.MidtoneLevelRed.Data = (float)midPoint;

        _uiImageInspectorEventGroup.WhiteLevelRed.Data = (float)whitePoint;
        _uiImageInspectorEventGroup.BlackLevelRed.Data = (float)blackPoint;
    }

    /// <summary>
    /// Sends the Green Levels
    /// </summary>
    public void GetGreenLevels()
    {
        var blackPoint = 1.0 * GreenLevelsHistogram.ScaledBlackPoints / 255;
        var whitePoint = 1.0 * GreenLevelsHistogram.ScaledWhitePoints / 255;
        var midPoint = GreenLevelsHistogram.ScaledMidtonePoints;

        _uiImageInspectorEventGroup.MidtoneLevelGreen.Data = (float)midPoint;

        _uiImageInspectorEventGroup.WhiteLevelGreen.Data = (float)whitePoint;
        _uiImageInspectorEventGroup.BlackLevelGreen.Data = (float)blackPoint;
    }

    /// <summary>
    /// Sends the Blue Levels
    /// </summary>
    public void GetBlueLevels()
    {
        var blackPoint = 1.0 * BlueLevelsHistogram.ScaledBlackPoints / 255;
        var whitePoint = 1.0 * BlueLevelsHistogram.ScaledWhitePoints / 255;
        var midPoint = BlueLevelsHistogram.ScaledMidtonePoints;

        _uiImageInspectorEventGroup.MidtoneLevelBlue.Data = (float)midPoint;

        _uiImageInspectorEventGroup.WhiteLevelBlue.Data = (float)whitePoint;
        _uiImageInspectorEventGroup.BlackLevelBlue.Data = (float)blackPoint;
    }

    /// <summary>
    /// handles levels right click events
    /// </summary>
    public void OnPopup(object sender, RoutedEventArgs e)
    {
        // Unlike the curves handler, any routed event and any source opens the menu once a view is
        // attached. FindResource throws if the key is missing.
        if (GetView() is not FrameworkElement view)
        {
            return;
        }

        ContextMenu? popup = null;
        popup = view.FindResource("PopupMenu") as ContextMenu;
        if (popup != null)
        {
            popup.PlacementTarget = sender as UIElement;
            popup.Placement = PlacementMode.MousePoint;
            popup.IsOpen = true;
        }
    }

    /// <summary>
    /// resets all of the modifications made to the levels
    /// </summary>
    public void OnRestore()
    {
        // Uses the same start and end signals as OnAuto, here around resetting all four editors.
        _uiImageInspectorEventGroup.AutoClickedStart.Signal();
        RgbLevelsHistogram.Reset();
        RedLevelsHistogram.Reset();
        GreenLevelsHistogram.Reset();
        BlueLevelsHistogram.Reset();

        _uiImageInspectorEventGroup.AutoClickedEnd.Signal();
    }

    /// <summary>
    /// Clear method to flush the view in touch mode
    /// </summary>
    public void Clear()
    {
        // SelectedLevelHistogram does not notify on its own. Switching to Blue and back to Red,
        // with a notification each time, forces the bound view to redraw. Red is left selected
        // whatever tab was open.
        SelectedLevelHistogram = _blueLevelHistogramTab;
        NotifyOfPropertyChange(() => SelectedLevelHistogram);
        SelectedLevelHistogram = _redLevelHistogramTab;
        NotifyOfPropertyChange(() => SelectedLevelHistogram);
    }

    /// <summary>
    /// Controls the Rgb Levels view
    /// </summary>
    public LevelsToolViewModel RgbLevelsHistogram { get; private set; }

    /// <summary>
    /// Controls the Red Levels view
    /// </summary>
    public LevelsToolViewModel RedLevelsHistogram { get; private set; }

    /// <summary>
    /// Controls the Green Levels view
    /// </summary>
    public LevelsToolViewModel GreenLevelsHistogram { get; private set; }

    /// <summary>
    /// Controls the Blue Levels view
    /// </summary>
    public LevelsToolViewModel BlueLevelsHistogram { get; private set; }

    /// <summary>
    /// Controls how many tabs of levels will be shown
    /// </summary>
    public ObservableCollection<HistogramItem> LevelHistogramTabs { get; } = new();

    /// <summary>
    /// Controls the currently selected tab of levels to show
    /// </summary>
    public HistogramItem SelectedLevelHistogram { get; set; }

    /// <summary>
    /// Red channel histogram of the current image
    /// </summary>
    public int[] RedHistogram { get; set; }

    /// <summary>
    /// Green channel histogram of the current image
    /// </summary>
    public int[] GreenHistogram { get; set; }

    /// <summary>
    /// Blue channel histogram of the current image
    /// </summary>
    public int[] BlueHistogram { get; set; }
}
