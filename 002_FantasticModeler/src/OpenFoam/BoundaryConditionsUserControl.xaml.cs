/*
 * Rebuilds this control's field tabs each time its data context changes. It adds one tab per
 * BoundaryField of the current FoamMesh, and each tab hosts a new NumericalFieldUserControl. A
 * selection in the properties grid sets the mesh's CurrentFieldProperty only when the selected
 * FieldProperty has all its data filled, and otherwise clears it.
 */
using FantasticFoam;
using FantasticFoam.FlowFields;
using FantasticModeler.OpenFoam;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms.Integration;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.Toolkit;

namespace FantasticModeler.OpenFoam
{
    /// <summary>
    /// Interaction logic for BoundaryConditionsUserControl.xaml
    /// </summary>
    public partial class BoundaryConditionsUserControl : System.Windows.Controls.UserControl
    {
        public BoundaryConditionsUserControl()
        {
            InitializeComponent();
        }

        FoamMesh CurrentFoamMesh
        {
            get
            {
                return this.DataContext as FoamMesh;
            }
        }

        private void _this_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Tabs are removed from the end until only the first one is left, because that tab is
            // not built here. With four tabs, indices 3, 2 and 1 go and index 0 stays.
            while (FoamFieldsTab.Items.Count > 1)
            {
                TabItem currentTabItem = (TabItem)FoamFieldsTab.Items[FoamFieldsTab.Items.Count - 1];
                FoamFieldsTab.Items.Remove(currentTabItem);
            }
            // A data context that is not a FoamMesh leaves just the first tab.
            if(CurrentFoamMesh == null)
            {
                return;
            }
            else
            {
                foreach (BoundaryField eachBoundaryField in CurrentFoamMesh.BoundaryFields)
                {
                    TabItem newTabItem = new TabItem();
                    // The hosted control inherits this DataContext, so it sees the boundary field
                    // instead of the mesh.
                    newTabItem.DataContext = eachBoundaryField;
                    newTabItem.Header = eachBoundaryField.Name;
                    newTabItem.Content = new NumericalFieldUserControl();
                    FoamFieldsTab.Items.Add(newTabItem);
                }
            }
            return;
        }

        private void PropertiesDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FieldProperty cp = PropertiesDataGrid.SelectedItem as FieldProperty;
            if (cp != null && cp.IsAllDataFilled)
            {
                CurrentFoamMesh.CurrentFieldProperty = cp;
            }
            else
            {
                // A null mesh is skipped here, so clearing the selection after the data context is
                // gone does nothing.
                if (CurrentFoamMesh != null) CurrentFoamMesh.CurrentFieldProperty = null;
            }
        }
    }
}
