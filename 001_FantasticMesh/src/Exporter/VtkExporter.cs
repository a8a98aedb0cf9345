/*
 * Writes the mesh as one legacy ASCII VTK unstructured-grid file. The file holds a header, every
 * node as a point, every cell as an eight-node hexahedron, then one cell type per cell. Node and
 * cell data come from the model's export information, which is computed on first use.
 */
using System.Globalization;
using System.IO;
using FantasticMesh.Modeling;

namespace FantasticMesh.Exporter
{
    public class VtkExporter : IExporter
    {
        readonly IExportableMesh _Model;

        public VtkExporter(IExportableMesh model)
        {
            _Model = model;
        }

        public void VtkExport(string file)
        {
            // Computed only while the flag is unset, so later exports reuse the stored
            // information.
            if (!_Model.ExportInformationCalculated)
                _Model.CalculateExportInformation();

            var nodes = _Model.NodesInformation();
            var cells = _Model.CellsInformation();

            using (StreamWriter sw = new StreamWriter(file))
            {

                sw.WriteLine("# vtk DataFile Version 3.0");
                sw.WriteLine("{{ FM (" + _Model.Name + ") }}");
                sw.WriteLine("ASCII");
                sw.WriteLine("DATASET UNSTRUCTURED_GRID");

                sw.WriteLine("POINTS " + string.Format("{0} double ", nodes.Length));
                foreach (var n in nodes)
                {
                    // Invariant culture keeps a period as the decimal separator whatever the
                    // system locale.
                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", n.x.NearZero(), n.y.NearZero(), n.z.NearZero()));
                }

                // The size counts every integer in the list: 8 node indices plus the leading 8, so
                // 9 per cell. For example, 100 cells give 900.
                sw.WriteLine("CELLS " + string.Format("{0} {1}", cells.Length, cells.Length * 9));
                foreach (CellInformation c in
                    cells)
                {
                    // The four Under nodes come first, then the four Above nodes in matching
                    // order, as VTK's hexahedron expects.
                    string cellString = string.Format("{0} {1} {2} {3} {4} {5} {6} {7} {8}",
                        8,
                        c.UnderTopLeft, c.UnderBottomLeft, c.UnderBottomRight, c.UnderTopRight, c.AboveTopLeft, c.AboveBottomLeft, c.AboveBottomRight, c.AboveTopRight);
                    sw.WriteLine(cellString);
                }

                sw.WriteLine(string.Format("CELL_TYPES {0}", cells.Length));
                for (int i = 0; i < cells.Length; i++)
                {
                    // 12 is VTK's hexahedron cell type.
                    sw.WriteLine("12");
                }

                sw.Close();
            }
        }


        public void Export(string fileName)
        {
            VtkExport(fileName);
        }
    }
}
