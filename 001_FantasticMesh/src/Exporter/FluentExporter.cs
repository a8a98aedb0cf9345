/*
 * Writes a mesh model to a text file in the Fluent mesh layout: a comment and dimension line,
 * global count headers, a node block, an interior-face block, a boundary-face block and a cell
 * header. Export is the interface entry point and forwards to FluentMeshExport. If the model
 * reports that its export information is not calculated, it is calculated first. Every count and
 * index written after that is read from the model, and counts and indices are written in
 * hexadecimal.
 */
using System;
using System.Linq;
using System.IO;

using FantasticMesh.Exporter;
using FantasticMesh.Modeling;
using FantasticMesh.Modeling.Meshing.Elements;
using System.Globalization;

namespace FantasticMesh.Exporter
{
    public class FluentExporter : IExporter
    {
        /// <summary>
        /// The mesh to write. The constructor supplies it once, and every export reads it.
        /// </summary>
        private readonly IExportableMesh _Model;
        public FluentExporter(IExportableMesh model)
        {
            _Model = model;
        }

        public void FluentMeshExport(string file)
        {
            // Export information is calculated only when the model reports it is missing, so
            // repeated exports reuse the earlier calculation.
            if (_Model.ExportInformationCalculated == false)
                _Model.CalculateExportInformation();
            using (var sw = new StreamWriter(file))
            {
                sw.WriteLine("(0 \"Fantastic Mesh to Fluent Mesh File\")");
                sw.WriteLine("(2 3)");
                
                //Header for the global information of the mesh
                string headers = string.Format("(10 (0 1 {0} 0 3))", _Model.NodesCount.ToString("X", CultureInfo.InvariantCulture));
                sw.WriteLine(headers);
                // Counts use the hex format "X", so 255 cells are written as FF. The invariant
                // culture keeps the output independent of the machine's locale.
                headers = string.Format("(12 (0 1 {0} 0 4))", _Model.CellsCount.ToString("X", CultureInfo.InvariantCulture));
                sw.WriteLine(headers);
                headers = string.Format("(13 (0 1 {0} 0 4))", _Model.FacesCount.ToString("X", CultureInfo.InvariantCulture));
                sw.WriteLine(headers);


                #region nodes section
                // Node block header with the node count in hex. One line per node follows inside
                // the parentheses, and the "))" after the loop closes the block.
                sw.WriteLine("(10 (1 1 {0} 1 3)", _Model.NodesCount.ToString("X"));
                sw.WriteLine("(");
                var ns = _Model.NodesInformation();
                foreach (var n in ns)
                {
                    // Coordinates use E10 with the invariant culture, so 1.5 becomes
                    // 1.5000000000E+000 whatever the locale's decimal separator is.
                    var line = string.Format("\t{0} {1} {2}",
                        n.x.ToString("E10", CultureInfo.InvariantCulture),
                        n.y.ToString("E10", CultureInfo.InvariantCulture),
                        n.z.ToString("E10", CultureInfo.InvariantCulture)
                        );
                        
                    sw.WriteLine(line);
                }
                sw.WriteLine("))");
                #endregion

                #region Inner faces section
                // Interior faces are written first, so they take face numbers 1 to faces.Length.
                // The boundary block below continues the numbering from there.
                var faces = _Model.FacesInformation().Where(fc=>fc.IsBoundary == false).ToArray();
                int zone = 4;
                int type = 2;
                sw.WriteLine("(13 (2 1 {0} {1} {2})", faces.Length.ToString("X"), type, zone);
                sw.WriteLine("(");
                foreach (var fce in faces)
                {
                    HexahedronCellElement owner = _Model.GetIndexedCell(fce.OwnerCellIndex);
                    QuadrilateralCellElement quad = _Model.GetIndexedFace(fce.Index);
                    var points = owner.GetFacePointsOutward_RightHanded(quad);

                    // Point and cell indices are shifted from zero-based to one-based and written
                    // in hex, so point index 9 is written as A.
                    var line = string.Format("\t{0} {1} {2} {3} {4} {5}",
                        (fce.FirstPointIndex+1).ToString("X"),
                        (fce.SecondPointIndex + 1).ToString("X"),
                        (fce.ThirdPointIndex + 1).ToString("X"),
                        (fce.FourthPointIndex + 1).ToString("X"),
                        (fce.OwnerCellIndex + 1).ToString("X"),
                        (fce.NeighbourCellIndex + 1).ToString("X")
                        );
                    sw.WriteLine(line);
                }
                sw.WriteLine("))");//End of face section
                #endregion
                #region Boundary faces section
                var bndryFaces = _Model.FacesInformation().Where(fc => fc.IsBoundary).ToArray();
                zone = 4;
                type = 3;
                // Boundary faces are numbered right after the interior ones: with 10 interior and
                // 6 boundary faces the range is 11 to 16, written as B to 10.
                int rangeFrom = faces.Length + 1;
                int rangeTo = faces.Length + bndryFaces.Length;
                sw.WriteLine("(13 ({0} {1} {2} {3} {4})", zone.ToString("X"), rangeFrom.ToString("X"), rangeTo.ToString("X"), type, zone);
                sw.WriteLine("(");
                foreach (var fce in bndryFaces)
                {
                    HexahedronCellElement owner = _Model.GetIndexedCell(fce.OwnerCellIndex);
                    QuadrilateralCellElement quad = _Model.GetIndexedFace(fce.Index);
                    var points = owner.GetFacePointsOutward_RightHanded(quad).Reverse().ToArray();
                    // A boundary face has only one cell, so 0 goes in the neighbour column in
                    // place of a cell number.
                    int neighCell = 0; //It is wrong to assign -1 as per FLuent Scheme.

                    var line = string.Format("\t{0} {1} {2} {3} {4} {5}",
                        (fce.FirstPointIndex + 1).ToString("X"),
                        (fce.SecondPointIndex + 1).ToString("X"),
                        (fce.ThirdPointIndex + 1).ToString("X"),
                        (fce.FourthPointIndex + 1).ToString("X"),
                        (fce.OwnerCellIndex + 1).ToString("X"),
                        (neighCell)
                        );
                    sw.WriteLine(line);
                }
                sw.WriteLine("))");//End of face section
                #endregion
                #region cell section (12)
                zone = 4;
                // The cell section is a single header line covering cells 1 to CellsCount in hex,
                // with no per-cell lines after it.
                sw.WriteLine(string.Format("(12 (5 1 {0} 1 {1}))", _Model.CellsCount.ToString("X", CultureInfo.InvariantCulture),zone));
                
                #endregion

            }
        }
        /// <summary>
        /// IExporter entry point; all writing happens in FluentMeshExport.
        /// </summary>
        public void Export(string fileName)
        {
            this.FluentMeshExport(fileName);
        }
    }
}
