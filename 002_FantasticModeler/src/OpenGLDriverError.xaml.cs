using System.Windows;
using System.Windows.Controls;

namespace FantasticModeler
{
    /// <summary>
    /// Interaction logic for OpenGLDriverError.xaml
    /// </summary>
    public partial class OpenGLDriverError : Window
    {
        /// <summary>
        /// Shows a fixed message with no buttons; it closes only through the window frame.
        /// </summary>
        public OpenGLDriverError()
        {
            InitializeComponent();
        }
    }
}
