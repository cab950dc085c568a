/*
 * Splash window code-behind that loads the XAML and exposes a write-only Text setting the progress
 * label, so it must be written on the window's own thread.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace iXProcess.UiSplashScreen;

/// <summary>
/// Interaction logic for SplashScreen.xaml
/// </summary>
public partial class SplashScreen
{
    public SplashScreen()
    {
        InitializeComponent();
    }

    public string Text
    {
        set
        {
            ProgressText.Text = value;
        }
    }
}
