/*
 * Exercises the modeling viewer through drawing sessions of lines, polylines, curves, circles,
 * arcs, spheres, parametric shapes, airfoils and quad cells, then checks names, positions, lengths
 * and grid counts against hand-worked numbers. Each test hands its body to Host.Run, which
 * supplies the viewer v, and relies on Host helpers (Begin/End, Strip, Circle, TwoCells, GroupAll,
 * Extrude, Grouped, Near) to drive or check a model. A model is started with BeginNewModelCreation
 * or Host.Begin, edited, and closed with Host.End or added directly with AddModel. Several tests
 * run two or more models through the same viewer, so later asserts on Models, names and counts
 * include every model added earlier in that Run.
 */
using System;
using System.Drawing;
using System.Linq;
using FantasticMesh.Modeling;
using FantasticMesh.Modeling.Meshing;
using Geometry;
using OpenTK;
using QuantitySystem.Units;
using SymbolicAlgebra;
using Xunit;

namespace FantasticMesh.Tests
{
    /// <summary>
    /// xUnit does not run tests of one collection in parallel, so these tests do not overlap with
    /// others in the "Boundary patches" collection.
    /// </summary>
    [Collection("Boundary patches")]
    public class DrawingJobTests
    {
        /// <summary>
        /// Shorthand for points on the z = 0 plane unless z is given.
        /// </summary>
        static SpacePoint P(double x, double y, double z = 0) => Host.P(x, y, z);

        [Fact]
        public void LineIsNamedAndListedAsAnAxis()
        {
            Host.Run(v =>
            {
                var first = P(0, 0);
                // The line starts as a point and its copy, and moving the last point to (0, 20, 0)
                // gives it its length before it is finished.
                var line = Host.Begin(v, new SpaceLine(first, first.Clone()));
                line.LastSpacePoint.Center = GeneralVector.Cartesian(0, 20, 0);
                Host.End(v, line);
                Assert.Equal("SpaceLine1", line.Name);
                // The axis list starts with a null entry, then the three fixed axes, then each
                // drawn line by name.
                Assert.Equal(new[] { null, "X Axis", "Y Axis", "Z Axis", "SpaceLine1" }, v.AvailableAxes.Select(a => a?.Name));
            });
        }

        [Fact]
        public void PolylineClosesOnRightClick()
        {
            Host.Run(v =>
            {
                // The true argument has Host.Strip close the strip, which makes three edges out of
                // three points.
                var k = Host.Strip(v, true, P(0, 0), P(9, 5), P(6, 15));
                Assert.True(k.IsPolygon);
                Assert.Equal(3, k.Lines.Length);
                // The closing edge is part of the curve, so it ends back at the first point.
                Host.Near(0, 0, 0, k.ExecuteGeneralCurveEquation(1), 9);
                // An empty strip has no points to close, so MakePolygon throws.
                Assert.Throws<ModelingException>(() => new SpaceLineStrips().MakePolygon());
                // The centre is the mean of the corners: ((0+9+6)/3, (0+5+15)/3) = (5, 20/3).
                Host.Near(5, 20.0 / 3, 0, k.Center, 9);
            });
        }

        [Fact]
        public void BezierEndsAtItsFourthPointAndCatmullRomPassesThroughItsPoints()
        {
            Host.Run(v =>
            {
                // The Bezier starts from one point and takes each later click through FuturePoint
                // and ConfirmFuturePoint, so four clicks give order 4.
                var b = Host.Begin(v, new SpaceBezierCurve());
                b.AddSpacePoint(P(0, 0));
                foreach (var p in new[] { P(1, 2), P(3, 2), P(4, 0) })
                {
                    b.FuturePoint = p;
                    b.ConfirmFuturePoint();
                }
                Assert.Equal(4, b.CurveOrder);
                Host.End(v, b);
                // A cubic Bezier at t = 0.5 is (P0 + 3·P1 + 3·P2 + P3)/8 = ((0+3+9+4)/8,
                // (0+6+6+0)/8) = (2, 1.5).
                Host.Near(2, 1.5, 0, b.ExecuteGeneralCurveEquation(0.5), 9);

                var s = new SpaceCatmullRomSpline();
                v.BeginNewModelCreation(s);
                s.AddPoint(P(0, 0));
                s.BeginModeling();
                foreach (var p in new[] { P(1, 2), P(3, 2), P(4, 0) })
                {
                    s.FuturePoint = p;
                    // The cache is cleared after each new future point and before it is confirmed.
                    s.ClearCache();
                    s.ConfirmFuturePoint();
                }
                s.MakePolygon();
                Host.End(v, s);
                foreach (var q in new[] { GeneralVector.Cartesian(1, 2, 0), GeneralVector.Cartesian(3, 2, 0) })
                    Assert.Contains(s.OneDimensionPoints, o => (o - q).Length < 1e-9);
                // Both the Bezier and the spline were finished in this viewer, so it holds two
                // models.
                Assert.Equal(2, v.Models.Count);
            });
        }

        [Theory]
        [InlineData(ProjectionGridLocation.X_Y, 1, 1, 0, 5, 4, 0)]
        [InlineData(ProjectionGridLocation.X_Z, 1, 0, 1, 5, 0, 4)]
        public void RectangleCornersFollowTheDrawingPlane(ProjectionGridLocation plane, double x0, double y0, double z0, double x2, double y2, double z2)
        {
            Host.Run(v =>
            {
                // Setting the plane first makes the strip take it as its DrawingPlane when
                // creation begins.
                v.BaseGridPlane = plane;
                var first = P(x0, y0, z0);
                var k = new SpaceLineStrips();
                v.BeginNewModelCreation(k);
                k.AddPoint(first);
                // The other three corners start at the first corner's position and are copies, not
                // the same point.
                for (int i = 0; i < 3; i++) k.AddPoint(new SpacePoint(first.Center));
                k.MakePolygon();
                k.BeginModeling();
                // Corner 2 is the corner opposite the first, e.g. (5, 4, 0) against (1, 1, 0) on
                // the X_Y plane.
                k[2] = P(x2, y2, z2);
                // Each corner goes into the drawing plane's own x, y and then back into space.
                for (int i = 0; i < 4; ++i) k[i].Center = k.DrawingPlane.SourceXyPlanePoint(k[i].Center);
                for (int i = 0; i < 4; ++i) k[i].Center = k.DrawingPlane.TargetPlanePoint(k[i].Center.X, k[i].Center.Y);
                k.RefreshCentroid();
                Host.End(v, k);
                // The corner comes back from the drawing plane's own coordinates only if it lies on it.
                Host.Near(x2, y2, z2, k[2].Center, 9);
            });
        }

        [Fact]
        public void CircleArcAndSphereTakeTheirSizes()
        {
            Host.Run(v =>
            {
                // The centre is (0, 0, 0); the radius comes from the radius point, so (3, 4, 0)
                // gives √(9 + 16) = 5.
                var c = Host.Begin(v, new SpaceCircle(P(0, 0), 40));
                c.RadiusPoint.Center = GeneralVector.Cartesian(3, 4, 0);
                Host.End(v, c);
                Assert.Equal(5, c.Radius, 9);

                var start = P(2, 0);
                // The arc starts as its start point and a copy; the end and middle points are then
                // placed.
                var a = Host.Begin(v, new SpaceArc(start, start.Clone()));
                a.ThirdPointCenter = GeneralVector.Cartesian(-2, 0, 0);
                a.SetEndPoint(P(-2, 0));
                a.SetMiddlePoint(P(-2, 0));
                a.MiddlePointCenter = GeneralVector.Cartesian(0, 2, 0);
                Host.End(v, a);
                Assert.Equal(2, a.Radius, 9);
                // Start (2, 0), middle (0, 2) and end (-2, 0) lie on a circle of radius 2 about
                // the origin and span half of it, 180 degrees.
                Assert.Equal(180, a.ArcAngle.Degrees, 6);
                // Every sampled arc point sits 2 from the origin, the arc's centre.
                Assert.All(a.OneDimensionPoints, p => Assert.Equal(2, p.Length, 6));
                // A chord along an axis (here the vertical one from (0,2) to (0,-2)) still finds the centre.
                a.ThirdPointCenter = GeneralVector.Cartesian(0, -2, 0);
                a.MiddlePointCenter = GeneralVector.Cartesian(0, 2, 0);
                // With the end moved to (0, -2), the three points still lie on the radius-2 circle
                // about the origin.
                Assert.Equal(2, a.Radius, 9);

                var s = Host.Begin(v, new Sphere(GeneralVector.Cartesian(1, 1, 0), 20, 20));
                // The distance from the centre (1, 1, 0) to (4, 5, 0) is √(9 + 16) = 5, given as a
                // polar length in mm.
                s.Radius = (QuantitySystem.Quantities.BaseQuantities.PolarLength<double>)Unit.Parse("mm!").GetThisUnitQuantity((GeneralVector.Cartesian(4, 5, 0) - s.Center).CartesianLength);
                Host.End(v, s);
                Assert.Equal(5, s.DoubleRadius, 9);
                // Each model is named after its type and a count per type, so each first model is
                // number 1.
                Assert.Equal(new[] { "SpaceCircle1", "SpaceArc1", "Sphere1" }, v.Models.Select(m => m.Name));
            });
        }

        [Fact]
        public void HybridStripSwitchesBetweenLinesAndCurvesOnSpace()
        {
            Host.Run(v =>
            {
                var k = new HybridLineCurveStrip();
                v.BeginNewModelCreation(k);
                k.AddPoint(P(0, 0));
                k.BeginModeling();
                // One click: set the pending point, then confirm it as the next point.
                void Click(SpacePoint p) { k.FuturePoint = p; k.ConfirmFuturePoint(); }
                Click(P(10, 0));
                // Toggling CurvesMode makes the next three clicks one Bezier, and toggling back
                // makes the last click a line again.
                k.CurvesMode = !k.CurvesMode;
                Click(P(12, 3)); Click(P(12, 7)); Click(P(10, 10));
                k.CurvesMode = !k.CurvesMode;
                Click(P(0, 10));
                k.MakePolygon();
                Host.End(v, k);
                // Line, curve, line: the closing edge joins the last line strip rather than making
                // a fourth sub-model.
                Assert.Equal(new[] { typeof(SpaceLineStrips), typeof(SpaceBezierCurve), typeof(SpaceLineStrips) }, k.SubModels.Select(m => m.GetType()));
                // Four segments: (0,0)–(10,0), the Bezier, (10,10)–(0,10) and the closing
                // (0,10)–(0,0).
                Assert.Equal(4, k.Segments.Length);
                Assert.True(k.IsClosed);
                // An empty hybrid strip can't be closed.
                Assert.Throws<ModelingException>(() => new HybridLineCurveStrip().MakePolygon());
                // The three straight edges are 10 long each, so the length is 30 plus the length
                // of the same Bezier drawn on its own.
                Assert.Equal(30 + new SpaceBezierCurve(P(10, 0), P(12, 3), P(12, 7), P(10, 10)).Length, k.Length, 6);
                // A copy, as extruding the outline makes, lists each shared point once, as the original does.
                Assert.Equal(k.PointsCount, ((HybridLineCurveStrip)k.Copy()).PointsCount);
            });
        }

        [Fact]
        public void ArcBezierFollowsTheCircleOrCurveBetweenTwoSnappedPoints()
        {
            Host.Run(v =>
            {
                var c = Host.Circle(v, 0, 0, 10);
                // Two points on the radius-10 circle at parameters 0.3 and 1.4; giving them the
                // circle as Owner is what the cast on the next line reads.
                var picks = new[] { c.CirclePoint(0.3), c.CirclePoint(1.4) };
                foreach (var p in picks) p.Owner = c;
                var arc = ((SpaceCircle)picks[0].Owner).FindBezierBetween(picks[0], picks[1]);
                v.AddModel(arc, true);
                // The arc reuses the picked points themselves as its first and last control
                // points.
                Assert.Same(picks[0], arc[0]);
                Assert.Same(picks[1], arc[3]);
                // The arc's midpoint is within one decimal of the circle's radius 10.
                Assert.Equal(10, arc.ExecuteGeneralCurveEquation(0.5).Length, 1);
                // The centroid is not on the circle, so no arc is found.
                Assert.Null(c.FindBezierBetween(c.Centroid, picks[1]));

                var b = new SpaceBezierCurve(P(0, 0), P(1, 2), P(3, 2), P(4, 0));
                v.AddModel(b, true);
                // Points on the curve at t = 0.25 and 0.75; the part between them should pass near
                // the curve's own t = 0.5 point (2, 1.5).
                var on = new[] { new SpacePoint(b.ExecuteGeneralCurveEquation(0.25)), new SpacePoint(b.ExecuteGeneralCurveEquation(0.75)) };
                var part = b.FindBezierBetween(on[0], on[1]);
                Assert.Same(on[0], part[0]);
                Assert.Same(on[1], part[3]);
                Assert.True((part.ExecuteGeneralCurveEquation(0.5) - GeneralVector.Cartesian(2, 1.5, 0)).Length < 0.1);
                // Asking for the span between the curve's two ends, in either order, gives back
                // the curve itself.
                Assert.Same(b, b.FindBezierBetween(b[3], b[0]));
            });
        }

        [Fact]
        public void ParametricCurveAndSurfaceSampleTheirEquations()
        {
            Host.Run(v =>
            {
                // x = 10t, y = 5t², z = 0.
                var c = new SpaceParametricCurve(new ParametricCurve(SymbolicVariable.Parse("10*t"), SymbolicVariable.Parse("5*t^2"), SymbolicVariable.Parse("0")));
                v.AddModel(c, true);
                // 41 samples; sample 20 is then t = 0.5, at (10·0.5, 5·0.25) = (5, 1.25).
                Assert.Equal(41, c.OneDimensionPoints.Count);
                Host.Near(5, 1.25, 0, c.OneDimensionPoints.ElementAt(20));
                // x = 10u, y = 10v, z = uv, drawn as 11 lines in each direction.
                var s = new SpaceParametricSurface(new ParametricSurface(SymbolicVariable.Parse("10*u"), SymbolicVariable.Parse("10*v"), SymbolicVariable.Parse("u*v")));
                v.AddModel(s, true);
                var lines = s.SurfaceLineStrips;
                Assert.Equal(11, lines.SourceLineStrips.Length);
                Assert.Equal(11, lines.PerpendicularLineStrips.Length);
                // The last line's last point is u = v = 1, that is (10, 10, 1).
                Host.Near(10, 10, 1, lines.SourceLineStrips.Last().LastPoint.Center);
                s.OpenGLRender();
            });
        }

        [Fact]
        public void FixedAirfoilScalesAboutItsCenter()
        {
            Host.Run(v =>
            {
                // The centre is the mean of the four points, (200/4, 0) = (50, 0).
                var foil = new FixedAirFoil(new[] { P(100, 0), P(50, 5), P(0, 0), P(50, -5) });
                v.AddModel(foil, false);
                Host.Near(50, 0, 0, foil.Center, 9);
                foil.Scale = 2;
                // Scaling by 2 about (50, 0) moves (50, 5) to (50, 10).
                Host.Near(50, 10, 0, foil[1].Center, 9);
                foil.OpenGLRender();
            });
        }

        [Fact]
        public void QuadCellsShareTheirSideAndTriangleCellIsMeshed()
        {
            Host.Run(v =>
            {
                var (k, a, b) = Host.TwoCells(v);
                // The two cells share side 1 of the first cell, and each finds the same side
                // object.
                Assert.Equal(1, a.GetSharedSideIndex(b));
                Assert.Same(a.GetSharedSide(b), b.Sides[b.GetSharedSideIndex(a)]);
                Assert.Equal(12, a.InnerGrid.GetQuadrilateralCells().Length);
                Assert.Equal(20, b.InnerGrid.GetGridPoints().Length);
                // The shared side lies on x = 10 and carries 5 grid points, each of which the
                // second cell's grid holds too.
                var shared = a.InnerGrid.GetGridPoints().Select(p => p.Center).Where(p => Math.Abs(p.X - 10) < 1e-9).ToList();
                Assert.Equal(5, shared.Count);
                Assert.All(shared, p => Assert.Contains(b.InnerGrid.GetGridPoints(), q => (q.Center - p).Length < 1e-9));

                var t = Host.Strip(v, true, P(30, 0), P(40, 0), P(30, 10));
                // A triangle cell found from the three corners of a closed strip, meshed with 4
                // and then added, rendered and named.
                var tri = MorphedTri.DiscoverMorphedTri(t[0], t[1], t[2]);
                tri.MakeGrid(4);
                v.AddModel(tri, true);
                tri.OpenGLRender();
                Assert.Equal("MorphedTri1", tri.Name);
            });
        }

        [Fact]
        public void GroupingSelectedAllAndUngrouping()
        {
            Host.Run(v =>
            {
                var (k, a, b) = Host.TwoCells(v);
                v.SelectedModels.Clear();
                v.SelectedModels.Add(a);
                v.SelectedModels.Add(b);
                // Grouping the two selected cells adds a new model that holds the group as its
                // AttachedGrid.
                v.GroupSelectedQuadrilateralShapes();
                var holder = v.Models.Last();
                var group = (MorphedQuadGroup)holder.AttachedGrid;
                Assert.Equal(2, group.Count);
                // The group holds both cells' quad cells, 12 + 12 = 24.
                Assert.Equal(24, group.GetQuadrilateralCells().Length);
                v.SelectedModel = holder;
                // Ungrouping clears the holder's grid and puts the cells back among the viewer's
                // models.
                v.UnGroupQuadCells();
                Assert.Null(holder.AttachedGrid);
                Assert.Contains(a, v.Models);
            });
            Host.Run(v =>
            {
                var (k, a, b) = Host.TwoCells(v);
                // Grouping all cells under the outline k moves them out of the viewer's models and
                // into the group that k holds.
                Host.GroupAll(v, a, k);
                var group = (MorphedQuadGroup)k.AttachedGrid;
                Assert.Equal(2, group.Count);
                Assert.Contains(a, group.InnerCells);
                Assert.Contains(b, group.InnerCells);
                Assert.DoesNotContain(a, v.Models);
                Assert.Equal(24, group.GetQuadrilateralCells().Length);
                // The group is the cell's one owner, and the outline owns the group.
                Assert.True(a.AmISubOwnedBy(k));
            });
        }

        [Fact]
        public void EdgeLineStripRunsAlongTheGridBetweenTwoEdgePoints()
        {
            Host.Run(v =>
            {
                // An extruded grouped outline, 10 high in 4 layers, so edge points step by 10/4 =
                // 2.5 in z.
                var sm = Host.Extrude(v, Host.Grouped(v), 10, 4);
                var points = sm.GetCompleteGrid().GetGridPoints();
                // Finds the one grid point at (x, 1, z).
                SpacePoint At(double x, double z) => points.Single(p => (p.Center - GeneralVector.Cartesian(x, 1, z)).Length < 1e-9);
                var up = SpaceLineStrips.GetLineStripBetween2EdgePoints(At(0, 0), At(0, 10));
                v.AddModel(up, true);
                Assert.Equal(new[] { 0, 2.5, 5, 7.5, 10 }, up.Points.Select(p => p.Center.Z));
                var along = SpaceLineStrips.GetLineStripBetween2EdgePoints(At(0, 0), At(20, 0));
                // The strip along the bottom edge from x = 0 to x = 20 has 7 points and is 20
                // long.
                Assert.Equal(7, along.PointsCount);
                Assert.Equal(20, along.Length, 9);
                // A point in 8 hexa cells lies inside the volume, not on an edge, so no edge strip
                // starts from it.
                var inner = points.First(p => p.InHexaCellsCount == 8);
                Assert.Throws<GeometryException>(() => SpaceLineStrips.GetLineStripBetween2EdgePoints(inner, At(0, 0)));
            });
        }

        [Fact]
        public void ViewSettingsReachTheGroundGrid()
        {
            Host.Run(v =>
            {
                v.BaseGridPlane = ProjectionGridLocation.X_Z;
                Assert.True(v.GroundBaseGrid.Plane.IsXZPlane);
                v.BaseGridPlane = ProjectionGridLocation.Y_Z;
                Assert.True(v.GroundBaseGrid.Plane.IsYZPlane);
                v.BaseGridPlane = ProjectionGridLocation.X_Y;
                Assert.True(v.GroundBaseGrid.Plane.IsXYPlane);
                // A value outside the enum's planes throws.
                Assert.Throws<GeometryException>(() => v.BaseGridPlane = (ProjectionGridLocation)99);
                v.GridHeight = 5;
                v.GridPlatesCount = 7;
                // 0 mm plus 20 cm gives a quantity whose Value the test expects as a width of 200.
                v.GridWidth = (Unit.ParseQuantity("0<mm>") + Unit.ParseQuantity("20<cm>")).Value;
                Assert.Equal(200, v.GroundBaseGrid.GridPlaneWidth, 9);
                Assert.Equal(7, v.GroundBaseGrid.PlatesCount);
                // The X_Y grid plane holds the point (3, 4, 5), so the grid height does not move
                // it off z = 0 as this plane test sees it.
                Assert.True(v.GroundBaseGrid.Plane.HasPoint(GeneralVector.Cartesian(3, 4, 5)));
                var image = new Bitmap(8, 8);
                using (var g = Graphics.FromImage(image)) g.Clear(Color.Red);
                v.GroundBaseGrid.PlaneImage = image;
                v.DisplayPlaneImage = true;
                v.ResetCamera();
                // Refreshing the GL control draws the grid with the plane image before the
                // screenshot is taken.
                v.Controls.OfType<GLControl>().Single().Refresh();
                using (var shot = v.GrabScreenshot()) Assert.Equal(new Size(800, 600), shot.Size);
            });
        }

        [Fact]
        public void AvailableProfilesAreTheCurvesDrawnOffTheXYPlane()
        {
            Host.Run(v =>
            {
                var xz = Host.Begin(v, new SpaceBezierCurve(P(0, 0), P(1, 2), P(3, 2), P(4, 0)));
                Host.End(v, xz);
                // A curve drawn on the X_Y plane is not offered as a profile.
                Assert.Empty(v.AvailableProfiles);
                v.BaseGridPlane = ProjectionGridLocation.X_Z;
                xz = Host.Begin(v, new SpaceBezierCurve(P(0, 0), P(1, 0, 2), P(3, 0, 2), P(4, 0)));
                Host.End(v, xz);
                // A curve drawn on the X_Z plane is the one profile offered, and removing it
                // empties the list.
                Assert.Same(xz, v.AvailableProfiles.Single());
                v.RemoveModel(xz);
                Assert.Empty(v.AvailableProfiles);
            });
        }
    }
}
