/*
 * Drives the main modeler window: viewport mouse and key events feed a set of interactive drawing
 * tools, and ribbon buttons turn selected models into meshes, solids, copies or exports. A drawing
 * tool keeps its work-in-progress in CurrentModel, with NewModelCreation marking whether the next
 * left click starts a new model. MouseSpaceMoved reshapes that model as a live preview,
 * MouseSpaceClicked fixes its points, and EndDrawingMode hands it to the viewport and clears both
 * fields. Typed length or angle text reaches QuantityTextEntered and is converted through the Qs
 * console and QuantitySystem units. Long revolve, extrude and load operations run asynchronously
 * and report progress through handlers that marshal onto the UI thread with Dispatcher.Invoke.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Imaging;
#pragma warning disable
namespace FantasticModeler
{
    using FantasticMesh;
    using Geometry;
    using Qs.Runtime;
    using QuantitySystem.Quantities.BaseQuantities;
    using QuantitySystem.Quantities.DimensionlessQuantities;
    using QuantitySystem.Units;
    using SymbolicAlgebra;
    using Fluent;
    using Qs.Types;
    using System.Threading.Tasks;
    using FantasticMesh.Modeling;
    using FantasticMesh.Modeling.Meshing;
    using FantasticMesh.Modeling.Meshing.Elements;
    using System.Drawing;
    using static System.Math;
    using Modeling = FantasticMesh.Modeling;
    using LineStrip = FantasticMesh.Modeling.SpaceLineStrips;
    public partial class MainWindow
    {
        /// <summary>
        /// NewFile restores this title. Save and Open write the same wording themselves with the
        /// current file name appended in brackets.
        /// </summary>
        private const string MainWindowTitle = "Fantasic Mesh Modeler";
        /// <summary>
        /// Static, so code holding no window reference can reach the viewport through
        /// CurrentModelingViewPort. The constructor sets it, so each new MainWindow repoints it at
        /// its own viewport.
        /// </summary>
        private static ModelingViewport _CurrentModelingViewPort;
        public static ModelingViewport CurrentModelingViewPort { get => MainWindow._CurrentModelingViewPort; }
        /// <summary>
        /// The model a multi-click drawing tool is building, or null when nothing is in progress.
        /// The mouse handlers cast it to the checked tool's type and skip their work when the cast
        /// fails; EndDrawingMode sets it back to null.
        /// </summary>
        private Modeling.Model CurrentModel;

        #region creation points & vars
        /// <summary>
        /// True means the next left click starts a new model for the checked drawing tool. The
        /// first click of a tool sets it false, and only EndDrawingMode sets it true again.
        /// </summary>
        private bool NewModelCreation = true;

        /// <summary>
        /// Countdown of snapped points the quad cell tool still needs, starting at 4. Each new
        /// distinct point lowers it by one; it returns to 4 once the cell is built or
        /// RestPointsButton is pressed. Cell_Points keeps the points in click order, which is the
        /// order handed to DiscoverMorphedQuad.
        /// </summary>
        private int cell_Points_count = 4;
        List<SpacePoint> Cell_Points = new List<SpacePoint>(4);

        /// <summary>
        /// Same countdown for the triangle cell tool: 3 distinct snapped points, then
        /// DiscoverMorphedTri runs and the count returns to 3.
        /// </summary>
        private int cell_3Points_count = 3;
        List<SpacePoint> Cell_3Points = new List<SpacePoint>(3);

        /// <summary>
        /// Countdown for the tool that cuts a Bezier piece out of a circle or Bezier curve;
        /// Arc_Points holds the two picked points.
        /// </summary>
        private int arc_points_count = 2;
        List<SpacePoint> Arc_Points = new List<SpacePoint>(2);

        /// <summary>
        /// EdgeStrip_Points holds the two snapped end points of the edge line strip tool; a set slot 0 means
        /// one click is waiting for its partner. It is replaced by a fresh array after each strip,
        /// which puts both slots back to null.
        /// </summary>
        SpacePoint[] EdgeStrip_Points = new SpacePoint[2];
        #endregion

        /// <summary>
        /// Backing field for OrthogonalLines. When set, unsnapped line points are pulled onto a row
        /// or column shared with the previous point.
        /// </summary>
        private bool _OrthogonalLines = false;
        /// <summary>
        /// When true, Save and Open call the viewport's synchronous SaveAs and Open; otherwise they
        /// await the async versions. It starts false here.
        /// </summary>
        private bool FileSyncOperation = false;

        public MainWindow()
        {
            InitializeComponent();
            // Must be set before anything reads CurrentModelingViewPort; it points at the viewport
            // declared in the window's markup, which exists only after InitializeComponent.
            _CurrentModelingViewPort = MainModelingViewport;
            // Exposes the viewport's models to Qs scripts under the scope storage name
            // ViewportModels, through a provider bound to this viewport.
            QsEvaluator.CurrentEvaluator.Scope.RegisterScopeStorage("ViewportModels", new ViewportModelsProvider(MainModelingViewport));
            // Toggling auto-hide on these three panes changes their docking state at startup,
            // flipping whatever the layout markup set.
            CellPropertiesLayoutAnchorable.ToggleAutoHide();
            QsLayout.ToggleAutoHide();
            ConsoleLayout.ToggleAutoHide();
        }

        private void ResetCameraButton_Click(object sender, RoutedEventArgs e)
        {
            MainModelingViewport.ResetCamera();
        }

        /// <summary>
        /// Finishes the model in progress: EndModeling on the model, ApproveNewModelCreation on the
        /// viewport, then CurrentModel is cleared and NewModelCreation re-armed so the next click
        /// starts fresh. Tools call it on their closing click, and Escape, double-click and the
        /// pointer tool call it to abandon or finish drawing.
        /// </summary>
        private void EndDrawingMode()
        {
            if (this.CurrentModel != null)
            {
                this.NewModelCreation = true;
                // Order matters: the model is told to end modeling before the viewport approves
                // it, and CurrentModel is nulled last so the calls above still see it.
                this.CurrentModel.EndModeling();
                this.MainModelingViewport.ApproveNewModelCreation();
                CurrentModel = null;
            }

            // Runs even when no model was in progress. Unless the pointer tool is checked, the
            // viewport is kept in drawing mode with selection off, so the still-checked tool is
            // ready for its next model. The null check covers calls made before the viewport field
            // is assigned.
            if (!this.PointerRadioButton.IsChecked.Value)
                if (MainModelingViewport != null)
                {
                    this.MainModelingViewport.ViewportDrawingMode = ViewportModes.Drawing;
                    this.MainModelingViewport.ViewportSelectionMode = ViewportSelectionMode.None;
                }
        }

        /// <summary>
        /// Runs before each click is handled and maps the checked tool to a selection mode. All
        /// these toggles share the DrawTools group, so normally only one is checked; if several
        /// were, the first match in this chain would win. Any tool not listed here, including every
        /// drawing tool, falls through to None.
        /// </summary>
        private void MainModelingViewport_BeforeMouseSpaceClick(object sender, Mouse3DArgs e)
        {
            if (this.RemoveCellButton.IsChecked.Value)
                this.MainModelingViewport.ViewportSelectionMode = ViewportSelectionMode.RemoveHexahedronCell;

            else if (this.EdgeCellInformationToggleButton.IsChecked.Value)
                this.MainModelingViewport.ViewportSelectionMode = ViewportSelectionMode.BoundaryCellInformation;

            else if (this.EdgeCellSelectionToggleButton.IsChecked.Value)
                this.MainModelingViewport.ViewportSelectionMode = ViewportSelectionMode.BoundaryCellSelection;

            else if (this.EdgeVerticalCellsStripSelectionToggleButton.IsChecked.Value)
                this.MainModelingViewport.ViewportSelectionMode = ViewportSelectionMode.VerticalBoundaryCellsSelection;

            else if (this.EdgeHorizontalCellsStripSelectionToggleButton.IsChecked.Value)
                this.MainModelingViewport.ViewportSelectionMode = ViewportSelectionMode.HorizontalBoundaryCellsSelection;

            else if (this.WholeEdgeCellsStripSelectionToggleButton.IsChecked.Value)
                this.MainModelingViewport.ViewportSelectionMode = ViewportSelectionMode.WholeBoundaryCellsSelection;

            else if (this.CellTangentSurfaceButton.IsChecked.Value)
                this.MainModelingViewport.ViewportSelectionMode = ViewportSelectionMode.VisibleCellTangentPlaneSelection;

            else if (this.CellNormalSurfaceButton.IsChecked.Value)
                this.MainModelingViewport.ViewportSelectionMode = ViewportSelectionMode.VisibleCellNormalPlaneSelection;

            else if (this.CellBinormalSurfaceButton.IsChecked.Value)
                this.MainModelingViewport.ViewportSelectionMode = ViewportSelectionMode.VisibleCellBinormalPlaneSelection;

            else if (PointerRadioButton.IsChecked.Value)
            {
                this.MainModelingViewport.ViewportSelectionMode = ViewportSelectionMode.Models;
            }
            else
            {
                this.MainModelingViewport.ViewportSelectionMode = ViewportSelectionMode.None;
            }
        }

        /// <summary>
        /// Routes each viewport click to every checked tool block in turn; the blocks are
        /// independent ifs, not an else chain. Left clicks place points; right clicks close the
        /// open line, Catmull-Rom or hybrid strip. Most tool blocks call
        /// EnsureDiscoveredSnapPointOwnerShip after changing their model, and the left-click path
        /// ends with one redraw.
        /// </summary>
        private void MainModelingViewport_MouseSpaceClicked(object sender, Mouse3DArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Works only with snapped points: clicks that did not snap to an existing point
                // are ignored, so a stray grid click never fills a slot.
                if (this.SMLS.IsChecked.Value)
                {
                    if (e.DiscoveredSnappedPoint != null)
                    {
                        if (EdgeStrip_Points[0] == null)
                            EdgeStrip_Points[0] = e.DiscoveredSnappedPoint;

                        else
                        {
                            EdgeStrip_Points[1] = e.DiscoveredSnappedPoint;

                            // Built only once both slots are set, from the first and second
                            // snapped click in that order.
                            LineStrip p = LineStrip.GetLineStripBetween2EdgePoints(EdgeStrip_Points[0], EdgeStrip_Points[1]);
                            EdgeStrip_Points = new SpacePoint[2];
                            MainModelingViewport.AddModel(p, true);
                            MainModelingViewport.Invalidate(true);
                        }
                    }
                }

                // Three clicks per arc. The first fixes the start and makes a clone as the moving
                // point, the second fixes the end and clones a middle point, the third ends
                // drawing.
                if (this.ArcRadioButton.IsChecked.Value)
                {
                    if (NewModelCreation)
                    {
                        this.NewModelCreation = false;
                        // The second argument is a clone, so moving the live point later does not
                        // also drag the start point, which is the clicked point itself.
                        this.CurrentModel = new SpaceArc(e.BaseGridPoint_Or_Snap_Point, e.BaseGridPoint_Or_Snap_Point.Clone());
                        this.MainModelingViewport.BeginNewModelCreation(CurrentModel);
                        this.CurrentModel.BeginModeling();
                    }
                    else
                    {
                        SpaceArc c = this.CurrentModel as SpaceArc;

                        // IsMiddlePointDefined tells the second click from the third;
                        // MouseSpaceMoved reads the same flag to choose which point follows the
                        // cursor.
                        if (!c.IsMiddlePointDefined)
                        {
                            c.SetEndPoint(e.BaseGridPoint_Or_Snap_Point);
                            c.SetMiddlePoint(e.BaseGridPoint_Or_Snap_Point.Clone());
                        }
                        else
                        {
                            this.EndDrawingMode();
                        }
                    }

                    this.MainModelingViewport.EnsureDiscoveredSnapPointOwnerShip();

                }


                // Collects two distinct snapped points. When both exist, the Bezier between them
                // is taken from the first point's owner, which must be a SpaceCircle or a
                // SpaceBezierCurve; any other owner produces nothing, but the picks are still
                // reset.
                if (this.ArcBezierToggleButton.IsChecked.Value)
                {
                    if (e.DiscoveredSnappedPoint != null)
                        if (!Arc_Points.Contains(e.DiscoveredSnappedPoint))
                        {
                            // Each picked point is also added to the viewport as its own model so
                            // the user can see which points are already chosen.
                            Arc_Points.Add(e.DiscoveredSnappedPoint);
                            arc_points_count--;
                            MainModelingViewport.AddModel(e.DiscoveredSnappedPoint, true);
                            MainModelingViewport.Invalidate(true);
                        }

                    // Reached only when the second distinct point was just added; a repeated click
                    // on the same point fails the Contains check and leaves the count at 1.
                    if (arc_points_count == 0)
                    {

                        // Owner is read from the first picked point only; the second point is
                        // assumed to lie on the same curve.
                        Model owner = Arc_Points.First().Owner;

                        if (owner is SpaceCircle)
                        {
                            SpaceCircle c3 = (SpaceCircle)owner;
                            SpaceBezierCurve c4 = c3.FindBezierBetween(Arc_Points[0], Arc_Points[1]);
                            MainModelingViewport.AddModel(c4, true);
                        }

                        if (owner is SpaceBezierCurve)
                        {
                            SpaceBezierCurve c5 = (SpaceBezierCurve)owner;
                            SpaceBezierCurve c6 = c5.FindBezierBetween(Arc_Points[0], Arc_Points[1]);
                            MainModelingViewport.AddModel(c6, true);
                        }

                        MainModelingViewport.Invalidate(true);
                        // Resetting here, after any result, lets the next two clicks start a new
                        // pick whether or not a curve was found.
                        arc_points_count = 2;
                        Arc_Points.Clear();

                    }

                    this.MainModelingViewport.EnsureDiscoveredSnapPointOwnerShip();
                }

                // Quad cell tool. Four distinct snapped points are needed; non-snapped clicks and
                // repeats of an already picked point change nothing.
                if (this.CellsToggleButton.IsChecked.Value)
                {
                    if (e.DiscoveredSnappedPoint != null)
                        if (!Cell_Points.Contains(e.DiscoveredSnappedPoint))
                        {
                            Cell_Points.Add(e.DiscoveredSnappedPoint);
                            cell_Points_count--;

                            // Progress shows points picked out of four. After the third pick the
                            // count is 1, so the label reads 1, the bar value is 3 of 4 and the
                            // status reads UnSelected Points = 1.
                            RemainingPointsLabel.Text = cell_Points_count.ToString();
                            MainProgressBar.Maximum = 4;
                            MainProgressBar.Value = 4 - cell_Points_count;
                            MainProgressLabel.Text = "UnSelected Points = " + cell_Points_count.ToString();
                        }

                    if (cell_Points_count == 0)
                    {
                        // The four points go in click order, so the corner order the user clicks
                        // decides the quad's orientation.
                        var k = MorphedQuad.DiscoverMorphedQuad(Cell_Points[0], Cell_Points[1], Cell_Points[2], Cell_Points[3]);
                        // Grid density comes from the M and N spinners at the moment the fourth
                        // point is picked, truncated to int.
                        k.SmartGrid(((int)CellGridCountSpinner_M.Value), ((int)CellGridCountSpinner_N.Value));

                        MainModelingViewport.AddModel(k, true);
                        MainModelingViewport.Invalidate(true);
                        MainProgressLabel.Text = "Cell has been discovered.";
                        // A fresh list rather than Clear, so the list inside the new cell model is
                        // not emptied if DiscoverMorphedQuad kept a reference to it.
                        Cell_Points = new List<SpacePoint>();
                        cell_Points_count = 4;
                    }
                }

                // Triangle cell tool: same flow as the quad tool but with three points, and the
                // bar maximum set to 3.
                if (this.Cells_3_ToggleButton.IsChecked.Value)
                {
                    if (e.DiscoveredSnappedPoint != null)
                        if (!Cell_3Points.Contains(e.DiscoveredSnappedPoint))
                        {
                            Cell_3Points.Add(e.DiscoveredSnappedPoint);
                            cell_3Points_count--;

                            RemainingPointsLabel.Text = cell_3Points_count.ToString();
                            MainProgressBar.Maximum = 3;
                            MainProgressBar.Value = 3 - cell_3Points_count;
                            MainProgressLabel.Text = "UnSelected Points = " + cell_3Points_count.ToString();
                        }

                    if (cell_3Points_count == 0)
                    {
                        var k = MorphedTri.DiscoverMorphedTri(Cell_3Points[0], Cell_3Points[1], Cell_3Points[2]);
                        // Only the M spinner is read; the triangle grid takes a single density.
                        k.MakeGrid((int)CellGridCountSpinner_M.Value);

                        MainModelingViewport.AddModel(k, true);
                        MainModelingViewport.Invalidate(true);
                        MainProgressLabel.Text = "Triangle Mesh Created Successfully.";
                        Cell_3Points = new List<SpacePoint>();
                        cell_3Points_count = 3;
                    }
                }


                // Two clicks per segment: the first fixes the start, the second fixes the end and
                // ends drawing.
                if (this.LineSegmentToggleButton.IsChecked.Value)
                {
                    if (this.NewModelCreation)
                    {
                        this.NewModelCreation = false;
                        // The end point is a clone of the start so MouseSpaceMoved can move it
                        // without moving the start.
                        this.CurrentModel = new SpaceLine(e.BaseGridPoint_Or_Snap_Point, e.BaseGridPoint_Or_Snap_Point.Clone());
                        this.MainModelingViewport.BeginNewModelCreation(CurrentModel);
                        this.CurrentModel.BeginModeling();
                    }
                    else
                    {
                        SpaceLine k = this.CurrentModel as SpaceLine;

                        if (k != null)
                        {
                            // The clicked point replaces the preview end point, so a snapped click
                            // makes the line end on the existing point itself.
                            k.LastSpacePoint = e.BaseGridPoint_Or_Snap_Point;

                            // Orthogonal snapping is skipped for snapped clicks, so an exact snap
                            // point keeps its position.
                            if (OrthogonalLines && !e.IsSnapped)
                            {
                                // theta is the unsigned angle in degrees, 0 to 180, between the
                                // line and the X axis. A vector (10, 3, 0) gives cos =
                                // 10/sqrt(109), about 0.958, so theta is about 16.7 and the end
                                // takes the start's X2; between 45 and 135 it takes the start's X1
                                // instead.
                                Angle theta = (Angle)Acos(k.LineVector.CosineAngle(GeneralVector.X_Axis));

                                if (theta.Degrees >= 0 && theta.Degrees <= 45)
                                    k.LastSpacePoint.Center.X2 = k.FirstPoint.X2;
                                else if (theta.Degrees > 45 && theta.Degrees <= 135)
                                    k.LastSpacePoint.Center.X1 = k.FirstPoint.X1;
                                else if (theta.Degrees > 135 && theta.Degrees <= 180)
                                    k.LastSpacePoint.Center.X2 = k.FirstPoint.X2;
                                else { }
                            }

                            this.EndDrawingMode();
                        }
                        else
                        {
                            // Reached when CurrentModel holds a model of another tool; a new line
                            // is started, but NewModelCreation stays false, so the next click
                            // completes this line.
                            this.CurrentModel = new SpaceLine(e.BaseGridPoint_Or_Snap_Point, e.BaseGridPoint_Or_Snap_Point.Clone());
                            this.MainModelingViewport.BeginNewModelCreation(CurrentModel);
                            this.CurrentModel.BeginModeling();
                        }
                    }

                    this.MainModelingViewport.EnsureDiscoveredSnapPointOwnerShip();
                }

                // Open polyline tool. The first click starts the strip with one point; later
                // clicks confirm the preview point that MouseSpaceMoved keeps in FuturePoint, or
                // add the clicked point when there is no preview. A right click closes it.
                if (this.LinesRadioButton.IsChecked.Value)
                {
                    LineStrip k;

                    if (this.NewModelCreation)
                    {
                        k = new LineStrip();
                        this.MainModelingViewport.BeginNewModelCreation(k);
                        k.AddPoint(e.BaseGridPoint_Or_Snap_Point);

                        this.NewModelCreation = false;
                        this.CurrentModel = k;
                        this.CurrentModel.BeginModeling();
                    }
                    else
                    {
                        // A non-strip CurrentModel gets a fresh strip here, again without
                        // resetting NewModelCreation.
                        k = this.CurrentModel as LineStrip;

                        if (k == null)
                        {
                            k = new LineStrip();
                            this.MainModelingViewport.BeginNewModelCreation(k);
                            k.AddPoint(e.BaseGridPoint_Or_Snap_Point);
                        }
                        else
                        {

                            // The adjustment is applied to the preview point just before it is
                            // confirmed, matching what the preview showed; a missing preview skips
                            // it.
                            if (OrthogonalLines && !e.IsSnapped && k.FuturePoint != null)
                            {
                                Line l = new Line(k.LastPoint.Center, k.FuturePoint.Center);
                                Angle theta = (Angle)Acos(l.LineVector.CosineAngle(GeneralVector.X_Axis));

                                if (theta.Degrees >= 0 && theta.Degrees <= 45)
                                    k.FuturePoint.Center.X2 = k.LastPoint.Center.X2;
                                else if (theta.Degrees > 45 && theta.Degrees <= 135)
                                    k.FuturePoint.Center.X1 = k.LastPoint.Center.X1;
                                else if (theta.Degrees > 135 && theta.Degrees <= 180)
                                    k.FuturePoint.Center.X2 = k.LastPoint.Center.X2;
                                else { }
                            }

                            // FuturePoint is non-null once the mouse has moved since the last
                            // click; a click without any movement adds the clicked point directly
                            // instead.
                            if (k.FuturePoint != null)
                            {
                                k.ConfirmFuturePoint();
                            }
                            else
                            {
                                k.AddPoint(e.BaseGridPoint_Or_Snap_Point);
                            }
                        }
                    }

                    this.MainModelingViewport.EnsureDiscoveredSnapPointOwnerShip();
                }

                // Catmull-Rom spline tool, same click protocol as the polyline tool, closed by
                // right click.
                if (this.CatmullRomRadioButton.IsChecked.Value)
                {
                    SpaceCatmullRomSpline k;

                    if (this.NewModelCreation)
                    {
                        k = new SpaceCatmullRomSpline();
                        this.MainModelingViewport.BeginNewModelCreation(k);
                        k.AddPoint(e.BaseGridPoint_Or_Snap_Point);

                        this.NewModelCreation = false;
                        this.CurrentModel = k;
                        this.CurrentModel.BeginModeling();
                    }
                    else
                    {
                        k = this.CurrentModel as SpaceCatmullRomSpline;

                        if (k == null)
                        {
                            k = new SpaceCatmullRomSpline();
                            this.MainModelingViewport.BeginNewModelCreation(k);
                            k.AddPoint(e.BaseGridPoint_Or_Snap_Point);
                        }
                        else
                        {

                            // Unlike the polyline block, this reads FuturePoint without checking
                            // it for null first, so it relies on a preview point already being
                            // set.
                            if (OrthogonalLines && !e.IsSnapped)
                            {
                                Line l = new Line(k.LastPoint.Center, k.FuturePoint.Center);
                                Angle theta = (Angle)Acos(l.LineVector.CosineAngle(GeneralVector.X_Axis));

                                if (theta.Degrees >= 0 && theta.Degrees <= 45)
                                    k.FuturePoint.Center.X2 = k.LastPoint.Center.X2;
                                else if (theta.Degrees > 45 && theta.Degrees <= 135)
                                    k.FuturePoint.Center.X1 = k.LastPoint.Center.X1;
                                else if (theta.Degrees > 135 && theta.Degrees <= 180)
                                    k.FuturePoint.Center.X2 = k.LastPoint.Center.X2;
                                else { }
                            }

                            if (k.FuturePoint != null)
                            {
                                k.ConfirmFuturePoint();
                            }
                            else
                            {
                                k.AddPoint(e.BaseGridPoint_Or_Snap_Point);
                            }
                        }
                    }

                    this.MainModelingViewport.EnsureDiscoveredSnapPointOwnerShip();
                }

                // Two clicks per circle: the first sets the center, the second ends drawing with
                // the radius MouseSpaceMoved last set.
                if (this.CirclesRadioButton.IsChecked.Value)
                {
                    if (this.NewModelCreation)
                    {
                        // The second constructor argument, 40, is passed unchanged to SpaceCircle.
                        CurrentModel = new SpaceCircle(e.BaseGridPoint_Or_Snap_Point, 40);
                        this.MainModelingViewport.BeginNewModelCreation(CurrentModel);

                        this.NewModelCreation = false;
                        this.CurrentModel.BeginModeling();
                    }
                    else
                    {
                        this.EndDrawingMode();
                    }

                    this.MainModelingViewport.EnsureDiscoveredSnapPointOwnerShip();
                }

                // Two clicks per sphere: the first sets the center from the point's Center vector,
                // the second ends drawing with the radius set during mouse moves.
                if (this.SphereRadioButton.IsChecked.Value)
                {
                    if (this.NewModelCreation)
                    {
                        CurrentModel = new Sphere(e.BaseGridPoint_Or_Snap_Point.Center, 20, 20);
                        this.MainModelingViewport.BeginNewModelCreation(CurrentModel);
                        this.NewModelCreation = false;
                        this.CurrentModel.BeginModeling();
                    }
                    else
                    {
                        this.EndDrawingMode();
                    }
                }

                // Bezier tool: points are added or confirmed like a polyline until CurveOrder
                // reports 4, at which point drawing ends on its own without a right click.
                if (this.BezierCurveRadioButton.IsChecked.Value)
                {
                    SpaceBezierCurve k;

                    if (this.NewModelCreation)
                    {
                        k = new SpaceBezierCurve();
                        this.MainModelingViewport.BeginNewModelCreation(k);
                        k.AddSpacePoint(e.BaseGridPoint_Or_Snap_Point);

                        this.NewModelCreation = false;
                        this.CurrentModel = k;
                        this.CurrentModel.BeginModeling();
                    }
                    else
                    {
                        k = this.CurrentModel as SpaceBezierCurve;

                        if (k == null)
                        {
                            k = new SpaceBezierCurve();
                            this.MainModelingViewport.BeginNewModelCreation(k);
                            k.AddSpacePoint(e.BaseGridPoint_Or_Snap_Point);
                        }
                        else
                        {
                            if (k.FuturePoint != null)
                            {
                                k.ConfirmFuturePoint();
                                // Checked only right after a confirm, so the curve is finished the
                                // moment the confirmed point brings CurveOrder to 4.
                                if (k.CurveOrder == 4)
                                    this.EndDrawingMode();
                            }
                            else
                            {
                                k.AddSpacePoint(e.BaseGridPoint_Or_Snap_Point);
                            }
                        }
                    }

                    this.MainModelingViewport.EnsureDiscoveredSnapPointOwnerShip();
                }

                // Two-corner rectangle: the first click makes a closed four-point strip, the
                // second fixes the opposite corner and ends drawing.
                if (this.TwoCornersRectangleButton.IsChecked.Value)
                {
                    if (this.NewModelCreation)
                    {
                        LineStrip k = new LineStrip();
                        this.MainModelingViewport.BeginNewModelCreation(k);

                        // Slot 0 is the clicked corner; slots 1 to 3 start as separate copies of
                        // the grid point so they can be moved one by one. Slot 2 is the opposite
                        // corner that follows the mouse.
                        k.AddPoint(e.BaseGridPoint_Or_Snap_Point);
                        k.AddPoint(new SpacePoint(e.BaseGrid_Point));
                        k.AddPoint(new SpacePoint(e.BaseGrid_Point));
                        k.AddPoint(new SpacePoint(e.BaseGrid_Point));
                        k.MakePolygon();

                        this.NewModelCreation = false;
                        this.CurrentModel = k;
                        this.CurrentModel.BeginModeling();
                    }
                    else
                    {
                        // Direct cast: this branch assumes CurrentModel is still the strip made by
                        // this tool's first click.
                        LineStrip k = (LineStrip)this.CurrentModel;
                        k[2] = e.BaseGridPoint_Or_Snap_Point;

                        // Corners are moved into the drawing plane's own XY coordinates, squared
                        // up there, then mapped back. With corner 0 at (0, 0) and corner 2 at (4,
                        // 3), corner 1 becomes (4, 0) and corner 3 becomes (0, 3).
                        for (int i = 0; i < 4; ++i)
                        {
                            k[i].Center = k.DrawingPlane.SourceXyPlanePoint(k[i].Center);
                        }

                        k[1].Center.X1 = k[2].Center.X1;
                        k[1].Center.X2 = k[0].Center.X2;
                        k[3].Center.X2 = k[2].Center.X2;
                        k[3].Center.X1 = k[0].Center.X1;

                        for (int i = 0; i < 4; ++i)
                        {
                            k[i].Center = k.DrawingPlane.TargetPlanePoint(k[i].Center.X, k[i].Center.Y);
                        }
                        // The centroid is recomputed after the corners move so it matches the
                        // final rectangle.
                        k.RefreshCentroid();

                        this.EndDrawingMode();
                    }

                    this.MainModelingViewport.EnsureDiscoveredSnapPointOwnerShip();
                }

                // Hybrid line and curve strip, same click protocol as the polyline; pressing Space
                // in the viewport flips its CurvesMode between clicks.
                if (this.HybridLineButton.IsChecked.Value)
                {
                    HybridLineCurveStrip k;

                    if (this.NewModelCreation)
                    {
                        k = new HybridLineCurveStrip();
                        this.MainModelingViewport.BeginNewModelCreation(k);
                        k.AddPoint(e.BaseGridPoint_Or_Snap_Point);

                        this.NewModelCreation = false;
                        this.CurrentModel = k;
                        this.CurrentModel.BeginModeling();
                    }
                    else
                    {
                        k = this.CurrentModel as HybridLineCurveStrip;

                        if (k == null)
                        {
                            k = new HybridLineCurveStrip();
                            this.MainModelingViewport.BeginNewModelCreation(k);
                            k.AddPoint(e.BaseGridPoint_Or_Snap_Point);
                        }
                        else
                        {
                            if (k.FuturePoint != null)
                            {
                                k.ConfirmFuturePoint();
                            }
                            else
                            {
                                k.AddPoint(e.BaseGridPoint_Or_Snap_Point);
                            }
                        }
                    }

                    this.MainModelingViewport.EnsureDiscoveredSnapPointOwnerShip();

                }
                // One redraw after all tool blocks, so every change made by this click is shown.
                this.MainModelingViewport.Invalidate(true);
            }

            // Right click finishes the open polyline, Catmull-Rom or hybrid strip by closing it
            // with MakePolygon and then ending drawing mode.
            if (e.Button == MouseButtons.Right)
            {
                if (this.LinesRadioButton.IsChecked.Value)
                {
                    if (this.CurrentModel != null)
                    {
                        var linestrip = this.CurrentModel as LineStrip;
                        // The as cast yields null when CurrentModel belongs to another tool, so
                        // this block assumes the current model is the strip of the checked tool.
                        linestrip.MakePolygon();
                        this.EndDrawingMode();
                        this.MainModelingViewport.EnsureDiscoveredSnapPointOwnerShip();
                        this.MainModelingViewport.Invalidate(true);
                    }
                }

                if (this.CatmullRomRadioButton.IsChecked.Value)
                {
                    if (this.CurrentModel != null)
                    {
                        var linestrip = this.CurrentModel as SpaceCatmullRomSpline;
                        linestrip.MakePolygon();
                        this.EndDrawingMode();
                        this.MainModelingViewport.EnsureDiscoveredSnapPointOwnerShip();
                        this.MainModelingViewport.Invalidate(true);
                    }
                }

                if (this.HybridLineButton.IsChecked.Value)
                {
                    if (this.CurrentModel != null)
                    {
                        var linestrip = this.CurrentModel as HybridLineCurveStrip;
                        linestrip.MakePolygon();
                        this.EndDrawingMode();
                        this.MainModelingViewport.EnsureDiscoveredSnapPointOwnerShip();
                        this.MainModelingViewport.Invalidate(true);
                    }
                }
            }
        }

        public bool OrthogonalLines { get => _OrthogonalLines; set => _OrthogonalLines = value; }


        /// <summary>
        /// Updates the preview of the model in progress to follow the cursor, then shows a
        /// measurement tooltip: diameter for circles, length and angle for lines and strips,
        /// otherwise plain coordinates.
        /// </summary>
        private void MainModelingViewport_MouseSpaceMoved(object sender, Mouse3DArgs e)
        {
            // Before the arc's second click the end point follows the cursor; after it, the middle
            // point does.
            if (this.ArcRadioButton.IsChecked.Value)
            {
                SpaceArc k = this.CurrentModel as SpaceArc;
                if (k != null)
                {
                    if (k.IsMiddlePointDefined)
                    {
                        k.MiddlePointCenter = e.BaseGrid_Point;
                    }
                    else
                    {
                        k.ThirdPointCenter = e.BaseGrid_Point;
                    }
                }
            }

            if (this.LineSegmentToggleButton.IsChecked.Value)
            {
                SpaceLine k = this.CurrentModel as SpaceLine;

                if (k != null)
                {
                    // Only the end point moves; the start stays where the first click put it.
                    k.LastSpacePoint.Center = e.BaseGrid_Point;

                    if (OrthogonalLines && !e.IsSnapped)
                    {
                        var l0 = k.LineVector;
                        Angle theta = (Angle)Acos(l0.CosineAngle(GeneralVector.X_Axis));

                        if (theta.Degrees >= 0 && theta.Degrees <= 45)
                            k.LastSpacePoint.Center.X2 = k.FirstPoint.X2;
                        else if (theta.Degrees > 45 && theta.Degrees <= 135)
                            k.LastSpacePoint.Center.X1 = k.FirstPoint.X1;
                        else if (theta.Degrees > 135 && theta.Degrees <= 180)
                            k.LastSpacePoint.Center.X2 = k.FirstPoint.X2;
                        else { }
                    }
                    this.MainModelingViewport.Invalidate(true);
                }

            }

            // The preview point is the snap point when one is found, otherwise the grid point, and
            // is only made permanent by the next left click.
            if (this.LinesRadioButton.IsChecked.Value)
            {
                LineStrip ls = this.CurrentModel as LineStrip;

                if (ls != null)
                {
                    ls.FuturePoint = e.BaseGridPoint_Or_Snap_Point;

                    if (OrthogonalLines && !e.IsSnapped)
                    {
                        Line l = new Line(ls.LastPoint.Center, ls.FuturePoint.Center);
                        var l0 = l.LineVector;
                        Angle theta = (Angle)Acos(l0.CosineAngle(GeneralVector.X_Axis));

                        if (theta.Degrees >= 0 && theta.Degrees <= 45)
                            ls.FuturePoint.Center.X2 = ls.LastPoint.Center.X2;
                        else if (theta.Degrees > 45 && theta.Degrees <= 135)
                            ls.FuturePoint.Center.X1 = ls.LastPoint.Center.X1;
                        else if (theta.Degrees > 135 && theta.Degrees <= 180)
                            ls.FuturePoint.Center.X2 = ls.LastPoint.Center.X2;
                        else { }
                    }

                    this.MainModelingViewport.Invalidate(true);
                }
            }

            if (this.CatmullRomRadioButton.IsChecked.Value)
            {
                SpaceCatmullRomSpline ls = this.CurrentModel as SpaceCatmullRomSpline;

                if (ls != null)
                {
                    ls.FuturePoint = e.BaseGridPoint_Or_Snap_Point;
                    // The cached curve is cleared after every move so the spline is rebuilt with
                    // the new preview point.
                    ls.ClearCache();

                    if (OrthogonalLines && !e.IsSnapped)
                    {
                        Line l = new Line(ls.LastPoint.Center, ls.FuturePoint.Center);
                        var l0 = l.LineVector;
                        Angle theta = (Angle)Acos(l0.CosineAngle(GeneralVector.X_Axis));

                        if (theta.Degrees >= 0 && theta.Degrees <= 45)
                            ls.FuturePoint.Center.X2 = ls.LastPoint.Center.X2;
                        else if (theta.Degrees > 45 && theta.Degrees <= 135)
                            ls.FuturePoint.Center.X1 = ls.LastPoint.Center.X1;
                        else if (theta.Degrees > 135 && theta.Degrees <= 180)
                            ls.FuturePoint.Center.X2 = ls.LastPoint.Center.X2;
                        else { }
                    }

                    this.MainModelingViewport.Invalidate(true);
                }
            }

            if (this.CirclesRadioButton.IsChecked.Value)
            {
                SpaceCircle c = this.CurrentModel as SpaceCircle;

                if (c != null)
                {
                    // A snapped point becomes the radius point itself, unless it is the circle's
                    // own centroid, which would give zero radius; otherwise the existing radius
                    // point is moved to the grid point.
                    if (e.DiscoveredSnappedPoint != null && !e.DiscoveredSnappedPoint.Equals(c.Centroid))
                        c.RadiusPoint = e.DiscoveredSnappedPoint;
                    else
                        c.RadiusPoint.Center = e.BaseGrid_Point;

                    this.MainModelingViewport.Invalidate(true);
                }
            }

            if (this.SphereRadioButton.IsChecked.Value)
            {
                Sphere c = this.CurrentModel as Sphere;

                if (c != null)
                {
                    // Radius is the plain distance from center to cursor, turned into a quantity
                    // with unit text mm! and cast to PolarLength<double>.
                    GeneralVector v = e.BaseGrid_Point - c.Center;
                    c.Radius = (PolarLength<double>)Qs.Qs.ToQuantity(v.CartesianLength, "mm!");

                    this.MainModelingViewport.Invalidate(true);
                }
            }

            if (this.BezierCurveRadioButton.IsChecked.Value)
            {
                SpaceBezierCurve k = this.CurrentModel as SpaceBezierCurve;

                if (k != null)
                {
                    k.FuturePoint = e.BaseGridPoint_Or_Snap_Point;

                    this.MainModelingViewport.Invalidate(true);
                }
            }

            if (this.TwoCornersRectangleButton.IsChecked.Value)
            {
                LineStrip k = this.CurrentModel as LineStrip;

                if (k != null)
                {
                    // Same corner squaring as the closing click, repeated on every move so the
                    // preview is always a rectangle in the drawing plane.
                    k[2].Center = e.BaseGrid_Point;

                    for (int i = 0; i < 4; ++i)
                    {
                        k[i].Center = k.DrawingPlane.SourceXyPlanePoint(k[i].Center);
                    }

                    k[1].Center.X1 = k[2].Center.X1;
                    k[1].Center.X2 = k[0].Center.X2;
                    k[3].Center.X2 = k[2].Center.X2;
                    k[3].Center.X1 = k[0].Center.X1;

                    for (int i = 0; i < 4; ++i)
                    {
                        k[i].Center = k.DrawingPlane.TargetPlanePoint(k[i].Center.X, k[i].Center.Y);
                    }

                    this.MainModelingViewport.Invalidate(true);
                }
            }

            if (this.HybridLineButton.IsChecked.Value)
            {
                HybridLineCurveStrip k = this.CurrentModel as HybridLineCurveStrip;

                if (k != null)
                {
                    k.FuturePoint = e.BaseGridPoint_Or_Snap_Point;

                    this.MainModelingViewport.Invalidate(true);
                }
            }

            // Status bar coordinates use the grid point, not the snap point.
            this.MouseLocationTextBlock.Text = e.BaseGrid_Point.ToShortString();

            if (this.CurrentModel is SpaceCircle)
            {
                SpaceCircle c = (SpaceCircle)this.CurrentModel;
                // Shown value is the diameter, twice the radius, with two decimals and invariant
                // culture so the decimal point does not depend on locale.
                this.MainModelingViewport.ShowQuantityToolText((c.Radius * 2).ToString("0.00", CultureInfo.InvariantCulture) + "<mm>");
            }
            else if (this.CurrentModel is SpaceLine)
            {
                // Length and signed angle to the X axis. theta is computed unsigned from acos,
                // then its sign is taken from the Z part of the line vector crossed with the X
                // axis.
                SpaceLine c = (SpaceLine)this.CurrentModel;
                var l0 = c.LineVector;
                Angle theta = (Angle)Acos(l0.CosineAngle(GeneralVector.X_Axis));
                l0 = c.LineVector;
                // For a vector (a, b, 0), crossing with X gives Z = -b. So (10, -3, 0) gives Z = 3
                // > 0 and the angle shows as -16.70, while (10, 3, 0) shows 16.70.
                l0 = l0.CrossProduct(GeneralVector.X_Axis);
                double z = l0.Z;
                if (z > 0)
                {
                    theta = (Angle)(-(float)theta);
                }
                this.MainModelingViewport.ShowQuantityToolText(c.Length.ToString("0.00", CultureInfo.InvariantCulture) + "<mm>, " + theta.Degrees.ToString("0.00", CultureInfo.InvariantCulture) + "<deg>");


            }
            else if (this.CurrentModel is LineStrip && this.LinesRadioButton.IsChecked.Value)
            {
                // Measures the preview segment from the last point to FuturePoint, so this branch
                // needs a preview point already set.
                LineStrip c = (LineStrip)this.CurrentModel;
                Line l = new Line(c.LastPoint.Center, c.FuturePoint.Center);
                Line l1 = new Line(c.LastPoint.Center, c.FuturePoint.Center);
                var l0 = l1.NormalizedLineVector;
                Angle theta = (Angle)Acos(l0.CosineAngle(GeneralVector.X_Axis));
                l0 = l1.NormalizedLineVector;
                l0 = l0.CrossProduct(GeneralVector.X_Axis);
                double z = l0.Z;
                // Once the strip has segments, the angle is measured against the last segment's
                // direction instead of the X axis, with the same cross-product sign rule.
                if (c.Lines.Length > 0)
                {
                    Geometry.Line last_line = c.Lines.Last().Line;
                    l0 = l1.NormalizedLineVector;
                    theta = ((Angle)Acos(l0.CosineAngle(last_line.NormalizedLineVector)));

                    l0 = l1.NormalizedLineVector;
                    l0 = l0.CrossProduct(last_line.NormalizedLineVector);
                    z = l0.Z;
                }

                if (z > 0)
                {
                    theta = (Angle)(-(float)theta);
                }
                this.MainModelingViewport.ShowQuantityToolText(l.Length.ToString("0.00", CultureInfo.InvariantCulture) + "<mm>, " + theta.Degrees.ToString("0.00", CultureInfo.InvariantCulture) + "<deg>");


            }
            else if (this.CurrentModel is SpaceCatmullRomSpline && this.CatmullRomRadioButton.IsChecked.Value)
            {
                // Catmull-Rom spline preview: angle always against the X axis, even after several
                // points.
                SpaceCatmullRomSpline c = (SpaceCatmullRomSpline)this.CurrentModel;
                Line l = new Line(c.LastPoint.Center, c.FuturePoint.Center);
                Line l1 = new Line(c.LastPoint.Center, c.FuturePoint.Center);
                var l0 = l1.NormalizedLineVector;
                Angle theta = (Angle)Acos(l0.CosineAngle(GeneralVector.X_Axis));
                l0 = l1.NormalizedLineVector;
                l0 = l0.CrossProduct(GeneralVector.X_Axis);
                double z = l0.Z;

                if (z > 0)
                {
                    theta = (Angle)(-(float)theta);
                }
                this.MainModelingViewport.ShowQuantityToolText(l.Length.ToString("0.00", CultureInfo.InvariantCulture) + "<mm>, " + theta.Degrees.ToString("0.00", CultureInfo.InvariantCulture) + "<deg>");


            }
            else
            {
                // No measurable model in progress: the quantity text is hidden, and the coordinate
                // tooltip is shown except with the pointer tool.
                this.MainModelingViewport.HideQuantityToolText();

                if (!this.PointerRadioButton.IsChecked.Value)
                {
                    this.MainModelingViewport.ShowCoordinatesToolTip(e.BaseGrid_Point);
                }
                else
                {
                    this.MainModelingViewport.HideViewportToolTip();
                }
            }
        }

        /// <summary>
        /// Length part of the typed text, the part before the first comma, evaluated as a Qs
        /// expression and returned in millimetres. A bare number such as 25 is taken as 25 mm; a
        /// value with a unit is converted by adding it to 0&lt;mm&gt;.
        /// </summary>
        public QuantitySystem.Quantities.BaseQuantities.AnyQuantity<double> EvaluatedLengthQuantity
        {
            get
            {
                string[] parts = this.MainModelingViewport.EnteredQuantityText.Split(',');

                // The as cast returns null when the expression does not evaluate to a scalar, so
                // the next reads expect a scalar result.
                QsScalar scalar = QsConsole.Execute(parts[0].Trim()) as QsScalar;
                QuantitySystem.Quantities.BaseQuantities.AnyQuantity<double> q0 = QuantitySystem.Units.Unit.ParseQuantity("0<mm>");

                QuantitySystem.Quantities.BaseQuantities.AnyQuantity<double> c = scalar.NumericalQuantity;
                if (c.Dimension.IsDimensionless)
                    c = Qs.Qs.ToQuantity(c.Value, "mm");

                // Adding to 0<mm> keeps the left operand's unit, which is what turns the value
                // into millimetres.
                q0 = q0 + c;
                return q0;
            }
        }

        /// <summary>
        /// True when the typed text holds a comma, as in 100, 30: a length followed by an angle.
        /// </summary>
        bool IsEvaluatedAngleExist => this.MainModelingViewport.EnteredQuantityText.Split(',').Length > 1;

        /// <summary>
        /// Angle part, the text after the first comma, returned in radians. A bare number is taken
        /// as degrees, so 30 gives about 0.5236 rad; a value with a unit is converted by adding it
        /// to 0&lt;rad&gt;.
        /// </summary>
        public QuantitySystem.Quantities.BaseQuantities.AnyQuantity<double> EvaluatedAngleQuantity
        {
            get
            {
                string[] parts = this.MainModelingViewport.EnteredQuantityText.Split(',');

                QsScalar scalar = QsConsole.Execute(parts[1].Trim()) as QsScalar;
                QuantitySystem.Quantities.BaseQuantities.AnyQuantity<double> q0 = QuantitySystem.Units.Unit.ParseQuantity("0<rad>");

                QuantitySystem.Quantities.BaseQuantities.AnyQuantity<double> c = scalar.NumericalQuantity;
                if (c.Dimension.IsDimensionless)
                    c = Qs.Qs.ToQuantity(c.Value, "deg");

                q0 = q0 + c;
                return q0;
            }
        }

        /// <summary>
        /// Applies text typed in the viewport to the model in progress. Circles and single lines
        /// take the size and end drawing; polylines take a segment and stay in drawing mode. The
        /// ifs are separate, but EndDrawingMode nulls CurrentModel, so only one branch runs per
        /// entry.
        /// </summary>
        private void MainModelingViewport_QuantityTextEntered(object sender, EventArgs e)
        {
            if (this.CurrentModel is SpaceCircle)
            {
                SpaceCircle c = (SpaceCircle)this.CurrentModel;

                GeneralVector normalizedRadius = c.RadiusVector.Normalized();
                // The typed value is the diameter, matching the tooltip, so half of it is used.
                // Typing 50 puts the radius point 25 mm from the center along the current radius
                // direction.
                double d = this.EvaluatedLengthQuantity.Value / 2;
                GeneralVector d0 = normalizedRadius.Extend(d);
                c.RadiusPoint.Center = c.Center + d0;

                this.EndDrawingMode();
            }

            if (this.CurrentModel is SpaceLine)
            {
                SpaceLine c = (SpaceLine)this.CurrentModel;
                double d = this.EvaluatedLengthQuantity.Value;
                // Extend keeps the current drag direction and sets the typed length; with no angle
                // typed, the line keeps the direction the mouse gave it.
                GeneralVector d0 = c.LineVector.Extend(this.EvaluatedLengthQuantity.Value);

                if (this.IsEvaluatedAngleExist)
                {
                    Angle a = (Angle)this.EvaluatedAngleQuantity.Value;
                    // The vector is switched to cylindrical coordinates to replace its angular
                    // component with the typed angle, then switched back; this turns an absolute
                    // angle into a direction.
                    d0.CoordinateSystem = CoordinateSystems.CylindricalCoordinates;
                    d0.X2 = a.Radians;
                    d0.CoordinateSystem = CoordinateSystems.CartesianCoordinates;
                }

                c.LastSpacePoint.Center = c.FirstPoint + d0;

                this.EndDrawingMode();
            }

            if (this.CurrentModel is LineStrip)
            {
                LineStrip c = (LineStrip)this.CurrentModel;
                double d = this.EvaluatedLengthQuantity.Value;
                Line l = new Line(c.LastPoint.Center, c.FuturePoint.Center);
                // Direction comes from the preview segment between the last point and FuturePoint,
                // so a typed length follows where the mouse points.
                GeneralVector d0 = l.LineVector.Extend(d);

                if (this.IsEvaluatedAngleExist)
                {
                    Angle a = (Angle)this.EvaluatedAngleQuantity.Value;
                    d0.CoordinateSystem = CoordinateSystems.CylindricalCoordinates;
                    d0.X2 = a.Radians;

                    // With earlier segments, the typed angle is added to the last segment's
                    // angular component. If the last segment lies at 90 degrees and 30 is typed,
                    // the new segment is set at 120 degrees.
                    if (c.Lines.Length > 0)
                    {
                        GeneralVector last_vector = c.Lines.Last().Line.NormalizedLineVector;
                        last_vector.CoordinateSystem = CoordinateSystems.CylindricalCoordinates;
                        d0.X2 = last_vector.X2 + a.Radians; //follow last angle theta
                    }

                    d0.CoordinateSystem = CoordinateSystems.CartesianCoordinates;
                }

                // The preview point is moved to the computed end and confirmed, adding a fixed
                // segment while the strip stays open for the next one.
                c.FuturePoint.Center = c.LastPoint.Center + d0;
                c.ConfirmFuturePoint();
            }

            this.MainModelingViewport.Invalidate(true);
            // The quantity text is hidden after any entry, including one no branch used.
            this.MainModelingViewport.HideQuantityToolText();
        }

        public void MainModelingViewport_CameraUpdated(object sender, EventArgs e)
        {

        }

        private void HollowCylinderButton_Click(object sender, RoutedEventArgs e)
        {
            // Each text holds a quantity such as "10<mm>". Adding it to 0<mm> gives the value in mm;
            // the cylinder takes radii, half of each diameter.
            QuantitySystem.Quantities.BaseQuantities.AnyQuantity<double> q1 = QuantitySystem.Units.Unit.ParseQuantity("0<mm>");
            QuantitySystem.Quantities.BaseQuantities.AnyQuantity<double> innerD = q1 + QuantitySystem.Units.Unit.ParseQuantity(this.InnerDiameterTextBox.Text);
            QuantitySystem.Quantities.BaseQuantities.AnyQuantity<double> outerD = q1 + QuantitySystem.Units.Unit.ParseQuantity(this.OuterDiameterTextBox.Text);
            QuantitySystem.Quantities.BaseQuantities.AnyQuantity<double> height = q1 + QuantitySystem.Units.Unit.ParseQuantity(this.HeightTextBox.Text);

            HollowCylinder cylinder = new HollowCylinder(innerD.Value / 2, outerD.Value / 2, height.Value);
            this.MainModelingViewport.AddModel(cylinder, true);
            this.MainModelingViewport.Invalidate(true);
        }

        private void GenerateMeshButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Meshes the space between the first two HollowCylinder items of the models tree, in tree
        /// order: the first found is inner, the second is outer. With fewer than two, nothing
        /// happens.
        /// </summary>
        private void RadialMeshButton_Click(object sender, RoutedEventArgs e)
        {
            List<HollowCylinder> cylinders = new List<HollowCylinder>();

            for (int i = 0; i < ViewportModelsTreeView.Items.Count; ++i)
            {
                HollowCylinder c = ViewportModelsTreeView.Items[i] as HollowCylinder;
                if (c != null)
                    cylinders.Add(c);
            }

            if (cylinders.Count > 1)
            {
                HollowCylinder inner = cylinders[0];
                HollowCylinder outter = cylinders[1];

                // Radial, height and angle densities are parsed with int.Parse, which throws on
                // text that is not a whole number.
                FirstMesh fm = new FirstMesh(inner, outter, int.Parse(this.MeshRadialDensityTextBox.Text));
                fm.HeightSegments = int.Parse(this.MeshHeightDensityTextBox.Text);
                fm.AngleSegments = int.Parse(this.MeshAngleDensityTextBox.Text);
                // The angle text is parsed as a quantity and cast to Angle<double>, so it needs an
                // angle unit.
                fm.Angle = (Angle<double>)QuantitySystem.Units.Unit.ParseQuantity(this.MeshAngleTextBox.Text);

                MainModelingViewport.AddModel(fm, true);
                MainModelingViewport.Invalidate(true);
            }
        }

        /// <summary>
        /// Redraws so a changed display check box shows at once.
        /// </summary>
        private void CheckBox_Clicked(object sender, RoutedEventArgs e)
        {
            this.MainModelingViewport.Invalidate(true);
        }

        /// <summary>
        /// Revolves the selected model around the line picked in LineAxesComboBox. A SolidModel
        /// gets another revolve operation; any other one-dimensional model is wrapped in a new
        /// SolidModel that replaces it in the viewport.
        /// </summary>
        private async void RevolveButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.LineAxesComboBox.SelectedItem == null)
            {
                GraphicalLogger.LogWarning("No Axis selected");
                return;
            }


            // The button stays disabled for the whole awaited operation so a second click cannot
            // start a parallel revolve on the same model.
            RevolveButton.IsEnabled = false;

            // The axis comes from the Line of the selected SpaceLine; the combo box is expected to
            // hold SpaceLine items only.
            Axis axis = Axis.LineAxis(((SpaceLine)this.LineAxesComboBox.SelectedItem).Line);
            // Adding the text to 0<rad> converts it to radians, so 90<deg> gives about 1.5708;
            // twist, by contrast, comes from a spinner in degrees.
            double angle = (QuantitySystem.Units.Unit.ParseQuantity("0<rad>") + QuantitySystem.Units.Unit.ParseQuantity(AngleRevolveSpinner.Text)).Value;
            int segments = (int)this.RevolveSegmentsSpinner.Value;
            Angle twist = Angle.FromDegrees(this.RevolveTwistingAngle.Value);
            double scaling_factor = double.Parse(this.RevolveScalingFactor.Text);

            double stretchingValue = RevolveStretchingSpinner.Value;
            bool isDoubleStretching = this.RevolveDoubleStretchingCheckBox.IsChecked.Value;


            Modeling.Model vm = this.MainModelingViewport.SelectedModel;

            if (vm is SolidModel)
            {
                SolidModel vmsm = (SolidModel)vm;
                await vmsm.AddRevolveOperationAsync
                (
                    axis,
                    angle, segments,
                    twist, scaling_factor,
                    stretchingValue, isDoubleStretching
                );

                // ConfirmLastOperations runs after the awaited operation completes, so it always
                // sees the finished result.
                vmsm.ConfirmLastOperations();
            }
            else
            {
                var surface = this.MainModelingViewport.SelectedModel as I1DTopology;

                if (surface != null && this.LineAxesComboBox.SelectedItem != null)
                {
                    SolidModel sm = new SolidModel(surface);

                    // Progress events are wired before the operation starts so the first progress
                    // report is not missed.
                    sm.ProgressMaximumChanged += MainModelingViewport_ProgramProgressMaximumChanged;
                    sm.ProgressValueChanged += MainModelingViewport_ProgramProgressValueChanged;
                    sm.ProgressMessageChanged += MainModelingViewport_ProgramProgressMessageChanged;

                    await sm.AddRevolveOperationAsync
                    (
                        axis,
                    angle, segments,
                    twist, scaling_factor,
                    stretchingValue, isDoubleStretching
                    );
                    sm.ConfirmLastOperations();

                    // The new solid takes the profile's place in the viewport.
                    MainModelingViewport.ReplaceModel((Model)surface, sm);
                }
            }

            this.MainModelingViewport.Invalidate(true);
            RevolveButton.IsEnabled = true;
        }

        /// <summary>
        /// Extrudes the selected model by the height text converted to millimetres. As with
        /// revolve, an existing SolidModel gets another operation and a plain profile is wrapped in
        /// a new SolidModel.
        /// </summary>
        private async void ExtrudeButton_Click(object sender, RoutedEventArgs e)
        {
            ExtrudeButton.IsEnabled = false;

            // Height text plus 0<mm> converts to millimetres; 2<cm> gives 20.
            QuantitySystem.Quantities.BaseQuantities.AnyQuantity<double> height = QuantitySystem.Units.Unit.ParseQuantity("0<mm>") + QuantitySystem.Units.Unit.ParseQuantity(this.ExtrudePositiveHeightSpinner.Text);
            int segments = int.Parse(this.ExtrudeSegments.Text);
            Angle twist = Angle.FromDegrees(this.ExtrudeTwistingAngle.Value);
            double scaling_factor = double.Parse(this.ExtrudeScalingFactor.Text);
            double stretchingValue = this.ExtrudeStretchingSpinner.Value;
            bool isDoubleStretching = this.ExtrudeDoubleStretchingCheckBox.IsChecked.Value;

            Modeling.Model vm = this.MainModelingViewport.SelectedModel;

            if (vm is SolidModel)
            {
                SolidModel vmsm = (SolidModel)vm;
                await vmsm.AddExtrudeOperationAsync(height.Value, segments, twist, scaling_factor, stretchingValue, isDoubleStretching);
                vmsm.ConfirmLastOperations();
            }
            else
            {
                var surface = this.MainModelingViewport.SelectedModel as I1DTopology;

                if (surface != null)
                {
                    SolidModel sm = new SolidModel(surface);

                    sm.ProgressMaximumChanged += MainModelingViewport_ProgramProgressMaximumChanged;
                    sm.ProgressValueChanged += MainModelingViewport_ProgramProgressValueChanged;
                    sm.ProgressMessageChanged += MainModelingViewport_ProgramProgressMessageChanged;

                    await sm.AddExtrudeOperationAsync
                        (
                        height.Value, segments,
                        twist, scaling_factor,
                        stretchingValue, isDoubleStretching
                        );
                    sm.ConfirmLastOperations();
                    MainModelingViewport.ReplaceModel((Model)surface, sm);
                    // The new solid becomes the selection and is also pushed through SelectModel,
                    // so the property grid and mesh panels show it straight away.
                    MainModelingViewport.SelectedModel = sm;

                    this.SelectModel(sm);

                }
            }

            MainModelingViewport.Invalidate(true);
            ExtrudeButton.IsEnabled = true;
        }

        /// <summary>
        /// Extrudes the selected model along the curve picked in CurvesComboBox, synchronously on
        /// the UI thread, using the segment count from ExtrudeSegments.
        /// </summary>
        private void ProfileExtrudeButton_Click(object sender, RoutedEventArgs e)
        {
            int segments = int.Parse(this.ExtrudeSegments.Text);

            // Direct cast: the combo box's selected item has to be an I1DTopology.
            Modeling.I1DTopology c = (Modeling.I1DTopology)this.CurvesComboBox.SelectedItem;
            Modeling.Model vm = this.MainModelingViewport.SelectedModel;

            if (vm is SolidModel)
            {
                SolidModel vmsm = (SolidModel)vm;
                vmsm.AddProfileExtrudeOperation(c, segments, this.ProfileExtrudeRadialMeshCheckBox.IsChecked.Value);
                vmsm.ConfirmLastOperations();
            }
            else
            {
                var surface = this.MainModelingViewport.SelectedModel as I1DTopology;

                if (surface != null)
                {
                    SolidModel sm = new SolidModel(surface);

                    sm.ProgressMaximumChanged += MainModelingViewport_ProgramProgressMaximumChanged;
                    sm.ProgressValueChanged += MainModelingViewport_ProgramProgressValueChanged;
                    sm.ProgressMessageChanged += MainModelingViewport_ProgramProgressMessageChanged;

                    sm.AddProfileExtrudeOperation
                    (
                        c,
                        segments,
                        this.ProfileExtrudeRadialMeshCheckBox.IsChecked.Value
                    );
                    sm.ConfirmLastOperations();
                    MainModelingViewport.ReplaceModel((Model)surface, sm);
                }
            }

            MainModelingViewport.Invalidate(true);
        }

        private void EquationExtrude_Click(object sender, RoutedEventArgs e)
        {
            int segments = int.Parse(this.ExtrudeSegments.Text);
            // The equation text is parsed into a symbolic expression and handed to the extrusion
            // unchanged.
            SymbolicVariable sv = SymbolicVariable.Parse(ExtrusionEquationTextBox.Text);

            Modeling.Model vm = this.MainModelingViewport.SelectedModel;

            if (vm is SolidModel)
            {
                SolidModel vmsm = (SolidModel)vm;
                vmsm.AddEquationExtrudeOperation(sv, segments);
                vmsm.ConfirmLastOperations();
            }
            else
            {
                Modeling.I1DTopology surface = this.MainModelingViewport.SelectedModel as Modeling.I1DTopology;

                if (surface != null)
                {
                    Modeling.SolidModel sm = new SolidModel(surface);

                    sm.ProgressMaximumChanged += MainModelingViewport_ProgramProgressMaximumChanged;
                    sm.ProgressValueChanged += MainModelingViewport_ProgramProgressValueChanged;
                    sm.ProgressMessageChanged += MainModelingViewport_ProgramProgressMessageChanged;

                    sm.AddEquationExtrudeOperation(sv, segments);

                    sm.ConfirmLastOperations();
                    MainModelingViewport.ReplaceModel((Model)surface, sm);
                }
            }

            MainModelingViewport.Invalidate(true);
        }

        /// <summary>
        /// Builds a StringManifold around the selected curve with the given radius in millimetres,
        /// added as a new model while the curve stays.
        /// </summary>
        private void StringButton_Click(object sender, RoutedEventArgs e)
        {
            Modeling.I1DTopology surface = this.MainModelingViewport.SelectedModel as Modeling.I1DTopology;

            if (surface != null)
            {
                AnyQuantity<double> radius = QuantitySystem.Units.Unit.ParseQuantity("0<mm>") + QuantitySystem.Units.Unit.ParseQuantity(this.StringRadiusSpinner.Text);
                StringManifold sp = new StringManifold(surface, radius.Value);
                MainModelingViewport.AddModel(sp, true);
                MainModelingViewport.Invalidate(true);
            }
        }

        /// <summary>
        /// Property edits are not seen by the viewport on their own, so any key or mouse release in
        /// the property grid triggers a redraw.
        /// </summary>
        private void ModelPropertyGrid_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            this.MainModelingViewport.Invalidate(true);
        }

        private void ModelPropertyGrid_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.MainModelingViewport.Invalidate(true);
        }

        /// <summary>
        /// With two or more selected models, a TwoDGrid spans the first two if both are curves;
        /// with one curve, a TwoDGrid is built from it alone.
        /// </summary>
        private void TwoLinesGridButton_Click(object sender, RoutedEventArgs e)
        {
            if (MainModelingViewport.SelectedModels.Count > 1)
            {
                Modeling.I1DTopology surface1 = MainModelingViewport.SelectedModels[0] as Modeling.I1DTopology;
                Modeling.I1DTopology surface2 = MainModelingViewport.SelectedModels[1] as Modeling.I1DTopology;

                if (surface1 != null && surface2 != null)
                {
                    Modeling.TwoDGrid t = new Modeling.TwoDGrid(surface1, surface2);
                    MainModelingViewport.AddModel(t, true);

                    MainModelingViewport.Invalidate(true);
                }
            }
            else if (MainModelingViewport.SelectedModels.Count == 1)
            {
                Modeling.I1DTopology surface = MainModelingViewport.SelectedModels[0] as Modeling.I1DTopology;
                if (surface != null)
                {
                    Modeling.TwoDGrid t = new Modeling.TwoDGrid(surface);
                    MainModelingViewport.AddModel(t, true);

                    MainModelingViewport.Invalidate(true);
                }
            }
        }

        /// <summary>
        /// Space toggles CurvesMode of a hybrid strip in progress; every other key goes through
        /// CustomKeyDown with no modifiers, so Control shortcuts from here are not recognised.
        /// </summary>
        private void MainModelingViewport_KeySpaceDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space)
            {
                if (this.HybridLineButton.IsChecked.Value)
                {
                    HybridLineCurveStrip t = this.CurrentModel as HybridLineCurveStrip;
                    if (t != null)
                    {
                        t.CurvesMode = !t.CurvesMode;
                    }
                }
            }
            else
            {
                // KeyInterop maps the WinForms key value to a WPF Key so both input paths share
                // CustomKeyDown.
                this.CustomKeyDown(ModifierKeys.None, KeyInterop.KeyFromVirtualKey(e.KeyValue));
            }
        }

        private void MainModelingViewport_ModelSelected(object sender, ModelArgs e)
        {
            SelectModel(e.Model);
        }

        /// <summary>
        /// Shows a model in the property grid and fills the mesh panel and ceiling cell list from
        /// it. A null model clears the cell list and puts null in both the property grid and the
        /// mesh panel.
        /// </summary>
        void SelectModel(Model selectedModel)
        {
            // Re-selecting the model already shown returns at once, so the panels are not rebuilt.
            if (ModelPropertyGrid.SelectedObject != null && ModelPropertyGrid.SelectedObject.Equals(selectedModel))
                return;

            ModelPropertyGrid.SelectedObject = selectedModel;

            // Solids show their combined grid; a RevolvedModel shows its attached grid only when
            // that is a HexahedralGrid and otherwise leaves the mesh panel's DataContext as it
            // was.
            if (selectedModel is SolidModel)
            {
                SolidModel sm = (SolidModel)selectedModel;
                MeshPropUC.DataContext = sm.GetCompleteGrid();
            }
            else if (selectedModel is RevolvedModel)
            {
                RevolvedModel rvm = (RevolvedModel)selectedModel;

                if (rvm.AttachedGrid is HexahedralGrid)
                    MeshPropUC.DataContext = rvm.AttachedGrid;
            }
            else
            {
                MeshPropUC.DataContext = selectedModel;
            }

            if (selectedModel != null)
            {
                // A MorphedQuadGroup grid lists its inner cells; a SolidModel lists its last layer
                // of quadrilateral shapes, and if both apply the solid's list wins because it is
                // set second.
                if (selectedModel.AttachedGrid is MorphedQuadGroup || selectedModel is Modeling.SolidModel)
                {

                    if (selectedModel.AttachedGrid is MorphedQuadGroup)
                    {
                        CeilingCellsListView.ItemsSource =
                            ((MorphedQuadGroup)selectedModel.AttachedGrid).InnerCells;
                    }

                    if (selectedModel is Modeling.SolidModel)
                    {
                        CeilingCellsListView.ItemsSource =
                            ((Modeling.SolidModel)selectedModel).LastQuadrilateralMorphedShapesLayer;
                    }
                }
                else
                    CeilingCellsListView.ItemsSource = null;
            }
            else
                CeilingCellsListView.ItemsSource = null;
        }

        /// <summary>
        /// Builds a RevolvedMesh from exactly one selected RevolvedModel; any other selection is
        /// ignored.
        /// </summary>
        private void ThreeDimensionGridButton_Click(object sender, RoutedEventArgs e)
        {
            if (MainModelingViewport.SelectedModels.Count == 1)
            {
                RevolvedModel revolvedBody = MainModelingViewport.SelectedModels[0] as RevolvedModel;

                if (revolvedBody != null)
                {
                    var trans = new RevolvedMesh(revolvedBody);

                    MainModelingViewport.AddModel(trans, true);
                    MainModelingViewport.Invalidate(true);
                }

            }
        }

        /// <summary>
        /// Double click finishes the model in progress as it stands, so a polyline ends open rather
        /// than being closed as a right click would.
        /// </summary>
        private void MainModelingViewport_MouseSpaceDoubleClicked(object sender, Mouse3DArgs e)
        {
            this.EndDrawingMode();
            this.MainModelingViewport.Invalidate(true);
        }

        /// <summary>
        /// Meshes selected models on a worker thread and adds the result to the viewport in a
        /// continuation on the UI context, keeping the window responsive.
        /// </summary>
        private void QuadCellGridButton_Click(object sender, RoutedEventArgs e)
        {
            int cells_count = (int)CellsCountSpinner.Value;

            if (MainModelingViewport.SelectedModels.Count == 1)
            {
                // One selection: the model's own UniformMesh builds the grid.
                Task.Factory.StartNew(() => MainModelingViewport.SelectedModel.UniformMesh(cells_count))
                    .ContinueWith(m =>
                    {
                        this.MainModelingViewport.AddModel(m.Result, true);
                        this.MainModelingViewport.Invalidate(true);
                    }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            else if (MainModelingViewport.SelectedModels.Count > 1)
            {
                // Several selections: one transversal grid is built across the quad cells of every
                // selected model in selection order.
                Task.Factory.StartNew(() =>
                {
                    TransversalMorphedQuads trans = new TransversalMorphedQuads(cells_count);
                    var selected_model1 = MainModelingViewport.SelectedModels[0];
                    // A leading circle is split in two: an inner rectangular cell from
                    // GetSmallerRectangularQuadCell(0.6), then the circle cell with (1 - 0.6) of
                    // the cell count. With 10 cells that is 4; with 2 it truncates to 0 and is
                    // raised to 1.
                    if (selected_model1 is SpaceCircle)
                    {
                        var selected_circle = selected_model1.GetQuadCell();
                        var k = 0.6;
                        var selected_circle2 = selected_circle.GetSmallerRectangularQuadCell(k);
                        var selected_circle_count = (int)((1 - k) * cells_count);
                        if (selected_circle_count < 1)
                            selected_circle_count = 1;

                        trans.AddCell(selected_circle2);
                        trans.AddCell(selected_circle, selected_circle_count);
                    }
                    else
                    {
                        trans.AddCell(selected_model1.GetQuadCell());
                    }
                    // Starts at index 1 because the first selection was added above.
                    for (int i = 1; i < MainModelingViewport.SelectedModels.Count; ++i)
                        trans.AddCell(MainModelingViewport.SelectedModels[i].GetQuadCell());

                    trans.MakeGrid();
                    return trans as Modeling.Model;
                })
                .ContinueWith(m =>
            {
                this.MainModelingViewport.AddModel(m.Result, true);
                this.MainModelingViewport.Invalidate(true);
            }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Applies the spinner's value to the base grid height and redraws.
        /// </summary>
        private void GridHeightSpinner_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.MainModelingViewport.GridHeight = this.GridHeightSpinner.Value;
            this.MainModelingViewport.Invalidate(true);
        }

        /// <summary>
        /// Extrudes a selected TransversalMorphedQuads grid into a layered 3D grid using the height
        /// and partition spinners; other selections are ignored.
        /// </summary>
        private void ExtrudeMeshButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.MainModelingViewport.SelectedModel is TransversalMorphedQuads)
            {
                ExtrudedTransversalMorphedQuads em = new ExtrudedTransversalMorphedQuads(
                    ((TransversalMorphedQuads)this.MainModelingViewport.SelectedModel),
                    ExtrudedGridHeight.Value,
                    (int)ExtrudedGridPartitions.Value);
                em.MakeGrid();
                MainModelingViewport.AddModel(em, true);
                MainModelingViewport.Invalidate(true);
            }
        }

        private void GroupQuadsButton_Click(object sender, RoutedEventArgs e)
        {
            this.MainModelingViewport.GroupAllQuadrilateralShapes();
            this.MainModelingViewport.Invalidate(true);
        }

        /// <summary>
        /// Builds a one-page fixed document for the print preview viewer: a screenshot of the
        /// viewport with the current time text laid over it.
        /// </summary>
        private void PrintPreview()
        {
            // The GDI bitmap is disposed at the end of the using block, after it has been copied
            // into a WPF BitmapSource.
            using (Bitmap bitmap = MainModelingViewport.GrabScreenshot())
            {
                var document = new System.Windows.Documents.FixedDocument();
                var page = new System.Windows.Documents.FixedPage();
                System.Windows.Media.Imaging.FormatConvertedBitmap xpsBitmap = new System.Windows.Media.Imaging.FormatConvertedBitmap();
                // Conversion goes through an HBITMAP because WPF cannot show a
                // System.Drawing.Bitmap directly.
                BitmapSource source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(bitmap.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                xpsBitmap.BeginInit();
                xpsBitmap.Source = source;
                xpsBitmap.EndInit();
                System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                img.Source = xpsBitmap;
                // Image and text share the grid's single cell, so the time text is drawn over the
                // top-left of the screenshot.
                var grid = new Grid();

                var timeTextBlock = new TextBlock();
                timeTextBlock.Text = DateTime.Now.ToString();
                grid.Children.Add(img);
                img.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                grid.Children.Add(timeTextBlock);
                page.Children.Add(grid);
                System.Windows.Documents.PageContent content = new System.Windows.Documents.PageContent();
                ((System.Windows.Markup.IAddChild)content).AddChild(page);
                document.Pages.Add(content);
                dviewer.Document = document;
            }
        }

        /// <summary>
        /// Builds an axisymmetric grid from a selected MorphedQuad, passing 0.6 as the second
        /// constructor argument; other selections are ignored.
        /// </summary>
        private void PartialMeshRevolve_Click(object sender, RoutedEventArgs e)
        {
            if (MainModelingViewport.SelectedModel is MorphedQuad)
            {
                MorphedQuad mq = (MorphedQuad)MainModelingViewport.SelectedModel;
                AxisymmetricMorphedQuadGrid ax = new AxisymmetricMorphedQuadGrid(mq, 0.6);
                ax.Calculate();
                MainModelingViewport.AddModel(ax, true);
                MainModelingViewport.Invalidate(true);
            }
        }

        private void OrdinaryMeshRevolve_Click(object sender, RoutedEventArgs e)
        {
            // The spinner holds degrees; 90 becomes PI / 2.
            double theta = OrdinaryMeshRevolveAngleSpinner.Value * PI / 180;
            int segments = (int)this.OrdinaryMeshRevolveSegmentSpinner.Value;
            if (MainModelingViewport.SelectedModel is MorphedQuad)
            {
                MorphedQuad mq = (MorphedQuad)MainModelingViewport.SelectedModel;
                // A single MorphedQuad is revolved around the X axis by theta in the given number
                // of segments.
                RevolvedMorphedQuadGrid rv = mq.RevolveAround_X(theta, segments);
                MainModelingViewport.AddModel(rv, true);
                MainModelingViewport.Invalidate(true);
            }
            // Separate check, so a group selection is handled here independently of the
            // single-quad case.
            if (MainModelingViewport.SelectedModel is MorphedQuadGroup)
            {
                MorphedQuadGroup mqg = (MorphedQuadGroup)MainModelingViewport.SelectedModel;
                var mgrevolved = new RevolvedGroup2DGrid(
                    mqg,
                    theta,
                    segments);
                MainModelingViewport.AddModel(mgrevolved, true);
                MainModelingViewport.Invalidate(true);
            }
        }

        /// <summary>
        /// Remove button of a model's row: the button's DataContext is that model, which is removed
        /// from the viewport and from the model heap.
        /// </summary>
        private void ModelRemoveButton_Clicked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button on = sender as System.Windows.Controls.Button;
            Model m = (Model)on.DataContext;
            MainModelingViewport.RemoveModel(m);
            Model.RemoveHeapModel(m);
            MainModelingViewport.Invalidate(true);
        }

        /// <summary>
        /// Undo for one model row. A SolidModel drops its last operation, and when it has none left
        /// the solid is replaced by its first sub-model, the profile it was built from. Other
        /// models undo if they can, and are removed otherwise.
        /// </summary>
        private void ModelUndoButton_Clicked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button on = sender as System.Windows.Controls.Button;
            Model m = (Model)on.DataContext;

            if (m is SolidModel)
            {
                SolidModel sm = (SolidModel)m;
                if (!sm.RemoveLastOperation())
                {
                    this.MainModelingViewport.ReplaceModel(sm, sm.SubModels[0]);
                    this.MainModelingViewport.RemoveModel(sm);
                    Model.RemoveHeapModel(sm);
                }
            }
            else if (m.CanUndo)
            {
                m.Undo();
            }
            else
            {
                MainModelingViewport.RemoveModel(m);
                Model.RemoveHeapModel(m);
            }

            MainModelingViewport.Invalidate(true);
        }

        /// <summary>
        /// Checks the plane choices in order, so the last checked one wins; with xyplane and
        /// GridLocationSetButton both checked, the grid is attached to the model.
        /// </summary>
        private void GridLocationSetButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.xyplane.IsChecked.Value)
            {
                this.MainModelingViewport.BaseGridPlane = ProjectionGridLocation.X_Y;
            }
            if (this.xzplane.IsChecked.Value)
            {
                this.MainModelingViewport.BaseGridPlane = ProjectionGridLocation.X_Z;
            }
            if (this.yzplane.IsChecked.Value)
            {
                this.MainModelingViewport.BaseGridPlane = ProjectionGridLocation.Y_Z;
            }
            if (this.GridLocationSetButton.IsChecked.Value)
            {
                this.MainModelingViewport.BaseGridPlane = ProjectionGridLocation.Model_Attached;
            }
            this.MainModelingViewport.Invalidate(true);
        }

        /// <summary>
        /// Mirrors the tree view selection into the viewport: the viewport's selected models are
        /// cleared and then hold only the tree's selected model.
        /// </summary>
        private void ViewportModelsTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            MainModelingViewport.SelectedModels.Clear();
            var selectedModel = ViewportModelsTreeView.SelectedItem as Modeling.Model;
            if (selectedModel != null)
            {
                MainModelingViewport.SelectedModels.Add(selectedModel);
            }

            // With nothing selected, only the property grid is cleared; the mesh panel and cell
            // list keep their previous content.
            if (this.MainModelingViewport.SelectedModels.Count > 0)
            {
                this.SelectModel(MainModelingViewport.SelectedModel);
            }
            else
                this.ModelPropertyGrid.SelectedObject = null;
        }

        /// <summary>
        /// Older revolve path that builds a standalone RevolvedModel from the selected curve and
        /// adds it beside the curve rather than replacing it.
        /// </summary>
        private async void LegacyRevolveButton_Click(object sender, RoutedEventArgs e)
        {
            if (LineAxesComboBox.SelectedItem != null)
            {
                Axis axis = Axis.LineAxis(((SpaceLine)LineAxesComboBox.SelectedItem).Line);
                double angle = (QuantitySystem.Units.Unit.ParseQuantity("0<rad>") + QuantitySystem.Units.Unit.ParseQuantity(AngleRevolveSpinner.Text)).Value;
                int segments = (int)RevolveSegmentsSpinner.Value;
                var surface = MainModelingViewport.SelectedModel as Modeling.I1DTopology;
                Angle twistAngle = Angle.FromDegrees(this.RevolveTwistingAngle.Value);

                // The button is disabled only while the awaited revolve runs; when no curve is
                // selected it is turned off and on again at once.
                LegacyRevolveButton.IsEnabled = false;
                if (surface != null)
                {
                    RevolvedModel rvm = new RevolvedModel(surface, axis, angle, twistAngle, segments);

                    rvm.ProgressMaximumChanged += MainModelingViewport_ProgramProgressMaximumChanged;
                    rvm.ProgressValueChanged += MainModelingViewport_ProgramProgressValueChanged;
                    rvm.ProgressMessageChanged += MainModelingViewport_ProgramProgressMessageChanged;

                    await rvm.ApplyRevolveAsync();

                    MainModelingViewport.AddModel(rvm, true);
                    MainModelingViewport.Invalidate(true);
                }
                LegacyRevolveButton.IsEnabled = true;
            }
            else
            {
                GraphicalLogger.LogWarning("No Axis has been choosed");
            }
        }

        /// <summary>
        /// Places rotated copies of the selected movable model around the axis. Copy i, counting
        /// from 0, turns by (i + 1) times angle / segments and twists by the same multiple of the
        /// twist share.
        /// </summary>
        private void RotateCloneButton_Click(object sender, RoutedEventArgs e)
        {
            if (LineAxesComboBox.SelectedItem != null)
            {
                Axis axis = Axis.LineAxis(((SpaceLine)LineAxesComboBox.SelectedItem).Line);
                double angle = (QuantitySystem.Units.Unit.ParseQuantity("0<rad>") + QuantitySystem.Units.Unit.ParseQuantity(AngleRevolveSpinner.Text)).Value;
                int segments = (int)RevolveSegmentsSpinner.Value;
                double twistAngle = (Angle.FromDegrees(this.RevolveTwistingAngle.Value));
                // Example: 90 degrees and 3 segments give copies at 30, 60 and 90 degrees; twist
                // is spread the same way so the last copy carries the full twist.
                double twistAngleDivide = twistAngle / segments;
                double twist = twistAngleDivide;
                double stepSize = angle / segments;

                IMovableBody mb = this.MainModelingViewport.SelectedModel as IMovableBody;
                if (mb != null)
                {
                    double step = stepSize;
                    for (int i = 0; i < segments; ++i)
                    {
                        IMovableBody mbc = mb.Copy();
                        mbc.RotateAround(axis, step);
                        mbc.Twist(twist);

                        // A copied group keeps its edit control order, so controls are paired by
                        // index with the original's, and each copy control is attached to any
                        // SpaceCircle owning the matching original control.
                        if (mbc is GroupedShapes)
                        {
                            GroupedShapes gs = (GroupedShapes)this.MainModelingViewport.SelectedModel;
                            GroupedShapes gsc = (GroupedShapes)mbc;
                            Model[] models_original = gs.GetEditControlsEnumerator().ToArray();
                            Model[] models_copy = gsc.GetEditControlsEnumerator().ToArray();

                            for (int j = 0; j < models_original.Length; ++j)
                            {
                                Model m_original = models_original[j];
                                Model m_copy = models_copy[j];

                                foreach (Model move_model in m_original.Owners)
                                {
                                    if (move_model is SpaceCircle)
                                        m_copy.Owner = move_model;
                                }
                            }
                        }

                        // For a copied Bezier, points 0 and 3 are given any SpaceCircle owners of
                        // the original's end points, keeping the copy tied to the same circles.
                        if (mbc is SpaceBezierCurve)
                        {
                            SpaceBezierCurve original = (SpaceBezierCurve)this.MainModelingViewport.SelectedModel;
                            var circle_first_point = original[0].Owners.Where(c => c is SpaceCircle);
                            var circle_last_point = original[3].Owners.Where(c => c is SpaceCircle);

                            SpaceBezierCurve copy = (SpaceBezierCurve)mbc;
                            foreach (var move_model in circle_first_point)
                                copy[0].Owner = move_model;

                            foreach (var move_model in circle_last_point)
                                copy[3].Owner = move_model;
                        }

                        MainModelingViewport.AddModel((Model)mbc, true);
                        step += stepSize;
                        twist += twistAngleDivide;
                    }
                    MainModelingViewport.Invalidate(true);
                }
            }
        }

        /// <summary>
        /// Saves to the current file, or asks for a name when there is none or newFile is true. The
        /// title and the logged saving time are updated only on the asynchronous path.
        /// </summary>
        private async Task Save(bool newFile = false)
        {
            // An empty or null CurrentFileName means the model has never been saved.
            if (string.IsNullOrEmpty(this.MainModelingViewport.CurrentFileName) || newFile)
            {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.DefaultExt = "fmmsh";
                dlg.Filter = "Fantastic Mesh Modeler Files (*.fmmsh)|*.fmmsh";

                bool? result = dlg.ShowDialog();
                if (result.Value)
                {
                    if (this.FileSyncOperation)
                    {
                        this.MainModelingViewport.SaveAs(dlg.FileName);
                    }
                    else
                    {
                        await this.MainModelingViewport.SaveAsAsync(dlg.FileName);

                        this.Window.Title = "Fantasic Mesh Modeler [" + this.MainModelingViewport.CurrentFileName + "]";
                        GraphicalLogger.Log("Performance", "Saving Time: " + this.MainModelingViewport.SavingTime.ToString());
                    }

                }
            }
            else
            {
                // Saving to the existing file always uses the async call, whatever
                // FileSyncOperation says.
                await this.MainModelingViewport.SaveAsAsync(this.MainModelingViewport.CurrentFileName);
                GraphicalLogger.Log("Performance", "Saving Time: " + this.MainModelingViewport.SavingTime.ToString());
            }
        }

        /// <summary>
        /// Opens a file into a cleared viewport and then hooks progress reporting of every loaded
        /// SolidModel to the secondary progress bar.
        /// </summary>
        private async Task Open()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = "fmmsh";
            dlg.Filter = "Fantastic Mesh Modeler Files (*.fmmsh)|*.fmmsh";

            bool? result = dlg.ShowDialog();

            if (result.Value)
            {
                // NewFile empties the viewport first so the opened file does not merge into the
                // current models.
                NewFile();

                if (this.FileSyncOperation)
                {
                    this.MainModelingViewport.Open(dlg.FileName);
                    // ContinueOpenMethod runs after either open path and before the redraw.
                    this.MainModelingViewport.ContinueOpenMethod();
                    this.MainModelingViewport.Invalidate(true);
                }
                else
                {
                    await this.MainModelingViewport.OpenAsync(dlg.FileName);
                    this.MainModelingViewport.ContinueOpenMethod();
                    this.MainModelingViewport.Invalidate(true);

                    this.Window.Title = "Fantasic Mesh Modeler [" + this.MainModelingViewport.CurrentFileName + "]";
                }

                foreach (var m in this.MainModelingViewport.Models)
                {
                    if (m is SolidModel)
                    {
                        // The lambdas capture each loaded model and forward its own progress
                        // values, since these handlers take numbers and text rather than a sender.
                        m.ProgressMaximumChanged += (s, e) => SubProgressMaximum(m.ProgressMax);
                        m.ProgressValueChanged += (s, e) => SubProgressValue(m.ProgressValue);
                        m.ProgressMessageChanged += (s, e) => SubProgressMessage(m.ProgressMessage);
                    }
                }
            }
        }

        private async void SaveAsButton_Click(object sender, RoutedEventArgs e)
        {
            await this.Save(true);
        }

        private async void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            await this.Open();
        }

        /// <summary>
        /// Clears both the quad and triangle point picks and their counters; the labels show the
        /// quad count of 4 and the bar goes to zero.
        /// </summary>
        private void RestPointsButton_Click(object sender, RoutedEventArgs e)
        {
            this.Cell_Points.Clear();
            this.cell_Points_count = 4;
            Cell_3Points.Clear();
            cell_3Points_count = 3;

            this.RemainingPointsLabel.Text = this.cell_Points_count.ToString();
            MainProgressLabel.Text = "UnSelected Points = " + cell_Points_count.ToString();
            MainProgressBar.Value = 0;
        }

        /// <summary>
        /// Dispatcher.Invoke runs the reset on the UI thread, so NewFile can be called from any
        /// thread.
        /// </summary>
        private void NewFile()
        {
            Dispatcher.Invoke(() =>
            {
                MainModelingViewport.NewFile();
                this.Window.Title = MainWindowTitle;
                MainModelingViewport.Invalidate(true);
            });
        }

        /// <summary>
        /// Asks for confirmation before clearing the viewport; Ctrl+N uses the same prompt.
        /// </summary>
        private void NewMenuButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show("Are you sure?", "Fantastic Mesh New File", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                this.NewFile();
            }
        }

        private void OnHelpClick(object sender, RoutedEventArgs e)
        {
            AboutWindow about = new AboutWindow();
            about.ShowDialog();
        }

        /// <summary>
        /// Imports a Wavefront OBJ file asynchronously and adds it under its file name.
        /// </summary>
        private async void ImportWavefront_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = "obj";
            dlg.Filter = "Wavefront Mesh (*.obj)|*.obj";

            bool? result = dlg.ShowDialog();

            if (result.Value)
            {
                // Hosted WinForms content draws above WPF elements, so the viewport host is hidden
                // while the busy indicator is shown and restored after the import.
                this.ModelerWindowsFormsHost.Visibility = System.Windows.Visibility.Hidden;
                this.MainBusyIndicator.IsBusy = true;
                this.MainBusyIndicator.BusyContent = "Importing " + dlg.FileName;
                Modeling.WavefrontModel wm = await Modeling.WavefrontModel.Load(dlg.FileName);
                wm.Name = dlg.SafeFileName;
                // Added with false as the second argument, unlike the drawn models, which pass
                // true.
                this.MainModelingViewport.AddModel(wm, false);
                this.MainModelingViewport.Invalidate(true);

                this.MainBusyIndicator.IsBusy = false;
                this.ModelerWindowsFormsHost.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// The null check covers value changes raised before the viewport field exists.
        /// </summary>
        private void GridPlatesCountSpinner_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.MainModelingViewport != null)
                this.MainModelingViewport.GridPlatesCount = (int)this.GridPlatesCountSpinner.Value;
        }

        private void GridWidthTextBox_Changed(object sender, TextChangedEventArgs e)
        {
            QuantitySystem.Quantities.BaseQuantities.AnyQuantity<double> q;
            // Text that fails to parse falls back to 200<mm>, which is written back into the box
            // unless the user is typing in it. That write raises TextChanged again, and the second
            // pass then parses cleanly.
            try
            {
                q = QuantitySystem.Units.Unit.ParseQuantity(this.GridWidthTextBox.Text);
            }
            catch
            {
                q = QuantitySystem.Units.Unit.ParseQuantity("200<mm>");
                if (!this.GridWidthTextBox.IsKeyboardFocused)
                    this.GridWidthTextBox.Text = "200<mm>";
            }
            // Adding to 0<mm> turns the value into millimetres, so 0.5<m> sets a grid width of
            // 500.
            QuantitySystem.Quantities.BaseQuantities.AnyQuantity<double> q0 = QuantitySystem.Units.Unit.ParseQuantity("0<mm>") + q;
            if (this.MainModelingViewport != null)
                this.MainModelingViewport.GridWidth = q0.Value;
        }

        /// <summary>
        /// Progress from long operations arrives through events; Dispatcher.Invoke moves the update
        /// onto the UI thread, and senders that are not IProgressiveObject are ignored.
        /// </summary>
        private void MainModelingViewport_ProgramProgressValueChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                var c = sender as IProgressiveObject;

                if (c != null)
                    ProgramProgressBar.Value = c.ProgressValue;
            });
        }

        private void MainModelingViewport_ProgramProgressMaximumChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                var c = sender as IProgressiveObject;

                if (c != null)
                {
                    // A new maximum marks the start of a phase, so the secondary bar and label are
                    // reset with it.
                    this.ProgramProgressBar.Maximum = c.ProgressMax;
                    MainProgressLabel.Text = string.Empty;
                    MainProgressBar.Value = 0;
                }
            });
        }

        private void MainModelingViewport_ProgramProgressMessageChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                var c = sender as IProgressiveObject;

                if (c != null)
                    ProgramProgressLabel.Text = c.ProgressMessage;
            });
        }

        /// <summary>
        /// Direct setters for the secondary bar, used by the lambdas Open attaches to loaded
        /// solids.
        /// </summary>
        private void SubProgressMaximum(int maximum)
        {
            Dispatcher.Invoke(() =>
            {
                MainProgressBar.Maximum = maximum;
            });
        }

        private void SubProgressValue(int value)
        {
            Dispatcher.Invoke(() =>
            {
                MainProgressBar.Value = value;
            });
        }

        private void SubProgressMessage(string msg)
        {
            Dispatcher.Invoke(() =>
            {
                MainProgressLabel.Text = msg;
            });
        }

        /// <summary>
        /// Sub-progress handlers read the secondary values from the sender and write them to the
        /// secondary bar and label.
        /// </summary>
        private void MainModelingViewport_SubProgressValueChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                var c = sender as IProgressiveObject;
                if (c != null)
                {
                    MainProgressBar.Value = c.SubProgressValue;
                }
            });
        }

        private void MainModelingViewport_SubProgressMaximumChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                var c = sender as IProgressiveObject;
                if (c != null)
                {
                    MainProgressBar.Maximum = c.SubProgressMax;
                }
            });
        }

        private void MainModelingViewport_SubProgressMessageChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                var c = sender as IProgressiveObject;
                if (c != null)
                    MainProgressLabel.Text = c.SubProgressMessage;
            });
        }

        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            await this.Save();
        }

        /// <summary>
        /// Shared key handling for the window and the viewport: F8 flips orthogonal lines, Escape
        /// stops drawing and selects the pointer, Ctrl+S, Ctrl+O and Ctrl+N manage files, Delete
        /// removes the selected model.
        /// </summary>
        private void CustomKeyDown(ModifierKeys Modifiers, Key key)
        {
            if (key == Key.F8)
            {
                // The toggle is set to the opposite of the current OrthogonalLines value; the
                // property itself is not written here.
                this.OrthoToggle.IsChecked = !this.OrthogonalLines;
            }

            if (key == Key.Escape)
            {
                // Drawing is ended before the pointer is checked, and checking the pointer then
                // runs PointerRadioButton_Checked.
                this.EndDrawingMode();
                this.PointerRadioButton.IsChecked = true;
                this.MainModelingViewport.Invalidate(true);
            }

            if (Modifiers == ModifierKeys.Control && key == Key.S)
            {
                // Save and Open are started without await, so the key handler returns while the
                // file work goes on.
                this.Save();
            }

            if (Modifiers == ModifierKeys.Control && key == Key.O)
            {
                this.Open();
            }

            if (Modifiers == ModifierKeys.Control && key == Key.N)
            {
                if (System.Windows.MessageBox.Show("Are you sure?", "Fantastic Mesh New File", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    this.NewFile();
                }
            }

            if (key == Key.Delete)
            {
                Modeling.Model selectedModel = this.MainModelingViewport.SelectedModel;
                // The property grid is cleared before removal so it does not keep showing the
                // deleted model.
                this.ModelPropertyGrid.SelectedObject = null;
                this.MainModelingViewport.RemoveModel(selectedModel);
                Modeling.Model.RemoveHeapModel(selectedModel);
                this.MainModelingViewport.Invalidate(true);
            }
        }

        private void MainWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            this.CustomKeyDown(e.KeyboardDevice.Modifiers, e.Key);
        }

        /// <summary>
        /// Ctrl with Print Screen copies the viewport image to the clipboard on key release.
        /// </summary>
        private void MainWindow_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                if (e.Key == Key.Snapshot)
                    this.MainModelingViewport.ViewportToClipboard();
        }

        private void UnGroupQuadsButton_Click(object sender, RoutedEventArgs e)
        {
            this.MainModelingViewport.UnGroupQuadCells();
        }

        /// <summary>
        /// Older extrude path that adds a standalone ExtrudedModel beside the selected curve
        /// instead of building a SolidModel.
        /// </summary>
        private void LegacyExtrudeButton_Click(object sender, RoutedEventArgs e)
        {
            AnyQuantity<double> height = QuantitySystem.Units.Unit.ParseQuantity("0<mm>") + QuantitySystem.Units.Unit.ParseQuantity(this.ExtrudePositiveHeightSpinner.Text);
            int segments = int.Parse(this.ExtrudeSegments.Text);
            Modeling.I1DTopology surface = this.MainModelingViewport.SelectedModel as Modeling.I1DTopology;
            Angle twist = Angle.FromDegrees(this.ExtrudeTwistingAngle.Value);

            if (surface != null)
            {
                ExtrudedModel em = new ExtrudedModel(surface, height.Value, twist, segments);
                this.MainModelingViewport.AddModel(em, true);
                this.MainModelingViewport.Invalidate(true);
            }
        }

        /// <summary>
        /// Places translated copies of the selected movable model along its normal. With 30 mm
        /// height and 3 segments, copies sit at 10, 20 and 30 mm, each with a growing share of the
        /// twist.
        /// </summary>
        private void ExtrudeCloneButton_Click(object sender, RoutedEventArgs e)
        {
            AnyQuantity<double> height = QuantitySystem.Units.Unit.ParseQuantity("0<mm>") + QuantitySystem.Units.Unit.ParseQuantity(this.ExtrudePositiveHeightSpinner.Text);
            int segments = int.Parse(this.ExtrudeSegments.Text);
            double twistAngle = Angle.FromDegrees(this.ExtrudeTwistingAngle.Value);
            double twistAngleDivide = twistAngle / segments;
            double twist = twistAngleDivide;

            IMovableBody mb = this.MainModelingViewport.SelectedModel as IMovableBody;
            if (mb != null)
            {
                var stepSize = height.Value / segments;
                var step = stepSize;
                for (int i = 0; i < segments; ++i)
                {
                    IMovableBody mbc = mb.Copy();
                    mbc.MoveAlongNormal(step);
                    mbc.Twist(twist);
                    this.MainModelingViewport.AddModel((Model)mbc, true);
                    step += stepSize;
                    twist += twistAngleDivide;
                }
                this.MainModelingViewport.Invalidate(true);
            }
        }

        /// <summary>
        /// Clears both clipping choices and the invert flag, then redraws.
        /// </summary>
        private void ResetClipButton_Click(object sender, RoutedEventArgs e)
        {
            this.FirstClippingComboBox.SelectedItem = null;
            this.SecondClippingComboBox.SelectedItem = null;
            this.InvertedClipCheckBox.IsChecked = false;
            this.MainModelingViewport.Invalidate(true);
        }

        /// <summary>
        /// Picking the pointer ends any drawing and switches the viewport to normal mode with model
        /// selection.
        /// </summary>
        private void PointerRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            EndDrawingMode();
            if (MainModelingViewport != null)
            {
                this.MainModelingViewport.ViewportDrawingMode = ViewportModes.Normal;
                this.MainModelingViewport.ViewportSelectionMode = ViewportSelectionMode.Models;
            }
        }

        /// <summary>
        /// Exports the whole viewport through the viewport's VTK export; ProStar, Fluent and STL
        /// exports below follow the same pattern.
        /// </summary>
        private async void ExportParaview_Click(object sender, RoutedEventArgs e)
        {
            this.MainModelingViewport.WholeViewport_VtkExport();
        }

        private async void ExportProStar_Click(object sender, RoutedEventArgs e)
        {
            this.MainModelingViewport.WholeViewport_ProStarExport();
        }

        private async void ExportFluent_Click(object sender, RoutedEventArgs e)
        {
            this.MainModelingViewport.WholeViewport_FluentExport();
        }

        /// <summary>
        /// Groups only the selected quadrilateral shapes, where GroupQuadsButton groups all of
        /// them.
        /// </summary>
        private void GroupSelectedQuadsButton_Click(object sender, RoutedEventArgs e)
        {
            this.MainModelingViewport.GroupSelectedQuadrilateralShapes();
        }

        /// <summary>
        /// Shows the clicked mesh cell in the cell property grid.
        /// </summary>
        private void MainModelingViewport_MeshCellSelected(object sender, MeshCellArgs e)
        {
            CellPrpertyGrid.SelectedObject = e.CellElement;
        }

        /// <summary>
        /// Shared Checked handler for the region toggles: the toggle that raised it and is checked
        /// sets the viewport's boundary region to that patch type's default, with matching header
        /// and icon. The gallery is then rebuilt with a button per sub-patch.
        /// </summary>
        private void RegionToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            if (MainModelingViewport != null)
            {
                // Equals(sender) makes sure only the toggle that fired applies, even if another is
                // still checked.
                if (PatchRegionToggleButton.Equals(sender) && PatchRegionToggleButton.IsChecked.Value)
                {
                    MainModelingViewport.SelectedBoundaryRegion = GenericPatch.Default;
                    RegionDropDownButton.Header = "Generic";
                    RegionDropDownButton.LargeIcon = PatchRegionToggleButton.LargeIcon;
                }

                if (EmptyRegionToggleButton.Equals(sender) && EmptyRegionToggleButton.IsChecked.Value)
                {
                    MainModelingViewport.SelectedBoundaryRegion = EmptyPatch.Default;
                    RegionDropDownButton.Header = "Empty";
                    RegionDropDownButton.LargeIcon = EmptyRegionToggleButton.LargeIcon;
                }

                if (NullRegionToggleButton.Equals(sender) && NullRegionToggleButton.IsChecked.Value)
                {
                    MainModelingViewport.SelectedBoundaryRegion = WallPatch.Default;
                    RegionDropDownButton.Header = "Wall";
                    RegionDropDownButton.LargeIcon = NullRegionToggleButton.LargeIcon;
                }

                if (YellowRegionToggleButton.Equals(sender) && YellowRegionToggleButton.IsChecked.Value)
                {
                    MainModelingViewport.SelectedBoundaryRegion = InletPatch.Default;
                    RegionDropDownButton.Header = "Inlet";
                    RegionDropDownButton.LargeIcon = YellowRegionToggleButton.LargeIcon;
                }

                if (BlueRegionToggleButton.Equals(sender) && BlueRegionToggleButton.IsChecked.Value)
                {
                    MainModelingViewport.SelectedBoundaryRegion = OutletPatch.Default;
                    RegionDropDownButton.Header = "Exit";
                    RegionDropDownButton.LargeIcon = BlueRegionToggleButton.LargeIcon;
                }

                if (BrownRegionToggleButton.Equals(sender) && BrownRegionToggleButton.IsChecked.Value)
                {
                    MainModelingViewport.SelectedBoundaryRegion = SymmetricPlanePatch.Default;
                    RegionDropDownButton.Header = "Symmetric Plan";
                    RegionDropDownButton.LargeIcon = BrownRegionToggleButton.LargeIcon;
                }

                if (GrayRegionToggleButton.Equals(sender) && GrayRegionToggleButton.IsChecked.Value)
                {
                    MainModelingViewport.SelectedBoundaryRegion = CyclicPatch.Default;
                    RegionDropDownButton.Header = "Cyclic";
                    RegionDropDownButton.LargeIcon = GrayRegionToggleButton.LargeIcon;
                }

                if (GreenRegionToggleButton.Equals(sender) && GreenRegionToggleButton.IsChecked.Value)
                {
                    MainModelingViewport.SelectedBoundaryRegion = BafflePatch.Default;
                    RegionDropDownButton.Header = "Baffle";
                    RegionDropDownButton.LargeIcon = GreenRegionToggleButton.LargeIcon;
                }

                if (OrangeRegionToggleButton.Equals(sender) && OrangeRegionToggleButton.IsChecked.Value)
                {
                    MainModelingViewport.SelectedBoundaryRegion = FluidPatch.Default;
                    RegionDropDownButton.Header = "Fluid";
                    RegionDropDownButton.LargeIcon = OrangeRegionToggleButton.LargeIcon;
                }

                if (PinkRegionToggleButton.Equals(sender) && PinkRegionToggleButton.IsChecked.Value)
                {
                    MainModelingViewport.SelectedBoundaryRegion = PressurePatch.Default;
                    RegionDropDownButton.Header = "Pressure";
                    RegionDropDownButton.LargeIcon = PinkRegionToggleButton.LargeIcon;
                }

                if (RedRegionToggleButton.Equals(sender) && RedRegionToggleButton.IsChecked.Value)
                {
                    MainModelingViewport.SelectedBoundaryRegion = AxisSymmetricPatch.Default;
                    RegionDropDownButton.Header = "Symmetric Axis";
                    RegionDropDownButton.LargeIcon = RedRegionToggleButton.LargeIcon;
                }

                if (BlackRegionToggleButton.Equals(sender) && BlackRegionToggleButton.IsChecked.Value)
                {
                    MainModelingViewport.SelectedBoundaryRegion = PolePatch.Default;
                    RegionDropDownButton.Header = "Pole";
                    RegionDropDownButton.LargeIcon = BlackRegionToggleButton.LargeIcon;
                }

                // Gallery items are rebuilt from scratch so they list only the sub-patches of the
                // region just chosen.
                RegionsGallery.Items.Clear();

                foreach (var r in MainModelingViewport.SelectedBoundaryRegion.SubPatches)
                {
                    Fluent.Button a = new Fluent.Button();
                    a.Header = r.ToString();
                    a.LargeIcon = RegionDropDownButton.LargeIcon;
                    a.Tag = r;
                    // Each button carries its patch in Tag, so one shared lambda shape can select
                    // whichever patch was clicked.
                    a.Click += (s, ff) =>
                    {
                        Fluent.Button b = (Fluent.Button)s;
                        this.MainModelingViewport.SelectedBoundaryRegion = (BoundaryPatch)b.Tag;
                        this.RegionDropDownButton.Header = this.MainModelingViewport.SelectedBoundaryRegion.ToString();
                    };
                    RegionsGallery.Items.Add(a);
                }

                // The add-region button takes the current region's icon.
                AddRegion.Icon = RegionDropDownButton.LargeIcon;
            }
        }

        /// <summary>
        /// Builds a parametric space curve from the three equations entered in the dialog, only
        /// when the dialog returns true.
        /// </summary>
        private void ParametricCurve_Click(object sender, RoutedEventArgs e)
        {
            var pcw = new ParametricCurveWindow();
            if (pcw.ShowDialog().Value)
            {
                ParametricCurve c = new ParametricCurve(pcw.X_Equation, pcw.Y_Equation, pcw.Z_Equation);
                SpaceParametricCurve c0 = new SpaceParametricCurve(c);
                MainModelingViewport.AddModel(c0, true);
                MainModelingViewport.Invalidate(true);
            }
        }

        /// <summary>
        /// Same as ParametricCurve_Click but for a surface.
        /// </summary>
        private void ParametricSurface_Click(object sender, RoutedEventArgs e)
        {
            var pcw = new ParametricSurfaceWindow();
            if (pcw.ShowDialog().Value)
            {
                ParametricSurface c = new ParametricSurface(pcw.X_Equation, pcw.Y_Equation, pcw.Z_Equation);
                SpaceParametricSurface c0 = new SpaceParametricSurface(c);
                MainModelingViewport.AddModel(c0, true);
                MainModelingViewport.Invalidate(true);
            }
        }

        /// <summary>
        /// Adds a named sub-region to the current boundary region, makes it current and appends a
        /// gallery button for it; the name box is cleared for the next entry.
        /// </summary>
        private void AddRegion_Click(object sender, RoutedEventArgs e)
        {
            BoundaryPatch r = MainModelingViewport.SelectedBoundaryRegion.AddRegion();
            r.PatchName = this.PatchNameTextBox.Text;
            this.PatchNameTextBox.Text = string.Empty;

            this.MainModelingViewport.SelectedBoundaryRegion = r;
            this.RegionDropDownButton.Header = r.ToString();

            Fluent.Button a = new Fluent.Button();
            a.Header = r.ToString();
            a.LargeIcon = RegionDropDownButton.LargeIcon;
            a.Tag = r;
            a.Click += (s, ff) =>
            {
                Fluent.Button b = (Fluent.Button)s;
                this.MainModelingViewport.SelectedBoundaryRegion = (BoundaryPatch)b.Tag;
                this.RegionDropDownButton.Header = this.MainModelingViewport.SelectedBoundaryRegion.ToString();
            };
            RegionsGallery.Items.Add(a);
        }

        /// <summary>
        /// Loads a JPEG or PNG as the image under the ground grid and turns its display on.
        /// </summary>
        private void PlanImageLoadButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog1 = new Microsoft.Win32.OpenFileDialog();
            openFileDialog1.Title = "Select a picture";
            openFileDialog1.Filter = "All supported graphics|*.jpg;*.jpeg;*.png|JPEG (*.jpg;*.jpeg)|*.jpg;*.jpeg|Portable Network Graphic (*.png)|*.png";
            if (openFileDialog1.ShowDialog().GetValueOrDefault())
            {
                // The loaded image is copied into a new Bitmap before being set on the grid.
                this.MainModelingViewport.GroundBaseGrid.PlaneImage = new Bitmap(System.Drawing.Image.FromFile(openFileDialog1.FileName));
                this.DisplayPlaneImageCheckBox.IsChecked = true;
                this.MainModelingViewport.DisplayPlaneImage = true;
            }
        }

        /// <summary>
        /// Clears the cell assignments of every boundary patch through the static
        /// BoundaryPatch.RemoveAllCells.
        /// </summary>
        private void DeleteBoundaryRegions_Click(object sender, RoutedEventArgs e)
        {
            BoundaryPatch.RemoveAllCells();
            MainModelingViewport.Invalidate(true);
        }

        private async void ExportSTereoLithography_Click(object sender, RoutedEventArgs e)
        {
            this.MainModelingViewport.WholeViewport_StlSurfaceExport();
        }

        /// <summary>
        /// Imports an STL file the same way the Wavefront import does, hiding the viewport host
        /// during the load.
        /// </summary>
        private async void ImportSTereoLithography_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = "stl";
            dlg.Filter = "STereoLithography (*.stl)|*.stl";

            bool? result = dlg.ShowDialog();

            if (result.Value)
            {
                this.ModelerWindowsFormsHost.Visibility = System.Windows.Visibility.Hidden;
                this.MainBusyIndicator.IsBusy = true;
                this.MainBusyIndicator.BusyContent = "Importing " + dlg.FileName;
                Modeling.STereoLithographyModel slm = await Modeling.STereoLithographyModel.Load(dlg.FileName);
                slm.Name = dlg.SafeFileName;
                this.MainModelingViewport.AddModel(slm, false);
                this.MainModelingViewport.Invalidate(true);

                this.MainBusyIndicator.IsBusy = false;
                this.ModelerWindowsFormsHost.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Turns the profile chosen in the airfoil dialog into space points and adds a fixed
        /// airfoil model from them.
        /// </summary>
        private void Airfoil_Click(object sender, RoutedEventArgs e)
        {
            AirfoilSelectionWindow aw = new AirfoilSelectionWindow();
            if (aw.ShowDialog().Value)
            {
                var q = aw.SelectedProfile;
                var spacePoints = q.Select(p => new SpacePoint(p));
                FixedAirFoil ffa = new Modeling.FixedAirFoil(spacePoints.ToArray());
                this.MainModelingViewport.AddModel(ffa, false);
                this.MainModelingViewport.Invalidate(true);
            }
        }

        /// <summary>
        /// Key releases in the viewport go through the same handler as key presses, again with no
        /// modifiers.
        /// </summary>
        private void MainModelingViewport_KeySpaceUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            this.CustomKeyDown(ModifierKeys.None, KeyInterop.KeyFromVirtualKey(e.KeyValue));
        }

        /// <summary>
        /// When the pointer is unchecked in favour of a drawing tool, the viewport enters drawing
        /// mode with selection off.
        /// </summary>
        private void PointerRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (MainModelingViewport != null)
            {
                // The non-short-circuit | reads every toggle, with the same result as ||.
                bool isdraw =
                this.LineSegmentToggleButton.IsChecked.Value |
                this.LinesRadioButton.IsChecked.Value |
                this.CatmullRomRadioButton.IsChecked.Value |
                this.BezierCurveRadioButton.IsChecked.Value |
                this.TwoCornersRectangleButton.IsChecked.Value |
                this.CirclesRadioButton.IsChecked.Value |
                this.ArcRadioButton.IsChecked.Value |
                this.SphereRadioButton.IsChecked.Value |
                this.HybridLineButton.IsChecked.Value;

                if (isdraw)
                {
                    this.MainModelingViewport.ViewportDrawingMode = ViewportModes.Drawing;
                    this.MainModelingViewport.ViewportSelectionMode = ViewportSelectionMode.None;
                }

                // The quad cell tool leaves the drawing mode as it is but switches selection to
                // None.
                if (this.CellsToggleButton.IsChecked.Value)
                {
                    this.MainModelingViewport.ViewportSelectionMode = ViewportSelectionMode.None;
                }
            }
        }

        /// <summary>
        /// Revolves the selected model a quarter turn around the X axis with no twist, after
        /// checking that its attached MorphedQuadGroup grid can be revolved axisymmetrically.
        /// Models without such a grid are ignored without any message.
        /// </summary>
        private async void AxisymmetricRevolveButton_Click(object sender, RoutedEventArgs e)
        {
            Axis axis = Axis.X_Axis;
            Angle angle = Angle.Half_Pi;
            int segments = (int)this.RevolveSegmentsSpinner.Value;
            // The spinner holds a percentage; 25 becomes 0.25.
            var lowerPercentage = this.AxisymmetricLowerPartPercentage.Value / 100;

            var surface = MainModelingViewport.SelectedModel as Modeling.I1DTopology;
            Angle twistAngle = (Angle)0.0;

            var grid_group = this.MainModelingViewport.SelectedModel?.AttachedGrid as MorphedQuadGroup;
            if (grid_group != null)
            {
                // A failed validity check shows a message box and starts no revolve.
                if (grid_group.CheckAxisymmetricValidity())
                {
                    AxisymmetricRevolveButton.IsEnabled = false;
                    if (surface != null)
                    {
                        RevolvedModel rvm = new RevolvedModel(surface, axis, angle, twistAngle, segments);
                        rvm.AxisymmetricLowerPercentage = lowerPercentage;
                        rvm.ProgressMaximumChanged += MainModelingViewport_ProgramProgressMaximumChanged;
                        rvm.ProgressValueChanged += MainModelingViewport_ProgramProgressValueChanged;
                        rvm.ProgressMessageChanged += MainModelingViewport_ProgramProgressMessageChanged;

                        await rvm.ApplyAxisymmetricRevolveAsync();

                        MainModelingViewport.AddModel(rvm, true);
                        MainModelingViewport.Invalidate(true);
                    }
                    AxisymmetricRevolveButton.IsEnabled = true;
                }
                else
                {
                    System.Windows.MessageBox.Show("This grid can't be axisymmetric revolved - check warnings");
                }
            }

        }

        /// <summary>
        /// The print preview is built each time its tab is selected, so it shows the viewport as it
        /// is then.
        /// </summary>
        private void ViewportPrintDocument_IsSelectedChanged(object sender, EventArgs e)
        {
            if (this.ViewportPrintDocument.IsSelected)
            {
                this.PrintPreview();
            }
        }

        /// <summary>
        /// Assigns every visible face of the selected model's hexahedral grid to the current
        /// boundary region, after clearing all earlier assignments.
        /// </summary>
        private void AssignToAllRegions_Click(object sender, RoutedEventArgs e)
        {
            BoundaryPatch.RemoveAllCells();

            var model = this.MainModelingViewport.SelectedModel;
            HexahedralGrid hg = null;

            // A RevolvedModel gives its attached grid when that is a HexahedralGrid; a SolidModel
            // gives its combined grid; with neither, only the clearing above takes effect.
            if (model is RevolvedModel && model.AttachedGrid != null)
            {
                hg = model.AttachedGrid as HexahedralGrid;
            }
            if (model is SolidModel)
            {
                hg = ((SolidModel)model).GetCompleteGrid();
            }

            if (hg != null)
            {
                var ss = hg.VisibleFaces;
                foreach (var q in ss)
                {
                    BoundaryPatch.AddCell(this.MainModelingViewport.SelectedBoundaryRegion, q);
                }

                System.Windows.MessageBox.Show("All Boundary Faces have been set to " + MainModelingViewport.SelectedBoundaryRegion.ToString());
            }

            MainModelingViewport.Invalidate(true);
        }

        /// <summary>
        /// Shuts down the whole application.
        /// </summary>
        private void RibbonExit_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }


        /// <summary>
        /// Builds a revolved transversal quad mesh from the selected curve using the revolve
        /// segment count.
        /// </summary>
        private void ProfileTransversalMeshButton_Click(object sender, RoutedEventArgs e)
        {
            var curve = this.MainModelingViewport.SelectedModel as I1DTopology;
            if (curve != null)
            {
                Modeling.Meshing.RevolvedTransversalMorphedQuads rtq =
                  new Modeling.Meshing.RevolvedTransversalMorphedQuads(curve, (int)this.RevolveSegmentsSpinner.Value);

                MainModelingViewport.AddModel(rtq, true);

            }
        }

        /// <summary>
        /// Gathers the viewport's solids into one native solid and adds it as a new model.
        /// </summary>
        private void CopySolidsIntoNativeSolid_Click(object sender, RoutedEventArgs e)
        {
            Modeling.NativeSolidModel n = this.MainModelingViewport.AssemblViewportSolidsIntoNativeSolid();
            MainModelingViewport.AddModel(n, true);
        }

        /// <summary>
        /// Copies the current viewport image to the clipboard.
        /// </summary>
        private void ViewportSnapshotButton_Click(object sender, RoutedEventArgs e)
        {
            this.MainModelingViewport.ViewportToClipboard();
        }

        /// <summary>
        /// Exports the mesh currently held by the mesh properties panel to the chosen file; the
        /// panel must already hold that mesh.
        /// </summary>
        private void OpenFOAMExport_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = "FanFoam";
            dlg.Filter = "FanFoam|*.FanFoam";

            bool? result = dlg.ShowDialog();

            if (result.Value)
            {
                this.MeshPropUC.CurrentFoamMesh.Export(dlg.FileName);
                GraphicalLogger.LogInfo("Exporting to Foam Done");
            }
        }
    }
}
