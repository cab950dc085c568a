/*
 * Performs the global setup after startup: initializes the popup and progress bar services, logs
 * the version, connects the image engine logger and opens the main window. It then warns when
 * another process with the same name is running and passes an empty action and Terminate as the
 * two answer callbacks.
 */
using Caliburn.Micro;

using DalveRix.Logging;
using DalveRix.Utils;

using ObvoNo.Model;
using ObvoNo.Utility;

using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiProgressBarDialog;
using Apartment = P1WindowsFoundation.UiProgressBarDialog.Apartment;

using System.Windows;
using P1WindowsFoundation.Logging;
using P1WindowsFoundation.KeyboardManager;

namespace ObvoNo;

internal class GlobalConfigurator
{
    public GlobalConfigurator(ApplicationVersion version, StartupEventArgs args)
    {
        WindowManager windowManager = new ();
        PopupMessage.Init(new MessageBoxService(windowManager, "MessageBoxTitle", "MessageBoxMessage"));
        MultiProgressBar.Initialize(Apartment.ProgressViewModel.Create(new GlobalKeyboardManager()));

        Logger.LogInformation($"ObvoNo Version: { SemanticVersion.Version} {version.releaseType}");

        PopupMessage.AppIsReady = true;

        ImageEngine.Contract.EntryPoint.SetLogger(new ImageEngineLogger());

        // Show main window
        var vm = new TimeAndPlaceViewModel();
        // The returned task is not awaited, so the duplicate-instance check below runs while the
        // window opens.
        windowManager.ShowWindowAsync(vm);

        var proc = System.Diagnostics.Process.GetCurrentProcess();
        if (System.Diagnostics.Process.GetProcesses().Count(p => p.ProcessName == proc.ProcessName) > 1)
        {
            var msg = "Another instance of " + proc.ProcessName + " is already running,\nwhich can lead to highly unpredictable results\n\nIt is strongly recommended to run only one instance.\n\nIf it cannot be terminated, a restart of the computer should help\n\nContinue anyway?";
            PopupMessage.ShowYesNo(-1,
                "Warning",
                msg,
                () => { },
                Terminate);

        }
    }

    /// <summary>
    /// Set on the first Terminate call and never cleared.
    /// </summary>
    private bool _isTerminating;

    public void Terminate()
    {
        Logger.LogInformation("Terminating application");

        // The flag lets the shutdown steps run only on the first call; later calls still log and
        // then return.
        if (_isTerminating)
            return;

        _isTerminating = true;

        Termination.Terminate();

        foreach (Window w in Application.Current.Windows)
        {
            w.Close();
        }
    }
}
