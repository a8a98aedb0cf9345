using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FantasticFoam;
using FantasticFoam.FieldKinds;
using FantasticMesh.Modeling;
using FantasticMesh.Modeling.Meshing;
using FantasticMesh.Modeling.Meshing.Elements;
using Geometry;
using Xunit;

namespace FantasticMesh.Tests
{
    [Collection("Boundary patches")]
    public class FoamTests
    {
        /// <summary>
        /// A unit square at x 1..2 meshed 2 x 2 and revolved a quarter turn about the y axis in
        /// three segments, as the Revolve button does: 12 cells, 36 points, 20 internal faces and
        /// 32 boundary faces.
        /// </summary>
        static HexahedralGrid RevolvedGrid()
        {
            var profile = new SpaceLineStrips(GeneralVector.Cartesian(1, 0, 0), GeneralVector.Cartesian(2, 0, 0),
                GeneralVector.Cartesian(2, 1, 0), GeneralVector.Cartesian(1, 1, 0));
            profile.MakePolygon();
            profile.MakeGrid(2, 2);
            var solid = new SolidModel(profile);
            solid.AddRevolveOperation(Axis.LineAxis(GeneralVector.Cartesian(0, 0, 0), GeneralVector.Cartesian(0, 1, 0)), Math.PI / 2, 0, 0, 3);
            solid.ConfirmLastOperations();
            return solid.GetCompleteGrid();
        }

        /// <summary>
        /// The mesh panel's order: reset, calculate, then the FoamMesh.
        /// </summary>
        static FoamMesh Foam(HexahedralGrid grid) => new FoamMesh(Host.Counted(grid));

        /// <summary>
        /// A row of the Boundary Conditions tab, its quantity picked from the Quantity column, then
        /// its internal value typed in the Fields tab.
        /// </summary>
        static FieldProperty AddField(FoamMesh foam, string name, string quantity, PropertyRank rank, string value)
        {
            var p = new FieldProperty { Name = name, Rank = rank, Quantity = QuantitiesProvider.GetAllQuantities().Single(q => q.Name == quantity + "`1") };
            foam.InitialProperties.Add(p);
            foam.CurrentFieldProperty = p;
            foam.InternalField.FieldValue = value;
            return p;
        }

        /// <summary>
        /// The entries of an OpenFOAM list file: the lines between the count's "(" and the last ")".
        /// </summary>
        static string[] Entries(string file)
        {
            var lines = File.ReadAllLines(file);
            int open = Array.IndexOf(lines, "(");
            return lines.Skip(open + 1).Take(Array.LastIndexOf(lines, ")") - open - 1).ToArray();
        }

        static string Patches(string boundaryText)
        {
            var entries = Regex.Matches(boundaryText, @"(\w+)\s*\{\s*type\s+(\w+);\s*nFaces\s+(\d+);\s*startFace\s+(\d+);");
            return string.Join("|", entries.Cast<Match>().Select(m => string.Join(" ", m.Groups[1], m.Groups[2], m.Groups[3], m.Groups[4])));
        }

        [Fact]
        public void RevolvedModelIsWrittenAsAnOpenFoamCase()
        {
            var grid = RevolvedGrid();
            // Faces of the start plane go to Inlet, as clicking them with Inlet selected does; the
            // others stay unassigned.
            foreach (var face in grid.VisibleFaces.Where(f => f.Points.All(q => Math.Abs(q.Center.Z) < 1e-9)))
                BoundaryPatch.AddCell(InletPatch.Default, face);
            var foam = Foam(grid);
            AddField(foam, "p", "KinematicPressure", PropertyRank.Scalar, "0");
            var inlet = foam.BoundaryFields.Single(b => b.Name == "Inlet");
            inlet.CurrentNumericalFieldType = typeof(FixedValue);
            ((FixedValue)inlet.CurrentNumericalField).value = "1";

            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // A comma-decimal culture must not reach the numbers in the files.
                Host.UnderCommaCulture(() => foam.Export(Path.Combine(dir, "pipe.FanFoam")));
                string mesh = Path.Combine(dir, "pipe", "constant", "polyMesh");

                var points = Entries(Path.Combine(mesh, "points"));
                Assert.Equal(36, points.Length);
                var first = points[0].Trim('(', ')').Split(' ').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                var node = grid.NodesInformation()[0];
                Assert.Equal(node.x, first[0], 3);
                Assert.Equal(node.y, first[1], 3);
                Assert.Equal(node.z, first[2], 3);
                Assert.Equal(52, Entries(Path.Combine(mesh, "faces")).Length);
                var owner = Entries(Path.Combine(mesh, "owner")).Select(int.Parse).ToArray();
                var neighbour = Entries(Path.Combine(mesh, "neighbour")).Select(int.Parse).ToArray();
                Assert.Equal(52, owner.Length);
                Assert.Equal(20, neighbour.Length);
                // Internal faces in upper triangular order: owner below neighbour, sorted by owner
                // and then by neighbour.
                for (int i = 0; i < neighbour.Length; i++)
                {
                    Assert.True(owner[i] < neighbour[i]);
                    if (i > 0)
                        Assert.True(owner[i - 1] < owner[i] || (owner[i - 1] == owner[i] && neighbour[i - 1] < neighbour[i]));
                }
                // The unassigned faces are written as the generic patch, before Inlet (patch number 3).
                Assert.Equal("Generic patch 28 20|Inlet patch 4 48", Patches(File.ReadAllText(Path.Combine(mesh, "boundary"))));

                string p = File.ReadAllText(Path.Combine(dir, "pipe", "0", "p"));
                Assert.Contains("dimensions      [0 2 -2 0 0 0 0];\ninternalField   uniform 0;\n", p);
                Assert.Contains("    Inlet\n    {\n        type            fixedValue;\n        value           uniform 1;\n    }\n", p);
                Assert.Contains("deltaT          0.005;", File.ReadAllText(Path.Combine(dir, "pipe", "system", "controlDict")));
                Assert.Contains("nu              nu [ 0 2 -1 0 0 0 0 ] 0.01;", File.ReadAllText(Path.Combine(dir, "pipe", "constant", "transportProperties")));
                Assert.True(File.Exists(Path.Combine(dir, "pipe", "system", "fvSchemes")) && File.Exists(Path.Combine(dir, "pipe", "system", "fvSolution")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Boundary faces become one patch entry per patch, with the patch's own type; faces with
        /// no patch join the generic patch, which the grid numbers with them.
        /// </summary>
        [Theory]
        [InlineData(null, "Generic patch 32 20")]
        [InlineData("Generic", "Generic patch 32 20")]
        [InlineData("Wall", "Generic patch 16 20|Wall wall 16 36")]
        public void BoundaryFacesAreGroupedByPatch(string everyOtherFace, string expected)
        {
            var grid = RevolvedGrid();
            var patch = everyOtherFace == "Generic" ? GenericPatch.Default : everyOtherFace == "Wall" ? WallPatch.Default : null;
            var faces = grid.VisibleFaces;
            for (int i = 0; i < faces.Length; i += 2)
                BoundaryPatch.AddCell(patch, faces[i]);

            Assert.Equal(expected, Patches(Foam(grid).BoundariesPreview));
        }

        [Fact]
        public void VelocityFieldIsWrittenWithItsDimensionsAndVectorValue()
        {
            var foam = Foam(RevolvedGrid());
            AddField(foam, "U", "Velocity", PropertyRank.Vector, "1 0 0");
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                foam.Export(Path.Combine(dir, "duct.FanFoam"));
                Assert.Contains("dimensions      [0 1 -1 0 0 0 0];\ninternalField   uniform (1 0 0);\n", File.ReadAllText(Path.Combine(dir, "duct", "0", "U")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DictionaryFolderWritesItemsThenIndentedSubFolders()
        {
            var root = new FoamDictionaryFolder("fvSolution") { Location = "system", FileClass = "dictionary" };
            root.AddFolder("solvers").AddFolder("p").AddItem("solver", "PCG");
            root.AddFolder("PISO");
            root.AddItem("nu", "nu", "0.01");

            Assert.Equal("nu              nu 0.01;\nsolvers\n{\n    p\n    {\n        solver          PCG;\n    }\n}\n\nPISO\n{\n}\n",
                root.PreviewText.Replace("\r", ""));
            Assert.Contains("    class       \"dictionary\";\n    location    \"system\";\n    object      fvSolution;\n", root.ExportText.Replace("\r", ""));
        }
    }
}
