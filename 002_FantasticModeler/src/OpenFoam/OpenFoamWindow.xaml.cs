/*
 * Only loads this window's markup and adds no code of its own, so all its content comes from that
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

using FantasticFoam;
namespace FantasticModeler.OpenFoam
{
    /// <summary>
    /// Interaction logic for OpenFoamWindow.xaml
    /// </summary>
    public partial class OpenFoamWindow : System.Windows.Window
    {
        public OpenFoamWindow()
        {
            InitializeComponent();
        }
    }
}
