using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DalveRix;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using Keyboard = System.Windows.Input.Keyboard;


namespace iXProcess.KeyboardManager
{
    class iXProcessKeyboardManager : IPreviewKeyboardHandler, IKeyboardHandler
    {
        bool _logKeyPress;
        /// <summary>
        /// Holds the last focused element that WhoHasKeyFocus logged, so focus is logged only when
        /// it moves.
        /// </summary>
        private UIElement _keyboardFocusElement;
        /// <summary>
        /// Clients are called in the order they were added; a client added twice is called twice,
        /// and RemoveClient drops only its first occurrence.
        /// </summary>
        private List<IKeyboardHandler> _clientList = new List<IKeyboardHandler>();
        /// <summary>
        /// Global shortcuts by title (the windows' menus register them); a match takes the key.
        /// </summary>
        private readonly Dictionary<string, List<KeyList>> _globalKeyList = new Dictionary<string, List<KeyList>>();

        public iXProcessKeyboardManager() {}

        public void AddClient(IKeyboardHandler client)
        {
            _clientList.Add(client);
        }

        public void RemoveClient(IKeyboardHandler client)
        {
            _clientList.Remove(client);
        }

        public void OnPreviewKeyDown(KeyEventArgs args)
        {
            if (InputControlHasKeyFocus(args))
                return;

            if (args.Key == Key.I && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                _logKeyPress = !_logKeyPress;
            }

            if (_logKeyPress)
            {
                Logger.LogInformation("Key preview");
                WhoHasKeyFocus();
            }

            foreach (List<KeyList> keyLists in _globalKeyList.Values)
            {
                foreach (KeyList keyList in keyLists)
                {
                    // Modifiers must match exactly: a shortcut registered for Ctrl+S does not fire
                    // on Ctrl+Shift+S, and one registered with None does not fire while Ctrl is
                    // held. The first match ends the search, marks the event handled and skips the
                    // clients.
                    if (keyList.Key == args.Key && keyList.ModifierKeys == Keyboard.Modifiers)
                    {
                        keyList.Action?.Invoke();
                        args.Handled = true;
                        return;
                    }
                }
            }

            // Reached only when no global shortcut matched; every client gets the key-down,
            // whether or not an earlier client set Handled.
            foreach (IKeyboardHandler client in _clientList)
            {
                client.OnKeyDown(args);
            }
        }

        public void OnPreviewKeyUp(KeyEventArgs args)
        {
            if (InputControlHasKeyFocus(args))
                return;

            foreach (IKeyboardHandler client in _clientList)
            {
                client.OnKeyUp(args);
            }

        }

        public void OnKeyDown(KeyEventArgs args)
        {
        }

        public void OnKeyUp(KeyEventArgs args)
        {
        }

        public void AddGlobalShortcut(string title, Key key, Action action, string helpText = "", ModifierKeys modifiers = ModifierKeys.None)
        {
            // Creates the group the first time a title is used; later calls with the same title
            // append to it, so one title can hold several keys, and duplicate keys are kept.
            if (!_globalKeyList.TryGetValue(title, out List<KeyList> keyList))
            {
                keyList = new List<KeyList>();
                _globalKeyList.Add(title, keyList);
            }

            keyList.Add(new KeyList { Key = key, Action = action, HelpText = helpText, ModifierKeys = modifiers, IsGlobal = true });
        }

        public void RemoveGlobalShortcut(string title)
        {
            // Drops every shortcut registered under the title; an unknown title is ignored.
            _globalKeyList.Remove(title);
        }

        void WhoHasKeyFocus()
        {
            UIElement keyboardFocusElement = Keyboard.FocusedElement as UIElement;
            FrameworkElement focusedFrameworkElement = Keyboard.FocusedElement as FrameworkElement;

            // Logs only when focus has changed since the last logged element.
            if (this._keyboardFocusElement != keyboardFocusElement)
            {
                // A null focus is logged but not stored, so it is reported again on each key press
                // until some element gains focus.
                if (keyboardFocusElement == null)
                {
                    Logger.LogInformation("KeyboardFocus: {null}");
                    return;
                }

                if (focusedFrameworkElement != null)
                {
                    Logger.LogInformation("KeyboardFocus: {0} Name={1}", keyboardFocusElement, focusedFrameworkElement.Name);
                }
                else
                {
                    Logger.LogInformation("KeyboardFocus: {0}", keyboardFocusElement);
                }

                _keyboardFocusElement = keyboardFocusElement;
            }
        }

        // it helps the keyboard shortcuts not target 
        // the application when input controls have the focus
        bool InputControlHasKeyFocus(KeyEventArgs args)
        {
            // if the keyboard focus is on a text box or a menu item,
            // then we don't want to process the key. This ensures
            // that users can still type into an edit control.
            //
            FrameworkElement focusedFE = Keyboard.FocusedElement as FrameworkElement;
            if (null != focusedFE)
            {
                bool hasFocus = false;
                // Matches on the short name of the runtime type, so only controls whose class is
                // named exactly TextBox, MenuItem or ItemsTextBox count; subclasses with other
                // names do not.
                string strType = focusedFE.GetType().Name;
                if ((strType == "TextBox") || (strType == "MenuItem") || (strType == "ItemsTextBox"))
                {
                    hasFocus = true;
                }
                else
                    hasFocus = false;

                    // on escape in an input control, move the focus up to a focusable parent
                    if (hasFocus && args.Key == Key.Escape)
                    {
                        // The walk starts at the logical parent and then continues through visual
                        // parents.
                        DependencyObject obj = focusedFE.Parent;

                        // walk up the parent tree until we find a UIElement that is focusable
                        while (obj != null)
                        {
                            UIElement element = obj as UIElement;
                            if (element != null)
                            {
                                if (element.Focusable)
                                {
                                    element.Focus();
                                    break;
                                }
                            }

                            obj = VisualTreeHelper.GetParent(obj);
                        }
                    }
                // Still true after Escape has moved the focus, so that Escape is not matched as a
                // shortcut or passed on to the clients.
                return hasFocus;
            }

            return false;
        }
    }
}
