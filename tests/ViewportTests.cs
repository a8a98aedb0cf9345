using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using FantasticMesh.Modeling;
using FantasticMesh.Modeling.Meshing;
using Geometry;
using OpenTK;
using Xunit;

namespace FantasticMesh.Tests
{
    /// <summary>
    /// Stands in for the main window (002_FantasticModeler/src/mainwindow.xaml.cs), which WPF
    /// cannot start here: a ModelingViewport shown in a form on the one thread all viewports share
    /// takes the place of MainModelingViewport, each helper makes the calls one of its handlers
    /// makes, and the dialogs the viewport opens are answered.
    /// </summary>
    static class Host
    {
        // Windows Forms under Mono posts async continuations to the first thread that made a
        // control, so every viewport lives on this one thread.
        static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        static Host()
        {
            var thread = new Thread(() => { foreach (var work in Work.GetConsumingEnumerable()) work(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action<ModelingViewport> body)
        {
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Work.Add(() =>
                {
                    using (var form = new Form { ClientSize = new Size(800, 600) })
                    {
                        var viewport = new ModelingViewport { Dock = DockStyle.Fill };
                        form.Controls.Add(viewport);
                        form.Show();
                        Application.DoEvents();
                        viewport.Controls.OfType<GLControl>().Single().MakeCurrent();
                        try { body(viewport); }
                        catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    }
                    done.Set();
                });
                done.Wait();
            }
            error?.Throw();
        }

        /// <summary>
        /// Runs body under a culture that writes a decimal comma, then puts the thread's culture back.
        /// </summary>
        public static void UnderCommaCulture(Action body)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { body(); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        /// <summary>
        /// Paints the viewport and leaves its GL context current.
        /// </summary>
        public static GLControl Paint(ModelingViewport viewport)
        {
            var gl = viewport.Controls.OfType<GLControl>().Single();
            gl.Refresh();
            gl.MakeCurrent();
            return gl;
        }

        public static void Pump(Func<bool> done)
        {
            var start = Environment.TickCount;
            while (!done())
            {
                Application.DoEvents();
                if (Environment.TickCount - start > 60000) throw new TimeoutException();
            }
        }

        /// <summary>
        /// On the next dialog that <paramref name="match"/> finds shown, runs <paramref name="fill"/>
        /// and presses the button with the text <paramref name="button"/>.
        /// </summary>
        public static void Answer(Func<Form, bool> match, string button, Action<Form> fill)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
                if (dialog == null) return;
                timer.Stop();
                fill(dialog);
                dialog.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
            };
            timer.Start();
        }

        public static void Answer<T>(Action<T> fill) where T : Form => Answer(f => f is T, "OK", f => fill((T)f));

        /// <summary>
        /// Types the file name into the next Save As dialog and saves.
        /// </summary>
        public static void SaveAs(string file) => Answer(f => f.Text == "Save As", "Save",
            f => f.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file);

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
        public static T End<T>(ModelingViewport v, T m) where T : Model
        {
            m.EndModeling();
            v.ApproveNewModelCreation();
            MouseMoved(v);
            return m;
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
            return End(v, k);
        }

        public static SpaceCircle Circle(ModelingViewport v, double x, double y, double r)
        {
            var c = Begin(v, new SpaceCircle(P(x, y), 40));
            c.RadiusPoint.Center = GeneralVector.Cartesian(x + r, y, 0);
            return End(v, c);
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
            Answer<UI.GroupingCellsOptions>(d => d.ModelsDropDownList.SelectedItem = outline);
            v.GroupAllQuadrilateralShapes();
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
        /// Extrudes the gridded surface and puts the solid in its place, as the Extrude button does.
        /// </summary>
        public static SolidModel Extrude(ModelingViewport viewport, Model surface, double length, int segments)
        {
            var solid = new SolidModel((I1DTopology)surface);
            solid.AddExtrudeOperation(length, segments);
            solid.ConfirmLastOperations();
            viewport.ReplaceModel(surface, solid);
            return solid;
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

        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        public static XDocument Window => XDocument.Load(Path.GetFullPath("../../../../002_FantasticModeler/src/mainwindow.xaml"));

        /// <summary>An attribute of a named control in mainwindow.xaml, e.g. a spinner's Value.</summary>
        public static string Xaml(string name, string attribute) =>
            (string)Window.Descendants().Single(e => (string)e.Attribute(X + "Name") == name).Attribute(attribute);
    }

    [Collection("Boundary patches")]
    public class ViewportTests
    {
        static readonly Color Background = Color.FromArgb(234, 249, 245);

        [Fact]
        public void PaintsTheGroundGridAndTheModels()
        {
            Host.Run(v =>
            {
                var circle = Host.Circle(v, 0, 0, 10);
                circle.CoreGrid(1, 2);
                Host.Extrude(v, circle, 5, 1);
                Host.Paint(v);
                using (var shot = v.GrabScreenshot())
                {
                    // The solid covers the centre; the grid's grey lines run through the rest.
                    Assert.NotEqual(Background.ToArgb(), shot.GetPixel(400, 300).ToArgb());
                    Assert.Contains(Enumerable.Range(0, 800), x => shot.GetPixel(x, 20).ToArgb() == Color.Gray.ToArgb());
                }
                v.ViewportToClipboard();
            });
        }

        [Fact]
        public void MouseRayAndGroundPointLieOnTheCamerasRay()
        {
            Host.Run(v =>
            {
                var gl = Host.Paint(v);
                foreach (var pixel in new[] { new Point(100, 80), new Point(700, 520) })
                {
                    var scaled = new PointF(2f * pixel.X / gl.Width - 1, 1 - 2f * pixel.Y / gl.Height);
                    var near = v.UnProject3D(scaled, 0);
                    var far = v.UnProject3D(scaled, 1);
                    var camera = new Line(GeneralVector.Cartesian(near.X, near.Y, near.Z), GeneralVector.Cartesian(far.X, far.Y, far.Z));
                    Func<GeneralVector, double> offRay = p =>
                    {
                        var u = (camera.LastPoint - camera.FirstPoint).Normalized();
                        var w = p - camera.FirstPoint;
                        return (w - u.Extend(w.DotProduct(u))).CartesianLength;
                    };

                    var ray = v.MouseRayCastingLine(pixel.X, pixel.Y);
                    v.MouseSpacePoint(pixel.X, pixel.Y, out var ground, out var nearPoint, out var farPoint);
                    Assert.True(offRay(ray.FirstPoint) < 1e-3 && offRay(ray.LastPoint) < 1e-2);
                    Assert.True(offRay(nearPoint) < 1e-3 && offRay(farPoint) < 1e-2);
                    Assert.True(offRay(ground) < 1e-3);
                    Assert.Equal(0, ground.Z, 6);
                }
            });
        }

        [Fact]
        public void LeftDragOrbitsOrPansAsTheViewportMenuSays()
        {
            Host.Run(v =>
            {
                var gl = Host.Paint(v);
                Action<string, int> mouse = (name, x) => typeof(Control)
                    .GetMethod(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(gl, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, 300, 0) });
                Func<Vector3> drag = () =>
                {
                    var before = v.VBall.Eye;
                    mouse("OnMouseMove", 300);
                    mouse("OnMouseDown", 300);
                    mouse("OnMouseMove", 500);
                    Host.Paint(v);
                    mouse("OnMouseUp", 500);
                    return v.VBall.Eye - before;
                };
                // A press and release without motion leaves the view where it was.
                Func<Vector3> click = () =>
                {
                    var before = v.VBall.Eye;
                    mouse("OnMouseDown", 300);
                    Assert.False(float.IsNaN(v.VBall.ViewMatrix.M11));
                    Host.Paint(v);
                    mouse("OnMouseUp", 300);
                    return v.VBall.Eye - before;
                };

                v.ViewportPan = true;
                var pan = drag();
                Assert.True(pan.Length > 0 && Math.Abs(pan.Z) < 1e-3 * pan.Length);
                Assert.Equal(Vector3.Zero, click());
                v.ResetCamera();
                v.ViewportOrbit = true;
                Assert.True(Math.Abs(drag().Z) > 1e-3);
                Assert.Equal(Vector3.Zero, click());
                v.ResetCamera();
                Assert.Equal(new VirtualTrackBall().Eye, v.VBall.Eye);
            });
        }

        [Fact]
        public void MakeGridUngroupAndGroupAllQuadrilateralShapes()
        {
            Host.Run(v =>
            {
                // Make Grid: a circle takes cores and cells, any other griddable model the cells.
                var circle = Host.Circle(v, 0, 0, 10);
                circle.CoreGrid(4, 2);
                Assert.Equal(12, ((MorphedQuadGroup)circle.AttachedGrid).InnerCells.Count());
                var square = Host.Strip(v, true, Host.P(20, 0), Host.P(30, 0), Host.P(30, 10), Host.P(20, 10));
                square.MakeGrid(3);
                Assert.Equal(9, ((MorphedQuadGroup)square.AttachedGrid).GetQuadrilateralCells().Length);

                v.SelectedModel = circle;
                v.UnGroupQuadCells();
                Assert.Null(circle.AttachedGrid);
                Assert.Equal(12, v.Models.OfType<MorphedQuad>().Count());

                v.SelectedModel = v.Models.OfType<MorphedQuad>().First();
                Host.Answer<UI.GroupingCellsOptions>(d =>
                {
                    Assert.Equal(12, d.MPQCheckedListBox.Items.Count);
                    d.ModelsDropDownList.SelectedItem = circle;
                });
                v.GroupAllQuadrilateralShapes();
                Assert.Equal(12, ((MorphedQuadGroup)circle.AttachedGrid).InnerCells.Count());
                Assert.Empty(v.Models.OfType<MorphedQuad>());
            });
        }

        [Fact]
        public void SpecifyXYMorphedQuadsThenExportTheStructuredGrid()
        {
            Host.Run(v =>
            {
                var (_, left, _) = Host.TwoCells(v, 0);
                // What the menu handler does with the dialog.
                var dialog = new UI.XYMorphedQuadSelector { CurrentViewport = v, OriginMQ = left };
                dialog.WhenDone += (s, e) => v.AddModel(dialog.ResultGrid);
                Host.Answer<UI.XYMorphedQuadSelector>(d => { });
                dialog.ShowDialog(v);

                var grid = v.Models.OfType<StructuredQuadrilateralGrid>().Single();
                Assert.Equal(new[] { 7, 5 }, new[] { grid.Points.GetLength(0), grid.Points.GetLength(1) });
                Assert.Equal(35, grid.Points.Cast<SpacePoint>().Select(p => p.Center.ToString()).Distinct().Count());

                // Export Structured Grid has no public call: its menu handler writes the file.
                var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
                v.SelectedModel = grid;
                Host.SaveAs(file);
                typeof(ModelingViewport).GetMethod("exportStructuredGridToolStripMenuItem_Click", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(v, new object[] { null, EventArgs.Empty });
                var lines = File.ReadAllLines(file);
                Assert.Equal("7 5", lines[0]);
                Assert.Equal(36, lines.Length);
                Assert.Equal(new[] { "35", "7", "5", "20.000000000000", "0.0000000000000" }, lines[35].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                File.Delete(file);

                // Two by two cells, the cell above as the row neighbour: the right-hand column of cells
                // follows without repeating the point row it shares.
                var c = new SpacePoint[3, 3];
                for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) c[i, j] = Host.P(10 * i, 20 + 10 * j);
                var q = new MorphedQuad[2, 2];
                for (int i = 0; i < 2; i++) for (int j = 0; j < 2; j++) q[i, j] = Host.Quad(v, 4, 3, c[i, j], c[i + 1, j], c[i + 1, j + 1], c[i, j + 1]);
                var block = StructuredQuadrilateralGrid.CreateOriginRightGrid(q[0, 0], q[0, 1]);
                Assert.Equal(new[] { 9, 7 }, new[] { block.Points.GetLength(0), block.Points.GetLength(1) });
                Assert.Equal(63, block.Points.Cast<SpacePoint>().Select(p => p.Center.ToString()).Distinct().Count());
            });
        }

        [Fact]
        public void InvertGroupCopyToNativeAndUndoOrDelete()
        {
            Host.Run(v =>
            {
                var circle = Host.Circle(v, 0, 0, 10);
                ((IMovableBody)circle).InvertNormal();
                Assert.Equal(-1, circle.NormalAxis.Vector.Z, 9);
                ((IMovableBody)circle).InvertNormal();

                // Group Shapes and UnGroup: the calls their menu handlers make.
                var arc = Host.End(v, Host.Begin(v, new SpaceArc(Host.P(20, 0), Host.P(40, 0))));
                arc.SetMiddlePoint(Host.P(30, 10));
                var curve = Host.End(v, Host.Begin(v, new SpaceBezierCurve(Host.P(40, 0), Host.P(45, -5), Host.P(50, -5), Host.P(55, 0))));
                var group = new GroupedShapes();
                foreach (var m in new Model[] { arc, curve }) { group.AddModel(m); v.RemoveModel(m); }
                v.AddModel(group);
                Assert.Equal(new Model[] { arc, curve }, group.SubModels);
                foreach (var m in group.SubModels) { v.AddModel(m, false); m.RemoveOwner(group); }
                v.RemoveModel(group);
                Assert.Equal(new Model[] { circle, arc, curve }, v.Models);

                circle.CoreGrid(1, 2);
                var solid = Host.Extrude(v, circle, 5, 2);
                var grid = solid.GetCompleteGrid();
                var native = NativeSolidModel.CopyFromHexahedralGrid(grid);
                v.AddModel(native);
                Assert.Equal(grid.GetHexahedronCells().Length, native.GetHexahedronCells().Length);
                Assert.Equal(grid.GetGridPoints().Length, native.GetGridPoints().Length);
                Assert.Equal(grid.VisibleFaces.Length, native.VisibleFaces.Length);
                Assert.Empty(native.GetGridPoints().Intersect(grid.GetGridPoints()));

                // Undo or Delete: the last operation goes, then the surface takes the solid's place.
                v.SelectedModel = solid;
                v.RemoveOrUndoSelectedModel();
                Assert.Equal(new Model[] { circle, arc, curve, native }, v.Models);
                v.SelectedModel = arc;
                v.RemoveOrUndoSelectedModel();
                Assert.DoesNotContain(arc, v.Models);
            });
        }

        [Fact]
        public async Task ImportsWavefrontAndStereoLithographyFaces()
        {
            var obj = Path.GetTempFileName();
            File.WriteAllLines(obj, new[]
            {
                "# a cube's six faces", "v 0 0 0", "v 1 0 0", "v 1 1 0", "v 0 1 0", "v 0 0 1", "v 1 0 1", "v 1 1 1", "v 0 1 1",
                "vt 0 0", "vn 0 0 1", "g cube side", "f 1 4 3 2", "f 5/1 6/1 7/1 8/1", "f 1//1 2//1 6//1 5//1", "f 2/1/1 3/1/1 7/1/1 6/1/1", "g cube", "f 3 4 8 7", "f -8 -4 -1 -5"
            });
            var wavefront = await WavefrontModel.Load(obj);
            var cube = (WavefrontGroup)wavefront.SubModels.Single(g => g.Name == "cube");
            Assert.Equal(2, cube.Faces.Count);
            Assert.Equal(new[] { 0, 4, 7, 3 }, cube.Faces[1].Select(f => f.Item1));
            var side = (WavefrontGroup)cube.SubModels.Single();
            Assert.Equal(new[] { 0, 3, 2, 1, 4, 5, 6, 7, 0, 1, 5, 4, 1, 2, 6, 5 }, side.Faces.SelectMany(f => f.Select(t => t.Item1)));
            Assert.Equal(new int?[] { null, 0, null, 0 }, side.Faces.Select(f => f[0].Item2));
            Assert.Equal(new int?[] { null, null, 0, 0 }, side.Faces.Select(f => f[0].Item3));

            var ascii = Path.GetTempFileName();
            File.WriteAllLines(ascii, new[]
            {
                "solid two", "facet normal 0 0 1", "outer loop", "vertex 0 0 0", "vertex 1 0 0", "vertex 1 1 0", "endloop", "endfacet",
                "facet normal 0 0 1", "outer loop", "vertex 0 0 0", "vertex 1 1 0", "vertex 0 1 0", "endloop", "endfacet", "endsolid two"
            });
            var text = await STereoLithographyModel.Load(ascii);
            Assert.Equal(2, text.FacesCount);
            Assert.False(text.IsBinary);

            var binary = Path.GetTempFileName();
            using (var writer = new BinaryWriter(File.Create(binary)))
            {
                writer.Write(new byte[80]);
                writer.Write(3u);
                for (int i = 0; i < 3; i++)
                {
                    foreach (var value in new float[] { 0, 0, 1, i, 0, 0, i + 1, 0, 0, i, 1, 0 }) writer.Write(value);
                    writer.Write((ushort)0);
                }
            }
            var stl = await STereoLithographyModel.Load(binary);
            Assert.Equal(3, stl.FacesCount);
            Assert.True(stl.IsBinary);
            foreach (var f in new[] { obj, ascii, binary }) File.Delete(f);
        }
    }
}
