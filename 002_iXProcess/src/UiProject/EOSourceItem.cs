/*
 * Holds one EO file entry for binding: a file name fixed at construction plus checked, valid,
 * type, info-text, state and project-log values. Each of these raises change notification through
 * `Set`. `IsEnabled` and `Result` are plain auto-properties that notify nothing when reassigned.
 */
using Caliburn.Micro;
using iXProcess.ImportFormats;
using ObvoNo.Model;
using P1WindowsFoundation.ProjectLog;
using System.Runtime.CompilerServices;
using static ObvoNo.Model.IProjectFileValidator;

namespace iXProcess.UiProject;
internal class EOSourceItem : PropertyChangedBase
{

    public bool IsEnabled { get; set; } = true;

    private bool _isSelected;
    private bool _isValid;
    private EOType _type;
    private P1WindowsFoundation.ProjectLog.ProjectLog _projectLog;
    private int _state;
    /// <summary>
    /// Starts as a fresh `ValidationResult`, so it is non-null until someone assigns null;
    /// replacing it raises no notification.
    /// </summary>
    public ValidationResult Result { get; set; } = new ValidationResult();

    private string _info = string.Empty;
    public EOSourceItem(string eoItem)
    {
        FileName = eoItem;
    }
    public string FileName { get; }
    /// <summary>
    /// Backed by `_isSelected`; the notification uses the public name `IsChecked`.
    /// </summary>
    public bool IsChecked
    {
        get { return _isSelected; }
        set
        {
            Set(ref _isSelected, value, nameof(IsChecked));
        }
    }

    public bool IsValid
    {
        get { return _isValid; }
        set
        {
            Set(ref _isValid, value, nameof(IsValid));
        }
    }

    public EOType Type
    {
        get => _type;
        set
        {
            Set(ref _type, value, nameof(Type));
        }
    }

    public string Info
    {
        get => _info;
        set
        {
            Set(ref _info, value, nameof(Info));
        }
    }

    public int State
    {
        get => _state;
        set
        {
            Set(ref _state, value, nameof(State));
        }
    }

    public P1WindowsFoundation.ProjectLog.ProjectLog ProjectLog
    {
        get => _projectLog;
        set
        {
            Set(ref _projectLog, value, nameof(ProjectLog));
        }
    }
}
