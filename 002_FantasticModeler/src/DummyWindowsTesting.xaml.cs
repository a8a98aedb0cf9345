using System.Windows;

namespace FantasticModeler
{
    /// <summary>
    /// Interaction logic for DummyWindowsTesting.xaml
    /// </summary>
    public partial class DummyWindowsTesting : Window
    {
        /// <summary>
        /// Hosts an empty AvalonDock layout holding a single document pane.
        /// </summary>
        public DummyWindowsTesting()
        {
            InitializeComponent();
        }
    }
}
