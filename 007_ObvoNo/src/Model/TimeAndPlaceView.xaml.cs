/*
 * Code-behind for a WPF window that passes button, checkbox and mouse events on to the
 * TimeAndPlaceViewModel held in DataContext. Each handler looks up that view model at the moment
 * of the event and calls one of its methods, so the window keeps no state of its own. The handlers
 * return void and await nothing, so control returns to the UI as soon as each call returns. Two
 * handlers work without the view model: one commits a TextBox on Enter, and one copies a
 * TextBlock's text to the clipboard.
 */
using ObvoNo.View;
using Caliburn.Micro;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ObvoNo.Model;

public partial class TimeAndPlaceView : Window
{
    public TimeAndPlaceView()
    {
        this.InitializeComponent();
        // ProcessRenderMode is static, so this sets rendering for every window in the process, not
        // just this one; Default lets WPF use hardware rendering where it can.
        RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.Default;
    }

    private void GenerateGlobalPointsButton_Click
        (
        object sender,
        RoutedEventArgs e
        )
    {
        // The as-cast gives null if DataContext is unset or holds another type, and the click then
        // does nothing; every handler below uses this same guard.
        TimeAndPlaceViewModel timeSpaceViewModel = this.DataContext as TimeAndPlaceViewModel;
        if (timeSpaceViewModel != null)
        {
            // The call is made without await, so this click handler ends straight after it
            // returns.
            timeSpaceViewModel.GenerateGlobalGeoPointsAsync();
        }
    }

    private void GenerateLocalPointsButton_Click
        (
        object sender,
        RoutedEventArgs e
        )
    {
        TimeAndPlaceViewModel timeSpaceViewModel = this.DataContext as TimeAndPlaceViewModel;
        if (timeSpaceViewModel != null)
        {
            timeSpaceViewModel.GenerateLocalGeoPointsAsync();
        }
    }

    private void ClusterPointsButton_Click
        (
        object sender,
        RoutedEventArgs e
        )
    {
        TimeAndPlaceViewModel timeSpaceViewModel = this.DataContext as TimeAndPlaceViewModel;
        if (timeSpaceViewModel != null)
        {
            timeSpaceViewModel.ClusterGeoPointsAsync();
        }
    }

    private void ReseedButton_Click
        (
        object sender,
        RoutedEventArgs e
        )
    {
        TimeAndPlaceViewModel timeSpaceViewModel = this.DataContext as TimeAndPlaceViewModel;
        if (timeSpaceViewModel != null)
        {
            // Reseed is the one button call here without the Async suffix.
            timeSpaceViewModel.Reseed();
        }
    }

    private void TextBox_KeyDown
        (
        object sender,
        KeyEventArgs e
        )
    {
        // Keys other than Enter are left alone and keep routing as usual.
        if (e.Key == Key.Enter)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                // TextBox.Text bindings update their source on lost focus by default, so this
                // pushes the typed value to the view model at once, without leaving the box.
                textBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                // Marking the event handled stops it from routing further, so nothing else handles
                // this Enter press.
                e.Handled = true;
            }
        }
    }

    private void LoggedImageFilesButton_Click
        (
        object sender,
        RoutedEventArgs e
        )
    {
        TimeAndPlaceViewModel timeSpaceViewModel = this.DataContext as TimeAndPlaceViewModel;
        if (timeSpaceViewModel != null)
        {
            timeSpaceViewModel.ReadLoggedImageFilesAsync();
        }
    }

    /// <summary>
    /// Preview is the tunnelling event, so a right-click on the button runs this before the
    /// button's own handling, and it starts a compare rather than a read.
    /// </summary>
    private void Button_PreviewMouseRightButtonDown
        (
        object sender,
        MouseButtonEventArgs e
        )
    {
        TimeAndPlaceViewModel timeSpaceViewModel = this.DataContext as TimeAndPlaceViewModel;
        if (timeSpaceViewModel != null)
        {
            timeSpaceViewModel.CompareLoggedImageFilesAsync();
        }
    }

    private void ExifTabLogFileButton_Click
        (
        object sender,
        RoutedEventArgs e
        )
    {
        TimeAndPlaceViewModel timeSpaceViewModel = this.DataContext as TimeAndPlaceViewModel;
        if (timeSpaceViewModel != null)
        {
            timeSpaceViewModel.ReadExifTabLogFileAsync();
        }
    }

    private void IgiImageLogFilesButton_Click
        (
        object sender,
        RoutedEventArgs e
        )
    {
        TimeAndPlaceViewModel timeSpaceViewModel = this.DataContext as TimeAndPlaceViewModel;
        if (timeSpaceViewModel != null)
        {
            timeSpaceViewModel.ReadIgiImageLogsAsync();
        }
    }

    private void IgiImageLogFilesAndIIQsButton_Click
        (
        object sender,
        RoutedEventArgs e
        )
    {
        TimeAndPlaceViewModel timeSpaceViewModel = this.DataContext as TimeAndPlaceViewModel;
        if (timeSpaceViewModel != null)
        {
            timeSpaceViewModel.ReadIgiImageLogsAndIIQsAsync();
        }
    }

    private void IIQsMetadataButton_Click
        (
        object sender, 
        RoutedEventArgs e
        )
    {
        TimeAndPlaceViewModel timeSpaceViewModel = this.DataContext as TimeAndPlaceViewModel;
        if (timeSpaceViewModel != null)
        {
            timeSpaceViewModel.ReadIIQsMetadataAsync();
        }
    }

    private void LocationsFileButton_Click
        (
        object sender, 
        RoutedEventArgs e
        )
    {
        TimeAndPlaceViewModel timeSpaceViewModel = this.DataContext as TimeAndPlaceViewModel;
        if (timeSpaceViewModel != null)
        {
            timeSpaceViewModel.ReadLocationsFileAsync();
        }

    }

    private void ExportImageLogButton_Click
        (
        object sender, 
        RoutedEventArgs e
        )
    {
        TimeAndPlaceViewModel timeSpaceViewModel = this.DataContext as TimeAndPlaceViewModel;
        if (timeSpaceViewModel != null)
        {
            // The true argument is passed through as is; its meaning lies in ExportLogContent.
            timeSpaceViewModel.ExportLogContent(true);
        }
    }

    private void TileModeCheckBox_Click(object sender, RoutedEventArgs e)
    {
        TimeAndPlaceViewModel timeSpaceViewModel = this.DataContext as TimeAndPlaceViewModel;
        if (timeSpaceViewModel != null)
        {
            // Toggling the checkbox repeats the same read as LoggedImageFilesButton_Click, so the
            // logged files load again after each click.
            timeSpaceViewModel.ReadLoggedImageFilesAsync();
        }
    }

    private void FindLinesButton_Click(object sender, RoutedEventArgs e)
    {
        TimeAndPlaceViewModel timeSpaceViewModel = this.DataContext as TimeAndPlaceViewModel;
        if (timeSpaceViewModel != null)
        {
            timeSpaceViewModel.FindLinesInSelectedCluster();
        }
    }

    private void OnTextBlockMouseDown
        (
        object sender,
        MouseButtonEventArgs e
        )
    {
        // Only a left-button press whose event timestamp is above zero copies text; other buttons
        // do nothing.
        if
            (
            e.ChangedButton == MouseButton.Left
            && e.Timestamp > 0
            )
        {
            // The TextBlock's current Text is put on the clipboard in plain-text format.
            Clipboard.SetDataObject(new DataObject(DataFormats.Text, ((TextBlock)sender).Text));
        }
    }

}
