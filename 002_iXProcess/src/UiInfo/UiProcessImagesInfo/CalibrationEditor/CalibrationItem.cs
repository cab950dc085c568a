/*
 * Wraps one GeometricCalibration for text editing: each numeric value is shown as a formatted
 * string and parsed back on set, keeping the old value when the text does not parse. Every setter
 * marks the item dirty, and IsDirty turning true raises OnDirty, which the editor window uses to
 * set its own flag. ToString produces the export text, and Orientation is mapped to and from
 * labels through a fixed table.
 */
using Caliburn.Micro;
using iXProcess.Calibrations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace iXProcess.UiInfo.UiProcessImagesInfo.CalibrationEditor;
/// <summary>
/// Wrapper for the </S>GeometricCalibration</S> that takes care of the units for the GeometricCalibration
/// </summary>
internal class CalibrationItem : PropertyChangedBase
{
    private bool _isDirty;

    public CalibrationItem(GeometricCalibration calibration)
    {
        // Setters write straight into this calibration object, and the editor's Save adds this
        // same object to the manager's list.
        Calibration = calibration;
    }


    /// <summary>
    /// Formats the calibration as text. Used for Export of Calibration
    /// </summary>
    public override string ToString()
    {
        // The layout matches what the editor's single-camera import reads: after spaces are
        // collapsed, the value is the fourth item, and the pixel size is the third item of the 'H'
        // line. The values are the display strings, so they carry the same rounding as
        // Double2String.
        StringBuilder sb = new();

        sb.AppendLine("Camera    Initial      Total          Final        Initial         Final");
        sb.AppendLine($"C    i    t    {FocalLength}");
        sb.AppendLine($"XP    i    t    {XP}");
        sb.AppendLine($"YP    i    t    {YP}");
        sb.AppendLine($"K1    i    t    {K1}");
        sb.AppendLine($"K2    i    t    {K2}");
        sb.AppendLine($"K3    i    t    {K3}");
        sb.AppendLine($"P1    i    t    {P1}");
        sb.AppendLine($"P2    i    t    {P2}");
        sb.AppendLine($"B1    i    t    {B1}");
        sb.AppendLine($"B2    i    t    {B2}");
        sb.AppendLine($"H    x    {PixelSize}");

        return sb.ToString();
    }

    /// <summary>
    /// Returns the fallback for text that does not parse, so a setter given bad or empty text keeps
    /// the current value yet still notifies and marks the item dirty.
    /// </summary>
    private double String2Double(string text, double defaultValue)
    {
        if (double.TryParse(text, out double value))
            return value;
        else
            return defaultValue;
    }

    /// <summary>
    /// Zero is shown as '0', magnitudes below 0.001 in scientific form and all others with five
    /// decimals. Examples: 0.0005 gives '5.00000E-4', 12.3 gives '12.30000', and 0.0012345 gives
    /// '0.00123'.
    /// </summary>
    private string Double2String(double value)
    {
        if (value == 0) return "0";
        else if (Math.Abs(value) < 0.001) return value.ToString("0.00000E0");
        else return value.ToString("F5");
    }

    public GeometricCalibration Calibration { get; }

    public string SerialNumber
    {
        get
        {
            return Calibration.SerialNumber;
        }
        set
        {
            Calibration.SerialNumber = value;
            NotifyOfPropertyChange();

            // Any assignment marks the item dirty, even one that sets the same text.
            IsDirty = true;
        }
    }

    public string PixelSize
    {
        get
        {
            return Double2String(Calibration.PixelSize);
        }
        set
        {
            double tmp = String2Double(value, Calibration.PixelSize);
            Calibration.PixelSize = tmp;
            NotifyOfPropertyChange();
            IsDirty = true;
        }
    }

    public string FocalLength
    {
        get
        {
            return Double2String(Calibration.FocalLength);
        }
        set
        {
            double tmp = String2Double(value, Calibration.FocalLength);
            Calibration.FocalLength = tmp;

            NotifyOfPropertyChange();
            IsDirty = true;
        }
    }

    public string XP
    {
        get
        {
            return Double2String(Calibration.XP);
        }
        set
        {
            double tmp = String2Double(value, Calibration.XP);
            Calibration.XP = tmp;

            NotifyOfPropertyChange();
            IsDirty = true;
        }
    }

    public string YP
    {
        get
        {
            return Double2String(Calibration.YP);
        }
        set
        {
            double tmp = String2Double(value, Calibration.YP);
            Calibration.YP = tmp;

            NotifyOfPropertyChange();
            IsDirty = true;
        }
    }

    public string K1
    {
        get
        {
            return Double2String(Calibration.K1);
        }
        set
        {
            double tmp = String2Double(value, Calibration.K1);
            Calibration.K1 = tmp;

            NotifyOfPropertyChange();
            IsDirty = true;
        }
    }

    public string K2
    {
        get
        {
            return Double2String(Calibration.K2);
        }
        set
        {
            double tmp = String2Double(value, Calibration.K2);
            Calibration.K2 = tmp;

            NotifyOfPropertyChange();
            IsDirty = true;
        }
    }

    public string K3
    {
        get
        {
            return Double2String(Calibration.K3);
        }
        set
        {
            double tmp = String2Double(value, Calibration.K3);
            Calibration.K3 = tmp;

            NotifyOfPropertyChange();
            IsDirty = true;
        }
    }

    public string P1
    {
        get
        {
            return Double2String(Calibration.P1);
        }
        set
        {
            double tmp = String2Double(value, Calibration.P1);
            Calibration.P1 = tmp;

            NotifyOfPropertyChange();
            IsDirty = true;
        }
    }

    public string P2
    {
        get
        {
            return Double2String(Calibration.P2);
        }
        set
        {
            double tmp = String2Double(value, Calibration.P2);
            Calibration.P2 = tmp;

            NotifyOfPropertyChange();
            IsDirty = true;
        }
    }

    public string B1
    {
        get
        {
            return Double2String(Calibration.B1);
        }
        set
        {
            double tmp = String2Double(value, Calibration.B1);
            Calibration.B1 = tmp;

            NotifyOfPropertyChange();
            IsDirty = true;
        }
    }

    public string B2
    {
        get
        {
            return Double2String(Calibration.B2);
        }
        set
        {
            double tmp = String2Double(value, Calibration.B2);
            Calibration.B2 = tmp;

            NotifyOfPropertyChange();
            IsDirty = true;
        }
    }

    /// <summary>
    /// Get orientation as a string (0/90/180/270 degrees) instead of int
    /// </summary>
    public string Orientation
    {
        get
        {
            // A stored value that is not in the table gives a default pair, whose Key is null.
            return _orientationTable.FirstOrDefault(i => i.Value == Calibration.Orientation).Key;
        }
        set
        {
            // A label not in the table leaves the orientation unchanged, but the item is still
            // marked dirty.
            foreach (var pair in _orientationTable)
            {
                if (pair.Key == value)
                    Calibration.Orientation = pair.Value;
            }
            NotifyOfPropertyChange();
            IsDirty = true;
        }
    }

    /// <summary>
    /// Maps each orientation label to its angle in degrees; its keys are what OrientationOptions
    /// lists.
    /// </summary>
    private readonly Dictionary<string, int> _orientationTable = new()
    {
        { "0 deg", 0 },
        { "90 deg", 90 },
        {"180 deg", 180 },
        {"270 deg", 270 }
    };

    /// <summary>
    ///List of predetermined strings for orientation (same list as keys in _orientationTable)
    /// </summary>
    public List<string> OrientationOptions { get => _orientationTable.Keys.Select(v=>v.ToString()).ToList(); }

    public bool IsDirty
    {
        get { return _isDirty; }
        set
        {
            Set(ref _isDirty, value);

            // OnDirty fires on every assignment of true, even when the item is already dirty;
            // setting false never raises it.
            if (value)
                OnDirty?.Invoke();
        }
    }
    public event System.Action? OnDirty;
}
