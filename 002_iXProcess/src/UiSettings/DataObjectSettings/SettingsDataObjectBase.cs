/*
 * Base view model for a settings row bound to one data event: the constructor subscribes to the
 * event, and each notification with client id 0 is passed to the subclass through
 * DataEventSignalled. It also supplies the row's interaction handlers. Holding the mouse button
 * for 500 ms opens the view's PopupMenu context menu, and Shift decides whether the extra entries
 * show. Pressing Enter in a bound text box commits its text. Subclasses override OnSetToDefault,
 * OnUndo and OnBrowse for the menu commands and fill the notifying label, unit and tooltip
 * properties.
 */
using DalveRix.DataEvents;
using DalveRix.Logging;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Threading;

namespace iXProcess.UiSettings.DataObjectSettings
{
    abstract class SettingsDataObjectBase<T> : SettingsItemBase<T>, IDataEventHandler where T : UserControl
    {
        public bool IsShiftMenuEnabled { get; set; }
        /// <summary>
        /// Mirrors IsShiftMenuEnabled, which is set only in EnterPopup just before the menu opens.
        /// </summary>
        public bool IsDebugMenuEnabled => IsShiftMenuEnabled;
        /// <summary>
        /// A new source is created on each mouse-down and is cancelled and cleared on mouse-up or
        /// leave; its wait handle also serves as the long-press timer.
        /// </summary>
        private CancellationTokenSource _cancelLongpressToken;
        /// <summary>
        /// Element pressed last; OnLongPress consumes and clears it, so one press opens the menu at
        /// most once.
        /// </summary>
        private object _longPressTarget;
        public SettingsDataObjectBase(DataEventBase dataEvent)
        {
            // The dispatcher of the constructing thread is captured here, and client id 0 is the
            // only id HandleDataEvent accepts.
            DataEventHandler = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            dataEvent.Subscribe(DataEventHandler, 0);
        }

        /// <summary>
        /// Returns true only when both bounds are real limits rather than the type's sentinels
        /// (its own MaxValue and MinValue), as the time setting does for int.
        /// </summary>
        protected static bool CheckMaxMin<TV>(TV maxValue, TV minValue)
        {
            // If TV has no public static MaxValue or MinValue field, the lookup yields null, so
            // any non-null bound counts as a real limit; for example, CheckMaxMin(100, 0) on int
            // is true, while CheckMaxMin(int.MaxValue, 0) is false.
            var type = typeof(TV);
            return !Equals(maxValue, type.GetField("MaxValue")?.GetValue(null))
                && !Equals(minValue, type.GetField("MinValue")?.GetValue(null));
        }

        public virtual void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Any id other than the 0 used at subscription is logged and dropped.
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

            // Enter pushes the current text to the bound source at once, then moves focus to the
            // nearest focusable ancestor so the box no longer holds keyboard focus.
            if (e.Key == Key.Enter)
            {
                var prop = TextBox.TextProperty;
                var binding = BindingOperations.GetBindingExpression(tBox, prop);
                if (binding != null)
                {
                    binding.UpdateSource();
                    Keyboard.ClearFocus();
                }
                // The walk starts at the logical parent and then climbs the visual tree; the first
                // focusable UIElement found takes focus and ends the walk.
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
            // Leaves the event unhandled so other mouse-down handlers and the control itself still
            // receive it.
            mEvent.Handled = false;

            int longPressTimeout = 500;
            _longPressTarget = sender;
            _cancelLongpressToken = new CancellationTokenSource();
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            // The background task waits on the token's wait handle for 500 ms. Cancellation
            // signals the handle and makes WaitOne return true, so only a press held for the full
            // time reaches OnLongPress. That call is marshalled back to the dispatcher captured
            // above.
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
                // Cancelling before 500 ms have passed stops the pending long press.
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

            // The menu is a resource of the view; without a view or a PopupMenu resource, nothing
            // opens.
            ContextMenu cm = _view.FindResource("PopupMenu") as ContextMenu;
            if (cm != null)
            {
                // Shift held at the moment the menu opens turns on the shift and debug entries;
                // otherwise they are turned off.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    IsShiftMenuEnabled = true;
                }
                else
                {
                    IsShiftMenuEnabled = false;
                }
                // Positions the menu at the mouse pointer, relative to the pressed element.
                cm.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
                cm.PlacementTarget = sender as UIElement;
                cm.IsOpen = true;
            }
        }

        /// <summary>
        /// The default hooks for the popup menu commands do nothing; subclasses override the ones
        /// they support.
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
        private string _unit;
        private string _description;
        private string _descriptionRight;
        private string _toolTip;

        /// <summary>
        /// Setting either Description or DescriptionRight recomputes DescriptionRowIsVisible from
        /// that value alone, so the last one set decides; Description = "a" followed by
        /// DescriptionRight = null hides the row.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { Set(ref _description, value);
                DescriptionRowIsVisible = _description != null;
            }
        }

        public string DescriptionRight
        {
            get { return _descriptionRight; }
            set
            {
                Set(ref _descriptionRight, value);
                DescriptionRowIsVisible = _descriptionRight != null;
            }
        }
        /// <summary>
        /// Any non-null unit, including an empty string, makes the unit visible; null hides it.
        /// </summary>
        public virtual string Unit
        {
            get { return _unit; }
            set { Set(ref _unit, value);
                UnitIsVisible = _unit != null;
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

        public string ToolTip 
        {
            get { return _toolTip; }
            set { Set(ref _toolTip, value); }
        }
    }
}
