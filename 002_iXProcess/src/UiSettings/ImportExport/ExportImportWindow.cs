/*
 * Base window for the settings export and import dialogs: it keeps the DataEventStorage for
 * subclasses and blocks the title-bar double-click. When the view loads, it creates a
 * TitleBarViewModel whose close action calls TryCloseAsync, then runs the Init hook, which
 * subclasses override to build their content.
 */
using Caliburn.Micro;
using DalveRix.DataEventStorage;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiTitleBar;
using System;
using System.Windows;
using System.Windows.Interop;

namespace iXProcess.UiSettings.ImportExport
{
    internal class ExportImportWindow : UiWindow
    {
        protected DataEventStorage _storage;

        /// <summary>
        /// Win32 message sent for a double-click in the non-client area, such as the title bar.
        /// </summary>
        static readonly int WM_NCLBUTTONDBLCLK = 0x00A3;

        public ExportImportWindow(IPreviewKeyboardHandler keyboardHandler, string title, string id, DataEventStorage storage) : base(id, title, keyboardHandler) 
        {
            _storage = storage;
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            // First do everything that the base class offers
            // Then do what I need
            if (view is not Window window) return;

            // The native window handle exists only once SourceInitialized fires, so the message
            // hook is attached from that event.
            window.SourceInitialized += myClass_SourceInitialized;
        }

        void myClass_SourceInitialized(object? sender, EventArgs e)
        {
            var hWnd = new WindowInteropHelper(this.Window).Handle;
            var src = HwndSource.FromHwnd(hWnd);
            src?.AddHook(new HwndSourceHook(WndProc));
        }

        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Setting handled skips the default processing, so a title-bar double-click does not
            // maximize or restore the window.
            if (msg == WM_NCLBUTTONDBLCLK)
                handled = true;

            return IntPtr.Zero;
        }

        protected override void OnViewLoaded(object view)
        {
            TitleBar = new TitleBarViewModel(this, () => {  TryCloseAsync(); }, false);
            // The TitleBar setter is private and raises no notification, so bindings are told
            // here.
            NotifyOfPropertyChange(() => TitleBar);

            Init();

            base.OnViewLoaded(view);
        }

        protected virtual void Init()
        {
        }

        public void OnCancel()
        { 
            TryCloseAsync(); 
        }

        public TitleBarViewModel? TitleBar { get; private set; }
    }
}
