/*
 * Code-behind for a WPF window: the constructor loads its XAML content, and the source-initialized
 * override only calls the base.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace iXProcess.UiMainWindow
{
    public partial class iXProcessWindowView : Window
    {
        public iXProcessWindowView()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
        }
    }
}
