/*
 * Starts the Caliburn.Micro application. The constructor registers extra text encodings and calls
 * Initialize, which runs Configure. Configure makes text boxes update their bindings when they
 * lose focus, and lets a view model use its base type's view. OnStartup then sets the shutdown
 * mode and builds version data from the assembly version. It shows the splash screen while the
 * configurator is built and closes it once construction returns.
 */
using Caliburn.Micro;
using iXProcess.UiSplashScreen;
using DalveRix.Logging;
using DalveRix.Utils;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace iXProcess;

internal class Bootstrapper : BootstrapperBase
{
  /// <summary>
  /// Passing true ties the bootstrapper to the WPF Application's startup and exit events.
  /// </summary>
  public Bootstrapper() : base(true) {
    Logger.LogDebug("Caliburn logging is disabled - enable in Bootstrapper.cs");
    // Makes code-page encodings beyond the built-in ones available to Encoding lookups.
    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    Initialize();
  }
  protected override void OnStartup(object sender, StartupEventArgs e) {
    Application.Current.ShutdownMode = ShutdownMode.OnLastWindowClose; // default setting to shut down application

    SemanticVersion.InitVersion(Assembly.GetExecutingAssembly().GetName().Version);
    ApplicationVersion version;
    version.major = SemanticVersion.Version.Major;
    version.minor = SemanticVersion.Version.Minor;
    version.build = SemanticVersion.Version.Build;
    version.copyright = "© 2026";
    version.releaseType = "";
    // A version of 0.0.0 is labeled Debug; any other version keeps an empty release type.
    if (version.major == 0 && version.minor == 0 && version.build == 0) {
      version.releaseType = "Debug";
    }
    SplashScreenController splashScreen = new SplashScreenController(version.major, version.minor, version.build, version.releaseType, version.copyright);
    IXProcessConfigurator ixProcess = new IXProcessConfigurator(splashScreen, version, e);
    splashScreen.CloseSplashScreen();
  }

  protected override void Configure() {
    Logger.LogDebug("Modify TextBoxes to only update when losing focus");
    AssemblySource.Instance.Add(typeof(P1WindowsFoundation.UiMessageBox.MessageBoxView).Assembly);
    ConventionManager.ApplyUpdateSourceTrigger = (bindableProperty, element, binding, info) => {
      if (element is TextBox)  // text boxes only update when losing focus
        binding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
      else
        binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
    };
    // The default locator is kept so the wrapper can fall back on it. For example, a model whose
    // own view is missing gets its base class's view. The search ends at object and returns null
    // if no view is found.
    var defaultLocator = ViewLocator.LocateTypeForModelType;
    ViewLocator.LocateTypeForModelType = (modelType, displayLocation, context) => {
      var viewType = defaultLocator(modelType, displayLocation, context);
      while (viewType == null && modelType != typeof(object)) {
        modelType = modelType.BaseType;
        viewType = defaultLocator(modelType, displayLocation, context);
      }
      return viewType;
    };
  }
}
