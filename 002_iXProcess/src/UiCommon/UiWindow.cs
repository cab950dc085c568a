/*
 * Caliburn.Micro screen base that, once its view is attached, finds the hosting WPF window and
 * forwards that window's four keyboard events to an optional IPreviewKeyboardHandler. It also
 * registers the window with the application under the window ID given at construction. Subclasses
 * can override the virtual key methods to intercept keys before or instead of the handler, and
 * WindowTitle raises change notification so a bound title updates.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.Utils;

namespace iXProcess.UiCommon
{
    public class UiWindow : Screen, Caliburn.Micro.IViewAware
    {
        #region Member Variablesc

        private string _windowId;
        protected Window _window;
        private string _windowTitle;
        /// <summary>
        /// Optional; when it is null every key method below does nothing.
        /// </summary>
        IPreviewKeyboardHandler _keyboardHandler;

        #endregion  // Member Variables
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="windowId"> Window ID to help track window attachments. </param>  
        /// <param name="Title"> Window Title.</param> 

        public UiWindow(string windowId, string Title, IPreviewKeyboardHandler keyboardHandler)
        {
            _windowId = windowId;
            _keyboardHandler = keyboardHandler;
            WindowTitle = Title;
        }

        protected override void OnViewAttached(object view, object context)
        {
            // A view that is itself a Window is used directly, and a UserControl view is traced to
            // the window hosting it; if neither yields a window, no events are hooked and Window
            // stays null.
            _window = view as Window;

            if (_window == null)
            {
                UserControl? userControl = view as UserControl;

                if(userControl is not null)
                {
                    _window = Window.GetWindow(userControl);
                }
            }
            
            if(_window is not null)
            {
                _window.PreviewKeyDown += OnPreviewKeyDown;
                _window.PreviewKeyUp += OnPreviewKeyUp;
                _window.KeyDown += OnKeyDown;
                _window.KeyUp += OnKeyUp;

                ((App)Application.Current).RegisterWindowPlace(_window, _windowId);
            }
        }

        public virtual void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs args)
        {
            _keyboardHandler?.OnPreviewKeyDown(args);
        }

        public virtual void OnPreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs args)
        {
            _keyboardHandler?.OnPreviewKeyUp(args);
        }

        public virtual void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs args)
        {
            _keyboardHandler?.OnKeyDown(args);
        }

        public virtual void OnKeyUp(object sender, System.Windows.Input.KeyEventArgs args)
        {
            _keyboardHandler?.OnKeyUp(args);
        }

        #region Properties

        /// <summary>
        /// Set raises PropertyChanged only when the new title differs from the current one.
        /// </summary>
        public virtual string WindowTitle
        {
            get
            { 
                return _windowTitle;
            }
            protected set
            {
                Set(ref _windowTitle, value);
            }
        }

        /// <summary>
        /// Null until a view has been attached and resolved to a window.
        /// </summary>
        public Window Window
        {
            get
            { 
                return _window;
            }
        }
        #endregion  // Properties
    }
}
