/*
 * Static helpers that bring a window view model to the front, close it, or register its view with
 * the running App as a top window. OpenWindowWithModel either opens a new view for an inactive
 * model or raises and restores the view it already has.
 */
using System.Windows;
using Caliburn.Micro;
using P1WindowsFoundation.UiCommon;
using IWindowManager = Caliburn.Micro.IWindowManager;

namespace iXProcess.UiCommon
{
    /// <summary>
    /// A class with utility functions for managing a windows' lifetime
    /// </summary>
    static class WindowManagement
    {
        public static void OpenWindowWithModel(UiWindow viewModel, IWindowManager windowManager)
        {
            if (viewModel == null)
                return;
            Window view = null;
            // For an inactive model a new view is shown asynchronously and view stays null, so the
            // activation below runs only for an already active model.
            if (!viewModel.IsActive)
            {
                // activate the popup by opening a new view for the model
                windowManager.ShowWindowAsync(viewModel);
            }
            else
            {
                view = viewModel.GetView() as Window;
            }

            if (view == null)
                return;

            view.Activate();
        
            // Un-minimize
            if (view.WindowState == WindowState.Minimized)
                view.WindowState = WindowState.Normal;
        }

        public static void CloseWindow(UiWindow window)
        {
            // Only an active window is asked to close, and the returned task is not awaited.
            if (window.IsActive)
                window.TryCloseAsync();
        }

        public static void HideUponDeactivation(UiWindow viewModel)
        {
            if (!(viewModel.GetView() is Window view))
                return;

            // A null Application.Current casts to null and is skipped by the check below.
            var app = (App)Application.Current;
            if (app != null)
                app.AddTopWindow(view);
        }
    }
}
