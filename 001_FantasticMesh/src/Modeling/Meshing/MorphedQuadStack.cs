/*
 * Stacks layer MorphedQuads and threads matching grid points through the layers. MakeGrid grids
 * each layer with n nodes, then gathers one point from each layer into line strips running across
 * the stack. OpenGLRender draws the layers and those strips, so MakeGrid has to run first, because
 * the strips only exist after it.
 */
using System.Collections.Generic;

using Geometry;

namespace FantasticMesh.Modeling.Meshing
{
    /// <summary>
    /// Genera quads transversales (formando capas superpuestas) en base a una coleccion de MorphedQuads tipo capa.
    /// El numero de capas es igual al numero N del muestreo (n de nodos) del MorphedQuad.MakeGrid(N).
    /// </summary>    
    public class MorphedQuadStack : Model
    {
        private List<List<SpaceLineStrips>> LL_Lines;

        private List<MorphedQuad> Cells = new List<MorphedQuad>();

        public void AddCell(MorphedQuad cell)
        {
            cell.HideContainerCell = true;
            Cells.Add(cell);
        }

        public int Count
        {
            get
            {
                return Cells.Count;
            }
        }

        public override void OpenGLRender()
        {
            foreach (MorphedQuad mq in Cells)
            {
                mq.OpenGLRender();
            }
            foreach (List<SpaceLineStrips> lmq in LL_Lines)
            {
                foreach (SpaceLineStrips sl in lmq)
                    sl.OpenGLRender();
            }

        }

        public void MakeGrid(int n)
        {
            int l2dlCount = 0;
            int cPLCount = 0;

            foreach (MorphedQuad mq in Cells)
                mq.MakeGrid(n);

            // The strip and point counts come from the first layer only, so every other layer
            // needs at least as many column strips and points per strip.
            l2dlCount = Cells[0].InnerGrid.ColumnLineStrips.Count;
            cPLCount = Cells[0].InnerGrid.ColumnLineStrips[0].PointsCount;

            LL_Lines = new List<List<SpaceLineStrips>>(cPLCount);

            for (int i = 0; i < l2dlCount; i++)
            {
                LL_Lines.Add(new List<SpaceLineStrips>());
            }
            foreach (List<SpaceLineStrips> lmq in LL_Lines)
            {
                for (int j = 0; j < cPLCount; j++)
                    lmq.Add(new SpaceLineStrips());
            }

            foreach (MorphedQuad mq in Cells)
            {
                for (int i = 0; i < l2dlCount; i++)
                {
                    SpaceLineStrips sls = mq.InnerGrid.ColumnLineStrips[i];
                    for (int j = 0; j < cPLCount; j++)
                    {
                        // Strip [j][i] gets point j of column strip i from each layer, in the
                        // order the layers were added; three layers give it three points.
                        LL_Lines[j][i].AddPoint(sls[j].Clone());
                    }
                }
            }
        }
    }
}
