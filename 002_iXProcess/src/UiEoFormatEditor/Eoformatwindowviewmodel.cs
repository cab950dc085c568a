/*
 * Hosts a ColumnMappingViewModel in the "EO Format" window, and both share one
 * ImportFormatManager. When the view loads, a title bar is created and the editor loads the
 * manager's selected format and then the list of formats. OnSave saves through the editor and
 * closes the window, while OnCancel closes without saving. A window message hook, added once the
 * window has a handle, swallows double clicks outside the client area.
 */
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiTitleBar;

namespace iXProcess.UiEoFormatEditor
{
    using P1WindowsFoundation.UiCommon;
    using System;
    using System.Data.Common;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;

    internal class EoFormatWindowViewModel : UiWindow
    {
        ImportFormats.ImportFormatManager _importFormatManager;
        public EoFormatWindowViewModel(IPreviewKeyboardHandler keyboardHandler, ImportFormats.ImportFormatManager importFormatManager)
            : base("EoFormatWindow", "EO Format", keyboardHandler)
        {
            ColumnEditor = new ColumnMappingViewModel(importFormatManager);
            _importFormatManager = importFormatManager;
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            if (view is EoFormatWindowView eoFormatWindowView)
            {
                // The hook can be attached only on SourceInitialized, because the window handle
                // exists from then on.
                eoFormatWindowView.SourceInitialized += myClass_SourceInitialized;
            }
        }

        void myClass_SourceInitialized(object? sender, EventArgs e)
        {
            System.Windows.Interop.HwndSource source = System.Windows.Interop.HwndSource.FromHwnd(new WindowInteropHelper(Window).Handle);
            source?.AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
        }

        /// <summary>
        /// Win32 message for a left-button double click outside the client area, such as on the
        /// caption.
        /// </summary>
        private int WM_NCLBUTTONDBLCLK => 0x00A3;

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_NCLBUTTONDBLCLK)
            {
                // Marking the message handled stops default processing, so a caption double click
                // does not maximize or restore the window.
                handled = true;
            }

            return IntPtr.Zero;
        }

        protected override void OnViewLoaded(object view)
        {
            TitleBar = new(this, () => TryCloseAsync(), false, "");
            NotifyOfPropertyChange(() => TitleBar);
            Init();

            base.OnViewLoaded(view);
        }

        void Init()
        {
            // LoadFormat reads the manager's selected format, and LoadFormatList then sets
            // _selectedFormatName directly, so the selection setter does not trigger a second
            // load.
            ColumnEditor.LoadFormat();
            ColumnEditor.LoadFormatList();
        }

        public void OnCancel()
        {
            TryCloseAsync();
        }
        public void OnSave()
        {
            // The window closes even when the inner Save refuses a factory format and only shows
            // its message.
            ColumnEditor.Save();
            TryCloseAsync();

        }

        public TitleBarViewModel TitleBar { get; private set; }
        public ColumnMappingViewModel ColumnEditor { get; private set; }
    }
}
