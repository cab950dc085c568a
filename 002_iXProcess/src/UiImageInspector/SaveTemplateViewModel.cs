/*
 * View model for a small dialog that asks for a template name and hands control back to its owner
 * on save. The owner sets OnClose before showing it. OnSave runs that callback first, so the owner
 * can read TemplateName while the dialog is still open, and then closes the window. Each
 * TemplateName change also refreshes CanSave, which is false only for an empty name. OnCancel
 * closes without calling back.
 */
using Caliburn.Micro;
using DalveRix;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1.ImageSdk;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiTitleBar;
using RestoreWindowPlace;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using iXProcess.ImageAdjustment;
using iXProcess.Project;
using iXProcess.UiSettings;
using iXProcess.EventGroups;


namespace iXProcess.UiImageInspector
{
    class SaveTemplateViewModel : UiWindow
    {
        /// <summary>
        /// Callback run by OnSave before the window closes. If it is left null, saving only closes
        /// the dialog.
        /// </summary>
        public Action OnClose = null;

        private string _templateName = "";
        public SaveTemplateViewModel(string windowId, string title, IPreviewKeyboardHandler keyboardHandler)
          : base(windowId, title, keyboardHandler)
        {
        }   

        public string TemplateName
        {
            get => _templateName; set
            {
                _templateName = value;
                this.NotifyOfPropertyChange(() => this.TemplateName);
                // CanSave depends on TemplateName, so bound controls are told here to read it
                // again.
                this.NotifyOfPropertyChange(() => this.CanSave);
            }
        }

        /// <summary>
        /// On Enter, commits the TextBox text to its bound source and clears keyboard focus. It
        /// then moves focus to the nearest focusable ancestor, so the edit is applied and focus
        /// leaves the box.
        /// </summary>
        public void TextBoxEnterUpdate(ActionExecutionContext context)
        {
            KeyEventArgs keyEventArgs = context.EventArgs as KeyEventArgs;
            TextBox textBox = context.Source as TextBox;
            if (textBox == null)
                return;

            if (keyEventArgs.Key == Key.Enter)
            {
                DependencyProperty property = TextBox.TextProperty;
                BindingExpression bindingExpression = BindingOperations.GetBindingExpression(textBox, property);
                if (bindingExpression != null)
                {
                    bindingExpression.UpdateSource();
                    Keyboard.ClearFocus();
                }

                // Starts at the logical Parent, follows visual parents from there, and stops at
                // the first focusable element.
                for (DependencyObject dependencyObject = textBox.Parent; dependencyObject != null; dependencyObject = VisualTreeHelper.GetParent(dependencyObject))
                {
                    UIElement uiElement = dependencyObject as UIElement;
                    if (uiElement != null && uiElement.Focusable)
                    {
                        uiElement.Focus();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Null or whitespace names count as non-empty here. Only the exact empty string disables
        /// saving.
        /// </summary>
        public bool CanSave { get => TemplateName != ""; }
        public void OnSave()
        {
            if (OnClose != null)
                OnClose();
            TryCloseAsync();
        }
        public void OnCancel()
          {
            TryCloseAsync();
          }
        }


}
