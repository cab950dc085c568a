/*
 * Routes keyboard events from the preview stage to registered shortcuts and client handlers.
 * OnPreviewKeyDown ignores keys while a text-input control has focus. Otherwise it turns the
 * pressed key and current modifiers into text and compares that text with every registered global
 * shortcut. The first match runs its action, marks the event handled and stops further routing;
 * only when nothing matches is the key passed to each client in registration order. Key-up events
 * skip the shortcut table and go straight to the clients, and IsEnabled switches all of this off
 * at once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace P1WindowsFoundation.KeyboardManager;

public class GlobalKeyboardManager : IPreviewKeyboardHandler, P1WindowsFoundation.KeyboardManager.IKeyboardHandler
{
    public bool IsEnabled { get; set; } = true;

    /// <summary>
    /// Clients receive key events in the order they were added; the list accepts duplicates, and a
    /// duplicated client is called once per entry.
    /// </summary>
    private readonly List<IKeyboardHandler> _clientList = new List<IKeyboardHandler>();

    public GlobalKeyboardManager()
    {
    }

    public void AddClient(IKeyboardHandler client)
    {
        _clientList.Add(client);
    }

    public void RemoveClient(IKeyboardHandler client)
    {
        _clientList.Remove(client);
    }

    /// <summary>
    /// Shortcuts are grouped by title, so one title can hold several key bindings and removing a
    /// title drops all of them.
    /// </summary>
    private Dictionary<string, List<KeyList>> _globalKeyList { get; set; } = new();
    private UIElement _keyboardFocusElement = null;

    public void OnPreviewKeyDown(KeyEventArgs args)
    {
        if (!IsEnabled)
            return;

        var utility = new KeyboardUtils();

        if (utility.InputControlHasKeyFocus(args))
            return;

        var modifiers = Keyboard.Modifiers;
        var key = utility.ConvertKeysToString(args.Key, modifiers);

        foreach (List<KeyList> listKeys in _globalKeyList.Values)
        {
            foreach (KeyList keyList in listKeys)
            {
                // Both sides go through the same conversion, so a binding registered as Ctrl+S
                // matches S pressed with exactly the Control modifier, not with Ctrl+Shift.
                if (utility.ConvertKeysToString(keyList.Key, keyList.ModifierKeys) == key)
                {
                    if (keyList.Action != null)
                    {
                        keyList.Action.Invoke();
                    }

                    // A match counts as handled even when its action is null, so clients never see
                    // that key.
                    args.Handled = true;
                    return;
                }
            }
        }

        foreach (IKeyboardHandler client in _clientList)
        {
            client.OnKeyDown(args);
        }
    }

    public void OnPreviewKeyUp(KeyEventArgs args)
    {
        if (!IsEnabled)
            return;

        var utility = new KeyboardUtils();
        if (utility.InputControlHasKeyFocus(args))
            return;

        foreach (IKeyboardHandler client in _clientList)
        {
            client.OnKeyUp(args);
        }

    }

    /// <summary>
    /// Direct key events do nothing beyond the IsEnabled check; the work is done in the preview
    /// handlers.
    /// </summary>
    public void OnKeyDown(KeyEventArgs args)
    {
        if (!IsEnabled)
            return;
    }

    public void OnKeyUp(KeyEventArgs args)
    {
        if (!IsEnabled)
            return;
    }

    public void AddGlobalShortcut(string title, Key key, Action action, string helpText = "", ModifierKeys modifiers = ModifierKeys.None)
    {
        var shortcut = new KeyList
        {
            Key = key,
            HelpText = DalveRix.Localization.Strings.Lookup("Shortcut.HelpText", helpText),
            Action = action,
            ModifierKeys = modifiers,
            IsGlobal = true
        };

        var keyList = new List<KeyList>();
        // Append to the title's existing list or create a new one, so repeated calls with the same
        // title accumulate bindings.
        if (!_globalKeyList.TryGetValue(title, out keyList))
        {
            keyList = new List<KeyList>();
            keyList.Add(shortcut);
            _globalKeyList.Add(title, keyList);
        }
        else
        {
            keyList.Add(shortcut);
            _globalKeyList[title] = keyList;
        }
    }

    public void RemoveGlobalShortcut(string title)
    {
        _globalKeyList.Remove(title);
    }

    public Dictionary<string, List<KeyList>> GetGlobalKeys()
    {
        // Returns the live dictionary, so a caller that changes it changes the shortcuts in use.
        return _globalKeyList;
    }

    /// <summary>
    /// Logs the focused element, with its Name when it is a FrameworkElement, only when focus has
    /// moved since the last logged element. A null focus is logged but not remembered.
    /// </summary>
    private void WhoHasKeyFocus()
    {
        var focusElement = Keyboard.FocusedElement as UIElement;
        var focusFrame = Keyboard.FocusedElement as FrameworkElement;

        if (_keyboardFocusElement != focusElement)
        {
            if (focusElement == null)
            {
                DalveRix.Logging.Logger.LogInformation("KeyboardFocus: {null}");
                return;
            }

            if (focusFrame != null)
            {
                DalveRix.Logging.Logger.LogInformation($"KeyboardFocus: {focusElement} Name={focusFrame.Name}");
            }
            else
            {
                DalveRix.Logging.Logger.LogInformation($"KeyboardFocus: {focusElement}");
            }

            _keyboardFocusElement = focusElement;
        }
    }
}
