/*
 * Holds a fixed array of quadrilateral cells as a model that draws itself with OpenGL and exports
 * its nodes and faces. OpenGLRender draws each cell as a quad outline or as points. GetGridPoints
 * gathers the distinct corner points by Id. NodesInformation and FacesInformation use that result
 * or the cell array, write ExportIndex on each point or cell as they build the export records, and
 * renumber on every call.
 */
using FantasticMesh.Modeling.Meshing.Elements;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FantasticMesh.Modeling.Meshing
{
    public class QuadrilateralGrid : Model,IGrid2D
    {
        public readonly QuadrilateralCellElement[] Cells;
        /// <summary>
        /// Rebuilt by each GetGridPoints call, so it holds only the distinct corners found by the
        /// latest call, keyed by point Id.
        /// </summary>
        Dictionary<Guid, SpacePoint> points;
        public QuadrilateralGrid(QuadrilateralCellElement[] cells)
        {
            Cells = cells;
            
        }
        public bool PointsRender { get; set; }
        /// <summary>
        /// The polygon mode chosen here makes each quad draw as an outline or as four dots, and it
        /// is set back to Fill at the end so later drawing is unaffected.
        /// </summary>
        public override void OpenGLRender()
        {
            if (PointsRender)
            {
                GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Point);

            }
            else
            {
                GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);

            }
            GL.Begin(PrimitiveType.Quads);
            foreach (var cell in Cells)
            {
                // Corners are sent round the cell in the order top-left, bottom-left,
                // bottom-right, top-right, so the four vertices form one quad.
                GL.Vertex3(cell.TopLeft.Center.X1, cell.TopLeft.Center.X2, cell.TopLeft.Center.X3);
                GL.Vertex3(cell.BottomLeft.Center.X1, cell.BottomLeft.Center.X2, cell.BottomLeft.Center.X3);
                GL.Vertex3(cell.BottomRight.Center.X1, cell.BottomRight.Center.X2, cell.BottomRight.Center.X3);
                GL.Vertex3(cell.TopRight.Center.X1, cell.TopRight.Center.X2, cell.TopRight.Center.X3);
            }
            GL.End();
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);

        }
        public SpacePoint[] GetGridPoints()
        {
            // Corners with the same Id are kept once, so if two neighbouring cells share two
            // corner Ids the grid gives 6 points, not 8.
            points = new Dictionary<Guid, SpacePoint>();
            for (int i = 0; i < Cells.Length; i++)
            {
                var cell = Cells[i];
                if (!points.ContainsKey(cell.TopLeft.Id))
                    points.Add(cell.TopLeft.Id, cell.TopLeft);
                if (!points.ContainsKey(cell.TopRight.Id))
                    points.Add(cell.TopRight.Id, cell.TopRight);
                if (!points.ContainsKey(cell.BottomRight.Id))
                    points.Add(cell.BottomRight.Id, cell.BottomRight);
                if (!points.ContainsKey(cell.BottomLeft.Id))
                    points.Add(cell.BottomLeft.Id, cell.BottomLeft);
            }
            return points.Values.ToArray();
        }

        public NodeInformation[] NodesInformation()
        {
            SpacePoint[] points = GetGridPoints();
            List<NodeInformation> result = new List<NodeInformation>(points.Length);
            for (int i = 0; i < points.Length; i++)
            {
                // Each point's ExportIndex is set to its position in this array, which is also the
                // Index of its node record.
                points[i].ExportIndex = i;
                result.Add(new NodeInformation()
                {
                    Index = i,
                    x = points[i].Center.X,
                    y = points[i].Center.Y,
                    z = points[i].Center.Z
                });
            }
            return result.ToArray();
        }
        public FaceInformation[] FacesInformation()
        {
            QuadrilateralCellElement[] cells = GetQuadrilateralCells();
            List<FaceInformation> result = new List<FaceInformation>();
            int cellIndex = 0;
            foreach (QuadrilateralCellElement cell in cells)
            {
                // Cells are numbered from 0 in array order, so each ExportIndex equals the
                // position of that cell's face record in the result.
                cell.ExportIndex = cellIndex;
                result.Add(new FaceInformation(cell));
                cellIndex++;
            }
            return result.ToArray();
        }

        public QuadrilateralCellElement[] GetQuadrilateralCells()
        {
            return this.Cells;
        }

        public SpacePoint[] GetOuterPoints()
        {
            throw new NotSupportedException();
        }
    }
}
