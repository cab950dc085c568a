/*
 * Backs a custom window title bar and turns its button clicks into WindowState changes on the
 * wrapped window. It holds the visibility of the maximize, restore and minimize buttons, plus the
 * title, project text and icon. The constructor hooks the window's Loaded and StateChanged events,
 * and both lead to RefreshMaximizeRestoreButton. A click that changes WindowState therefore comes
 * back through StateChanged and swaps the buttons. Property setters go through Caliburn.Micro's
 * Set, which raises PropertyChanged for bound views when a value changes.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using iXProcess.UiMessageBox;
using System.Windows.Interop;
using DalveRix.Logging;
using iXProcess.UiCommon;

namespace iXProcess.UiTitleBar
{
    class TitleBarViewModel : Caliburn.Micro.PropertyChangedBase
    {
        private Visibility _maximizeButtonVisibility;
        private bool _showMaximize;
        private Visibility _restoreButtonVisibility;

        private UiWindow _uiWindow;
        /// <summary>
        /// Optional; when it is null the close button does nothing, and this class never closes the
        /// window itself.
        /// </summary>
        private Action? _closeButtonDelegate;

        private Visibility _minimizeButtonVisibility;
        private string _project;


        public TitleBarViewModel(UiWindow uiWindow, Action? closeButtonDelegate, bool ShowMaximize)
        {
            _uiWindow = uiWindow;
            _closeButtonDelegate = closeButtonDelegate;
            _showMaximize = ShowMaximize;
            // Starts as an empty string rather than null, so the bound text has a value before any
            // project is set.
            _project = "";

            // register the view window and Loaded and StateChanged event handel
            _uiWindow.Window.Loaded += Window_Loaded!;
            _uiWindow.Window.StateChanged += Window_StateChanged!;

            // A window that is already loaded will not raise Loaded again, so the buttons are set
            // up here instead of waiting for that event.
            if (_uiWindow.Window.IsLoaded)
            {
                RefreshMaximizeRestoreButton();
            }
        }

        private void Window_StateChanged(object sender, System.EventArgs e)
        {
            Debug.WriteLine($"TitleBarViewModel.Window_StateChanged->('{sender}', '{e}')");

            OnStateChanged();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Debug.WriteLine($"TitleBarViewModel.Window_Loaded->('{sender}', '{e}')");

            RefreshMaximizeRestoreButton();
        }

        public void OnMinimizeButtonClick()
        {
            Debug.WriteLine($"TitleBarViewModel.OnMinimizeButtonClick()");

            _uiWindow.Window.WindowState = WindowState.Minimized;
        }

        public void OnMaximizeRestoreButtonClick()
        {
            Debug.WriteLine($"TitleBarViewModel.OnMaximizeRestoreButtonClick()");

            // Only a Maximized window goes back to Normal; a Normal or Minimized window is
            // maximized. The new state raises StateChanged, which refreshes the buttons.
            if (_uiWindow.Window.WindowState == WindowState.Maximized)
            {
                _uiWindow.Window.WindowState = WindowState.Normal;
            }
            else
            {
                _uiWindow.Window.WindowState = WindowState.Maximized;
            }
        }

        public void OnCloseButtonClick()
        {
            Debug.WriteLine($"TitleBarViewModel.OnCloseButtonClick()");

            _closeButtonDelegate?.Invoke();
        }


        private void RefreshMaximizeRestoreButton()
        {
            Debug.WriteLine($"TitleBarViewModel.RefreshMaximizeRestoreButton()");

            // Read on every refresh, so changing ShowMaximize later takes effect only at the next
            // Loaded or StateChanged.
            if (ShowMaximize)
            {
                if (_uiWindow.Window.WindowState == WindowState.Maximized)
                {
                    // Hidden keeps the button's space in the layout while the other button takes
                    // its place; Collapsed in the else branch removes both from layout.
                    MaximizeButtonVisibility = Visibility.Hidden;
                    RestoreButtonVisibility = Visibility.Visible;
                }
                else
                {
                    MaximizeButtonVisibility = Visibility.Visible;
                    RestoreButtonVisibility = Visibility.Hidden;
                }

                // The resize grip is set only in this branch; with ShowMaximize false, the
                // window's ResizeMode is left as it was.
                _uiWindow.Window.ResizeMode = ResizeMode.CanResizeWithGrip;
            }
            else
            {
                this.MaximizeButtonVisibility = Visibility.Collapsed;
                this.RestoreButtonVisibility = Visibility.Collapsed;
            }
        }

        public void OnStateChanged()
        {
            Debug.WriteLine($"TitleBarViewModel.OnStateChanged()");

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

        /// <summary>
        /// Never set in this class, so it keeps the default Visibility.Visible unless code
        /// elsewhere sets it.
        /// </summary>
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
            get { return _showMaximize; }
            set
            {
                Set(ref _showMaximize, value);
                // Set already notifies when the value changes; this line raises the notification
                // again whether or not it did.
                NotifyOfPropertyChange(() => ShowMaximize);
            }
        }

        public string WindowTitle
        {
            get
            {
                // No change notification is raised here, so this class does not push a later
                // change of the UiWindow title to the view.
                return _uiWindow.WindowTitle;
            }
        }

        public string OpenProject
        {
            get { return _project; }
            set
            {
                Set(ref _project, value);
                NotifyOfPropertyChange(() => OpenProject);
            }
        }

        public BitmapSource? IconImageSource
        {
            get
            {
                try
                {
                    // The icon is read from iXProcess.ico in the application base directory on
                    // every get, and nothing is cached.
                    using var iconHandle = System.Drawing.Icon.ExtractAssociatedIcon((AppDomain.CurrentDomain.BaseDirectory ?? ".") + "/iXProcess.ico");
                    return Imaging.CreateBitmapSourceFromHIcon(iconHandle!.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                catch (Exception ex)
                {
                    // Any failure, such as a missing or unreadable file, is logged and turned into
                    // a null icon.
                    Logger.LogError($"MainWindowViewModel: failed getting the application icon. {ex.Message}");
                    return null;
                }
            }
        }
    }
}
