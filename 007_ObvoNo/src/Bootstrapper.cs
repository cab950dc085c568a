/*
 * Configures Caliburn.Micro for the app: the constructor calls Initialize, which leads to
 * Configure, and OnStartup builds version info and hands it to GlobalConfigurator, whose
 * constructor opens the main window. Configure changes two framework conventions for the whole
 * app: when bindings push values to view models, and how a view is found for a view model.
 */
using Caliburn.Micro;

using ImageEngine.Contract;

using DalveRix.Logging;
using DalveRix.Utils;

using ObvoNo.Model;
using ObvoNo.Utility;

using P1WindowsFoundation.UiMessageBox;
using P1WindowsFoundation.UiProgressBarDialog;

using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using P1WindowsFoundation.Logging;
using P1WindowsFoundation.KeyboardManager;

namespace ObvoNo;

internal class Bootstrapper : BootstrapperBase
{
    public Bootstrapper() : base(true)
    {
        Logger.LogInformation("Caliburn logging is disabled - enable in Bootstrapper.cs");
        Initialize();
    }

    protected override void OnStartup(object sender, StartupEventArgs e)
    {
        var version = Assembly.GetExecutingAssembly().GetName().Version;
        Logger.LogDebug(version?.ToString());
        SemanticVersion.InitVersion(version!);

        // Set Application version info.
        ApplicationVersion appVersion = new ApplicationVersion();
        appVersion.major = SemanticVersion.Version.Major;
        appVersion.minor = SemanticVersion.Version.Minor;
        appVersion.build = SemanticVersion.Version.Build;
        appVersion.copyright = "© 2025";
        // The release label is Beta unless the assembly version is 0.0.0, which is treated as a
        // Debug build.
        appVersion.releaseType = "Beta";

        if (appVersion.major == 0 && appVersion.minor == 0 && appVersion.build == 0)
        {
            appVersion.releaseType = "Debug";
        }

        new GlobalConfigurator(appVersion, e);
    }

    protected override void Configure()
    {
        Logger.LogInformation("Modify TextBoxes to only update when losing focus");
        // Registering this assembly lets the view locator find views defined in the message box
        // library.
        AssemblySource.Instance.Add(typeof(MessageBoxView).Assembly);

        // TextBox bindings update the view model only when focus leaves the box, so a half-typed
        // value is not pushed on every keystroke; all other bindings update on each change.
        ConventionManager.ApplyUpdateSourceTrigger = (bindableProperty, element, binding, info) =>
        {
            if (element is TextBox)
            {
                binding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
            }
            else
            {
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            }
        };

        var defaultLocator = ViewLocator.LocateTypeForModelType;
        ViewLocator.LocateTypeForModelType = (modelType, displayLocation, context) =>
        {
            var viewType = defaultLocator(modelType, displayLocation, context);
            // Walks up the inheritance chain, so a view model with no view of its own uses the
            // view of its nearest base type that has one; the result can still be null after
            // object is tried.
            while (viewType == null && modelType != typeof(object))
            {
                modelType = modelType?.BaseType;
                viewType = defaultLocator(modelType, displayLocation, context);
            }
            return viewType;
        };
    }
}
