/*
 * Tests the solid, legacy mesh and boundary jobs by drawing outlines with the Host helpers,
 * building a model on them, and checking cell and node counts and coordinate ranges. Host.Run runs
 * each test body on the one shared viewport thread, and Host.Counted resets and recalculates a
 * grid's export information so its counts are current. Window defaults come from mainwindow.xaml
 * through Host.Xaml, so the jobs run with the same parameters the window starts with. Kept reads
 * private lists by reflection. The shared "Boundary patches" collection keeps xUnit from running
 * these tests in parallel with ViewportTests, which matters because BoundaryPatch keeps static
 * cell assignments.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FantasticMesh.Modeling;
using FantasticMesh.Modeling.Meshing;
using FantasticMesh.Modeling.Meshing.Elements;
using Geometry;
using QuantitySystem.Units;
using SymbolicAlgebra;
using Xunit;

namespace FantasticMesh.Tests
{
    /// <summary>
    /// The Solid, Legacy, Boundary and mesh panel jobs of the main window, on outlines drawn and
    /// grouped the way the program does it (see Host).
    /// </summary>
    [Collection("Boundary patches")]
    public class SolidJobTests
    {
        /// <summary>
        /// Outlines are drawn in the XY plane unless a z is given.
        /// </summary>
        static SpacePoint P(double x, double y, double z = 0) => Host.P(x, y, z);

        /// <summary>
        /// The attribute is parsed with the invariant culture, so a XAML value such as "0.5" reads
        /// the same under any thread culture; a missing attribute makes the parse throw.
        /// </summary>
        static double Value(string name) => double.Parse(Host.Xaml(name, "Value"), CultureInfo.InvariantCulture);

        /// <summary>
        /// Takes f at every grid point's center and returns its extremes. Both are rounded to 9
        /// digits so that floating noise such as 9.9999999999 equals an exact 10.0 in Assert.Equal.
        /// An empty grid makes Min throw.
        /// </summary>
        static (double min, double max) Range(HexahedralGrid g, Func<GeneralVector, double> f)
        {
            var values = g.GetGridPoints().Select(p => f(p.Center)).ToList();
            return (Math.Round(values.Min(), 9), Math.Round(values.Max(), 9));
        }

        /// <summary>A list a model that only draws keeps to itself: what its job built.</summary>
        static T Kept<T>(Model m, string field) => (T)m.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(m);

        [Fact]
        public void ExtrudeWithTheWindowDefaultsThenAgainAndUndo()
        {
            Host.Run(v =>
            {
                // Grouped draws a 20 by 10 outline from y = 1 (x 0..20, y 1..11), splits it into
                // two 4 by 3 quad cells, and groups them, giving 24 surface cells.
                var k = Host.Grouped(v);
                // ExtrudeButton_Click reads these controls; the height spinner shows Value<mm>.
                double height = (Unit.ParseQuantity("0<mm>") + Unit.ParseQuantity(Value("ExtrudePositiveHeightSpinner") + "<mm>")).Value;
                var sm = new SolidModel(k);
                // Host.Await clears the synchronization context, pumps events until the task ends,
                // and rethrows any exception from it. The scaling factor comes from the control's
                // Text attribute rather than its Value.
                Host.Await(() => sm.AddExtrudeOperationAsync(height, (int)Value("ExtrudeSegments"), Angle.FromDegrees(Value("ExtrudeTwistingAngle")),
                    double.Parse(Host.Xaml("ExtrudeScalingFactor", "Text")), Value("ExtrudeStretchingSpinner"), false));
                sm.ConfirmLastOperations();
                // The solid takes the outline's place in the viewport's model list, as the Extrude
                // button does.
                v.ReplaceModel(k, sm);
                v.SelectedModel = sm;
                var g = Host.Counted(sm.GetCompleteGrid());
                // 240 cells are the 24 surface cells in each of 10 layers, and z reaching 10 is
                // the window's default height.
                Assert.Equal((240L, 385L, 844L, 596L), (g.CellsCount, g.NodesCount, g.FacesCount, g.InternalFacesCount));
                Assert.Equal((0.0, 10.0), Range(g, p => p.Z));
                Assert.Equal((0.0, 20.0), Range(g, p => p.X));

                Host.Await(() => sm.AddExtrudeOperationAsync(5, 2, 0, 0, 0, false));
                sm.ConfirmLastOperations();
                // The second step adds 5 in 2 segments: 240 + 24 × 2 = 288 cells, and the top
                // moves from z = 10 to 15.
                Assert.Equal(288, Host.Counted(sm.GetCompleteGrid()).CellsCount);
                Assert.Equal((0.0, 15.0), Range(sm.GetCompleteGrid(), p => p.Z));
                // Only the first removal succeeds, and afterwards the solid still holds the
                // original outline as its single sub model.
                Assert.True(sm.RemoveLastOperation());
                Assert.False(sm.RemoveLastOperation());
                Assert.Same(k, sm.SubModels.Single());

                // A step on an outline with no grid keeps no grid: the property grid's timing
                // reads 0, the mesh has no cells, and a later step can still be undone.
                var bare = new SolidModel(Host.Strip(v, true, P(0, 20), P(10, 20), P(10, 30), P(0, 30)));
                // The outline is made without Make Grid, so it has no attached grid.
                bare.AddRevolveOperation(Axis.LineAxis(v.AvailableAxes[1].Line), Math.PI / 2, 0, 0, 4);
                bare.ConfirmLastOperations();
                Assert.Equal(0, bare.LastOperationTimeInSeconds);
                Assert.Equal(0, Host.Counted(bare.GetCompleteGrid()).CellsCount);
                bare.AddExtrudeOperation(5, 1);
                bare.ConfirmLastOperations();
                Assert.True(bare.RemoveLastOperation());

                // A cell dropped before its corners are set is finalized without throwing.
                var unset = new HexahedronCellElement();
                // Suppressing the finalizer first means Finalize runs only once, in the reflection
                // call below, and not later on the finalizer thread.
                GC.SuppressFinalize(unset);
                typeof(HexahedronCellElement).GetMethod("Finalize", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(unset, null);
            });
        }

        /// <summary>
        /// Both angles give 480 cells, 24 surface cells × 20 segments. Each section has 35 nodes:
        /// the full turn closes on itself with 20 rings (700 nodes), while the quarter turn keeps
        /// an end ring, giving 21 rings (735 nodes).
        /// </summary>
        [Theory]
        [InlineData("360<deg>", 700L, 480L)]
        [InlineData("90<deg>", 735L, 480L)]
        public void RevolveAboutAnAxisPickedFromTheList(string angleText, long nodes, long cells)
        {
            Host.Run(v =>
            {
                var k = Host.Grouped(v);
                // The list can hold null entries, so the name is matched through a?.
                var axis = Axis.LineAxis(v.AvailableAxes.Single(a => a?.Name == "X Axis").Line);
                // Adding the parsed text to a zero radian quantity, as the window does, gives the
                // angle in radians.
                double angle = (Unit.ParseQuantity("0<rad>") + Unit.ParseQuantity(angleText)).Value;
                var sm = new SolidModel(k);
                Host.Await(() => sm.AddRevolveOperationAsync(axis, angle, (int)Value("RevolveSegmentsSpinner"), Angle.FromDegrees(Value("RevolveTwistingAngle")),
                    double.Parse(Host.Xaml("RevolveScalingFactor", "Text")), Value("RevolveStretchingSpinner"), false));
                sm.ConfirmLastOperations();
                v.ReplaceModel(k, sm);
                var g = Host.Counted(sm.GetCompleteGrid());
                Assert.Equal((nodes, cells), (g.NodesCount, g.CellsCount));
                // The distance from the X axis spans the outline's y extent, 1 to 11, whatever the
                // angle.
                Assert.Equal((1.0, 11.0), Range(g, p => Math.Sqrt(p.Y * p.Y + p.Z * p.Z)));
                Assert.Equal((0.0, 20.0), Range(g, p => p.X));
            });
        }

        [Fact]
        public void ProfileAndEquationExtrudeShapeTheTop()
        {
            Host.Run(v =>
            {
                // The profile curve is drawn while the X_Z plane is the base, and the plane is set
                // back to X_Y before grouping, so the outline still lies in XY.
                v.BaseGridPlane = ProjectionGridLocation.X_Z;
                var profile = Host.Begin(v, new SpaceBezierCurve(P(0, 0, 5), P(7, 0, 5), P(13, 0, 5), P(20, 0, 5)));
                Host.End(v, profile);
                v.BaseGridPlane = ProjectionGridLocation.X_Y;
                var k = Host.Grouped(v);
                var sm = new SolidModel(k);
                // The profile runs along x at a constant z = 5, so the shaped top is flat at 5
                // over 10 segments (24 × 10 = 240 cells).
                sm.AddProfileExtrudeOperation(v.AvailableProfiles.Single(), 10, false);
                sm.ConfirmLastOperations();
                var g = Host.Counted(sm.GetCompleteGrid());
                Assert.Equal(240, g.CellsCount);
                Assert.Equal((0.0, 5.0), Range(g, p => p.Z));

                // This outline spans y 20..30, so its centroid is (10, 25).
                var sq = new SolidModel(Host.Grouped(v, 20));
                sq.AddEquationExtrudeOperation(SymbolicVariable.Parse("2*r"), 10);
                sq.ConfirmLastOperations();
                // The top rises to z = 2 r, r measured from the outline's centroid (10, 25).
                var top = sq.GetCompleteGrid().GetGridPoints().GroupBy(p => (Math.Round(p.Center.X, 6), Math.Round(p.Center.Y, 6))).Select(c => c.OrderBy(p => p.Center.Z).Last()).ToList();
                Assert.Equal(35, top.Count);
                Assert.All(top, p => Assert.Equal(2 * (GeneralVector.Cartesian(p.Center.X, p.Center.Y, 0) - GeneralVector.Cartesian(10, 25, 0)).Length, p.Center.Z, 6));
            });
        }

        [Fact]
        public void LegacyRevolveExtrudeAnd3DGrid()
        {
            Host.Run(v =>
            {
                var k = Host.Grouped(v);
                // A half turn about the axis at index 1. That axis carries (0, 1, 0) to (0, 0, 1)
                // in a quarter turn, so after a half turn the outline's first point lands at (0,
                // -1, 0), while the first surface quad's top left corner stays at the unturned
                // start (0, 1, 0).
                var rvm = new RevolvedModel(k, Axis.LineAxis(v.AvailableAxes[1].Line), Math.PI, Angle.FromDegrees(0), 4);
                Host.Await(() => rvm.ApplyRevolveAsync());
                v.AddModel(rvm, true);
                Host.Near(0, -1, 0, ((SpaceLineStrips)rvm.TargetSurface)[0].Center, 9);
                Host.Near(0, 1, 0, rvm.GetSurfaceQuad(0, 0).TopLeft, 9);
                var mesh = new RevolvedMesh(rvm);
                v.AddModel(mesh, true);
                mesh.OpenGLRender();
                // Kept reads the radial lines the mesh built while rendering, so OpenGLRender has
                // to run first.
                Assert.Equal(144, Kept<List<List<SpaceLineStrips>>>(mesh, "RadialLines").Sum(r => r.Count));
                var em = new ExtrudedModel(k, 10, Angle.FromDegrees(0), 10);
                v.AddModel(em, true);
                Assert.Equal(10, em.ExtrusionLength);
                // A strip's Center is worked out only while its edit controls are walked, so the
                // extruded surface's center is read after this. It is the outline's center (10, 6)
                // raised by the length of 10.
                Host.MouseMoved(v);
                Host.Near(10, 6, 10, ((Model)em.TargetSurface).Center, 9);
                em.OpenGLRender();
            });
        }

        [Fact]
        public void AxisymmetricRevolveAndItsError()
        {
            Host.Run(v =>
            {
                // y0 = 0 puts the outline's lower edge on the X axis, which the axisymmetric check
                // needs.
                var k = Host.Grouped(v, 0);
                Assert.True(((MorphedQuadGroup)k.AttachedGrid).CheckAxisymmetricValidity());
                // The window's percentage is divided by 100 to make a fraction.
                var rvm = new RevolvedModel(k, Axis.X_Axis, Angle.Half_Pi, (Angle)0.0, 4) { AxisymmetricLowerPercentage = Value("AxisymmetricLowerPartPercentage") / 100 };
                Host.Await(() => rvm.ApplyAxisymmetricRevolveAsync());
                v.AddModel(rvm, true);
                var g = Host.Counted((HexahedralGrid)rvm.AttachedGrid);
                Assert.IsType<AxisymmetricMorphedQuadGroup>(g);
                Assert.Equal((161L, 90L), (g.NodesCount, g.CellsCount));

                // This outline starts at y = 30, away from the axis, so building an axisymmetric
                // grid on its cell throws.
                var off = Host.TwoCells(v, 30);
                Assert.Throws<ModelingException>(() => new AxisymmetricMorphedQuadGrid(off.left, 0.6));
            });
        }

        [Fact]
        public void QuadCellGridsAndTheirExtrusionAndRevolve()
        {
            Host.Run(v =>
            {
                // QuadCellGridButton_Click with a circle then a square selected.
                var circle = Host.Circle(v, 0, 0, 5);
                var square = Host.Strip(v, true, P(-10, 10), P(10, 10), P(10, -10), P(-10, -10));
                var trans = new TransversalMorphedQuads(10);
                var cell = circle.GetQuadCell();
                // The grid is built from three cells added in this order: a smaller rectangle
                // inside the circle's cell, the circle's cell with 4, then the square's cell.
                trans.AddCell(cell.GetSmallerRectangularQuadCell(0.6));
                trans.AddCell(cell, 4);
                trans.AddCell(square.GetQuadCell());
                trans.MakeGrid();
                v.AddModel(trans, true);
                trans.OpenGLRender();
                Assert.Equal(660, trans.GetQuadrilateralCells().Length);
                // Height and partitions are the window's defaults. The 7260 checked below is 660
                // quads × 11 stacked copies.
                var em = new ExtrudedTransversalMorphedQuads(trans, Value("ExtrudedGridHeight"), (int)Value("ExtrudedGridPartitions"));
                em.MakeGrid();
                v.AddModel(em, true);
                em.OpenGLRender();
                Assert.Equal(7260, Kept<List<TransversalMorphedQuads>>(em, "ExtrudedCells").Sum(c => c.GetQuadrilateralCells().Length));
                // Steps of 0.1 add up to just under 1; no copy is placed there beside the top one.
                em.ExtrusionHeight = 1;
                Assert.Equal(7260, Kept<List<TransversalMorphedQuads>>(em, "ExtrudedCells").Sum(c => c.GetQuadrilateralCells().Length));

                // The single selection asks the revolved model for a uniform mesh.
                var rvm = new RevolvedModel(Host.Strip(v, false, P(0, 2), P(5, 3), P(10, 2)), Axis.X_Axis, Math.PI, 0, 4);
                rvm.ApplyRevolve();
                // The revolved model's uniform mesh is a polar grid, and its x span matches the
                // strip's 0..10.
                var polar = (RevolvedTransversalMorphedQuads)rvm.UniformMesh(4);
                Assert.True(Host.Counted(polar).CellsCount > 0);
                Assert.Equal((0.0, 10.0), Range(polar, p => p.X));
                v.AddModel(new RevolvedTransversalMorphedQuads((I1DTopology)rvm.SourceSurface, 4), true);
            });
        }

        [Fact]
        public void RevolveMeshAndPartialRevolveGiveCells()
        {
            Host.Run(v =>
            {
                var (_, a, _) = Host.TwoCells(v, 20);
                // The spinner's degrees are turned into radians here. The left cell has 12 cells,
                // so the 120 cells checked below are 12 × 10 segments, with radii 20..30 because
                // the outline starts at y = 20.
                var rv = a.RevolveAround_X(Value("OrdinaryMeshRevolveAngleSpinner") * Math.PI / 180, (int)Value("OrdinaryMeshRevolveSegmentSpinner"));
                v.AddModel(rv, true);
                rv.OpenGLRender();
                Assert.Equal(120, Host.Counted(rv).CellsCount);
                Assert.Equal((20.0, 30.0), Range(rv, p => Math.Sqrt(p.Y * p.Y + p.Z * p.Z)));
                // Six steps of 15 degrees add up to just under 90; no extra face is placed there.
                Assert.Equal(72, Host.Counted(a.RevolveAround_X(Math.PI / 2, 6)).CellsCount);

                var group = new MorphedQuadGroup();
                var (_, left, right) = Host.TwoCells(v, 40);
                group.AddCell(left);
                group.AddCell(right);
                // Both cells, 24 in all, are revolved a quarter turn in 3 segments: 24 × 3 = 72
                // cells.
                var rg = new RevolvedGroup2DGrid(group, Math.PI / 2, 3);
                v.AddModel(rg, true);
                rg.OpenGLRender();
                Assert.Equal(72, Kept<List<RevolvedMorphedQuadGrid>>(rg, "Groups").Sum(g => Host.Counted(g).CellsCount));

                // The cell touches the axis (y0 = 0), so the smallest radius is exactly 0.
                var ax = new AxisymmetricMorphedQuadGrid(Host.TwoCells(v, 0).left, 0.6);
                ax.Calculate();
                v.AddModel(ax, true);
                Assert.Equal(0, Range(ax, p => Math.Sqrt(p.Y * p.Y + p.Z * p.Z)).min);
                Assert.Equal(45, Host.Counted(ax).CellsCount);
            });
        }

        [Fact]
        public void ClonesMoveAndTurnCopies()
        {
            Host.Run(v =>
            {
                var k = Host.Strip(v, true, P(0, 1), P(20, 1), P(20, 11), P(0, 11));
                IMovableBody body = k;
                // Each copy i is moved by step × i (2.5 to 10) and twisted by twist × i (22.5° to
                // 90°). Every copy is made from the original body, so these offsets are totals,
                // not increments.
                double twist = Angle.FromDegrees(90) / 4, step = 10.0 / 4;
                for (int i = 1; i <= 4; i++)
                {
                    var copy = body.Copy();
                    copy.MoveAlongNormal(step * i);
                    copy.Twist(twist * i);
                    v.AddModel((Model)copy, true);
                }
                var last = (SpaceLineStrips)v.Models.Last();
                // The last copy is moved 10 along +z and keeps the center (10, 6). Its first point
                // (0, 1) is turned 90° about that center: (0, 1) − (10, 6) = (−10, −5), which
                // becomes (5, −10) and then (15, −4).
                Host.Near(10, 6, 10, last.Center, 9);
                Host.Near(15, -4, 10, last[0].Center, 9);
                var turned = body.Copy();
                turned.RotateAround(Axis.LineAxis(v.AvailableAxes[1].Line), Math.PI / 2);
                Host.Near(0, 0, 1, ((SpaceLineStrips)turned)[0].Center, 9);
                // Copying, moving and turning copies leaves the source strip's first point at (0,
                // 1, 0).
                Host.Near(0, 1, 0, k[0].Center, 9);

                // An arc's copies keep their place when a point edit recalculates them, and
                // after a save and reopen.
                var arc = Host.End(v, Host.Begin(v, new SpaceArc(P(-10, 0), P(10, 0))));
                // The arc runs from (−10, 0) to (10, 0) through (0, 10). Its 20th point is that
                // top point, which the raised copy moves to (0, 10, 5) and the standing copy turns
                // to (0, 0, 10).
                arc.SetMiddlePoint(P(0, 10));
                var raised = (SpaceArc)((IMovableBody)arc).Copy();
                raised.MoveAlongNormal(5);
                var standing = (SpaceArc)((IMovableBody)arc).Copy();
                standing.RotateAround(Axis.LineAxis(v.AvailableAxes[1].Line), Math.PI / 2);
                v.AddModel(raised, true);
                v.AddModel(standing, true);
                raised.ArcCalculate();
                standing.ArcCalculate();
                Host.Near(0, 10, 5, raised.OneDimensionPoints.ElementAt(20));
                Host.Near(0, 0, 10, standing.OneDimensionPoints.ElementAt(20));
                // A fresh name in the temp folder, so runs do not clash.
                var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".fmmsh");
                v.SaveAs(file);
                v.Open(file);
                v.ContinueOpenMethod();
                // Opening finishes asynchronously. Pump gives up with a TimeoutException after 60
                // seconds.
                Host.Pump(() => v.ProgressMessage == "Loading Completed.");
                System.IO.File.Delete(file);
                var arcs = v.Models.OfType<SpaceArc>().ToList();
                // After reopening, index 0 is the source arc and indexes 1 and 2 are its copies in
                // the order they were added.
                Host.Near(0, 10, 5, arcs[1].OneDimensionPoints.ElementAt(20));
                Host.Near(0, 0, 10, arcs[2].OneDimensionPoints.ElementAt(20));
            });
        }

        [Fact]
        public void LegacyCylindersStringAndTwoDGrids()
        {
            Host.Run(v =>
            {
                var mm = Unit.ParseQuantity("0<mm>");
                foreach (var (i, o) in new[] { ("30<mm>", "4<cm>"), ("10<mm>", "20<mm>") })
                    v.AddModel(new HollowCylinder((mm + Unit.ParseQuantity(i)).Value, (mm + Unit.ParseQuantity(o)).Value, (mm + Unit.ParseQuantity("50<mm>")).Value), true);
                var cylinders = v.Models.OfType<HollowCylinder>().ToList();
                var fm = new FirstMesh(cylinders[0], cylinders[1], 5) { HeightSegments = 10, AngleSegments = 10 };
                fm.Angle = (QuantitySystem.Quantities.DimensionlessQuantities.Angle<double>)Unit.ParseQuantity("90<deg>");
                v.AddModel(fm, true);
                fm.OpenGLRender();
                Assert.Equal((20.0, 30.0), (fm.InitialRadius, fm.FinalRadius));
                Assert.Equal("Hollow Cylinder (r1=10<mm!>, r2=20<mm!>, h=50<mm>)", fm.FirstHW.Name);

                var curve = new SpaceBezierCurve(P(0, 0), P(5, 5), P(10, 5), P(15, 0));
                v.AddModel(curve, true);
                var s = new StringManifold(curve, (mm + Unit.ParseQuantity("1<mm>")).Value);
                v.AddModel(s, true);
                s.OpenGLRender();
                // The quad strips are built during rendering, so OpenGLRender runs before they are
                // counted.
                Assert.Equal(160, Kept<Quadrilateral[][]>(s, "QuadStrips").Sum(q => q.Length));
                var other = new SpaceBezierCurve(P(0, 10), P(5, 12), P(10, 12), P(15, 12));
                var two = new TwoDGrid(curve, other);
                var one = new TwoDGrid(curve);
                v.AddModel(two, true);
                v.AddModel(one, true);
                two.OpenGLRender();
                one.OpenGLRender();
                Assert.Equal(144, Kept<List<SpaceLineStrips>>(two, "LatitudinalLines").Sum(l => l.PointsCount));
                // With one curve given, FirstCurve is that curve, ending at (15, 0, 0).
                Host.Near(15, 0, 0, ((SpaceLine)one.FirstCurve).LastPoint);
            });
        }

        [Fact]
        public void BoundaryRegionsAndNativeSolid()
        {
            Host.Run(v =>
            {
                // Four segments of the 24 surface cells make 96 hexahedra, the count the native
                // solid must match below.
                var sm = Host.Extrude(v, Host.Grouped(v), 10, 4);
                v.SelectedModel = sm;

                // The twelve region toggles each list their kind's regions, the default first.
                Assert.Equal(12, BoundaryPatch.DefaultBoundaryPatches.Distinct().Count());
                // Each default patch is the first entry of its own sub patch list.
                Assert.All(BoundaryPatch.DefaultBoundaryPatches, d => Assert.Same(d, d.SubPatches.First()));
                // Add Region under Wall, then Assign To All and Delete Boundary Regions.
                v.SelectedBoundaryRegion = WallPatch.Default;
                var side = v.SelectedBoundaryRegion.AddRegion();
                side.PatchName = "side";
                v.SelectedBoundaryRegion = side;
                Assert.Contains(side, WallPatch.Default.SubPatches);
                var grid = sm.GetCompleteGrid();
                // Patch assignments are static, so they are cleared before counting what this
                // region gets.
                BoundaryPatch.RemoveAllCells();
                foreach (var q in grid.VisibleFaces) BoundaryPatch.AddCell(v.SelectedBoundaryRegion, q);
                Assert.Equal(128, side.Count);
                BoundaryPatch.RemoveAllCells();
                // After clearing, every face falls back to the generic default patch.
                Assert.All(grid.VisibleFaces, f => Assert.Same(GenericPatch.Default, f.BoundaryPatch));

                // A cell pick on the solid's top lands on a cell of its top quad group; the chain
                // from that cell up to the solid is what RenderForSelection stacks.
                var gl = Host.Paint(v);
                // Scans an 80 by 60 lattice of pixels at 10 pixel spacing over the 800 by 600
                // client area. For each pixel, the mouse ray is cut with the plane z = 10 at
                // parameter (10 − z0) / dz, and the first pixel whose hit lies inside x 3..17 and
                // y 3..9, well within the solid's top, is kept. If none qualifies, First throws.
                var over = Enumerable.Range(0, 4800).Select(i => new System.Drawing.Point(i % 80 * 10, i / 80 * 10)).First(px =>
                {
                    var ray = v.MouseRayCastingLine(px.X, px.Y);
                    var d = ray.LastPoint - ray.FirstPoint;
                    var p = ray.FirstPoint + d.Extend(d.Length * (10 - ray.FirstPoint.Z) / d.Z);
                    return p.X > 3 && p.X < 17 && p.Y > 3 && p.Y < 9;
                });
                // Calls the protected handler with no button pressed, which sets the mouse
                // position the cell pick reads.
                typeof(System.Windows.Forms.Control).GetMethod("OnMouseMove", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(gl, new object[] { new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.None, 0, over.X, over.Y, 0) });
                var stack = (Stack<Model>)typeof(ModelingViewport).GetField("SelectedModelsStack", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(v);
                stack.Clear();
                // The selection stack is rebuilt from the top layer's first cell up through each
                // SelectedOwner until null, so the solid ends on top.
                for (Model m = sm.LastQuadrilateralMorphedShapesLayer.First(); m != null; m = m.SelectedOwner) stack.Push(m);
                var picked = v.SelectQuadrilateralCellElementUnderMouse();
                Assert.Contains(picked, grid.VisibleFaces);
                // The picked face lies on the top at z = 10.
                Assert.Equal(10, picked.Quadrilateral.Centroid.Z, 9);

                var native = v.AssemblViewportSolidsIntoNativeSolid();
                v.AddModel(native, true);
                Assert.Equal(96, Host.Counted(native).CellsCount);
            });
        }

        [Fact]
        public void TreeUndoAndRemove()
        {
            Host.Run(v =>
            {
                var sm = Host.Extrude(v, Host.Grouped(v), 10, 4);
                // ModelUndoButton_Clicked on the solid's row undoes it.
                Assert.True(sm.CanUndo);
                // ModelRemoveButton_Clicked on the line's row; a line cannot undo, so Undo removes it too.
                var line = (SpaceLine)v.Models[1];
                Assert.False(line.CanUndo);
                v.RemoveModel(line);
                Model.RemoveHeapModel(line);
                Assert.Same(sm, v.Models.Single());
                Assert.Equal(4, v.AvailableAxes.Count);
            });
        }
    }
}
