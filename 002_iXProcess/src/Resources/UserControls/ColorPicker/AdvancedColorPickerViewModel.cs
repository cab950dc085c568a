/*
 * Keeps an editable color palette in step with the Colors setting of a UI configuration event
 * group and reports the chosen color. The constructor subscribes to that setting through a
 * dispatcher built on the current thread's Dispatcher, so each change reaches HandleDataEvent and
 * GetColors rebuilds Colors. Add, delete and replace actions edit Colors locally, then
 * UpdateColors writes the whole list back to the setting. SelectColor fills the R, G and B text
 * fields, which combine into RGBColor for new or replaced swatches. OnOK and OnCancel close the
 * popup through events.
 */
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.UiSettings;
using DalveRix.DataEvents;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace iXProcess.Resources.UserControls.ColorPicker
{
  internal class AdvancedColorPickerViewModel : PropertyChangedBase, IDataEventHandler
  {
    /// <summary>
    /// Client id passed when subscribing and matched again in HandleDataEvent.
    /// </summary>
    private enum EventId
    {
      kColors = 0
    }

    /// <summary>
    /// GetColors rebuilds this wholesale, so ColorItem references do not survive a reload.
    /// </summary>
    public ObservableCollection<ColorItem> Colors { get; set; } = new ();

    private bool _showAdvanced;

    /// <summary>
    /// Color confirmed by OnOK; if nothing is selected at OK time, it keeps its previous value.
    /// </summary>
    private System.Windows.Media.Color colorBrush;

    /// <summary>
    /// Text of the R, G and B inputs; null until SelectColor assigns them, and kept within 0..255
    /// by their setters.
    /// </summary>
    private string _r;
    private string _g;
    private string _b;
    /// <summary>
    /// Width of the advanced panel while shown; AdvancedWidth reports 0 while hidden.
    /// </summary>
    private double _advancedWidth = 200U;

    /// <summary>
    /// Item restored when SelectColor is set to null.
    /// </summary>
    private ColorItem _previousColor;
    private ColorItem _selectedColor;

    private UiConfigurationEventGroup _uiConfigurationEventGroup;
    private DataEventDispatcher _dataEventDispatcher;

    public event Action<System.Windows.Media.Color> OnColorChanged;
    public event Action<bool> OnClose;

    public AdvancedColorPickerViewModel(UiConfigurationEventGroup uiConfigurationEventGroup)
    {
      _uiConfigurationEventGroup = uiConfigurationEventGroup;
      _dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
      ((DataEventBase)_uiConfigurationEventGroup.Colors).Subscribe(_dataEventDispatcher, (int)EventId.kColors);
      // Colors is still empty here, so IndexOf gives -1 and every loaded item starts unselected.
      GetColors();

      ShowAdvanced = false;
      AdvancedText = "Show Advanced";
    }

    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
      // Only kColors is subscribed, so any other id falls through and is ignored.
      switch ((EventId)clientId)
      {
        case EventId.kColors:
          GetColors();
          break;
      }
    }

    /// <summary>
    /// Rebuilds Colors from the stored strings and keeps the selection by position. For example, if
    /// item 2 was selected and the setting now holds five entries, the new item 2 is selected; if
    /// nothing was selected, index is -1 and no item is. Each string goes through ColorConverter,
    /// so entries must be color text it accepts, such as "#FF0000".
    /// </summary>
    private void GetColors()
    {
      List<string> colors = _uiConfigurationEventGroup.Colors.Data;

      var oldColor = Colors.Where(c => c.IsSelected == true).FirstOrDefault();
      var index = Colors.IndexOf(oldColor);

      Colors.Clear();

      int count = 0;
      foreach (var color in colors)
      {
        if (count == index)
          Colors.Add(new ColorItem() { SelectedColor = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(color)), IsSelected = true });
        else
          Colors.Add(new ColorItem() { SelectedColor = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(color)), IsSelected = false });
        count++;
      }

      NotifyOfPropertyChange(nameof(Colors));
    }

    public SettingsViewModel SettingsViewModel { get; }

    /// <summary>
    /// The getter returns the first selected swatch's color, or opaque black when none is selected.
    /// The setter flags every swatch of equal color and clears the rest, and points SelectColor at
    /// the match; with duplicates, SelectColor ends on the last match.
    /// </summary>
    public Color CurrentColor
    {
      get
      {
        foreach (var color in Colors)
        {
          if (color.IsSelected)
            return color.SelectedColor.Color;
        }

        return Color.FromRgb(0, 0, 0);
      }

      set
      {
        foreach (var color in Colors)
        {
          if (color.SelectedColor.Color == value)
          {
            SelectColor = color;
            color.IsSelected = true;
          }
          else
          {
            color.IsSelected = false;
          }
        }
      }
    }

    /// <summary>
    /// Takes the color of the last selected swatch, hides the advanced panel, then raises
    /// OnColorChanged before OnClose.
    /// </summary>
    public void OnOK()
    {
      foreach (var color in Colors)
      {
        if (color.IsSelected)
        {
          colorBrush = color.SelectedColor.Color;
        }
      }

      ShowAdvanced = false;
      AdvancedText = "Show Advanced";
      // AdvancedText is an auto-property without notification, so its binding is refreshed here
      // explicitly.
      NotifyOfPropertyChange(() => AdvancedText);

      OnColorChanged?.Invoke(colorBrush);
      OnClose?.Invoke(true);
    }
    /// <summary>
    /// Closes without raising OnColorChanged, so the caller keeps its color.
    /// </summary>
    public void OnCancel()
    {
      ShowAdvanced = false;
      AdvancedText = "Show Advanced";
      NotifyOfPropertyChange(() => AdvancedText);

      OnClose?.Invoke(true);
    }

    /// <summary>
    /// Appends the color from the RGB fields as a selected swatch, then stores the full palette.
    /// </summary>
    public void OnAddColor()
    {
      Colors.Add(new ColorItem() { SelectedColor = new SolidColorBrush(RGBColor.Color), IsSelected = true });

      UpdateColors();
    }

    /// <summary>
    /// Removes SelectColor and selects the item that slides into its position, or the one before it
    /// when the removed item was last. Example: with four swatches and index 3 selected, Count
    /// becomes 3 after removal, so index 2 is selected. The position comes from the first item
    /// flagged IsSelected.
    /// </summary>
    public void OnDeleteColor()
    {
      var oldColor = Colors.Where(c => c.IsSelected == true).FirstOrDefault();
      var index = Colors.IndexOf(oldColor);
      Colors.Remove(SelectColor);

      if (index >= 0 && index < Colors.Count())
      {
        Colors[index].IsSelected = true;
      }
      else if (index > 0)
      {
        Colors[index - 1].IsSelected = true;
      }

      UpdateColors();
    }

    /// <summary>
    /// Replaces SelectColor in place: the insert pushes the old item to count + 1, which is then
    /// removed. Returns early when SelectColor is no longer in the list, for example after a
    /// reload.
    /// </summary>
    public void OnSelectColor()
    {
      var count = Colors.IndexOf(SelectColor);
      if (count < 0)
        return;
      Colors.Insert(count, new ColorItem() { SelectedColor = new SolidColorBrush(RGBColor.Color), IsSelected = true });
      Colors.RemoveAt(count + 1);

      UpdateColors();
    }

    /// <summary>
    /// Each brush's ToString gives its ARGB hex text, the form GetColors parses back.
    /// </summary>
    void UpdateColors()
    {
      List<string> colors = new List<string>();

      foreach (var color in Colors)
      {
        colors.Add(color.SelectedColor.ToString());
      }

      _uiConfigurationEventGroup.Colors.Data = colors;
    }

    public void OnAdvanced()
    {
      ShowAdvanced = ShowAdvanced == true ? false : true;

      if (ShowAdvanced == true)
        AdvancedText = "Hide Advanced";
      else
        AdvancedText = "Show Advanced";

      NotifyOfPropertyChange(() => AdvancedText);
    }

    /// <summary>
    /// Restores the setting's default list and reloads it at once, keeping the selected position.
    /// </summary>
    public void OnResetColor()
    {
      _uiConfigurationEventGroup.Colors.SetToDefault();
      GetColors();
    }

    /// <summary>
    /// Stops the list from ending up with no selection: when SelectedItem becomes null, the removed
    /// item is reselected if it is still listed, and its swatch is flagged again.
    /// </summary>
    public void SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var listBox = sender as ListBox;

      if (listBox.SelectedItem == null && e.RemovedItems.Count > 0)
      {
        var previousItem = e.RemovedItems[0];

        if (listBox.Items.Contains(previousItem))
        {
          listBox.SelectedItem = previousItem;

          ColorItem previousColor = (ColorItem)previousItem;

          // Matches by brush reference, not by color value.
          var matchingColor = Colors.Where(c => c.SelectedColor == previousColor.SelectedColor).FirstOrDefault();
          var index = Colors.IndexOf(matchingColor);

          Colors[index].IsSelected = true;
        }
      }
    }

    public bool ShowAdvanced
    {
      get => _showAdvanced;

      set
      {
        _showAdvanced = value;
        NotifyOfPropertyChange(() => ShowAdvanced);
        // AdvancedWidth depends on this flag, so both are notified.
        NotifyOfPropertyChange(() => AdvancedWidth);
      }
    }

    /// <summary>
    /// Clamps to 0..255: "300" is stored as "255" and "-5" as "0". An empty string keeps the old
    /// value. RGBColor is notified as well so the preview follows.
    /// </summary>
    public string RValue
    {
      get => _r;

      set
      {
        if (value != "")
        {
          if (Convert.ToInt32(value) > 255)
            _r = "255";
          else if (Convert.ToInt32(value) < 0)
            _r = "0";
          else
            _r = value;
        }
        NotifyOfPropertyChange(() => RValue);
        NotifyOfPropertyChange(() => RGBColor);
      }
    }

    /// <summary>
    /// Same clamping as RValue, for green.
    /// </summary>
    public string GValue
    {
      get => _g;

      set
      {
        if (value != "")
        {
          if (Convert.ToInt32(value) > 255)
            _g = "255";
          else if (Convert.ToInt32(value) < 0)
            _g = "0";
          else
            _g = value;
        }
        NotifyOfPropertyChange(() => GValue);
        NotifyOfPropertyChange(() => RGBColor);
      }
    }

    /// <summary>
    /// Same clamping as RValue, for blue.
    /// </summary>
    public string BValue
    {
      get => _b;

      set
      {
        if (value != "")
        {
          if (Convert.ToInt32(value) > 255)
            _b = "255";
          else if (Convert.ToInt32(value) < 0)
            _b = "0";
          else
            _b = value;
        }
        NotifyOfPropertyChange(() => BValue);
        NotifyOfPropertyChange(() => RGBColor);
      }
    }

    /// <summary>
    /// A null value restores the previous item instead of clearing the selection. A new item copies
    /// its channels into the R, G and B fields.
    /// </summary>
    public ColorItem SelectColor
    {
      get => _selectedColor;
      set
      {
        if (value == null)
          _selectedColor = _previousColor;
        else
        {
          _previousColor = _selectedColor;
          _selectedColor = value;

          RValue = _selectedColor.SelectedColor.Color.R.ToString();
          GValue = _selectedColor.SelectedColor.Color.G.ToString();
          BValue = _selectedColor.SelectedColor.Color.B.ToString();
        }

        NotifyOfPropertyChange(() => RValue);
        NotifyOfPropertyChange(() => GValue);
        NotifyOfPropertyChange(() => BValue);
      }
    }

    /// <summary>
    /// Builds a fresh opaque brush from the three text fields; used for the preview and for added
    /// or replaced swatches.
    /// </summary>
    public SolidColorBrush RGBColor
    {
      get
      {
        byte r, g, b;
        r = Convert.ToByte(RValue);
        g = Convert.ToByte(GValue);
        b = Convert.ToByte(BValue);

        return new SolidColorBrush(Color.FromRgb(r, g, b));
      }
    }

    public double AdvancedWidth
    {
      get
      {
        if (!_showAdvanced)
          return 0;

        return _advancedWidth;
      }

      // Only the stored width changes; the getter still reports 0 while the panel is hidden.
      set => Set(ref _advancedWidth, value);
    }

    /// <summary>
    /// The constructor sets this before binding; every other writer notifies it explicitly.
    /// </summary>
    public string AdvancedText { get; set; }
  }
}
