/*
 * Stacks transversal quad faces into a layered solid model. Faces are kept in the order they were
 * added, and each face is treated as lying under the next one. MakeGrid grids every face, then
 * threads one longitudinal line strip through the same grid point index on every face.
 * GetHexahedronLayers pairs the quadrilateral cells of neighbouring faces into hexahedra. Both
 * rely on all faces having matching point and cell counts, and rendering draws the faces before
 * the longitudinal lines.
 */
using Geometry;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Linq;
using FantasticMesh.Modeling.Meshing.Elements;
namespace FantasticMesh.Modeling.Meshing
{
    public class LongitudinalTransversalMorphedQuads : Model, IGriddable
    {
        /// <summary>
        /// The order matters, because GetHexahedronLayers treats each face as lying under the one
        /// added after it.
        /// </summary>
        List<TransversalMorphedQuads> TQs = new List<TransversalMorphedQuads>();

        public void Add(TransversalMorphedQuads tq)
        {
            TQs.Add(tq);
        }

        public void RemoveLastLayer()
        {
            // Throws ArgumentOutOfRangeException when no layers remain.
            TQs.RemoveAt(TQs.Count - 1);
        }

        public int Count { get { return TQs.Count; } }

        public void MakeGrid()
        {
            //Collect the transversal grid points.
            List<GeneralVector[]> transversalGridPoints = new List<GeneralVector[]>();

            foreach (var transversalFace in TQs)
            {
                // Each face has to be gridded before its GridPoints are read.
                transversalFace.MakeGrid();
                transversalGridPoints.Add(transversalFace.GridPoints);
            }


            //Use the grid points count of the first face to build the longitudional lines.
            var n = transversalGridPoints[0].Length;
            // With no faces, transversalGridPoints[0] throws, and a later face with fewer points
            // than the first throws at transversalFace[i]. LongitudionalLines is not cleared here,
            // so each call appends another n strips.
            for (var i = 0; i < n; i++)
            {
                var linestrip = new SpaceLineStrips();
                foreach (var transversalFace in transversalGridPoints)
                {
                    // Takes point i from every face in turn, so 3 faces of 16 points give 16
                    // strips of 3 points each.
                    linestrip.AddPoint(new SpacePoint(transversalFace[i]));
                }
                LongitudionalLines.Add(linestrip);
            }
        }

        /// <summary>
        /// Builds one layer of hexahedra per adjacent pair of faces, so N faces give N-1 layers,
        /// and one face or none gives an empty list.
        /// </summary>
        public List<List<HexahedronCellElement>> GetHexahedronLayers()
        {
            List<List<HexahedronCellElement>> hexlayers = new List<List<HexahedronCellElement>>();

            //For each TQ pair generate mesh elements.
            for (int i = 1; i < TQs.Count; i++)
            {
                var tqUp = TQs[i];
                var tqDown = TQs[i - 1];

                var cellsUp = tqUp.GetQuadrilateralCells();
                var cellsDown = tqDown.GetQuadrilateralCells();

                var hexCells = new List<HexahedronCellElement>();
                // Cells are matched by index, so the lower face needs at least as many cells as
                // the upper one, in the same order.
                for (int k = 0; k < cellsUp.Length; k++)
                {
                    var cellUp = cellsUp[k];
                    var cellDown = cellsDown[k];



                    // The upper face's corners become the Above vertices and the lower face's
                    // corners become the Under vertices.
                    hexCells.Add(new HexahedronCellElement
                    {
                        AboveTopLeft = cellUp.TopLeft,
                        AboveTopRight = cellUp.TopRight,
                        AboveBottomRight = cellUp.BottomRight,
                        AboveBottomLeft = cellUp.BottomLeft,
                        UnderTopLeft = cellDown.TopLeft,
                        UnderTopRight = cellDown.TopRight,
                        UnderBottomRight = cellDown.BottomRight,
                        UnderBottomLeft = cellDown.BottomLeft
                    });
                }


                hexlayers.Add(hexCells);
            }


            return hexlayers;
        }



        public bool ShowLongitudionalLines { get; set; }

        List<SpaceLineStrips> LongitudionalLines = new List<SpaceLineStrips>();

        /// <summary>
        /// First and Last throw InvalidOperationException when no faces have been added.
        /// </summary>
        public TransversalMorphedQuads FirstFace
        {
            get
            {
                return TQs.First();
            }
        }

        public TransversalMorphedQuads LastFace
        {
            get
            {
                return TQs.Last();
            }
        }

        public override void OpenGLRender()
        {
            foreach (var transversalFace in TQs)
                transversalFace.OpenGLRender();

            foreach (var longline in LongitudionalLines)
                longline.OpenGLRender();
        }

        /// <summary>
        /// Only the faces are dropped, so the longitudinal lines built by MakeGrid stay and keep
        /// rendering.
        /// </summary>
        public void ClearMemory()
        {
            TQs.Clear();
            System.GC.Collect();
        }

        bool vbocreated = false;

        internal void VBORender(bool p)
        {
            // Line VBOs are prepared only on the first call, and since vbocreated is never reset,
            // strips added afterwards are not prepared here.
            if (!vbocreated)
            {
                foreach (var line in LongitudionalLines)
                    line.PrepareVBO();

                vbocreated = true;
            }

            foreach (TransversalMorphedQuads tq in this.TQs)
            {
                tq.VBORender(p);
            }




            // When p is false, the vertex array client state is enabled only around the
            // longitudinal line draws.
            if (!p)
                GL.EnableClientState(ArrayCap.VertexArray);


            foreach (SpaceLineStrips line in this.LongitudionalLines)
            {
                line.VBORender(p);
            }

            if (!p)
            {
                GL.DisableClientState(ArrayCap.VertexArray);
            }
        }

        public void MakeGrid(int m, int n)
        {
            throw new NotImplementedException();
        }

        public void MakeGrid(int mn)
        {
            throw new NotImplementedException();
        }

        public void ClearGrid()
        {
            throw new NotImplementedException();
        }
    }
}
