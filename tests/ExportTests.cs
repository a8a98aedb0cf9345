/*
 * Builds one meshed solid per test, marks one of its boundary faces as a wall, and checks the VTK,
 * Prostar, Fluent and STL files that the exporters and the viewport's menu handlers write for it.
 * WithMeshedSolid does setup and teardown inside Host.Run: it creates the temp folder, runs the
 * test body, then clears the wall mark and deletes the folder even when an assertion fails.
 * AssertVtk and AssertProStar read the files back from that folder and check counts and index
 * ranges against the mesh sizes in the class summary.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using FantasticMesh.Exporter;
using Geometry;
using FantasticMesh.Modeling;
using FantasticMesh.Modeling.Meshing;
using FantasticMesh.Modeling.Meshing.Elements;
using Xunit;

namespace FantasticMesh.Tests
{
    /// <summary>
    /// A circle meshed with one core and 2 cells a side, extruded 5 in two segments: 40 cells, 75
    /// points, 56 boundary faces and 92 inner faces; one boundary face is a wall.
    /// </summary>
    [Collection("Boundary patches")]
    public class ExportTests
    {
        /// <summary>
        /// Chosen once for the class; each test creates the folder again and WithMeshedSolid
        /// deletes it afterwards, so no file carries over between tests.
        /// </summary>
        static readonly string Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        static void WithMeshedSolid(Action<ModelingViewport, SolidModel> body)
        {
            Directory.CreateDirectory(Dir);
            Host.Run(v =>
            {
                var circle = Host.Circle(v, 0, 0, 10);
                circle.CoreGrid(1, 2);
                var solid = Host.Extrude(v, circle, 5, 2);
                var wall = solid.GetCompleteGrid().VisibleFaces[0];
                BoundaryPatch.AddCell(WallPatch.Default, wall);
                // The wall mark is patch state kept outside this solid, so it is removed in
                // finally; otherwise a later test in the collection would still find this face
                // marked as a wall.
                try { body(v, solid); }
                finally { BoundaryPatch.AddCell(null, wall); Directory.Delete(Dir, true); }
            });
        }

        static string[] Lines(string name) => File.ReadAllLines(Path.Combine(Dir, name));

        static void AssertVtk(string name)
        {
            var lines = Lines(name);
            // 360 is 40 cells times one count plus 8 point indices; the cells header must come
            // right after the 75 point lines, hence points + 76.
            int points = Array.IndexOf(lines, "POINTS 75 double "), cells = Array.IndexOf(lines, "CELLS 40 360");
            Assert.Equal(points + 76, cells);
            var indices = lines.Skip(cells + 1).Take(40).Select(l => l.Split(' ').Select(int.Parse).ToArray()).ToArray();
            // Each cell line is the count 8 followed by 8 distinct zero-based indices, and
            // together the cells must use all 75 points.
            Assert.All(indices, c => Assert.True(c[0] == 8 && c.Skip(1).Distinct().Count() == 8 && c.Skip(1).All(i => i >= 0 && i < 75)));
            Assert.Equal(75, indices.SelectMany(c => c.Skip(1)).Distinct().Count());
            Assert.Equal("CELL_TYPES 40", lines[cells + 41]);
        }

        static void AssertProStar(string baseName)
        {
            // File 15 holds one line per node; 14 holds cells numbered 1 to 40, each with 8
            // distinct one-based node numbers; 23 holds a single line, the wall patch.
            Assert.Equal(75, Lines(baseName + "15.dat").Length);
            var cells = Lines(baseName + "14.dat").Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray()).ToArray();
            Assert.Equal(Enumerable.Range(1, 40), cells.Select(c => c[0]));
            Assert.All(cells, c => Assert.True(c.Skip(1).Take(8).Distinct().Count() == 8 && c.Skip(1).Take(8).All(n => n >= 1 && n <= 75)));
            Assert.EndsWith("2      Wall", Lines(baseName + "23.dat").Single());
        }

        [Fact]
        public void ModelMenuExportsHoldTheMeshPointsAndCells()
        {
            WithMeshedSolid((v, solid) =>
            {
                // The calls the Paraview and Prostar menu handlers make for a solid and a gridded face.
                new VtkExporter(solid.GetCompleteGrid()).Export(Path.Combine(Dir, "solid.vtk"));
                AssertVtk("solid.vtk");
                new ProstarExporter(solid.GetCompleteGrid()).Export(Path.Combine(Dir, "solid.dat"));
                AssertProStar("solid");
                ((MorphedQuadGroup)((Model)solid.FirstSurface).AttachedGrid).VtkExport(Path.Combine(Dir, "face.vtk"), true);
                // The solid's 75 points are 25 per layer times the three layers that two extrusion
                // segments give; the face's grid holds one layer.
                Assert.Contains("POINTS 25 double ", Lines("face.vtk"));
            });
        }

        /// <summary>
        /// The Paraview and Prostar menu exports on a comma-decimal system: the points read back
        /// with a decimal point are the grid's nodes.
        /// </summary>
        [Fact]
        public void MenuExportsWriteDecimalPointsUnderACommaCulture()
        {
            WithMeshedSolid((v, solid) =>
            {
                var grid = solid.GetCompleteGrid();
                Host.UnderCommaCulture(() =>
                {
                    new VtkExporter(grid).Export(Path.Combine(Dir, "solid.vtk"));
                    new ProstarExporter(grid).Export(Path.Combine(Dir, "solid.dat"));
                });
                // Parsed with the invariant culture, so a comma decimal written under the comma
                // culture would make this parse fail.
                var vtk = Lines("solid.vtk").SkipWhile(l => !l.StartsWith("POINTS")).Skip(1).Take(75).Select(l => l.Split(' ').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray()).ToArray();
                // Prostar nodes: a 6-wide number, 6 blanks, then three 16-wide coordinates.
                var star = Lines("solid15.dat").Select(l => Enumerable.Range(0, 3).Select(k => double.Parse(l.Substring(12 + 16 * k, 16), CultureInfo.InvariantCulture)).ToArray()).ToArray();
                var nodes = grid.NodesInformation().Select(n => new[] { n.x, n.y, n.z }).ToArray();
                var points = grid.GetGridPoints().Select(p => new[] { p.Center.X1, p.Center.X2, p.Center.X3 }).ToArray();
                for (int i = 0; i < 75; i++)
                    for (int k = 0; k < 3; k++)
                    {
                        // VTK points follow the grid's node order and Prostar nodes its grid point
                        // order; both must match to 6 decimal places.
                        Assert.Equal(nodes[i][k], vtk[i][k], 6);
                        Assert.Equal(points[i][k], star[i][k], 6);
                    }
            });
        }

        [Fact]
        public void WholeViewportExportsHoldTheMeshPointsAndCells()
        {
            WithMeshedSolid((v, solid) =>
            {
                Action<string, Action> export = (file, call) =>
                {
                    // Cleared first so the wait below ends on this export's own completion
                    // message, not on the one the previous export left.
                    v.ProgressMessage = "";
                    Host.SaveAs(Path.Combine(Dir, file));
                    call();
                    Host.Pump(() => v.ProgressMessage == "Exporting Done.");
                };
                export("whole.vtk", v.WholeViewport_VtkExport);
                AssertVtk("whole.vtk");
                export("grid.dat", v.WholeViewport_ProStarExport);
                AssertProStar("grid");

                export("whole.msh", v.WholeViewport_FluentExport);
                var fluent = Lines("whole.msh");
                // Header counts in hex: 4B is 75 nodes, 28 is 40 cells and 94 is 148 faces, the 92
                // inner plus 56 boundary ones.
                Assert.Equal(new[] { "(10 (0 1 4B 0 3))", "(12 (0 1 28 0 4))", "(13 (0 1 94 0 4))" }, fluent.Skip(2).Take(3));
                // Zone 2 holds faces 1 to 5C (92) of Fluent type 2, interior; zone 4 holds faces
                // 5D to 94 (93 to 148), the boundary faces, of type 3, wall.
                Assert.Contains("(13 (2 1 5C 2 4)", fluent);
                Assert.Contains("(13 (4 5D 94 3 4)", fluent);

                export("whole.stl", v.WholeViewport_StlSurfaceExport);
                var stl = Lines("whole.stl").Select(l => l.Trim()).ToArray();
                // 112 facets are the 56 boundary quads split into two triangles each.
                Assert.Equal(112, stl.Count(l => l.StartsWith("facet normal")));
                // Each facet's corners turn the way of its normal.
                Func<string, double[]> xyz = l => l.Split(' ').Skip(l.StartsWith("facet") ? 2 : 1).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                for (int i = 0; i < stl.Length; i++)
                {
                    if (!stl[i].StartsWith("facet normal")) continue;
                    // Each facet line is followed by outer loop and then its three vertex lines,
                    // so the corners sit at i + 2 to i + 4.
                    double[] n = xyz(stl[i]), a = xyz(stl[i + 2]), b = xyz(stl[i + 3]), c = xyz(stl[i + 4]);
                    var cross = GeneralVector.Cartesian(b[0] - a[0], b[1] - a[1], b[2] - a[2]).CrossProduct(GeneralVector.Cartesian(c[0] - a[0], c[1] - a[1], c[2] - a[2]));
                    Assert.True(cross.DotProduct(GeneralVector.Cartesian(n[0], n[1], n[2])) > 0, stl[i]);
                }
            });
        }
    }
}
