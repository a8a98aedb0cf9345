/*
 * Builds a viewport holding one model of each kind, saves it to a temporary file and checks the
 * element names written under HeapModels. It then reopens the file and compares a text fingerprint
 * of every model, taken before saving and again after reloading. Describe produces that
 * fingerprint for each kind of model. A last step round-trips one extrude step through its XML
 * under a comma-decimal culture.
 */
using System;
using System.IO;
using System.Linq;
using FantasticMesh.Modeling;
using FantasticMesh.Modeling.Meshing;
using Geometry;
using Xunit;

namespace FantasticMesh.Tests
{
    [Collection("Boundary patches")]
    public class ModelFileTests
    {
        /// <summary>
        /// Points are compared by the text of their centres, so a reload must give back the same
        /// formatted values, not merely close ones.
        /// </summary>
        static string Points(params SpacePoint[] points) => string.Join(";", points.Select(p => p.Center.ToString()));

        /// <summary>
        /// What identifies each kind of model after a reload: its points, grid or mesh sizes.
        /// </summary>
        static string Describe(Model m)
        {
            switch (m)
            {
                case SpacePoint p: return Points(p);
                case SpaceLine l: return Points(l.FirstSpacePoint, l.LastSpacePoint);
                case SpaceBezierCurve b: return Points(b[0], b[1], b[2], b[3]);
                // The polygon flag is appended after the point list, so an open strip and a closed
                // one with the same points still differ.
                case SpaceLineStrips s: return Points(s.Points.ToArray()) + s.IsPolygon;
                case HybridLineCurveStrip h: return h.IsPolygon + " " + h.InnerModels.Length;
                case SpaceArc a: return a.Center + " " + a.Radius;
                // The corners plus the count of inner quadrilateral cells, so the grid made by
                // MakeGrid must survive the reload too.
                case MorphedQuad q: return Points(q.Corners) + q.InnerGrid.GetQuadrilateralCells().Length;
                case GroupedShapes g: return string.Join(",", g.SubModels.Select(Describe));
                // A solid is compared by the hexahedron and point counts of its complete grid, not
                // by its list of operations.
                case SolidModel s: return s.GetCompleteGrid().GetHexahedronCells().Length + " " + s.GetCompleteGrid().GetGridPoints().Length;
                // For the native solid, the visible face count is checked as well.
                case NativeSolidModel n: return n.GetHexahedronCells().Length + " " + n.GetGridPoints().Length + " " + n.VisibleFaces.Length;
            }
            // Any kind not matched above gets null, so only its type and name take part in the
            // comparison.
            return null;
        }

        [Fact]
        public void SaveAsThenOpenReadsBackEveryKindOpenLists()
        {
            Host.Run(v =>
            {
                v.AddModel(Host.P(5, 5, 5));
                Host.End(v, Host.Begin(v, new SpaceLine(Host.P(-50, 0), Host.P(-20, 30))));
                Host.End(v, Host.Begin(v, new SpaceBezierCurve(Host.P(0, 0), Host.P(10, 20), Host.P(20, 20), Host.P(30, 0))));
                Host.Strip(v, true, Host.P(40, 0), Host.P(60, 0), Host.P(60, 20), Host.P(40, 20));
                var hybrid = Host.Begin(v, new HybridLineCurveStrip());
                hybrid.AddPoint(Host.P(0, -40));
                hybrid.AddPoint(Host.P(20, -40));
                hybrid.AddPoint(Host.P(20, -20));
                hybrid.MakePolygon();
                Host.End(v, hybrid);
                var arc = Host.End(v, Host.Begin(v, new SpaceArc(Host.P(70, 30), Host.P(90, 30))));
                arc.SetMiddlePoint(Host.P(80, 40));
                var cell = Host.End(v, Host.Begin(v, MorphedQuad.MakeRectangularCell(GeneralVector.Cartesian(-80, 60, 0), GeneralVector.Cartesian(-60, 40, 0))));
                cell.MakeGrid(4);
                var group = new GroupedShapes();
                group.AddModel(new SpaceLine(Host.P(0, 60), Host.P(10, 70)));
                group.AddModel(new SpaceBezierCurve(Host.P(10, 70), Host.P(15, 80), Host.P(20, 80), Host.P(30, 70)));
                v.AddModel(group);
                var square = Host.Strip(v, true, Host.P(-20, 40), Host.P(-10, 40), Host.P(-10, 50), Host.P(-20, 50));
                square.MakeGrid(3);
                Host.Extrude(v, square, 10, 2);
                var circle = Host.Circle(v, -40, -40, 10);
                circle.CoreGrid(4, 2);
                var solid = Host.Extrude(v, circle, 5, 1);
                // A native copy of the extruded circle's grid, so a solid with no operations is
                // saved as well.
                v.AddModel(NativeSolidModel.CopyFromHexahedralGrid(solid.GetCompleteGrid()));
                // A solid whose first surface also stays in the viewport.
                var shown = Host.Strip(v, true, Host.P(100, 0), Host.P(110, 0), Host.P(110, 10), Host.P(100, 10));
                shown.MakeGrid(2);
                var onShown = new SolidModel(shown);
                onShown.AddExtrudeOperation(5, 1);
                onShown.ConfirmLastOperations();
                v.AddModel(onShown);

                // Snapshot taken before saving; Assert.Equal later compares it in order, so the
                // reload must also keep the order of the models.
                var saved = v.Models.Select(m => m.GetType().Name + " " + m.Name + " " + Describe(m)).ToArray();
                var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".fmmsh");
                v.SaveAs(file);
                var kinds = System.Xml.Linq.XDocument.Load(file).Root.Element("HeapModels").Elements().Select(e => e.Name.LocalName).Distinct();
                // Subset only requires each written element name to be in this list; not every
                // listed name has to appear.
                Assert.Subset(kinds.ToHashSet(), new[] { "NativeSolidModel", "SpaceLine", "BezierCurve", "LineStrip", "HybridLine", "Circle", "Arc", "QuadCell", "QuadCellGroup", "GroupedShapes", "SolidModel" }.ToHashSet());

                v.Open(file);
                v.ContinueOpenMethod();
                // The comparison runs only after Pump has been given the progress message "Loading
                // Completed." as its condition.
                Host.Pump(() => v.ProgressMessage == "Loading Completed.");
                Assert.Equal(saved, v.Models.Select(m => m.GetType().Name + " " + m.Name + " " + Describe(m)));
                File.Delete(file);

                // A solid step written and read back under a comma culture keeps its numbers, and
                // one with no shape list reads back with an empty one.
                Host.UnderCommaCulture(() =>
                {
                    // 0.5 and 1.5 have fractional parts, so their text would change if the comma
                    // culture reached the XML.
                    var step = new ExtrudeOperation(10, Angle.Zero, 0.5, 2, 1.5, true) { NormalAxis = Axis.LineAxis(GeneralVector.Zero, GeneralVector.Z_Axis) };
                    var back = (ExtrudeOperation)ModelingOperation.FromXml(System.Xml.Linq.XElement.Parse(step.Xml));
                    Assert.Equal(new[] { 0.5, 1.5 }, new[] { back.ScalingFactor, back.StretchingValue });
                    // No shape indices were given to the step, so the read-back list must be
                    // empty, not null.
                    Assert.Empty(back.MorphedShapesIndices);
                });
            });
        }
    }
}
