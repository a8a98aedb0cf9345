/*
 * Modal dialog that collects three parametric curve expressions as text and reports OK or cancel
 * through DialogResult from its two buttons. The equation properties parse the text boxes, so
 * callers read them after ShowDialog returns.
 */
using SymbolicAlgebra;
using System.Windows;
using System.Windows.Controls;

namespace FantasticModeler
{
    /// <summary>
    /// Interaction logic for ParametricCurveWindow.xaml
    /// </summary>
    public partial class ParametricCurveWindow : Window
    {
        public ParametricCurveWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each read parses the current text again; no parsed value is stored.
        /// </summary>
        public SymbolicVariable X_Equation
        {
            get
            {
                return SymbolicVariable.Parse(this.xt_TextBox.Text);
            }
        }

        public SymbolicVariable Y_Equation
        {
            get
            {
                return SymbolicVariable.Parse(this.yt_TextBox.Text);
            }
        }

        public SymbolicVariable Z_Equation
        {
            get
            {
                return SymbolicVariable.Parse(this.zt_TextBox.Text);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
