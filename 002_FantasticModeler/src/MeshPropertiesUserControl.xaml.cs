/*
 * Shows node, face, cell and boundary tables for the mesh set as the control's DataContext, and
 * exports it to VTK, ProStar, Fluent or an OpenFOAM window. An IExportableMesh is shown only once
 * its export information has been calculated. Refresh_Click recalculates that information and
 * relays the model's progress events to the progress bar. A MorphedQuad that is not exportable
 * shows only the nodes and faces of its inner quadrilateral grid. FoamMesh objects are built on
 * demand by CurrentFoamMesh and cached per mesh ID, so returning to a mesh reuses its earlier
 * FoamMesh until Refresh_Click drops that cache entry.
 */
using FantasticFoam;
using FantasticMesh;
using FantasticMesh.Exporter;
using FantasticMesh.Modeling;
using FantasticMesh.Modeling.Meshing;
using FantasticModeler.OpenFoam;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace FantasticModeler
{
    /// <summary>
    /// Interaction logic for MeshPropertiesUserControl.xaml
    /// </summary>
    public partial class MeshPropertiesUserControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised after each DataContext change and each refresh so that bindings to
        /// CurrentFoamMesh re-read the lazily built value.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged!=null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Keyed by IExportableMesh.MeshID; an entry stays until Refresh_Click removes the one for
        /// the current mesh.
        /// </summary>
        private Dictionary<Guid,FoamMesh> CachedFoamMeshes = new Dictionary<Guid, FoamMesh>();
        /// <summary>
        /// Filled lazily by CurrentFoamMesh and reset to null by clearResults and by a new mesh.
        /// </summary>
        private FoamMesh _CurrentFoamMesh;
        /// <summary>
        /// Set only in Refresh_Click and read by the progress handlers while they are subscribed.
        /// </summary>
        private Model CurrentGridModel;
        public MeshPropertiesUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ItemsSource is set to null before each Items.Clear because WPF rejects changes to Items
        /// while an ItemsSource is in use.
        /// </summary>
        private void clearResults()
        {
            this.NodesDataGrid.ItemsSource = null;
            this.FacesDataGrid.ItemsSource = null;
            this.ElementsDataGrid.ItemsSource = null;
            this.BoundariesTextBlock.Text = string.Empty;
            this.BoundariesDataGrid.ItemsSource = null;
            this.BoundariesDataGrid.Items.Clear();
            this._CurrentFoamMesh = null;
            this.NodesDataGrid.Items.Clear();
            this.FacesDataGrid.Items.Clear();
            this.ElementsDataGrid.Items.Clear();
            this.PropertiesProgressBar.Value = 0;
        }

        /// <summary>
        /// Runs on every DataContext change, including the null-then-back swap in Refresh_Click;
        /// being async void, the grids fill one by one as each awaited query completes.
        /// </summary>
        private async void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (CurrentGridInformation != null)
            {
                if (CurrentGridInformation.ExportInformationCalculated)
                {
                    // Dropping the field makes CurrentFoamMesh look the new mesh up by ID instead
                    // of returning the previous mesh's FoamMesh.
                    this._CurrentFoamMesh = null;
                    this.NodesDataGrid.ItemsSource = await CurrentGridInformation.NodesInformationAsync();
                    this.FacesDataGrid.ItemsSource = await CurrentGridInformation.FacesInformationAsync();
                    this.ElementsDataGrid.ItemsSource = await CurrentGridInformation.CellsInformationAsync();
                    this.BoundariesTextBlock.Text = this.CurrentFoamMesh.BoundariesPreview;
                    this.BoundariesDataGrid.ItemsSource = this.CurrentFoamMesh.BoundaryFields;
                }
                else
                {
                    clearResults();
                }
            }
            else if (DataContext is MorphedQuad)
            {
                this.clearResults();
                MorphedQuad mq = (MorphedQuad)DataContext;
                if (mq.InnerGrid!=null)
                {
                    // Without export information only nodes and faces are available; they are
                    // computed off the UI thread with Task.Run, while the element and boundary
                    // views stay cleared.
                    var qg = mq.InnerGrid.GetQuadrilateralGrid();
                    this.NodesDataGrid.ItemsSource = await Task.Run(() => qg.NodesInformation());
                    this.FacesDataGrid.ItemsSource = await Task.Run(()=> qg.FacesInformation());
                }
            }
            else
            {
                this.clearResults();
            }
            NotifyPropertyChanged("CurrentFoamMesh");
        }

        private IExportableMesh CurrentGridInformation => this.DataContext as IExportableMesh;
        /// <summary>
        /// Also null when the DataContext is not an IExportableMesh; otherwise a cache hit by
        /// MeshID keeps a second FoamMesh from being built for the same mesh.
        /// </summary>
        public FoamMesh CurrentFoamMesh
        {
            get
            {
                // Stays null until export information is calculated. Once built, it is kept until
                // clearResults or a new mesh.
                if (_CurrentFoamMesh == null && CurrentGridInformation!=null)
                {
                    if (CurrentGridInformation.ExportInformationCalculated)
                    {
                        if (!CachedFoamMeshes.TryGetValue(CurrentGridInformation.MeshID, out _CurrentFoamMesh))
                        {
                            _CurrentFoamMesh = new FoamMesh(CurrentGridInformation);
                            CachedFoamMeshes.Add(CurrentGridInformation.MeshID, _CurrentFoamMesh);
                        }
                    }
                }
                return _CurrentFoamMesh;
            }
        }


        private async void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // Removing the cache entry first makes CurrentFoamMesh build a fresh FoamMesh from the
            // recalculated data below.
            if (CurrentGridInformation != null) this.CachedFoamMeshes.Remove(CurrentGridInformation.MeshID);
            this.clearResults();
            if (this.CurrentGridInformation != null)
            {

                // The cast requires the exportable mesh to also be a Model, because the progress
                // events are defined on Model.
                this.CurrentGridModel = (Model)this.CurrentGridInformation;
                // Handlers are attached before the calculation and detached after it, so only this
                // refresh drives the progress bar; the reset is awaited before the recalculation
                // starts.
                this.CurrentGridModel.ProgressMaximumChanged += CurrentHexaGrid_ProgressMaximumChanged;
                this.CurrentGridModel.ProgressValueChanged += CurrentHexaGrid_ProgressValueChanged;
                this.CurrentGridModel.ProgressMessageChanged += CurrentHexaGrid_ProgressMessageChanged;
                await this.CurrentGridInformation.ResetExportInformationAsync();
                await this.CurrentGridInformation.CalculateExportInfomrationAsync();
                this.CurrentGridModel.ProgressMaximumChanged -= CurrentHexaGrid_ProgressMaximumChanged;
                this.CurrentGridModel.ProgressValueChanged -= CurrentHexaGrid_ProgressValueChanged;
                this.CurrentGridModel.ProgressMessageChanged -= CurrentHexaGrid_ProgressMessageChanged;

                this.NodesDataGrid.ItemsSource = await CurrentGridInformation.NodesInformationAsync();
                this.FacesDataGrid.ItemsSource = await CurrentGridInformation.FacesInformationAsync();
                this.ElementsDataGrid.ItemsSource = await CurrentGridInformation.CellsInformationAsync();
                // Read only after the calculation has been awaited, so the getter can build a new
                // FoamMesh from the refreshed data.
                this.BoundariesDataGrid.ItemsSource = this.CurrentFoamMesh.BoundaryFields;
                this.BoundariesTextBlock.Text = this.CurrentFoamMesh.BoundariesPreview;
            }
            else if (DataContext is MorphedQuad)
            {
                var dc = this.DataContext;
                //Reset the dataContext to force a refresh
                this.DataContext = null;
                this.DataContext = dc;
                // The swap raises DataContextChanged twice: the null value clears the views, and
                // restoring the value starts the async reload; the lines below then set nodes and
                // faces again directly on the UI thread.
                MorphedQuad mq = (MorphedQuad)DataContext;
                if (mq.InnerGrid != null)
                {
                    var qg = mq.InnerGrid.GetQuadrilateralGrid();
                    this.NodesDataGrid.ItemsSource =  qg.NodesInformation();
                    this.FacesDataGrid.ItemsSource = qg.FacesInformation();
                }
            }
            NotifyPropertyChanged("CurrentFoamMesh");
        }

        /// <summary>
        /// Progress events may arrive from the thread doing the calculation, so each handler uses a
        /// blocking Dispatcher.Invoke to run on the UI thread before touching controls.
        /// </summary>
        private void CurrentHexaGrid_ProgressMessageChanged(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(()=> { this.PropertiesProgressMessage.Text = this.CurrentGridModel.ProgressMessage; });
        }

        private void CurrentHexaGrid_ProgressValueChanged(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(() => { this.PropertiesProgressBar.Value = this.CurrentGridModel.ProgressValue; });
        }

        private void CurrentHexaGrid_ProgressMaximumChanged(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(() => { this.PropertiesProgressBar.Maximum = this.CurrentGridModel.ProgressMax; });
        }

        private void ParaViewButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentGridInformation != null)
            {
                SaveFileDialog sf = new SaveFileDialog();
                sf.DefaultExt = "vtk";
                sf.Filter = "ParaView Legacy Format (*.vtk)|*.vtk";
                // ShowDialog returns a nullable bool, and Value is false when the user cancels.
                var result = sf.ShowDialog().Value;
                if (result)
                {
                    VtkExporter Exporter = new VtkExporter(this.CurrentGridInformation);
                    Exporter.Export(sf.FileName);
                }
            }
            GraphicalLogger.LogInfo("Exporting to ParaView Done");
        }

        private void ProStarButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentGridInformation != null)
            {
                SaveFileDialog sf = new SaveFileDialog();
                sf.DefaultExt = "dat";
                sf.Filter = "ProStar *14.dat *15.dat *23.dat (*.dat)|*.dat";
                var result = sf.ShowDialog().Value;
                if (result)
                {
                    ProstarExporter Exporter = new ProstarExporter(this.CurrentGridInformation);
                    string baseName = sf.FileName;
                    // The exporter receives the path without '.dat', e.g. 'wing.dat' becomes
                    // 'wing'; the test ignores case, so '.DAT' is stripped too.
                    if (baseName.EndsWith(".dat", StringComparison.OrdinalIgnoreCase))
                        baseName = baseName.Substring(0, baseName.Length - 4);
                    Exporter.Export(baseName);
                }
            }
            GraphicalLogger.LogInfo("Exporting to ProStar Done");
        }

        private void FluentMesh_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentGridInformation != null)
            {
                SaveFileDialog sf = new SaveFileDialog();
                sf.DefaultExt = "msh";
                sf.Filter = "Fluent Mesh (*.msh)|*.msh";
                var result = sf.ShowDialog().Value;
                if (result)
                {
                    FluentExporter Exporter = new FluentExporter(this.CurrentGridInformation);
                    Exporter.Export(sf.FileName);
                }
            }
            GraphicalLogger.LogInfo("Exporting to Fluent Done");
        }

        private void FoamMesh_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentGridInformation != null)
            {
                OpenFoamWindow ofw = new OpenFoamWindow();
                // The window receives the same cached FoamMesh instance used by the boundaries
                // grid; it is null while export information is not calculated.
                ofw.DataContext = this.CurrentFoamMesh;
                ofw.ShowDialog();

            }
        }

        private void DummyTest_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
