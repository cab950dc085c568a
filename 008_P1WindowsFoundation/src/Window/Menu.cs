/*
 * Builds a WPF MenuItem with a localized title and fills it with child items. Option items are
 * checkable and bound to a bool property of the view model. Action items run a delegate. When an
 * item has a key, its shortcut is registered globally through the keyboard handler if one was
 * given. Otherwise the shortcut is stored in DynamicMenuKeys under the menu title. Clicks and
 * shortcuts act only while the child item is enabled. IsVisible shows or collapses the whole
 * MenuItem and calls overridable hooks.
 */
using Caliburn.Micro;
using DalveRix.Localization;
using DalveRix.Logging;
using P1WindowsFoundation.KeyboardManager;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace P1WindowsFoundation.Window
{
    public class Menu : PropertyChangedBase
    {
        private KeyboardUtils _keyboardUtils;
        /// <summary>
        /// Decides where shortcuts go: set means global registration, null means DynamicMenuKeys.
        /// </summary>
        private IPreviewKeyboardHandler _keyboardHandler;

        public bool IsEnabled { get; set; } = true;
        /// <summary>
        /// Keyed by menu Title; each list holds that menu's shortcuts in the order they were added.
        /// </summary>
        public Dictionary<string, List<KeyList>> DynamicMenuKeys { get; set; } = new Dictionary<string, List<KeyList>>();

        public Menu(string title, PropertyChangedBase viewModel, IPreviewKeyboardHandler keyboardHandler = null)
        {
            // The localized title is the header and also the key that groups this menu's
            // shortcuts.
            Title = Strings.Lookup("Menu.Title", title);
            ViewModel = viewModel;
            _keyboardHandler = keyboardHandler;
            MenuItem = new MenuItem() { Header = Title };
            _keyboardUtils = new KeyboardUtils();
        }

        public string Title { get; }

        public PropertyChangedBase ViewModel { get; set; }

        public MenuItem MenuItem { get; protected set; }

        private bool _isVisible = true;
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // Set returns true only on a real change, so setting true twice calls OnVisible
                // once; the initial true runs no hook.
                if (Set(ref _isVisible, value))
                {
                    if (value)
                    {
                        if (MenuItem != null) { MenuItem.Visibility = Visibility.Visible; }

                        OnVisible();
                    }
                    else
                    {
                        if (MenuItem != null) { MenuItem.Visibility = Visibility.Collapsed; }

                        OnInvisible();
                    }
                }
            }
        }

        /// <summary>
        /// IsChecked is bound to boolPropertyName on the ViewModel as it is at this call, so
        /// changing ViewModel later does not rebind existing items.
        /// </summary>
        public MenuItem AddOptionMenu(string menuName, string boolPropertyName, Key key = Key.None, ModifierKeys modifiers = ModifierKeys.None, string helpText = "")
        {
            // convert keys to string
            string keyStr = _keyboardUtils.ConvertKeysToString(key, modifiers);

            var menu = new MenuItem()
            {
                Header = Strings.Lookup("MenuItem.Header", menuName),
                IsCheckable = true,
                InputGestureText = keyStr
            };

            // A tooltip is added only when help text is given.
            if (!string.IsNullOrEmpty(helpText))
            {
                menu.ToolTip = Strings.Lookup("Shortcut.HelpText", helpText);
            }
            Binding binding = new Binding(boolPropertyName)
            {
                Source = ViewModel,
            };
            BindingOperations.SetBinding(menu, MenuItem.IsCheckedProperty, binding);

            // A shortcut cannot click the item, so it flips the bound source property through
            // ToggleValue instead.
            Action toggleValue = () =>
            {
                ToggleValue(menu);
            };

            if (key != Key.None)
            {
                // Without help text, the shortcut's help falls back to the localized header, which
                // is then looked up again under Shortcut.HelpText.
                if (helpText == "") { helpText = Strings.Lookup("MenuItem.Header", menuName); }
                KeyList keys = new KeyList()
                {
                    Key = key,
                    Action = toggleValue,
                    HelpText = Strings.Lookup("Shortcut.HelpText", helpText),
                    ModifierKeys = modifiers
                };
                AddMenuKeysToDict(keys);
            }

            MenuItem.Items.Add(menu);

            return menu;
        }

        /// <summary>
        /// Action items run the action from both a click and a shortcut, each time only while the
        /// item is enabled.
        /// </summary>
        public MenuItem AddActionMenu(string menuName, Action action, Key key = Key.None, ModifierKeys modifiers = ModifierKeys.None, string helpText = "", DrawingImage icon = null)
        {
            string keyStr = _keyboardUtils.ConvertKeysToString(key, modifiers);

            var menu = new MenuItem()
            {
                Header = Strings.Lookup("MenuItem.Header", menuName),
                InputGestureText = keyStr,
            };

            if (!string.IsNullOrEmpty(helpText))
            {
                menu.ToolTip = Strings.Lookup("Shortcut.HelpText", helpText);
            }

            if (icon != null)
            {
                // Centres the drawing in the icon slot.
                menu.Icon = new System.Windows.Controls.Image { Source = icon, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center};
            }

            // The shortcut wrapper checks IsEnabled at the moment the key is pressed, not when it
            // is registered.
            Action doAction = () =>
            {
                PerformAction(menu, action);
            };

            if (key != Key.None)
            {
                if (helpText == "") { helpText = Strings.Lookup("MenuItem.Header", menuName); }
                KeyList keys = new KeyList()
                {
                    Key = key,
                    Action = doAction,
                    HelpText = Strings.Lookup("Shortcut.HelpText", helpText),
                    ModifierKeys = modifiers
                };
                AddMenuKeysToDict(keys);
            }

            menu.Click += (object sender, RoutedEventArgs args) =>
            {
                if (menu.IsEnabled)
                {
                    action();
                }
            };

            MenuItem.Items.Add(menu);

            return menu;
        }

        public Separator AddMenuSeparator()
        {
            Separator sep = new Separator();
            // If a subclass has set MenuItem to null, the separator is still returned but is not
            // added anywhere.
            MenuItem?.Items.Add(sep);
            return sep;
        }

        protected virtual void OnVisible()
        {
        }

        protected virtual void OnInvisible()
        {
        }

        private void PerformAction(MenuItem menu, Action action)
        {
            if (menu.IsEnabled)
            {
                action();
            }
        }

        private void ToggleValue(MenuItem menu)
        {
            if (menu.IsEnabled)
            {
                // Takes the current check state and writes its opposite into the source property
                // named by the binding path. For example, path "ShowGrid" at true becomes false,
                // and the binding then unchecks the item. A dotted path resolves to no property,
                // and nothing changes.
                bool currentValue = (bool)menu.GetValue(MenuItem.IsCheckedProperty);

                var bindingExpression = System.Windows.Data.BindingOperations.GetBindingExpression(menu, MenuItem.IsCheckedProperty);
                if (bindingExpression != null)
                {
                    var dataItem = bindingExpression.DataItem;
                    var type = dataItem.GetType();
                    var prop = type.GetProperty(bindingExpression.ParentBinding.Path.Path);
                    if (prop != null)
                    {
                        prop.SetValue(dataItem, !currentValue);
                    }
                }
            }
        }

        private void AddMenuKeysToDict(KeyList keys)
        {
            if (_keyboardHandler != null)
            {
                // Global shortcuts go to the handler under this menu's title and are not kept in
                // DynamicMenuKeys.
                keys.IsGlobal = true;
                _keyboardHandler.AddGlobalShortcut(Title, keys.Key, keys.Action, keys.HelpText, keys.ModifierKeys);
            } 
            else
            {
                keys.IsGlobal = false;
                List<KeyList> keyLists = new List<KeyList>();
                // The first shortcut for a title starts a new list. Later ones are appended, so
                // two keyed items in menu "View" leave both under DynamicMenuKeys["View"].
                if (!DynamicMenuKeys.TryGetValue(Title, out keyLists)) // key does not exist
                {
                    keyLists = new List<KeyList>();
                    keyLists.Add(keys);
                    DynamicMenuKeys.Add(Title, keyLists);
                } 
                else
                {
                    keyLists.Add(keys);
                    DynamicMenuKeys[Title] = keyLists;
                }
            }
        }

    }
}
