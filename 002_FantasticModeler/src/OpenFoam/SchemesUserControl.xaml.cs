/*
 * Only loads this user control's markup and adds no behavior, so everything it displays comes from
 * that markup and its bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

using FantasticFoam;
namespace FantasticModeler.OpenFoam
{
    /// <summary>
    /// Interaction logic for SchemesUserControl.xaml
    /// </summary>
    public partial class SchemesUserControl : System.Windows.Controls.UserControl
    {
        public SchemesUserControl()
        {
            InitializeComponent();
        }
    }
}
