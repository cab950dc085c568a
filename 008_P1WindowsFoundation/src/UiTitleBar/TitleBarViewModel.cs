/*
 * Backs a custom window title bar by watching the wrapped window's Loaded and StateChanged events
 * and, on each one, recomputing which of the maximize and restore buttons is shown. The click
 * handlers set the window's WindowState directly, and that raises StateChanged, which runs the
 * refresh again. Closing is handed to the caller's delegate. The properties notify bound views
 * through Caliburn.Micro's Set, and the icon is read from an .ico file in the application base
 * directory.
 */
using Caliburn.Micro;
using DalveRix.Logging;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using P1WindowsFoundation.UiCommon;

namespace P1WindowsFoundation.UiTitleBar;

public class TitleBarViewModel : PropertyChangedBase
{
    /// <summary>
    /// Both maximize and restore visibilities start at the enum default, Visible, until the first
    /// refresh runs.
    /// </summary>
    Visibility _maximizeButtonVisibility;
    bool _showMaximize;
    private string _iconName;

    private Visibility _restoreButtonVisibility;

    private UiWindow _uiWindow;
    private Action _closeButtonDelegate;
    private Visibility _minimizeButtonVisibility = Visibility.Visible;
    private string _project;

    
    /// <summary>
    /// The callers also name centerItem, IsCancelVisible, CancelTooltip and hasEditButton; the title
    /// bar view shows no centre item, cancel or edit button, so those have no effect here.
    /// showMinimize false collapses the minimise button.
    /// </summary>
    public TitleBarViewModel(UiWindow uiWindow, Action closeButtonDelegate, bool showMaximize = true, string iconName = "",
                             string centerItem = "", bool IsCancelVisible = false, string CancelTooltip = "",
                             bool showMinimize = true, bool hasEditButton = false)
    {
        // Only the initial value is set here; the refresh logic never recomputes the minimise
        // button.
        if (!showMinimize)
            _minimizeButtonVisibility = Visibility.Collapsed;
        _uiWindow = uiWindow;
        _closeButtonDelegate = closeButtonDelegate;
        _showMaximize = showMaximize;
        _project = "";
        var windowFriendlyName = AppDomain.CurrentDomain.FriendlyName;
        // An empty iconName falls back to the app domain friendly name, so the icon file becomes
        // that name plus .ico.
        _iconName = iconName == "" ? windowFriendlyName : iconName;
        _uiWindow.Window.Loaded += Window_Loaded;
        _uiWindow.Window.StateChanged += Window_StateChanged;
                
        // Initial refresh might have been called before the event has been subscribed, so
        // do the refresh again if window is already loaded.
        if (_uiWindow.Window.IsLoaded)
        {
            RefreshMaximizeRestoreButton();
        }
    }

    private void Window_StateChanged(object? sender, EventArgs e)
    {
        OnStateChanged();
    }

    void Window_Loaded(object sender, RoutedEventArgs e)
    {
        RefreshMaximizeRestoreButton();
    }
            
    public void OnMinimizeButtonClick()
    {
        _uiWindow.Window.WindowState = WindowState.Minimized;
    }
            
    public void OnMaximizeRestoreButtonClick()
    {
        // Maximized goes to Normal; any other state, including Minimized, goes to Maximized, and
        // the resulting StateChanged refreshes the buttons.
        if(_uiWindow.Window.WindowState == WindowState.Maximized)
            _uiWindow.Window.WindowState = WindowState.Normal;
        else
            _uiWindow.Window.WindowState = WindowState.Maximized;
    }
            
    public void OnCloseButtonClick()
    {
        // With no delegate, a close click does nothing, because this model never closes the window
        // itself.
        _closeButtonDelegate?.Invoke();
    }
            
    private void RefreshMaximizeRestoreButton()
    {
        // When maximize is disabled, both buttons collapse and take no space. Otherwise exactly
        // one is Visible, and the other is Hidden so it keeps its layout slot.
        if (ShowMaximize)
        {
            if (_uiWindow.Window.WindowState == WindowState.Maximized) 
            {
                MaximizeButtonVisibility = Visibility.Hidden;
                RestoreButtonVisibility = Visibility.Visible;
            }
            else
            {
                MaximizeButtonVisibility = Visibility.Visible;
                RestoreButtonVisibility = Visibility.Hidden;
            }
            // Only this branch enables the resize grip; the disabled branch leaves ResizeMode
            // unchanged.
            _uiWindow.Window.ResizeMode = ResizeMode.CanResizeWithGrip;
        }
        else
        {
            MaximizeButtonVisibility = Visibility.Collapsed;
            RestoreButtonVisibility = Visibility.Collapsed;
        }
    }
            
    public void OnStateChanged()
    {
        RefreshMaximizeRestoreButton();
    }

    public Visibility MaximizeButtonVisibility
    {
        get
        {
            return _maximizeButtonVisibility;
        }
        set
        {
            Set(ref _maximizeButtonVisibility, value);
        }
    }

    public Visibility RestoreButtonVisibility
    {
        get
        {
            return _restoreButtonVisibility;
        }
        set
        {
            Set(ref _restoreButtonVisibility, value);
        } 
    }
    
    public Visibility MinimizeButtonVisibility
    {
        get
        {
            return _minimizeButtonVisibility;
        }
        set
        {
            Set(ref _minimizeButtonVisibility, value);
        } 
    }
            
    public bool ShowMaximize
    {
        get
        {
            return _showMaximize;
        }
                
        set
        {
            // Setting this does not call the refresh, so the buttons catch up only at the next
            // Loaded or StateChanged event.
            Set(ref _showMaximize, value);
            NotifyOfPropertyChange(() => ShowMaximize);
        }
    }

    public string WindowTitle
    {
        get
        {
            return _uiWindow.WindowTitle;
        }
    }

    public string OpenProject
    {
        get
        {
            return _project;
        }

        set
        {
            Set(ref _project, value);
            NotifyOfPropertyChange(() => OpenProject);
        }
    }

    public BitmapSource IconImageSource
    {
        get
        {
            try
            {
                // The path is the base directory, or "." if that is null, then a slash, the icon
                // name and ".ico".
                using (var icon = Icon.ExtractAssociatedIcon((AppDomain.CurrentDomain.BaseDirectory ?? ".") + "/" + _iconName + ".ico"))
                {
                    // The bitmap is built from the HICON while the Icon is still alive, and the
                    // using block disposes the Icon afterwards.
                    return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a missing file, is logged and returns null, so the getter
                // never throws.
                Logger.LogError("MainWindowViewModel: failed getting the application icon. " + e.Message);
                return null;
            }
        }
    }
}
