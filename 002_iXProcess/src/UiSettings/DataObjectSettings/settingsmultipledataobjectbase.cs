/*
 * Base view model for a settings row backed by two or three data events, with separate units and
 * tooltips for its string, numeric and boolean parts. All events are subscribed with client id 0
 * through one dispatcher handler. A notification from any of them therefore reaches the subclass
 * through the same DataEventSignalled call, with no record of which event fired. Holding the mouse
 * button for 500 ms opens the view's PopupMenu context menu, with Shift controlling the extra
 * entries, and Enter in a bound text box commits its text.
 */
using DalveRix.DataEvents;
using DalveRix.Logging;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

namespace iXProcess.UiSettings.DataObjectSettings
{
    abstract class SettingsMultipleDataObjectBase<T> : SettingsItemBase<T>, IDataEventHandler where T : UserControl
    {
        public bool IsShiftMenuEnabled { get; set; }
        /// <summary>
        /// Mirrors IsShiftMenuEnabled, which EnterPopup sets from the Shift keys before opening the
        /// menu.
        /// </summary>
        public bool IsDebugMenuEnabled => IsShiftMenuEnabled;
        /// <summary>
        /// Replaced on each mouse-down and cancelled and cleared on mouse-up or leave; its wait
        /// handle serves as the long-press timer.
        /// </summary>
        private CancellationTokenSource _cancelLongpressToken;
        /// <summary>
        /// The pressed element awaiting a long press; OnLongPress clears it after opening the menu.
        /// </summary>
        private object _longPressTarget;
        public SettingsMultipleDataObjectBase(DataEventBase dataEvent,DataEventBase dataEvent2,  DataEventBase dataEvent3 = null)
        {
            // One handler, created on the dispatcher of the constructing thread, serves every
            // subscribed event.
            DataEventHandler = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            dataEvent.Subscribe(DataEventHandler, 0);
            dataEvent2.Subscribe(DataEventHandler, 0);
            // The third event is optional; without it, only two sources raise notifications.
            if (dataEvent3 != null)
            {
                dataEvent3.Subscribe(DataEventHandler, 0);
            }
        }

        public virtual void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Every subscription uses id 0, so only an unexpected id is logged and dropped; that
            // event is not passed on.
            if (clientId != 0)
            {
                Logger.LogWarning("Unexpected event received: {0}", dataEvent.Name);
                return;
            }

            DataEventSignalled();
        }
        protected abstract void DataEventSignalled();

        public void TextBoxEnterUpdate(Caliburn.Micro.ActionExecutionContext context)
        {
            var e = context.EventArgs as KeyEventArgs;
            var tBox = context.Source as TextBox;
            if (tBox == null)
            {
                return;
            }

            // Enter commits the text to the binding source immediately, then moves focus to the
            // nearest focusable ancestor so the box gives up the keyboard.
            if (e.Key == Key.Enter)
            {
                var prop = TextBox.TextProperty;
                var binding = BindingOperations.GetBindingExpression(tBox, prop);
                if (binding != null)
                {
                    binding.UpdateSource();
                    Keyboard.ClearFocus();
                }
                // Begins at the logical parent, then follows visual parents until a focusable
                // UIElement takes focus.
                for (DependencyObject vis = tBox.Parent; vis != null; vis = VisualTreeHelper.GetParent(vis))
                {
                    if ((vis is UIElement) && ((UIElement)vis).Focusable)
                    {
                        ((UIElement)vis).Focus();
                        return;
                    }
                }
            }
        }

        public void OnMouseDown(object sender, EventArgs e)
        {
            Logger.LogInformation($"MouseDown: {e}");
            MouseButtonEventArgs mEvent = e as MouseButtonEventArgs;
            if (mEvent == null)
            {
                return;
            }
            // Left unhandled so the pressed control and other handlers still see the mouse-down.
            mEvent.Handled = false;

            int longPressTimeout = 500;
            _longPressTarget = sender;
            _cancelLongpressToken = new CancellationTokenSource();
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            // WaitOne returns false only when the full 500 ms pass without cancellation; then
            // OnLongPress runs on the dispatcher captured on the calling thread.
            Task.Factory.StartNew(() =>
            {
                if (!_cancelLongpressToken.Token.WaitHandle.WaitOne(longPressTimeout))
                {
                    dispatcher.Invoke(OnLongPress);
                }
            }, _cancelLongpressToken.Token);

        }

        public void OnMouseUpOrLeave(object sender, EventArgs e)
        {
            if (_cancelLongpressToken != null)
            {
                // Cancellation signals the wait handle, so releasing the button or leaving early
                // abandons the long press.
                _cancelLongpressToken.Cancel();
            }
            _cancelLongpressToken = null;
        }

        public void OnLongPress()
        {
            if (_longPressTarget != null)
            {
                EnterPopup(_longPressTarget);
                _longPressTarget = null;
            }
        }

        public void EnterPopup(object sender)
        {
            if (_view == null)
            {
                return;
            }

            // The menu opens only if there is a view and it holds a PopupMenu resource.
            ContextMenu cm = _view.FindResource("PopupMenu") as ContextMenu;
            if (cm != null)
            {
                // Shift held at opening time enables the shift and debug entries; otherwise they
                // are disabled.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    IsShiftMenuEnabled = true;
                }
                else
                {
                    IsShiftMenuEnabled = false;
                }
                cm.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
                cm.PlacementTarget = sender as UIElement;
                cm.IsOpen = true;
            }
        }

        /// <summary>
        /// Empty defaults for the menu commands; subclasses override the ones they support.
        /// </summary>
        public virtual void OnSetToDefault()
        {
        }
        public virtual void OnUndo()
        {
        }

        public virtual void OnBrowse()
        {
        }


        private bool _isUndoMenuItemEnabled;
        public bool IsUndoMenuItemEnabled
        {
            get
            {
                return _isUndoMenuItemEnabled;
            }
            set
            {
                Set(ref _isUndoMenuItemEnabled, value);
            }
        }

        protected DataEventDispatcher DataEventHandler { get; }
        private bool _descriptionRowIsVisible;
        private bool _unitIsVisible;
        /// <summary>
        /// NumUnit and StringUnit share UnitIsVisible, so whichever is set last decides it; NumUnit
        /// = "mm" followed by StringUnit = null hides the unit.
        /// </summary>
        private string _numUnit;
        private string _stringUnit;
        private string _description;
        private string _stringToolTip;
        private string _numToolTip;
        private string _boolToolTip;

        /// <summary>
        /// A non-null description shows the description row, and null hides it.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { Set(ref _description, value);
                DescriptionRowIsVisible = _description != null;
            }
        }
        public virtual string NumUnit
        {
            get { return _numUnit; }
            set { Set(ref _numUnit, value);
                UnitIsVisible = _numUnit != null;
            }
        }
        public virtual string StringUnit
        {
            get { return _stringUnit; }
            set
            {
                Set(ref _stringUnit, value);
                UnitIsVisible = _stringUnit != null;
            }
        }
        public bool DescriptionRowIsVisible
        {
            get { return _descriptionRowIsVisible; }
            set { Set(ref _descriptionRowIsVisible, value); }
        }

        public bool UnitIsVisible
        {
            get { return _unitIsVisible; }
            set { Set(ref _unitIsVisible, value); }
        }

        /// <summary>
        /// Each part of the row keeps its own tooltip text, while unit visibility is a single
        /// shared flag.
        /// </summary>
        public string StringToolTip
        {
            get { return _stringToolTip; }
            set { Set(ref _stringToolTip, value); }
        }

        public string NumToolTip
        {
            get { return _numToolTip; }
            set { Set(ref _numToolTip, value); }
        }
        public string BoolToolTip
        {
            get { return _boolToolTip; }
            set { Set(ref _boolToolTip, value); }
        }
    }
}
