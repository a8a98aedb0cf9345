/*
 * Dialog that gathers a uniform cell count and a core layout for meshing; callers read CellsNumber
 * and Cores once it closes with DialogResult.OK.
 */
using System;
using System.Windows.Forms;

namespace FantasticMesh.UI
{
    public partial class MeshOptions : Form
    {
        public MeshOptions()
        {
            InitializeComponent();
        }

        public Modeling.IGriddable GriddableModel { get; set; }

        /// <summary>
        /// Returns 1 when the first radio button is checked, otherwise 4.
        /// </summary>
        public int Cores
        {
            get
            {
                if (this.radioButton1.Checked) return 1;
                else return 4;
            }
        }


        private void MeshOptions_Load(object sender, EventArgs e)
        {

        }

        public int CellsNumber
        {
            get
            {
                // The cast drops any fractional part of the decimal value.
                return (int)MeshCellsNumericUpDown.Value;
            }
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
