/*
 * Base view model for closable, navigable views. Instead of calling the view directly, it invokes
 * delegates that the view sets: OnCloseDelegate to ask to be closed and OnOpenViewDelegate to move
 * to another view. It also exposes a bindable close label. On every activation it shows a busy
 * indicator and queues its removal for when the application dispatcher goes idle. The static
 * UseCustomBusyCursor flag picks the indicator: a separate busy window or a wait mouse cursor.
 */
using Caliburn.Micro;
using DalveRix.Localization;
using DalveRix.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace P1WindowsFoundation.Window
{
    /// <summary>
    /// Methods to close a view model. The views subscribes to this view by setting the Delegate.
    /// </summary>
    public delegate void CloseDelegate(ClosableViewModel closable);

    public delegate void OpenViewDelegate(object view);

    public class ClosableViewModel : ConductorEx<PropertyChangedBase>
    {
        /// <summary>
        /// Static, so it applies to every instance; it is read again at each activation.
        /// </summary>
        public static bool UseCustomBusyCursor { get; set; }

        private string _onCloseText;

        /// <summary>
        /// The onCloseText argument is stored as the initial OnCloseText.
        /// </summary>
        public ClosableViewModel(string onCloseText = "Close")
        {
            _onCloseText = onCloseText;
        }

        public CloseDelegate OnCloseDelegate { get; set; }
        public OpenViewDelegate OnOpenViewDelegate { get; set; }

        public virtual void OnClose()
        {
            // With no subscriber this does nothing.
            OnCloseDelegate?.Invoke(this);
        }

        public string OnCloseText
        {
            get { return _onCloseText; }
            set
            {
                // Set raises PropertyChanged only when the text actually changes.
                Set(ref _onCloseText, value);
            }
        }

        protected void GoToView(object view)
        {
            if (OnOpenViewDelegate != null)
            {
                OnOpenViewDelegate(view);
            }
            else
            {
                // With no subscribed view the navigation request is dropped and only logged.
                Logger.LogWarning("GoToView has no delegate");
            }
        }

        private IBusyCursor _busyCursor;
        protected override Task OnActivateAsync(System.Threading.CancellationToken cancellationToken)
        {
            // An indicator from an earlier activation that has not yet reached idle is closed
            // first, so each instance holds at most one.
            if (_busyCursor != null)
            {
                _busyCursor.Close();
                _busyCursor = null;
            }

            if (UseCustomBusyCursor)
            {
                _busyCursor = new UiBusyNoCursorViewModel();
            } 
            else
            {
                // UiBusyCursor changes the mouse cursor only when it is built on the UI thread.
                _busyCursor = new UiBusyCursor();
            }

            // BeginInvoke with ApplicationIdle queues the removal without blocking; it runs once the
            // queue drains, after activation.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() => {
                // Reads the field when the callback runs. If two activations queue callbacks, the
                // first closes the current indicator and the second finds null.
                if (_busyCursor != null)
                {
                    _busyCursor.Close();
                    _busyCursor = null;
                }

                Logger.LogInformation("Ready");
            }));

            return base.OnActivateAsync(cancellationToken);
        }
    }
}
