using System.Windows;
using System.Windows.Controls;

namespace iXProcess.UiProgressBarDialog.Apartment
{
    /// <summary>
    /// Interaction logic for ProgressView.xaml
    /// </summary>
    public partial class ProgressView : Window
    {
        public ProgressView()
        {
            InitializeComponent();

            // Assumes the running application is of type App; any other type makes app null and
            // the next call throws.
            var app = Application.Current as App;
            app.RegisterWindowPlace(this, "ProgressWindow");
        }

        /// <summary>
        /// Handles Clicking the cancel
        /// button on a single progress instance
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            var model = DataContext as ProgressViewModel;
            var button = sender as Button;

            // The button's DataContext is the job group from the item template row that was
            // clicked.
            if (model != null && button != null)
            {
                model.OnCancelJobGroup(button.DataContext);
            }
        }
    }
}
