/*
 * Backs a button that shows the current color and opens an AdvancedColorPickerViewModel in a
 * popup. The constructor preselects the given color in the picker and relays the picker's events:
 * a confirmed color updates ButtonColor and is passed on through OnColorChanged, and any close
 * shuts the popup and raises OnClose.
 */
using Caliburn.Micro;
using iXProcess.EventGroups;
using System;
using System.Windows.Media;

namespace iXProcess.Resources.UserControls.ColorPicker
{
  internal class ColorPickerViewModel : PropertyChangedBase
  {
    private Color _currentColor;
    private bool _isPopUpOpen;

    public event Action<System.Windows.Media.Color> OnColorChanged;
    public event Action<bool> OnClose;

    public ColorPickerViewModel(Color currentColor, UiConfigurationEventGroup uiConfigurationEventGroup)
    {

      _currentColor = currentColor;
      ColorPicker = new AdvancedColorPickerViewModel(uiConfigurationEventGroup);
      ColorPicker.CurrentColor = _currentColor;

      ColorPicker.OnColorChanged += ColorChanged;
      ColorPicker.OnClose += ClosePopup;
    }

    private void ColorChanged(System.Windows.Media.Color color)
    {
      _currentColor = color;
      NotifyOfPropertyChange(() => ButtonColor);

      OnColorChanged?.Invoke(_currentColor);
    }


    /// <summary>
    /// OK and Cancel both pass true, so the popup closes and OnClose is forwarded with true.
    /// </summary>
    private void ClosePopup(bool close)
    {
      IsPopUpOpen = !close;
      NotifyOfPropertyChange(() => IsPopUpOpen);
      NotifyOfPropertyChange(() => ButtonColor);

      OnClose?.Invoke(true);
    }

    public System.Windows.Media.Color CurrentColor { get; set; }

    /// <summary>
    /// The brush is rebuilt from the color set by the constructor or by OK; the setter stores the
    /// color without notifying.
    /// </summary>
    public SolidColorBrush ButtonColor
    {
      get => new SolidColorBrush(_currentColor);

      set
      {
        _currentColor = value.Color;
      }
    }

    public bool IsPopUpOpen
    {
      get => _isPopUpOpen;

      set
      {
        _isPopUpOpen = value;
        NotifyOfPropertyChange(() => IsPopUpOpen);
      }
    }

    public AdvancedColorPickerViewModel ColorPicker { get; }
  }
}
