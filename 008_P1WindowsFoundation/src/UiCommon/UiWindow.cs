/*
 * Caliburn.Micro screen that manages a WPF window's chrome and keyboard handling. When a view
 * attaches, OnViewAttached finds the hosting Window and subscribes to its key, state, DPI,
 * initialization and closing events. SourceInitialized then installs a Win32 message hook and
 * rounds the corners. Maximize, DPI and work-area changes refit the window to the active monitor's
 * work area through DisplayMonitors. A key press is checked first against the per-window shortcut
 * table LocalKeyList and, if nothing matched, goes to the injected keyboard handler, which also
 * holds the global shortcuts.
 */
using DalveRix.Localization;
using P1WindowsFoundation.KeyboardManager;
using Caliburn.Micro;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace P1WindowsFoundation.UiCommon
{
    using Window = System.Windows.Window;
    public class UiWindow : Screen
    {
        public enum DWM_WINDOW_CORNER_PREFERENCE
        {
            DWMWCP_DEFAULT = 0, // Let the system decide whether or not to round window corners.
            DWMWCP_DONOTROUND = 1, // Never round window corners.
            DWMWCP_ROUND = 2, // Round the corners, if appropriate.
            DWMWCP_ROUNDSMALL = 3, // Round the corners if appropriate, with a small radius.
        }

        public enum DWMWINDOWATTRIBUTE
        {
            DWMWA_WINDOW_CORNER_PREFERENCE = 33, // [set] WINDOW_CORNER_PREFERENCE, corner rounding preference for a window
        }

        /// <summary>
        /// Optional static hook, invoked with every window that gets attached and its id.
        /// </summary>
        public static Action<Window, string> RegisterWindow;
        private HwndSource _source;
        private const int WM_SETTINGCHANGE = 0x001A;
        private string _windowId;
        protected Window _window;
        string _windowTitle;
        /// <summary>
        /// Keyed by shortcut title; each title can hold several key bindings, and every preview key
        /// press searches all of them.
        /// </summary>
        public Dictionary<string, List<KeyList>> LocalKeyList { get; set; } = new Dictionary<string, List<KeyList>>();
        /// <summary>
        /// When false, OnPreviewKeyDown skips the local table and passes every key straight to the
        /// keyboard handler.
        /// </summary>
        public bool IsShortcutKeysEnabled = true;
        private IPreviewKeyboardHandler _keyboardHandler;

        public UiWindow(string windowId, string title, IPreviewKeyboardHandler keyboardHandler)
        {
            _windowId = windowId;
            _keyboardHandler = keyboardHandler;
            _windowTitle = Strings.Lookup("UiWindow.Title", title);
            // The window manager titles a window whose view names no title by its DisplayName.
            DisplayName = _windowTitle;
        }

        public bool BringToFront()
        {
            // IsActive is the Caliburn.Micro activation state, so an inactive screen is not raised
            // even if its window exists.
            if (!IsActive) return false;

            var window = Window;
            if (window == null) return false;

            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            window.Activate();
            window.Focus();
            return true;
        }

        protected override void OnViewAttached(object view, object context)
        {
            // The view is either the Window itself or a UserControl already hosted in one; if
            // neither yields a window, no events are hooked and RegisterWindow is not called.
            _window = view as Window;
            if (_window == null)
            {
                var ctl = view as UserControl;
                if (ctl != null)
                {
                    _window = Window.GetWindow(ctl);
                }
            }

            if (_window != null)
            {
                _window.PreviewKeyDown += OnPreviewKeyDown;
                _window.PreviewKeyUp += OnPreviewKeyUp;

                _window.KeyDown += OnKeyDown;
                _window.KeyUp += OnKeyUp;
                _window.SourceInitialized += Window_SourceInitialized;
                _window.StateChanged += Window_StateChanged;
                _window.DpiChanged += Window_DpiChanged;
                _window.Closing += Window_Closing;
                if (RegisterWindow != null)
                {
                    RegisterWindow(_window, _windowId);
                }
            }
        }
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // The HWND exists only from SourceInitialized onward, so the hook and the corner
            // setting cannot happen earlier; SetCorners and Window_Closing also rely on _source
            // being set here.
            _source = HwndSource.FromHwnd(new WindowInteropHelper(_window).Handle);
            _source.AddHook(WndProc);

            SetCorners(DWM_WINDOW_CORNER_PREFERENCE.DWMWCP_ROUND);
        }

        private void Window_DpiChanged(object sender, DpiChangedEventArgs e)
        {
            // A DPI change on a maximized window refits it to the work area of the monitor it is
            // now on.
            if (_window.WindowState == WindowState.Maximized)
            {
                DisplayMonitors.AdjustActiveScreenMaximizedSize(_window);
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (_window.WindowState == WindowState.Maximized )
            {
                // A maximized window gets square corners and the active monitor's work area;
                // returning to Normal restores rounded corners, and Minimized leaves the corners
                // as they are.
                DisplayMonitors.AdjustActiveScreenMaximizedSize(_window);
                SetCorners(DWM_WINDOW_CORNER_PREFERENCE.DWMWCP_DONOTROUND);
            }
            else if (_window.WindowState == WindowState.Normal)
            {
                SetCorners(DWM_WINDOW_CORNER_PREFERENCE.DWMWCP_ROUND);
            }
        }

        public static bool IsWindowsServer()
        {
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\ProductOptions");
                // Any ProductType other than WinNT, including a missing key or value, counts as a
                // server; a registry error counts as not a server.
                return !string.Equals(key?.GetValue("ProductType") as string, "WinNT", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        private void SetCorners(DWM_WINDOW_CORNER_PREFERENCE preference)
        {
            // The corner preference is applied only on non-server systems that report major
            // version 10 with build 20000 or higher; everywhere else the call is skipped.
            if (IsWindowsServer()) return;
            var os = Environment.OSVersion;
            if (os.Version.Major != 10 || os.Version.Build < 20000) return;
            const DWMWINDOWATTRIBUTE attrib = DWMWINDOWATTRIBUTE.DWMWA_WINDOW_CORNER_PREFERENCE;
            // The attribute size is 4 bytes, the size of the int-backed enum; because PreserveSig
            // is false, a failing HRESULT is raised as an exception.
            DwmSetWindowAttribute(_source.Handle, attrib, ref preference, sizeof(uint));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Detaches the state, DPI, closing and initialization handlers and removes the WndProc
            // hook installed in Window_SourceInitialized.
            _window.StateChanged -= Window_StateChanged;
            _window.DpiChanged -= Window_DpiChanged;
            _window.Closing -= Window_Closing;
            _window.SourceInitialized -= Window_SourceInitialized;
            _source.RemoveHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SETTINGCHANGE)
            {
                // Only a setting change whose lParam carries no string is handled, and only for a
                // maximized window, which is refitted to its monitor's work area and marked
                // handled.
                if (_window.WindowState == WindowState.Maximized && Marshal.PtrToStringAnsi(lParam) is null)
                {
                    DisplayMonitors.AdjustActiveScreenMaximizedSize(_window);
                    handled = true;
                }
            }
            // Returns zero in every case; other messages pass through with handled left false.
            return IntPtr.Zero;
        }

        [DllImport("dwmapi.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        internal static extern void DwmSetWindowAttribute(IntPtr hwnd, DWMWINDOWATTRIBUTE attribute,
                                                          ref DWM_WINDOW_CORNER_PREFERENCE pvAttribute,
                                                          uint cbAttribute);

        public virtual void OnPreviewKeyDown(object sender, KeyEventArgs args)
        {
            if (IsShortcutKeysEnabled)
            {
                // A key typed into an input control that has key focus is left to that control and
                // is not forwarded to the keyboard handler either.
                KeyboardUtils keyboardUtils = new KeyboardUtils();
                if (keyboardUtils.InputControlHasKeyFocus(args))
                {
                    return;
                }
                ModifierKeys modifierKeys = Keyboard.Modifiers;
                string keyString = keyboardUtils.ConvertKeysToString(args.Key, modifierKeys);
                // Both the pressed key and each stored binding are turned into strings by
                // ConvertKeysToString and compared, so Ctrl+S matches only a binding stored with
                // Key.S and ModifierKeys.Control. The first match in dictionary order, then list
                // order, wins and marks the key handled, even when its Action is null.
                foreach (List<KeyList> listKeys in LocalKeyList.Values)
                {
                    foreach (KeyList item in listKeys)
                    {
                        string key = keyboardUtils.ConvertKeysToString(item.Key, item.ModifierKeys);
                        if (key == keyString)
                        {
                            if (item.Action != null)
                            {
                                item.Action();
                            }
                            args.Handled = true;
                            return;
                        }
                    }
                }
            }
            // Reached when shortcuts are disabled or no local binding matched; a key already
            // handled elsewhere is not passed on.
            if (args.Handled) return;
            _keyboardHandler?.OnPreviewKeyDown(args);
        }

        public virtual void OnPreviewKeyUp(object sender, KeyEventArgs args)
        {
            _keyboardHandler?.OnPreviewKeyUp(args);
        }

        public virtual void OnKeyDown(object sender, KeyEventArgs args)
        {
            _keyboardHandler?.OnKeyDown(args);
        }

        public virtual void OnKeyUp(object sender, KeyEventArgs args)
        {
            _keyboardHandler?.OnKeyUp(args);
        }

        public void AddGlobalShortcut(string title, Key key, Action action, string helpText = "", ModifierKeys modifiers = ModifierKeys.None)
        {
            // Global shortcuts live in the keyboard handler, not in LocalKeyList, so without a
            // handler this call does nothing.
            _keyboardHandler?.AddGlobalShortcut(title, key, action, helpText, modifiers);
        }

        public void RemoveGlobalShortcut(string title)
        {
            _keyboardHandler?.RemoveGlobalShortcut(title);
        }

        public void AddLocalShortcut(string title, List<KeyList> keyList)
        {
            // A null list is ignored; each entry is added under the same title, and its help text
            // is looked up again.
            if (keyList != null)
            {
                foreach (KeyList shortcut in keyList)
                {
                    AddLocalShortcut(title, shortcut.Key, shortcut.Action, shortcut.HelpText, shortcut.ModifierKeys);
                }
            }
        }

        public void AddLocalShortcut(string title, Key key, Action action, string helpText = "", ModifierKeys modifiers = ModifierKeys.None)
        {
            KeyList shortcut = new KeyList()
            {
                Key = key,
                HelpText = Strings.Lookup("Shortcut.HelpText", helpText),
                Action = action,
                ModifierKeys = modifiers,
                IsGlobal = false
            };
            var existingShortcuts = new List<KeyList>();
            // Adding under an existing title appends to that title's list, so duplicate bindings
            // for the same key are kept.
            if (LocalKeyList.TryGetValue(title, out existingShortcuts))
            {
                existingShortcuts.Add(shortcut);
                LocalKeyList[title] = existingShortcuts;
            }
            else
            {
                existingShortcuts = new List<KeyList>();
                existingShortcuts.Add(shortcut);
                LocalKeyList.Add(title, existingShortcuts);
            }
        }

        public void RemoveLocalShortcut(string title)
        {
            // Removes every binding stored under the title; an unknown title is ignored.
            LocalKeyList.Remove(title);
        }

        public virtual string WindowTitle
        {
            get
            {
                return _windowTitle;
            }
            protected set
            {
                // Set raises a property change notification; this setter does not update
                // DisplayName.
                Set(ref _windowTitle, value);
            }
        }
        public Window Window
        {
            get
            {
                return _window;
            }
        }


    }
}
