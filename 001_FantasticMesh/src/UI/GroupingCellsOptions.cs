/*
 * Builds a grid from a group of adjacent morphed quads and attaches it to a chosen model.
 * DiscoverEmptyModels fills the drop-down with target models, and DiscoverAdjacentMorphedQuads
 * fills the checked list and the shared group array. While the dialog is open, ticked quads are
 * drawn as SurfaceWithEdges and unticked ones as Wireframe. On OK, the ticked quads become a
 * MorphedQuadGroup, its inner cells leave the viewport, and either a QuadrilateralGrid (plus any
 * extra cells) or the group itself becomes the model's AttachedGrid. Picking extra cells hides the
 * dialog until SelectionDone shows it again.
 */
using FantasticMesh.Modeling;
using FantasticMesh.Modeling.Meshing;
using FantasticMesh.Modeling.Meshing.Elements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace FantasticMesh.UI
{
    public partial class GroupingCellsOptions : Form
    {
        /// <summary>
        /// Filled only by DiscoverAdjacentMorphedQuads; the item-check and cancel handlers index
        /// and loop over it, so that call must come first.
        /// </summary>
        ModelingViewport modelingViewport;
        MorphedQuad[] group;
        public MorphedQuadGroup DiscoveredGroup;
        QuadrilateralCellElement[] _ExtraCells;
        public GroupingCellsOptions(ModelingViewport modelingViewport)
        {
            InitializeComponent();
            this.modelingViewport = modelingViewport;
           
        }

        public Model SelectedModel
        {
            get
            {
                return (Model)this.ModelsDropDownList.SelectedItem;
            }
        }

        private void GroupingCellsOptions_Load(object sender, EventArgs e)
        {

        }

        public void DiscoverEmptyModels()
        {
            // Only closed I1DTopology models with no grid attached are offered.
            var EmptyModels = this.modelingViewport.Models
                .Where(x => x is I1DTopology && x.AttachedGrid == null && ((I1DTopology)x).IsClosed);

            this.ModelsDropDownList.Items.AddRange(EmptyModels.ToArray());
        }

        internal void DiscoverAdjacentMorphedQuads(MorphedQuad fc)
        {
            group = MorphedQuadGroup.DiscoverAdjacentMorphedQuads(fc);

            foreach (var item in group)
            {
                item.Representation = Representation.SurfaceWithEdges;
                // Each quad is added ticked, so by default the whole discovered group is kept.
                this.MPQCheckedListBox.Items.Add(item, true);
                this.modelingViewport.Invalidate(true);

            }

        }



        private void OKButton_Click(object sender, EventArgs e)
        {
            // Without a target model the dialog stays open and nothing in the viewport changes.
            if (this.ModelsDropDownList.SelectedItem == null)
            {
                MessageBox.Show("You must select an item from the drop down");
            }
            else
            {
                this.DialogResult = DialogResult.OK;
                DiscoveredGroup = new MorphedQuadGroup();
                foreach (MorphedQuad item in this.MPQCheckedListBox.CheckedItems)
                {
                    this.DiscoveredGroup.AddCell(item);
                }



                // Inner cells are removed from the viewport once they belong to the group.
                foreach (var item in DiscoveredGroup.InnerCells)
                    this.modelingViewport.RemoveModel(item);

                this.modelingViewport.ProgressMessage = "Selected Morphed Quads Removed from viewport.";
                // The OK path raises ProgressValue three times in either branch: here, inside the
                // branch, and once more at the end.
                this.modelingViewport.ProgressValue++;

                if (this.QuadrilateralGridCheckBox.Checked)
                {
                    var foundCells = DiscoveredGroup.GetQuadrilateralCells();

                    var allCells = new List<QuadrilateralCellElement>(DiscoveredGroup.GetQuadrilateralCells());

                    // ExtraCells is set only by SelectionDone, so it stays null unless the user
                    // picked cells.
                    if (ExtraCells != null) allCells.AddRange(ExtraCells);

                    var grid = new QuadrilateralGrid(allCells.ToArray());


                    this.SelectedModel.AttachedGrid = grid;

                    // The new grid takes its centre and up vector from the target model.
                    grid.Center = this.SelectedModel.Center;
                    grid.UpVector = this.SelectedModel.UpVector;

                    this.modelingViewport.ProgressMessage = "Quadrilateral Grouping Done.";
                    this.modelingViewport.ProgressValue++;

                }
                else
                {
                    var grid = DiscoveredGroup;
                    this.modelingViewport.ProgressMessage = "Attaching Group and ReGridding ...";
                    this.modelingViewport.ProgressValue++;

                    Model model = SelectedModel;
                    model.AttachedGrid = grid;

                    grid.SetCenter(SelectedModel.Center);
                    grid.UpVector = SelectedModel.UpVector;
                    // Runs after SetCenter and UpVector are set, so regridding sees the model's
                    // placement.
                    grid.ReGrid();

                    this.modelingViewport.ProgressMessage = "Grouping Done.";
                }
                this.modelingViewport.ProgressValue++;
                this.Close();
            }
        }

        private void MPQCheckedListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (e.NewValue == CheckState.Checked)
            {
                // e.Index matches the group index because items were added in group order.
                // ItemCheck fires before the state changes, so NewValue is the state being
                // applied.
                group[e.Index].Representation = Representation.SurfaceWithEdges;
            }
            else
            {
                group[e.Index].Representation = Representation.Wireframe;
            }
            this.modelingViewport.Invalidate(true);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // The viewport keeps this callback, and the dialog hides meanwhile; SelectionDone
            // shows it again.
            this.modelingViewport.SelectCellsUnderMouseDelegate = new Action<QuadrilateralCellElement[]>(SelectionDone);
            this.Hide();
        }

        public QuadrilateralCellElement[] ExtraCells
        {
            get
            {
                return _ExtraCells;
            }

           
        }

        /// <summary>
        /// Stores the picked cells and ticks the quadrilateral option, since extra cells are used
        /// only in that OK branch.
        /// </summary>
        public void SelectionDone(QuadrilateralCellElement[] selectedCells)
        {
            this.label4.Text = selectedCells.Length.ToString();
            this._ExtraCells = selectedCells;
            this.QuadrilateralGridCheckBox.Checked = true;
            this.Show();
        }

        private void La2Button_Click(object sender, EventArgs e)
        {
            
                // Returns every discovered quad to wireframe, undoing the highlighting before the
                // dialog closes.
                foreach (var item in group)
                {
                    item.Representation = Representation.Wireframe;
                }

            this.Close();
        }
    }
}
