using System.Windows.Threading;


namespace iXProcess.UiSettings.ReadOnly;

/// <summary>
/// Set settings text type
/// </summary>
internal class SettingsReadOnlyValueViewModel<T> : SettingsItemBase<SettingsReadOnlyValueView>
{
  #region Constructors and Destructors
  /// <summary>
  /// Initializes a new instance of the class.
  /// </summary>
  public SettingsReadOnlyValueViewModel(string name, T value, string? format = null)
  {
    SettingsName = name;
    _value       = value;
    // A null format is stored as null, which overrides the empty-string default of the field.
    _format      = format!;
  }
  #endregion

  #region Public Properties -->
  public string SettingsName { get; }

  private T _value;

  private string
    _format = "",
    _unit = "";

  public T Value
  {
    get
    {
      return _value;
    }
    set
    {
      Set(ref _value, value);
      // The view shows the value through SettingsValue, so its text is refreshed too.
      NotifyOfPropertyChange("SettingsValue");
    }
  }

  /// <summary>The value as the view shows it, in the format given at construction (e.g. "0.#", "D2").</summary>
  public string SettingsValue => _value is IFormattable formattable ? formattable.ToString(_format, null) : _value?.ToString();

  public string Description { get; set; } = null!;

  public string TooltipText { get; set; } = null!;


  public string Unit
  { 
    get => _unit;
    set
    {
      // The value is stored wrapped in brackets, so "mm" becomes "[mm]"; reading Unit back and
      // setting it again would produce "[[mm]]".
      _unit = $"[{value}]"; 
      NotifyOfPropertyChange(()=>Unit);
    }
  }
  
  // ----------------------

  public string AutomationId => SettingsName.Replace(" ", "").Replace(".", "") + "Id";
  #endregion
}
