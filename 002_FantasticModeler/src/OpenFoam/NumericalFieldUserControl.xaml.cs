/*
 * Treats its data context as a FlowField and lets the reset button clear that field's
 * CurrentNumericalFieldType. Everything else shown, including what the cleared value leads to,
 * depends on the markup's bindings to that property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

using FantasticFoam;
using FantasticFoam.FlowFields;
namespace FantasticModeler.OpenFoam
{
    /// <summary>
    /// Interaction logic for NumericalFieldUserControl.xaml
    /// </summary>
    public partial class NumericalFieldUserControl : System.Windows.Controls.UserControl
    {
        public NumericalFieldUserControl()
        {
            InitializeComponent();
        }

        FlowField CurrentFlowField
        {
            get
            {
                return this.DataContext as FlowField;
            }
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            CurrentFlowField.CurrentNumericalFieldType = null;
        }
    }
}
