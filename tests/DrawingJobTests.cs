using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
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
    /// Stands in for the main window (002_FantasticModeler/src/mainwindow.xaml.cs), which WPF
    /// cannot start here: a ModelingViewport shown in a form on a thread of its own takes the
    /// place of MainModelingViewport, and each helper makes the calls one of its handlers makes.
    /// </summary>
    static class Desk
    {
        public static readonly string Modeler = Path.GetFullPath("../../../../002_FantasticModeler");

        public static void Run(Action<ModelingViewport> body)
        {
            Host.Run(v =>
            {
                v.Controls.OfType<GLControl>().Single().MakeCurrent();
                body(v);
            });
        }

        public static SpacePoint P(double x, double y, double z = 0) => new SpacePoint(GeneralVector.Cartesian(x, y, z));

        public static void Near(double x, double y, double z, GeneralVector v, int digits = 6)
        {
            Assert.Equal(x, v.X, digits);
            Assert.Equal(y, v.Y, digits);
            Assert.Equal(z, v.Z, digits);
        }

        /// <summary>
        /// The viewport walks every model's edit controls on each mouse move, which is when a
        /// strip's centroid (and so its Center) is worked out.
        /// </summary>
        public static void MouseMoved(ModelingViewport v)
        {
            foreach (var m in v.Models.ToList()) m.GetEditControlsEnumerator()?.ToList();
        }

        /// <summary>First click of a drawing tool.</summary>
        public static T Begin<T>(ModelingViewport v, T m) where T : Model
        {
            v.BeginNewModelCreation(m);
            m.BeginModeling();
            return m;
        }

        /// <summary>EndDrawingMode.</summary>
        public static void End(ModelingViewport v, Model m)
        {
            m.EndModeling();
            v.ApproveNewModelCreation();
            MouseMoved(v);
        }

        /// <summary>Polyline tool: a click per point, then a right click (close) or a double click.</summary>
        public static SpaceLineStrips Strip(ModelingViewport v, bool close, params SpacePoint[] points)
        {
            var k = new SpaceLineStrips();
            v.BeginNewModelCreation(k);
            k.AddPoint(points[0]);
            k.BeginModeling();
            foreach (var p in points.Skip(1))
            {
                k.FuturePoint = p;
                k.ConfirmFuturePoint();
            }
            if (close) k.MakePolygon();
            End(v, k);
            return k;
        }

        public static SpaceCircle Circle(ModelingViewport v, double x, double y, double r)
        {
            var c = Begin(v, new SpaceCircle(P(x, y), 40));
            c.RadiusPoint.Center = GeneralVector.Cartesian(x + r, y, 0);
            End(v, c);
            return c;
        }

        /// <summary>Quad cell tool: four snapped points, then an M by N grid.</summary>
        public static MorphedQuad Quad(ModelingViewport v, int m, int n, params SpacePoint[] corners)
        {
            var q = MorphedQuad.DiscoverMorphedQuad(corners[0], corners[1], corners[2], corners[3]);
            q.SmartGrid(m, n);
            v.AddModel(q, true);
            return q;
        }

        /// <summary>
        /// A closed outline 20 by 10 from (0, y0), split by a line at x = 10 into two quad cells
        /// of 4 by 3 whose corners are the outline's points.
        /// </summary>
        public static (SpaceLineStrips outline, MorphedQuad left, MorphedQuad right) TwoCells(ModelingViewport v, double y0 = 1)
        {
            var k = Strip(v, true, P(0, y0), P(10, y0), P(20, y0), P(20, y0 + 10), P(10, y0 + 10), P(0, y0 + 10));
            v.AddModel(new SpaceLine(k[1], k[4]), true);
            return (k, Quad(v, 4, 3, k[0], k[1], k[4], k[5]), Quad(v, 4, 3, k[1], k[2], k[3], k[4]));
        }

        /// <summary>Group All: the grouping dialog answered with the outline and OK.</summary>
        public static void GroupAll(ModelingViewport v, MorphedQuad seed, Model outline)
        {
            v.SelectedModel = seed;
            using (var t = new System.Windows.Forms.Timer { Interval = 50 })
            {
                t.Tick += (s, e) =>
                {
                    var f = Application.OpenForms.OfType<UI.GroupingCellsOptions>().FirstOrDefault();
                    if (f == null) return;
                    t.Stop();
                    ((ComboBox)f.Controls.Find("ModelsDropDownList", true)[0]).SelectedItem = outline;
                    ((Button)f.Controls.Find("OKButton", true)[0]).PerformClick();
                };
                t.Start();
                v.GroupAllQuadrilateralShapes();
            }
        }

        /// <summary>The two cells of TwoCells grouped into their outline, ready for a solid.</summary>
        public static SpaceLineStrips Grouped(ModelingViewport v, double y0 = 1)
        {
            var (k, a, _) = TwoCells(v, y0);
            GroupAll(v, a, k);
            v.SelectedModel = k;
            return k;
        }

        /// <summary>
        /// The Extrude button on a gridded outline: 10 high in 4 segments, the solid in its place.
        /// </summary>
        public static SolidModel Extruded(ModelingViewport v, out SpaceLineStrips outline)
        {
            outline = Grouped(v);
            var sm = new SolidModel(outline);
            sm.AddExtrudeOperation(10, 4);
            sm.ConfirmLastOperations();
            v.ReplaceModel(outline, sm);
            return sm;
        }

        /// <summary>
        /// An awaited handler call; the thread keeps pumping until it is done. Mono's form context
        /// sends continuations to the first thread that made one, so the call is made without it.
        /// </summary>
        public static void Await(Func<Task> call)
        {
            SynchronizationContext.SetSynchronizationContext(null);
            var t = call();
            while (!t.IsCompleted) Application.DoEvents();
            t.GetAwaiter().GetResult();
        }

        /// <summary>The mesh panel's Refresh: reset, then calculate the export information.</summary>
        public static HexahedralGrid Counted(HexahedralGrid g)
        {
            g.ResetExportInformation();
            g.CalculateExportInformation();
            return g;
        }

        /// <summary>
        /// EvaluatedLengthQuantity / EvaluatedAngleQuantity: part i of "length[,angle]", a bare
        /// number taken as mm (length) or deg (angle), summed into 0&lt;mm&gt; or 0&lt;rad&gt;.
        /// </summary>
        public static double Typed(string text, int part)
        {
            var c = Unit.ParseQuantity(text.Split(',')[part].Trim());
            if (c.Dimension.IsDimensionless) c = Unit.Parse(part == 0 ? "mm" : "deg").GetThisUnitQuantity(c.Value);
            return (Unit.ParseQuantity(part == 0 ? "0<mm>" : "0<rad>") + c).Value;
        }

        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        public static XDocument Window => XDocument.Load(Path.Combine(Modeler, "src/mainwindow.xaml"));

        /// <summary>An attribute of a named control in mainwindow.xaml, e.g. a spinner's Value.</summary>
        public static string Xaml(string name, string attribute) =>
            (string)Window.Descendants().Single(e => (string)e.Attribute(X + "Name") == name).Attribute(attribute);
    }

    [Collection("Boundary patches")]
    public class DrawingJobTests
    {
        static SpacePoint P(double x, double y, double z = 0) => Desk.P(x, y, z);

        [Theory]
        [InlineData("2<cm>,90", 0, 20)]
        [InlineData("25", 17.677669529663689, 17.677669529663689)]
        [InlineData("3<cm>, 180<deg>", -30, 0)]
        public void LineTakesTheTypedLengthAndAngle(string text, double x, double y)
        {
            Desk.Run(v =>
            {
                var first = P(0, 0);
                var line = Desk.Begin(v, new SpaceLine(first, first.Clone()));
                line.LastSpacePoint.Center = GeneralVector.Cartesian(1, 1, 0);
                var d0 = line.LineVector.Extend(Desk.Typed(text, 0));
                if (text.Contains(","))
                {
                    d0.CoordinateSystem = CoordinateSystems.CylindricalCoordinates;
                    d0.X2 = ((Angle)Desk.Typed(text, 1)).Radians;
                    d0.CoordinateSystem = CoordinateSystems.CartesianCoordinates;
                }
                line.LastSpacePoint.Center = line.FirstPoint + d0;
                Desk.End(v, line);
                Desk.Near(x, y, 0, line.LastPoint, 9);
                Assert.Equal("SpaceLine1", line.Name);
                Assert.Equal(new[] { null, "X Axis", "Y Axis", "Z Axis", "SpaceLine1" }, v.AvailableAxes.Select(a => a?.Name));
            });
        }

        [Fact]
        public void PolylineTurnsByTypedAnglesAndClosesOnRightClick()
        {
            Desk.Run(v =>
            {
                var k = new SpaceLineStrips();
                v.BeginNewModelCreation(k);
                k.AddPoint(P(0, 0));
                k.BeginModeling();
                foreach (var text in new[] { "10,30", "1<cm>,45" })
                {
                    k.FuturePoint = P(1, 1);
                    var d0 = new Line(k.LastPoint.Center, k.FuturePoint.Center).LineVector.Extend(Desk.Typed(text, 0));
                    d0.CoordinateSystem = CoordinateSystems.CylindricalCoordinates;
                    d0.X2 = ((Angle)Desk.Typed(text, 1)).Radians;
                    if (k.Lines.Length > 0)
                    {
                        var last = k.Lines.Last().Line.NormalizedLineVector;
                        last.CoordinateSystem = CoordinateSystems.CylindricalCoordinates;
                        d0.X2 = last.X2 + ((Angle)Desk.Typed(text, 1)).Radians;
                    }
                    d0.CoordinateSystem = CoordinateSystems.CartesianCoordinates;
                    k.FuturePoint.Center = k.LastPoint.Center + d0;
                    k.ConfirmFuturePoint();
                }
                k.MakePolygon();
                Desk.End(v, k);
                Desk.Near(10 * Math.Cos(Math.PI / 6), 5, 0, k[1].Center, 9);
                Desk.Near(k[1].Center.X + 10 * Math.Cos(Math.PI * 75 / 180), 5 + 10 * Math.Sin(Math.PI * 75 / 180), 0, k[2].Center, 9);
                Assert.True(k.IsPolygon);
                Assert.Equal(3, k.Lines.Length);
                Assert.Throws<ModelingException>(() => new SpaceLineStrips().MakePolygon());
                Desk.Near((k[1].Center.X + k[2].Center.X) / 3, (5 + k[2].Center.Y) / 3, 0, k.Center, 9);
            });
        }

        [Fact]
        public void BezierEndsAtItsFourthPointAndCatmullRomPassesThroughItsPoints()
        {
            Desk.Run(v =>
            {
                var b = Desk.Begin(v, new SpaceBezierCurve());
                b.AddSpacePoint(P(0, 0));
                foreach (var p in new[] { P(1, 2), P(3, 2), P(4, 0) })
                {
                    b.FuturePoint = p;
                    b.ConfirmFuturePoint();
                }
                Assert.Equal(4, b.CurveOrder);
                Desk.End(v, b);
                Desk.Near(2, 1.5, 0, b.ExecuteGeneralCurveEquation(0.5), 9);

                var s = new SpaceCatmullRomSpline();
                v.BeginNewModelCreation(s);
                s.AddPoint(P(0, 0));
                s.BeginModeling();
                foreach (var p in new[] { P(1, 2), P(3, 2), P(4, 0) })
                {
                    s.FuturePoint = p;
                    s.ClearCache();
                    s.ConfirmFuturePoint();
                }
                s.MakePolygon();
                Desk.End(v, s);
                foreach (var q in new[] { GeneralVector.Cartesian(1, 2, 0), GeneralVector.Cartesian(3, 2, 0) })
                    Assert.Contains(s.OneDimensionPoints, o => (o - q).Length < 1e-9);
                Assert.Equal(2, v.Models.Count);
            });
        }

        [Theory]
        [InlineData(ProjectionGridLocation.X_Y, 1, 1, 0, 5, 4, 0)]
        [InlineData(ProjectionGridLocation.X_Z, 1, 0, 1, 5, 0, 4)]
        public void RectangleCornersFollowTheDrawingPlane(ProjectionGridLocation plane, double x0, double y0, double z0, double x2, double y2, double z2)
        {
            Desk.Run(v =>
            {
                v.BaseGridPlane = plane;
                var first = P(x0, y0, z0);
                var k = new SpaceLineStrips();
                v.BeginNewModelCreation(k);
                k.AddPoint(first);
                for (int i = 0; i < 3; i++) k.AddPoint(new SpacePoint(first.Center));
                k.MakePolygon();
                k.BeginModeling();
                k[2] = P(x2, y2, z2);
                for (int i = 0; i < 4; ++i) k[i].Center = k.DrawingPlane.SourceXyPlanePoint(k[i].Center);
                k[1].Center.X1 = k[2].Center.X1;
                k[1].Center.X2 = k[0].Center.X2;
                k[3].Center.X2 = k[2].Center.X2;
                k[3].Center.X1 = k[0].Center.X1;
                for (int i = 0; i < 4; ++i) k[i].Center = k.DrawingPlane.TargetPlanePoint(k[i].Center.X, k[i].Center.Y);
                k.RefreshCentroid();
                Desk.End(v, k);
                var xs = k.Points.Select(p => p.Center.X).ToArray();
                Assert.Equal(new[] { x0, x2, x2, x0 }, xs.Select(x => Math.Round(x, 9)));
                Assert.Equal(2 * (x2 - x0) + 2 * (y2 - y0 + z2 - z0), k.Length, 9);
                Desk.Near((x0 + x2) / 2, (y0 + y2) / 2, (z0 + z2) / 2, k.Center, 9);
            });
        }

        [Fact]
        public void CircleArcAndSphereTakeTheirSizes()
        {
            Desk.Run(v =>
            {
                var c = Desk.Begin(v, new SpaceCircle(P(0, 0), 40));
                c.RadiusPoint.Center = GeneralVector.Cartesian(3, 4, 0);
                c.RadiusPoint.Center = c.Center + c.RadiusVector.Normalized().Extend(Desk.Typed("5<cm>", 0) / 2);
                Desk.End(v, c);
                Assert.Equal(25, c.Radius, 9);
                Desk.Near(15, 20, 0, c.RadiusPoint.Center, 9);

                var start = P(2, 0);
                var a = Desk.Begin(v, new SpaceArc(start, start.Clone()));
                a.ThirdPointCenter = GeneralVector.Cartesian(-2, 0, 0);
                a.SetEndPoint(P(-2, 0));
                a.SetMiddlePoint(P(-2, 0));
                a.MiddlePointCenter = GeneralVector.Cartesian(0, 2, 0);
                Desk.End(v, a);
                Assert.Equal(2, a.Radius, 9);
                Assert.Equal(180, a.ArcAngle.Degrees, 6);
                Assert.All(a.OneDimensionPoints, p => Assert.Equal(2, p.Length, 6));

                var s = Desk.Begin(v, new Sphere(GeneralVector.Cartesian(1, 1, 0), 20, 20));
                s.Radius = (QuantitySystem.Quantities.BaseQuantities.PolarLength<double>)Unit.Parse("mm!").GetThisUnitQuantity((GeneralVector.Cartesian(4, 5, 0) - s.Center).CartesianLength);
                Desk.End(v, s);
                Assert.Equal(5, s.DoubleRadius, 9);
                Assert.Equal(new[] { "SpaceCircle1", "SpaceArc1", "Sphere1" }, v.Models.Select(m => m.Name));
            });
        }

        [Fact]
        public void HybridStripSwitchesBetweenLinesAndCurvesOnSpace()
        {
            Desk.Run(v =>
            {
                var k = new HybridLineCurveStrip();
                v.BeginNewModelCreation(k);
                k.AddPoint(P(0, 0));
                k.BeginModeling();
                void Click(SpacePoint p) { k.FuturePoint = p; k.ConfirmFuturePoint(); }
                Click(P(10, 0));
                k.CurvesMode = !k.CurvesMode;
                Click(P(12, 3)); Click(P(12, 7)); Click(P(10, 10));
                k.CurvesMode = !k.CurvesMode;
                Click(P(0, 10));
                k.MakePolygon();
                Desk.End(v, k);
                Assert.Equal(new[] { typeof(SpaceLineStrips), typeof(SpaceBezierCurve), typeof(SpaceLineStrips) }, k.SubModels.Select(m => m.GetType()));
                Assert.Equal(4, k.Segments.Length);
                Assert.True(k.IsClosed);
                Assert.Throws<ModelingException>(() => new HybridLineCurveStrip().MakePolygon());
                Assert.Equal(30 + new SpaceBezierCurve(P(10, 0), P(12, 3), P(12, 7), P(10, 10)).Length, k.Length, 6);
            });
        }

        [Fact]
        public void ArcBezierFollowsTheCircleOrCurveBetweenTwoSnappedPoints()
        {
            Desk.Run(v =>
            {
                var c = Desk.Circle(v, 0, 0, 10);
                var picks = new[] { c.CirclePoint(0.3), c.CirclePoint(1.4) };
                foreach (var p in picks) p.Owner = c;
                var arc = ((SpaceCircle)picks[0].Owner).FindBezierBetween(picks[0], picks[1]);
                v.AddModel(arc, true);
                Assert.Same(picks[0], arc[0]);
                Assert.Same(picks[1], arc[3]);
                Assert.Equal(10, arc.ExecuteGeneralCurveEquation(0.5).Length, 1);
                Assert.Null(c.FindBezierBetween(c.Centroid, picks[1]));

                var b = new SpaceBezierCurve(P(0, 0), P(1, 2), P(3, 2), P(4, 0));
                v.AddModel(b, true);
                var on = new[] { new SpacePoint(b.ExecuteGeneralCurveEquation(0.25)), new SpacePoint(b.ExecuteGeneralCurveEquation(0.75)) };
                var part = b.FindBezierBetween(on[0], on[1]);
                Assert.Same(on[0], part[0]);
                Assert.Same(on[1], part[3]);
                Assert.True((part.ExecuteGeneralCurveEquation(0.5) - GeneralVector.Cartesian(2, 1.5, 0)).Length < 0.1);
                Assert.Same(b, b.FindBezierBetween(b[3], b[0]));
            });
        }

        [Fact]
        public void ParametricCurveAndSurfaceSampleTheirEquations()
        {
            Desk.Run(v =>
            {
                var c = new SpaceParametricCurve(new ParametricCurve(SymbolicVariable.Parse("10*t"), SymbolicVariable.Parse("5*t^2"), SymbolicVariable.Parse("0")));
                v.AddModel(c, true);
                Assert.Equal(41, c.OneDimensionPoints.Count);
                Desk.Near(5, 1.25, 0, c.OneDimensionPoints.ElementAt(20));
                var s = new SpaceParametricSurface(new ParametricSurface(SymbolicVariable.Parse("10*u"), SymbolicVariable.Parse("10*v"), SymbolicVariable.Parse("u*v")));
                v.AddModel(s, true);
                var lines = s.SurfaceLineStrips;
                Assert.Equal(11, lines.SourceLineStrips.Length);
                Assert.Equal(11, lines.PerpendicularLineStrips.Length);
                Desk.Near(10, 10, 1, lines.SourceLineStrips.Last().LastPoint.Center);
                s.OpenGLRender();
            });
        }

        [Fact]
        public void AirfoilShippedWithTheProgramBecomesAFixedAirfoil()
        {
            // AirfoilSelectionWindow: first and last numbers of each line, header skipped, times 100.
            var points = new List<GeneralVector>();
            foreach (var line in File.ReadAllLines(Path.Combine(Desk.Modeler, "Airfoil/naca0012.dat")).Select(l => l.Trim()).Where(l => l != ""))
            {
                var t = line.Split(' ', '\t');
                if (double.TryParse(t[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x)
                    && double.TryParse(t[t.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y))
                    points.Add(GeneralVector.Cartesian(x, y, 0) * 100);
            }
            Assert.Contains("<None Include=\"Airfoil\\*.dat\" CopyToOutputDirectory=\"PreserveNewest\" />", File.ReadAllText(Path.Combine(Desk.Modeler, "FantasticModeler.csproj")));
            Desk.Run(v =>
            {
                var foil = new FixedAirFoil(points.Select(p => new SpacePoint(p)).ToArray());
                v.AddModel(foil, false);
                Assert.Equal(49, foil.PointsCount);
                Desk.Near(100, 0.126, 0, foil[0].Center, 3);
                Desk.Near(0, 0, 0, foil[24].Center);
                Desk.Near(100, -0.126, 0, foil[48].Center, 3);
                Assert.Equal(42.09, foil.Center.X, 2);
                foil.Scale = 2;
                Desk.Near(2 * 100 - foil.Center.X, 0.252, 0, foil[0].Center, 3);
                foil.OpenGLRender();
            });
        }

        [Fact]
        public void QuadCellsShareTheirSideAndTriangleCellIsMeshed()
        {
            Desk.Run(v =>
            {
                var (k, a, b) = Desk.TwoCells(v);
                Assert.Equal(1, a.GetSharedSideIndex(b));
                Assert.Same(a.GetSharedSide(b), b.Sides[b.GetSharedSideIndex(a)]);
                Assert.Equal(12, a.InnerGrid.GetQuadrilateralCells().Length);
                Assert.Equal(20, b.InnerGrid.GetGridPoints().Length);
                var shared = a.InnerGrid.GetGridPoints().Select(p => p.Center).Where(p => Math.Abs(p.X - 10) < 1e-9).ToList();
                Assert.Equal(5, shared.Count);
                Assert.All(shared, p => Assert.Contains(b.InnerGrid.GetGridPoints(), q => (q.Center - p).Length < 1e-9));

                var t = Desk.Strip(v, true, P(30, 0), P(40, 0), P(30, 10));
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
            Desk.Run(v =>
            {
                var (k, a, b) = Desk.TwoCells(v);
                v.SelectedModels.Clear();
                v.SelectedModels.Add(a);
                v.SelectedModels.Add(b);
                v.GroupSelectedQuadrilateralShapes();
                var holder = v.Models.Last();
                var group = (MorphedQuadGroup)holder.AttachedGrid;
                Assert.Equal(2, group.Count);
                Assert.Equal(24, group.GetQuadrilateralCells().Length);
                v.SelectedModel = holder;
                v.UnGroupQuadCells();
                Assert.Null(holder.AttachedGrid);
                Assert.Contains(a, v.Models);
            });
            Desk.Run(v =>
            {
                var (k, a, b) = Desk.TwoCells(v);
                Desk.GroupAll(v, a, k);
                var group = (MorphedQuadGroup)k.AttachedGrid;
                Assert.Equal(2, group.Count);
                Assert.Contains(a, group.InnerCells);
                Assert.Contains(b, group.InnerCells);
                Assert.DoesNotContain(a, v.Models);
                Assert.Equal(24, group.GetQuadrilateralCells().Length);
            });
        }

        [Fact]
        public void EdgeLineStripRunsAlongTheGridBetweenTwoEdgePoints()
        {
            Desk.Run(v =>
            {
                var sm = Desk.Extruded(v, out _);
                var points = sm.GetCompleteGrid().GetGridPoints();
                SpacePoint At(double x, double z) => points.Single(p => (p.Center - GeneralVector.Cartesian(x, 1, z)).Length < 1e-9);
                var up = SpaceLineStrips.GetLineStripBetween2EdgePoints(At(0, 0), At(0, 10));
                v.AddModel(up, true);
                Assert.Equal(new[] { 0, 2.5, 5, 7.5, 10 }, up.Points.Select(p => p.Center.Z));
                var along = SpaceLineStrips.GetLineStripBetween2EdgePoints(At(0, 0), At(20, 0));
                Assert.Equal(7, along.PointsCount);
                Assert.Equal(20, along.Length, 9);
                var inner = points.First(p => p.InHexaCellsCount == 8);
                Assert.Throws<GeometryException>(() => SpaceLineStrips.GetLineStripBetween2EdgePoints(inner, At(0, 0)));
            });
        }

        [Fact]
        public void ViewSettingsReachTheGroundGrid()
        {
            Desk.Run(v =>
            {
                v.BaseGridPlane = ProjectionGridLocation.X_Z;
                Assert.True(v.GroundBaseGrid.Plane.IsXZPlane);
                v.BaseGridPlane = ProjectionGridLocation.Y_Z;
                Assert.True(v.GroundBaseGrid.Plane.IsYZPlane);
                v.BaseGridPlane = ProjectionGridLocation.X_Y;
                Assert.True(v.GroundBaseGrid.Plane.IsXYPlane);
                Assert.Throws<GeometryException>(() => v.BaseGridPlane = (ProjectionGridLocation)99);
                v.GridHeight = 5;
                v.GridPlatesCount = 7;
                v.GridWidth = (Unit.ParseQuantity("0<mm>") + Unit.ParseQuantity("20<cm>")).Value;
                Assert.Equal(200, v.GroundBaseGrid.GridPlaneWidth, 9);
                Assert.Equal(7, v.GroundBaseGrid.PlatesCount);
                Assert.True(v.GroundBaseGrid.Plane.HasPoint(GeneralVector.Cartesian(3, 4, 5)));
                var image = new Bitmap(8, 8);
                using (var g = Graphics.FromImage(image)) g.Clear(Color.Red);
                v.GroundBaseGrid.PlaneImage = image;
                v.DisplayPlaneImage = true;
                v.ResetCamera();
                v.Controls.OfType<GLControl>().Single().Refresh();
                using (var shot = v.GrabScreenshot()) Assert.Equal(new Size(800, 600), shot.Size);
            });
        }

        [Fact]
        public void WindowBindingsNameMembersThatExist()
        {
            var xaml = File.ReadAllText(Path.Combine(Desk.Modeler, "src/mainwindow.xaml"));
            var paths = Regex.Matches(xaml, @"\{Binding (\w+), ElementName=MainModelingViewport").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            Assert.Equal(new[] { "DisplayPlaneImage", "ViewportOrbit", "ViewportPan", "SmoothShading", "ShowNormals", "AvailableAxes", "FirstClippingLine",
                "AvailableAxes", "SecondClippingLine", "InvertedClipPlane", "AvailableProfiles", "AvailableAxes", "Models", "SelectedModels" }, paths);
            Assert.All(paths, p => Assert.NotNull(typeof(ModelingViewport).GetProperty(p)));
            Assert.Equal(2, Regex.Matches(xaml, @"IsChecked=""\{Binding Shown\}""").Count);
            Assert.True(typeof(Model).GetProperty("Shown").CanWrite);
            Desk.Run(v =>
            {
                v.ViewportPan = true;
                Assert.False(v.ViewportOrbit);
                var xz = Desk.Begin(v, new SpaceBezierCurve(P(0, 0), P(1, 2), P(3, 2), P(4, 0)));
                Desk.End(v, xz);
                Assert.Empty(v.AvailableProfiles);
                v.BaseGridPlane = ProjectionGridLocation.X_Z;
                xz = Desk.Begin(v, new SpaceBezierCurve(P(0, 0), P(1, 0, 2), P(3, 0, 2), P(4, 0)));
                Desk.End(v, xz);
                Assert.Same(xz, v.AvailableProfiles.Single());
                v.RemoveModel(xz);
                Assert.Empty(v.AvailableProfiles);
            });
        }
    }
}
