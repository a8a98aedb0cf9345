/*
 * Modal dialog that collects three surface expressions and keeps the last confirmed text in static
 * fields, so a newly opened window restores that input. Setting DialogResult in Button_Click also
 * closes the window when it was opened with ShowDialog.
 */
using FantasticMesh.Modeling.Meshing;
using SymbolicAlgebra;
using System.Windows;
using System.Windows.Controls;

namespace FantasticModeler
{
    /// <summary>
    /// Interaction logic for ParametricSurfaceWindow.xaml
    /// </summary>
    public partial class ParametricSurfaceWindow : Window
    {
        public ParametricSurfaceWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shared by all instances and written only in Button_Click, so text that was never
        /// confirmed is not remembered.
        /// </summary>
        static string x = null, y = null , z= null;
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            x = this.x_TextBox.Text;
            y = this.y_TextBox.Text;
            z = this.z_TextBox.Text;
            this.DialogResult = true;
        }

        public SymbolicVariable X_Equation
        {
            get
            {
                return SymbolicVariable.Parse(this.x_TextBox.Text);
            }
        }

        public SymbolicVariable Y_Equation
        {
            get
            {
                return SymbolicVariable.Parse(this.y_TextBox.Text);
            }
        }

        public SymbolicVariable Z_Equation
        {
            get
            {
                return SymbolicVariable.Parse(this.z_TextBox.Text);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Saved text replaces the XAML defaults only when it is non-empty; z is also skipped
            // when it holds only whitespace.
            if (!string.IsNullOrEmpty(x))
                this.x_TextBox.Text = x;
            if (!string.IsNullOrEmpty(y))
                this.y_TextBox.Text = y;
            if (!string.IsNullOrWhiteSpace(z))
                this.z_TextBox.Text = z;

        }
    }
}
