/*
 * Reads the whole of Credits.txt from the application's base directory into CreditsInfo at
 * construction and shows it in a window whose title bar, built on load, has its minimize button
 * collapsed.
 */
using System;
using System.IO;
using System.Windows.Interop;
using P1WindowsFoundation.UiCommon;
using P1WindowsFoundation.UiTitleBar;
using P1WindowsFoundation.KeyboardManager;
using DalveRix.Logging;
using Caliburn.Micro;

namespace iXProcess.UiAbout;

class UiCreditsViewModel : UiWindow
{
    string _creditsInfo = "";

    public UiCreditsViewModel(IPreviewKeyboardHandler keyboardHandler) : base("Credits", "Credits", keyboardHandler)
    {
        ShowCreditsInfo();
    }

    protected override void OnViewLoaded(object view)
    {
        // Built at load time; its setter raises nothing, so the change is announced explicitly.
        TitleBar = new TitleBarViewModel(this, () => TryCloseAsync(), false, "");
        TitleBar.MinimizeButtonVisibility = System.Windows.Visibility.Collapsed;
        NotifyOfPropertyChange(nameof(TitleBar));

        base.OnViewLoaded(view);
    }

    public void ShowCreditsInfo()
    {
        try
        {
            var creditsFile = (AppDomain.CurrentDomain.BaseDirectory ?? ".") + "Credits.txt";
            string creditStr;
            if (File.Exists(creditsFile))
            {
                creditStr = File.ReadAllText(creditsFile);
            }
            else
            {
                // A missing file is not treated as an error: placeholder text is shown and the
                // expected path is logged.
                creditStr = "Could not find credits file";
                Logger.LogInformation("{0} with name {1}" , creditStr, creditsFile);
            }
            CreditsInfo = creditStr;
        }
        catch (Exception e)
        {
            // A read failure shows a different placeholder from a missing file, so the two cases
            // stay distinct in the view.
            CreditsInfo = "Credits are not available";
            Logger.LogWarning("Credits could not be found. " + e.Message);
        }
    }

    public string CreditsInfo
    {
        get
        {
            return _creditsInfo;
        }
        set
        {
            _creditsInfo = value;
            NotifyOfPropertyChange(() => CreditsInfo);
        }
    }

    public void OnReturn()
    {
        TryCloseAsync();
    }

    public TitleBarViewModel TitleBar { get; private set; }
}
