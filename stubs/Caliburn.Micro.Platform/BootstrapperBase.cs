// Stands in for Caliburn.Micro's BootstrapperBase (WPF platform part): hooks the application's start
// and exit, runs Configure once, and sends Caliburn's UI-thread calls to the WPF dispatcher.
using System.Reflection;
using System.Windows;

namespace Caliburn.Micro;

public abstract class BootstrapperBase
{
    private readonly bool _useApplication;
    private bool _isInitialized;

    protected BootstrapperBase(bool useApplication = true) => _useApplication = useApplication;

    protected Application Application { get; private set; }

    public void Initialize()
    {
        if (_isInitialized) return;
        _isInitialized = true;
        PlatformProvider.Current = new XamlPlatformProvider();
        foreach (var assembly in SelectAssemblies())
            if (!AssemblySource.Instance.Contains(assembly))
                AssemblySource.Instance.Add(assembly);
        if (_useApplication && Application.Current != null)
        {
            Application = Application.Current;
            Application.Startup += OnStartup;
            Application.Exit += OnExit;
            Application.DispatcherUnhandledException += OnUnhandledException;
        }
        Configure();
    }

    /// <summary>
    /// This stub searches the entry assembly, while Caliburn's default returns the assembly that
    /// declares the bootstrapper's type; the two differ when the bootstrapper sits in a library.
    /// </summary>
    protected virtual IEnumerable<Assembly> SelectAssemblies() =>
        new[] { Assembly.GetEntryAssembly() }.Where(a => a != null);

    protected virtual void Configure() { }
    protected virtual void OnStartup(object sender, StartupEventArgs e) { }
    protected virtual void OnExit(object sender, EventArgs e) { }
    protected virtual void OnUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) { }
}
