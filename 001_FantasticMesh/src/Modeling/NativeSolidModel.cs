/*
 * Turns a HexahedralGrid into a self-contained model and writes it to, or reads it from, a base-64
 * block of binary data. CopyFromHexahedralGrid copies the points through a dictionary keyed by the
 * old point Id, so cells that share a corner also share its copy; it then moves boundary patches
 * face by face onto the copied cells. ToXml writes the data in this order: an int point count,
 * three doubles per point, an int layer count, and for each layer an int cell count followed by
 * eight int point indices per cell. FromBinaryString reads the same fields back in the same order.
 * Boundary patches are not part of this data.
 */
using FantasticMesh.Modeling.Meshing;
using FantasticMesh.Modeling.Meshing.Elements;
using Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FantasticMesh.Modeling
{
    /// <summary>
    /// A hexahedral grid detached from the models it was made from: it owns copies of the points
    /// and cells, and its boundary faces keep their patches. The model file holds it as a base-64
    /// string of the point coordinates and the eight corner indices of each cell, layer by layer.
    /// </summary>
    public class NativeSolidModel : HexahedralGrid
    {
        private NativeSolidModel()
        {
            // The layer list starts empty; both factories fill it one layer at a time in the
            // source order.
            HexahedronBlockLayers = new List<List<HexahedronCellElement>>();
        }

        private NativeSolidModel(Guid id) : base(id)
        {
            HexahedronBlockLayers = new List<List<HexahedronCellElement>>();
        }

        /// <summary>
        /// Needs at least eight corners. Because this order matches SpacePoints, ToXml and
        /// FromBinaryString put every corner back in the same place.
        /// </summary>
        private static HexahedronCellElement NewCell(SpacePoint[] corners)
        {
            // Corner order is that of HexahedronCellElement.SpacePoints.
            return new HexahedronCellElement
            {
                UnderTopLeft = corners[0],
                UnderBottomLeft = corners[1],
                UnderBottomRight = corners[2],
                UnderTopRight = corners[3],
                AboveTopLeft = corners[4],
                AboveBottomLeft = corners[5],
                AboveBottomRight = corners[6],
                AboveTopRight = corners[7]
            };
        }

        public static NativeSolidModel CopyFromHexahedralGrid(HexahedralGrid grid)
        {
            var native = new NativeSolidModel();
            var points = new Dictionary<Guid, SpacePoint>();
            // Memoised copy: two cells that share a face ask for four of the same Ids, so they
            // yield 12 copied points instead of 16.
            Func<SpacePoint, SpacePoint> copyPoint = p =>
            {
                if (!points.TryGetValue(p.Id, out SpacePoint copy))
                    points.Add(p.Id, copy = new SpacePoint(p.Center));
                return copy;
            };
            foreach (var layer in grid.Layers)
            {
                var cells = new List<HexahedronCellElement>(layer.Count);
                foreach (var cell in layer)
                {
                    var copy = NewCell(cell.SpacePoints.Select(copyPoint).ToArray());
                    // Faces are numbered 1 to 6. A face gets a patch only when the source face had
                    // one, and it joins that same patch object.
                    for (int f = 1; f <= 6; f++)
                    {
                        var patch = cell.GetFaceByNumber(f).BoundaryPatch;
                        if (patch != null) BoundaryPatch.AddCell(patch, copy.GetFaceByNumber(f));
                    }
                    cells.Add(copy);
                }
                native.HexahedronBlockLayers.Add(cells);
            }
            return native;
        }

        public override string ToXml(short tabs = 0)
        {
            // Each corner of each cell must appear in these points exactly once. A repeated Id
            // makes indices.Add throw, and a missing one makes indices[p.Id] throw.
            var points = GetGridPoints();
            var indices = new Dictionary<Guid, int>(points.Length);
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(points.Length);
                foreach (var p in points)
                {
                    // An index is the point's position in the written list, 0 to n-1, and this is
                    // the number that the cell records refer to.
                    indices.Add(p.Id, indices.Count);
                    writer.Write(p.Center.X);
                    writer.Write(p.Center.Y);
                    writer.Write(p.Center.Z);
                }
                writer.Write(HexahedronBlockLayers.Count);
                foreach (var layer in HexahedronBlockLayers)
                {
                    writer.Write(layer.Count);
                    foreach (var cell in layer)
                        foreach (var p in cell.SpacePoints)
                            writer.Write(indices[p.Id]);
                }
                // Flushing before ToArray makes sure every written byte is in the stream.
                writer.Flush();
                return GetTabs(tabs) + "<NativeSolidModel Guid=\"" + Id.ToString() + "\">" +
                    Convert.ToBase64String(stream.ToArray()) + "</NativeSolidModel>";
            }
        }

        public static Model FromBinaryString(Guid id, string binaryString)
        {
            var native = new NativeSolidModel(id);
            // Trim removes the whitespace around the element text before it is decoded.
            using (var reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(binaryString.Trim()))))
            {
                var points = new SpacePoint[reader.ReadInt32()];
                for (int i = 0; i < points.Length; i++)
                    points[i] = new SpacePoint(GeneralVector.Cartesian(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble()));
                int layers = reader.ReadInt32();
                for (int l = 0; l < layers; l++)
                {
                    var cells = new List<HexahedronCellElement>();
                    int count = reader.ReadInt32();
                    for (int c = 0; c < count; c++)
                        cells.Add(NewCell(Enumerable.Range(0, 8).Select(i => points[reader.ReadInt32()]).ToArray()));
                    native.HexahedronBlockLayers.Add(cells);
                }
            }
            return native;
        }
    }
}
