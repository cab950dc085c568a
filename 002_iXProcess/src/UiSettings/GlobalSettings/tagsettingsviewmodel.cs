/*
 * Edits the UI configuration's tag list as numbered text rows. GetList turns the stored strings
 * into TagObject rows keyed "1:", "2:", and so on. OnSave writes the row titles back in order.
 * OnRestore resets the list to its default and rebuilds the rows, and list-change events also
 * rebuild them. TextBoxEnterUpdate lets Enter commit a row's text and move focus out of the box.
 */
using Caliburn.Micro;


using iXProcess.EventGroups;
using iXProcess.UiMainWindow;


using DalveRix.DataEvents;


using P1WindowsFoundation.Window;


using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace iXProcess.UiSettings.GlobalSettings
{
    class TagSettingsViewModel : ClosableViewModel , IDataEventHandler
    {
        UiConfigurationEventGroup _uiConfigurationEventGroup;
        DataEventDispatcher _dataEventDispatcher;

        private enum EventId
        {
            kTagList
        }


        BindableCollection<TagObject> _tags = new BindableCollection<TagObject>();

        public BindableCollection<TagObject> Tags
        {
            get { return _tags; }
            // This setter raises no change notice; GetList calls NotifyOfPropertyChange itself.
            set { _tags = value; }
        }


        public TagSettingsViewModel(UiConfigurationEventGroup  uiConfigurationEventGroup) : base("Close")
        {
            _uiConfigurationEventGroup = uiConfigurationEventGroup;
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            _uiConfigurationEventGroup.TagList.Subscribe(_dataEventDispatcher, (int)EventId.kTagList);

            GetList();
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            if (clientId == (int)EventId.kTagList)
            {
                // The rows are rebuilt, so tags restored or imported in the settings show here and
                // a later Save does not write the old ones back.
                GetList();
            }
        }


        private void GetList()
        {
            List<string> el = _uiConfigurationEventGroup.TagList.Data;
            Tags.Clear();


            int i = 1;
            foreach (string s in el)
            {
                Tags.Add(new TagObject()
                {
                    Title = s ?? "",  //just for the rare case where the databas contains a null string
                    Key = $"{i}:"
                });

                i++;
            }

            NotifyOfPropertyChange(nameof(this.Tags));
        }

        public void OnSave()
        {
            // Titles are saved in row order; the "n:" keys are display-only and are not stored.
            List<string> el = new List<string>();
            foreach (TagObject to in Tags)
            {
                el.Add(to.Title);
            }

            _uiConfigurationEventGroup.TagList.Data = el;
        }

        public void OnRestore()
        {
            // The stored list is reset first, so the rebuilt rows show the default tags.
            _uiConfigurationEventGroup.TagList.SetToDefault();

            GetList();
        }

        public void TextBoxEnterUpdate(ActionExecutionContext context)
        {
            KeyEventArgs args = context.EventArgs as KeyEventArgs;
            TextBox textboxSender = context.Source as TextBox;
            // Events from anything other than a TextBox are ignored.
            if (textboxSender == null) return;
            

            if (args.Key == Key.Enter)
            {
                var prop = TextBox.TextProperty;

                var binding = BindingOperations.GetBindingExpression(textboxSender, prop);

                // Pushes the typed text into the bound title immediately, then drops keyboard
                // focus.
                if (binding != null) { binding.UpdateSource(); Keyboard.ClearFocus(); }

                // Walks up from the text box, first to its logical parent and then through visual
                // parents, and focuses the first focusable element. If none is found, focus stays
                // cleared.
                for(DependencyObject dependencyObject = textboxSender.Parent; dependencyObject != null; dependencyObject = VisualTreeHelper.GetParent(dependencyObject))
                {
                    if(dependencyObject is UIElement ui && ui.Focusable)
                    {
                        ui.Focus();
                        break;
                    }
                }
            }
        }

    }
}
