/*
 * Keyboard helpers used by the shortcut handling. One checks whether the focused element is a
 * text-input style control. The other turns a WPF key plus modifiers into a display string such as
 * "Ctrl+S". Key names come from the WinForms key converter, and any name containing "Oem" is
 * replaced by the character the current keyboard layout produces, read through two user32 calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;

namespace P1WindowsFoundation.KeyboardManager;

public class KeyboardUtils
{
    [DllImport("user32.dll")]
    public static extern int ToUnicode(uint virtualKeyCode, uint scanCode, byte[] keyboardState,
        [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder receivingBuffer,
        int bufferSize, uint flags);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool GetKeyboardState([Out] byte[] receivingBuffer);

    public bool InputControlHasKeyFocus(KeyEventArgs args)
    {
        var focusElement = Keyboard.FocusedElement;
        var focusFrame = Keyboard.FocusedElement as System.Windows.FrameworkElement;
        bool isInputControl = false;

        if (focusFrame != null)
        {
            string keyboardFocusType = focusFrame.GetType().Name;
            // The check uses the exact runtime type name, so a TextBox subclass with a different
            // class name is not treated as an input control.
            if (keyboardFocusType == "TextBox" || keyboardFocusType == "MenuItem" || keyboardFocusType == "ItemsTextBox")
            {
                isInputControl = true;
            }
            else
            {
                isInputControl = false;
            }

            // Escape inside an input control moves focus to the nearest focusable ancestor, first
            // the logical parent and then up the visual tree.
            if (isInputControl == true && args.Key == Key.Escape)
            {
                System.Windows.DependencyObject ancestor = focusFrame.Parent;

                while (ancestor != null)
                {
                    if (ancestor is System.Windows.UIElement element && element.Focusable)
                    {
                        element.Focus();
                        break;
                    }

                    ancestor = System.Windows.Media.VisualTreeHelper.GetParent(ancestor);
                }
            }
        }

        return isInputControl;
    }

    public string ConvertKeysToString(Key key, ModifierKeys modifier)
    {
        // No key gives an empty string with no modifier prefix.
        if (key == Key.None)
            return "";

        var modifierConverter = new ModifierKeysConverter();
        var modifierText = modifierConverter.ConvertToInvariantString(modifier);


        var keysConverter = new System.Windows.Forms.KeysConverter();
        // WPF keys are mapped through their virtual-key code to WinForms Keys, whose converter
        // names punctuation keys with an "Oem" prefix.
        var winFormsKey = (System.Windows.Forms.Keys)KeyInterop.VirtualKeyFromKey(key);
        var keyText = keysConverter.ConvertToInvariantString(winFormsKey);

        if (keyText.Contains("Oem"))
        {
            // Need to handle the special characters
            keyText = GetCharsFromKeys(winFormsKey, modifier == ModifierKeys.Shift, modifier == ModifierKeys.Alt);
        }

        string fullKey = "";

        // Without modifiers the key text stands alone; otherwise, for example, Control with S
        // gives "Ctrl+S".
        if (modifierText == "")
        {
            fullKey = keyText;
        }
        else
        {
            fullKey = $"{modifierText}+{keyText}";
        }

        return fullKey;
    }

    private static string GetCharsFromKeys(System.Windows.Forms.Keys keys, bool shift, bool altGr)
    {
        var buf = new StringBuilder(256);
        var keyboardState = new byte[256];

        // ToUnicode translates the virtual key using the current keyboard state, so the result
        // follows the active layout; the buffer holds up to 256 characters.
        GetKeyboardState(keyboardState);
        KeyboardUtils.ToUnicode((uint)keys, 0, keyboardState, buf, 256, 0);
        return buf.ToString();
    }
}
