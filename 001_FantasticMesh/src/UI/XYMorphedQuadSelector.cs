/*
 * A dialog that completes a structured grid from an origin cell. Setting OriginMQ fills the
 * drop-down with that cell's neighbours. OK then builds ResultGrid from the origin and the chosen
 * neighbour, raises WhenDone, redraws the viewport and closes. OriginMQ has to be set before the
 * dialog is shown, and ResultGrid stays null unless OK succeeds.
 */
using FantasticMesh.Modeling;
using FantasticMesh.Modeling.Meshing;
using System;
using System.Linq;
using System.Windows.Forms;

namespace FantasticMesh.UI
{
    /// <summary>
    /// Asks which neighbour of the origin cell lies along the rows, then builds the structured
    /// grid of the cells from the origin onwards (StructuredQuadrilateralGrid.CreateOriginRightGrid).
    /// </summary>
    public class XYMorphedQuadSelector : Form
    {
        private readonly ComboBox RightCellDropDownList = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 12, Top = 32, Width = 300 };
        private MorphedQuad _OriginMQ;

        public event EventHandler WhenDone;

        public ModelingViewport CurrentViewport { get; set; }

        public Model ResultGrid { get; private set; }

        public XYMorphedQuadSelector()
        {
            Text = "Specify XY Morphed Quads";
            ClientSize = new System.Drawing.Size(324, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            var label = new Label { Text = "Neighbour cell along the rows:", Left = 12, Top = 10, Width = 300 };
            var okButton = new Button { Text = "OK", Left = 136, Top = 64, Width = 84 };
            // Its DialogResult, together with the CancelButton setting, closes the dialog without
            // a result.
            var cancelButton = new Button { Text = "Cancel", Left = 228, Top = 64, Width = 84, DialogResult = DialogResult.Cancel };
            okButton.Click += OKButton_Click;
            Controls.AddRange(new Control[] { label, RightCellDropDownList, okButton, cancelButton });
            CancelButton = cancelButton;
        }

        public MorphedQuad OriginMQ
        {
            get { return _OriginMQ; }
            set
            {
                _OriginMQ = value;
                RightCellDropDownList.Items.Clear();
                // Looks at sides 0 to 3, drops empty sides, and keeps a cell that borders two
                // sides only once: sides A, null, A, B give A, B.
                var neighbours = Enumerable.Range(0, 4).Select(i => value.GetSideCell(i)).Where(c => c != null).Distinct();
                RightCellDropDownList.Items.AddRange(neighbours.ToArray());
                // The first neighbour is preselected so that OK works without a choice. With no
                // neighbours the selection stays null, which OK checks for.
                if (RightCellDropDownList.Items.Count > 0) RightCellDropDownList.SelectedIndex = 0;
            }
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            if (RightCellDropDownList.SelectedItem == null)
            {
                MessageBox.Show("The cell has no neighbour to build the grid with");
                return;
            }
            // ResultGrid is set before WhenDone is raised, so handlers can read it.
            ResultGrid = StructuredQuadrilateralGrid.CreateOriginRightGrid(OriginMQ, (MorphedQuad)RightCellDropDownList.SelectedItem);
            DialogResult = DialogResult.OK;
            WhenDone?.Invoke(this, EventArgs.Empty);
            // Passing true also invalidates the viewport's child controls.
            CurrentViewport?.Invalidate(true);
            Close();
        }
    }
}
