/*
 * Code-behind for the main menu view; its constructor only loads the XAML-defined layout.
 */
using iXProcess.EventGroups;
using iXProcess.Project;
using System.Windows;
using System.Windows.Controls;
using CheckBox = System.Windows.Controls.CheckBox;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;


namespace iXProcess.UiMainWindow;

/// <summary>
/// Interaction logic for MainMenuView.xaml
/// </summary>
public partial class MainMenuView
{
    public MainMenuView()
    {
        // Builds the controls declared in the XAML markup.
        InitializeComponent();

    }
}
