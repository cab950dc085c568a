/*
 * Runs the global settings window: a column of settingItem buttons, each carrying a section view
 * model, and a UiMainViewModel conductor that shows one section at a time. The constructor adds
 * each non-null section to the conductor, opens the first item and marks its button checked, and
 * GotoView does the same for the item whose Header matches the clicked button's text. Once the
 * window's native handle exists, a message hook marks title-bar double-clicks as handled, so the
 * default window handling never receives them.
 */
using iXProcess.UiMainWindow;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.Window;
using Caliburn.Micro;
using P1WindowsFoundation.UiTitleBar;
using P1WindowsFoundation.UiCommon;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System;

namespace iXProcess.UiSettings.GlobalSettings
{
    class GlobalSettingsViewModel : UiWindow
    {
        public ConductorEx<PropertyChangedBase> MainView { get; }

        /// <summary>
        /// The constructor replaces this initial collection with the one it is given.
        /// </summary>
        public ObservableCollection<settingItem> ButtonItems { get; set; } = new ObservableCollection<settingItem>();
        public TitleBarViewModel TitleBar { get; private set; }

        public GlobalSettingsViewModel(IPreviewKeyboardHandler keyboardHandler,
            ObservableCollection<settingItem> settingview) : base("Global Settings", "Global Settings", keyboardHandler)
        {
            ButtonItems = settingview;

            MainView = new UiMainViewModel();

            foreach (settingItem item in ButtonItems)
            {
                AddSection(item.Content);
            }

            // ButtonItems must hold at least one item; an empty collection makes the index 0
            // access throw.
            OpenView(ButtonItems[0].Content);
            HighlightButton(ButtonItems[0]);
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            if (view is GlobalSettingsView globalSettingsView)
            {
                // The hook can only be added once a window handle exists, which is why it waits
                // for SourceInitialized instead of being added here.
                globalSettingsView.SourceInitialized += new EventHandler(myClass_SourceInitialized);
            }
        }

        private void myClass_SourceInitialized(object sender, EventArgs e)
        {
            System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(Window).Handle).AddHook(
                                        new System.Windows.Interop.HwndSourceHook(this.WndProc));
        }

        private int WM_NCLBUTTONDBLCLK
        {
            get
            {
                return 0x00A3;
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam,
                            ref bool handled)
        {
            // Setting handled tells WPF the message was processed, so the non-client double-click
            // never reaches the default window procedure; zero is returned as the result.
            if (msg == WM_NCLBUTTONDBLCLK)
            {
                handled = true;
            }
            return IntPtr.Zero;
        }

        private void AddSection(PropertyChangedBase section)
        {
            if (section != null)
                MainView.Items.Add(section);
        }

        public void GotoView(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            // The button's Content text must equal a Header exactly; with no match, item is null
            // and the next line fails when it reads item.Content.
            settingItem item = ButtonItems.FirstOrDefault(v => v.Header == button.Content.ToString());

            OpenView(item.Content);
            HighlightButton(item);
        }

        /// <summary>
        /// Rebuilds ButtonItems with new settingItem instances in which only headers equal to
        /// item.Header are checked. The copy is taken first because Clear would otherwise empty the
        /// collection being looped over, and replacing the items raises change notifications on the
        /// collection.
        /// </summary>
        public void HighlightButton(settingItem item)
        {
            ObservableCollection<settingItem> ls = new ObservableCollection<settingItem>(ButtonItems);
            ButtonItems.Clear();

            foreach (settingItem i in ls)
            {
                if (i.Header == item.Header)
                {
                    ButtonItems.Add(new settingItem()
                    {
                        Content = i.Content,
                        Header = i.Header,
                        isChecked = true
                    });
                }
                else
                {
                    ButtonItems.Add(new settingItem()
                    {
                        Content = i.Content,
                        Header = i.Header,
                        isChecked = false
                    });
                }
            }

        }

        private void OpenView(ClosableViewModel viewModel, OpenViewDelegate openDelegate = null)
        {
            MainView.Activate(viewModel);
        }
        protected override void OnViewLoaded(object view)
        {
            // The title bar is created only once the view has loaded, with TryCloseAsync as its
            // close action, so it is announced explicitly for bindings that were set up before it
            // existed.
            TitleBar = new TitleBarViewModel(this, () => TryCloseAsync(), false, "");
            NotifyOfPropertyChange(() => TitleBar);

            base.OnViewLoaded(view);
        }

        protected override Task OnInitializeAsync(CancellationToken cancellationToken)
        {
            return base.OnInitializeAsync(cancellationToken);
        }

        public void OnReturn()
        {
            // The task from TryCloseAsync is not awaited; the method returns before the close
            // completes.
            TryCloseAsync();
        }
    }
}
