using System.Windows.Controls;

namespace iXProcess.UiGainMapGenerator
{
    /// <summary>
    /// Interaction logic for AverageView.xaml
    /// </summary>
    public partial class AverageView : UserControl
    {
        /// <summary>
        /// Builds the view defined in AverageView.xaml; holds no logic of its own.
        /// </summary>
        public AverageView()
        {
            InitializeComponent();
        }
    }
}
