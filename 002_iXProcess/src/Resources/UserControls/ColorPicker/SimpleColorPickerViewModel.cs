/*
 * View model for a six-colour picker in which each colour has a fixed brush and a checked flag,
 * and the flags act like a radio group. Setting any flag to true clears the other five and raises
 * OnColorChanged with that brush's colour. CurrentColor reads the colour of the first checked
 * flag, or black when none is checked, and writing it checks the flag whose colour matches.
 * Caliburn's Set raises change notification for each flag, so bound toggle controls stay in step.
 */
using Caliburn.Micro;
using System;
using System.Windows.Media;

namespace iXProcess.Resources.UserControls.ColorPicker;
internal class SimpleColorPickerViewModel : PropertyChangedBase
{
    /// <summary>
    /// The brush colours set here are the values the CurrentColor setter compares against, so
    /// changing one changes which colours the setter recognises.
    /// </summary>
    public SimpleColorPickerViewModel()
    {

        BlueBrush = new SolidColorBrush();
        BlueBrush.Color = System.Windows.Media.Color.FromRgb(0, 0, 255);

        PurpleBrush = new SolidColorBrush();
        PurpleBrush.Color = System.Windows.Media.Color.FromRgb(130, 0, 200);

        RedBrush = new SolidColorBrush();
        RedBrush.Color = System.Windows.Media.Color.FromRgb(255, 00, 0);

        OrangeBrush = new SolidColorBrush();
        OrangeBrush.Color = System.Windows.Media.Color.FromRgb(250, 170, 0);

        YellowBrush = new SolidColorBrush();
        YellowBrush.Color = System.Windows.Media.Color.FromRgb(250, 250, 0);

        GreenBrush = new SolidColorBrush();
        GreenBrush.Color = System.Windows.Media.Color.FromRgb(0, 255, 0);
    }


    /// <summary>
    /// Raised each time a flag is assigned true, even if it was already true; assigning false
    /// raises nothing.
    /// </summary>
    public event Action<System.Windows.Media.Color> OnColorChanged;

    public SolidColorBrush BlueBrush { get; }

    public SolidColorBrush PurpleBrush { get; }

    public SolidColorBrush RedBrush { get; }

    public SolidColorBrush OrangeBrush { get; }

    public SolidColorBrush YellowBrush { get; }

    public SolidColorBrush GreenBrush { get; }

    /// <summary>
    /// The getter tests the flags in a fixed order, blue first and green last, and returns the
    /// first one that is checked.
    /// </summary>
    public System.Windows.Media.Color CurrentColor
    {
        get
        {
            if (IsBlueChecked)
            {
                return BlueBrush.Color;
            }
            if (IsPurpleChecked)
            {
                return PurpleBrush.Color;
            }
            if (IsRedChecked)
            {
                return RedBrush.Color;
            }
            if (IsOrangeChecked)
            {
                return OrangeBrush.Color;
            }
            if (IsYellowChecked)
            {
                return YellowBrush.Color;
            }
            if(IsGreenChecked)
            {
                return GreenBrush.Color;
            }

            // Black is the fallback when no flag is checked, which is the state right after
            // construction.
            return System.Windows.Media.Color.FromRgb(0, 0, 0);
        }
        set
        {
            // A colour that matches none of the six brushes is ignored and leaves the selection as
            // it was; a match checks that flag, which also raises OnColorChanged.
            if(value == BlueBrush.Color)
                IsBlueChecked = true;
            else if(value == PurpleBrush.Color)
                IsPurpleChecked = true;
            else if(value == RedBrush.Color)
                IsRedChecked = true;
            else if (value == OrangeBrush.Color)
                IsOrangeChecked = true;
            else if (value == YellowBrush.Color)
                IsYellowChecked = true;
            else if(value == GreenBrush.Color)
                IsGreenChecked = true;
        }
    }

    bool _isBlueChecked;
    public bool IsBlueChecked
    {
        get
        {
            return _isBlueChecked;
        }
        set
        {
            // The flag is stored and notified first, then the other five are cleared. Each of
            // those false assignments only stores and notifies, so there is no recursion back into
            // this setter.
            Set(ref _isBlueChecked, value);
            if(value == true)
            {
                IsPurpleChecked = false;
                IsRedChecked = false;
                IsOrangeChecked = false;
                IsYellowChecked = false;
                IsGreenChecked = false;
                OnColorChanged?.Invoke(BlueBrush.Color);
            }
        }
    }


    bool _isPurpleChecked;
    public bool IsPurpleChecked
    {
        get
        {
            return _isPurpleChecked;
        }
        set
        {
            // Same exclusive pattern as IsBlueChecked, reporting the purple brush's colour.
            Set(ref _isPurpleChecked, value);
            if (value == true)
            {
                IsBlueChecked = false;
                IsRedChecked = false;
                IsOrangeChecked = false;
                IsYellowChecked = false;
                IsGreenChecked = false;
                OnColorChanged?.Invoke(PurpleBrush.Color);
            }
        }
    }

    bool _isRedChecked;
    public bool IsRedChecked
    {
        get
        {
            return _isRedChecked;
        }
        set
        {
            // Same exclusive pattern, reporting the red brush's colour.
            Set(ref _isRedChecked, value);
            if (value == true)
            {
                IsBlueChecked = false;
                IsPurpleChecked = false;
                IsOrangeChecked = false;
                IsYellowChecked = false;
                IsGreenChecked = false;
                OnColorChanged?.Invoke(RedBrush.Color);
            }
        }
    }

    bool _isOrangeChecked;
    public bool IsOrangeChecked
    {
        get
        {
            return _isOrangeChecked;
        }
        set
        {
            // Same exclusive pattern, reporting the orange brush's colour.
            Set(ref _isOrangeChecked, value);
            if(value == true)
            {
                IsBlueChecked = false;
                IsPurpleChecked = false;
                IsRedChecked = false;
                IsYellowChecked = false;
                IsGreenChecked = false;
                OnColorChanged?.Invoke(OrangeBrush.Color);
            }
        }
    }

    bool _isYellowChecked;
    public bool IsYellowChecked
    {
        get
        {
            return _isYellowChecked;
        }
        set
        {
            // Same exclusive pattern, reporting the yellow brush's colour.
            Set(ref _isYellowChecked, value);
            if(value == true)
            {
                IsBlueChecked = false;
                IsPurpleChecked = false;
                IsRedChecked = false;
                IsOrangeChecked = false;
                IsGreenChecked = false;
                OnColorChanged?.Invoke(YellowBrush.Color);
            }
        }
    }

    bool _isGreenChecked;
    public bool IsGreenChecked
    {
        get
        {
            return _isGreenChecked;
        }
        set
        {
            // Same exclusive pattern, reporting the green brush's colour; clearing this flag alone
            // leaves no colour checked.
            Set(ref _isGreenChecked, value);
            if(value == true)
            {
                IsBlueChecked = false;
                IsPurpleChecked = false;
                IsRedChecked = false;
                IsOrangeChecked = false;
                IsYellowChecked = false;
                OnColorChanged?.Invoke(GreenBrush.Color);
            }
        }
    }
}
