using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using Geometry;

namespace FantasticMesh.Modeling.Meshing
{
    /// <summary>
    /// Produce malla hexaedrica de un modelo. Este modelo consiste en un cuadrilatero interno, del cual se propagan hacia afuera otros
    /// cuadrilateros hexa... en su perimetro exterior cuya malla es generada al mismo tiempo.
    /// Malla transversal A la direccion del exterior de la curva los components del modelo deben ser de tipo
    /// MorphedQuad.
    /// </summary>
    [Obsolete]
    public class TransversalMorphedQuads : Model, IGriddable
    {
        /// <summary>
        /// Subdivision used for the core quad and for the second direction of every ring.
        /// </summary>
        readonly int cells_count;

        //Todos los cuadrilaterios morfologicos del modelo deben ser tipo capa (no paralelepipedos)
        private List<MorphedQuad> QuadCells = new List<MorphedQuad>();
        /// <summary>
        /// One entry per added cell, parallel to QuadCells; entry 0 belongs to the core and is
        /// never read by MakeGrid.
        /// </summary>
        private List<int> OuterDivisions = new List<int>();
        private List<MorphedQuadOuterGrid> OuterGrids = new List<MorphedQuadOuterGrid>();

        public TransversalMorphedQuads(int cellsCount)
        {
            cells_count = cellsCount;
        }

        /// <summary>
        /// Uses cells_count as the ring subdivision for this cell.
        /// </summary>
        public void AddCell(MorphedQuad cell)
        {
            cell.HideContainerCell = true;
            QuadCells.Add(cell);
            OuterDivisions.Add(cells_count);
        }
        /// <summary>
        /// Añade un quad al transversal de quads, con una subdivision particular.
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="n">Cantidad de divisiones de la celda (el grid de esa celda).</param>
        public void AddCell(MorphedQuad cell, int n)
        {
            cell.HideContainerCell = true;
            QuadCells.Add(cell);
            OuterDivisions.Add(n);
        }

        public int Count
        {
            get
            {
                return QuadCells.Count;
            }
        }

        /// <summary>
        /// Reflects and toggles only the core quad's grid; the rings in OuterGrids are not
        /// affected.
        /// </summary>
        public bool InnerGrid
        {
            get
            {
                return QuadCells[0].InnerGrid != null;
            }
            set
            {
                if (!value)
                    QuadCells[0].ClearGrid();

                if (value)
                    QuadCells[0].MakeGrid(cells_count);
            }
        }

        /// <summary>
        /// QuadCells[0] is the core and each following cell surrounds the previous one; ring i lies
        /// between cells i and i+1 and uses the divisions stored for the outer cell. With a single
        /// cell no rings are built.
        /// </summary>
        public void MakeGrid()
        {
            QuadCells[0].MakeGrid(cells_count);
            OuterGrids.Clear();

            for (int i = 0; i < QuadCells.Count - 1; i++)
            {
                OuterGrids.Add(
                    new MorphedQuadOuterGrid(QuadCells[i], QuadCells[i + 1], OuterDivisions[i + 1], cells_count));
            }
        }

        /// <summary>
        /// The subdivisions are fixed when the cells are added, so the counts asked for here are
        /// not used.
        /// </summary>
        public void MakeGrid(int m, int n)
        {
            MakeGrid();
        }

        public void MakeGrid(int mn)
        {
            MakeGrid();
        }

        public void ClearGrid()
        {
            QuadCells[0].ClearGrid();
            OuterGrids.Clear();
        }

        public override void OpenGLRender()
        {
            // The core is drawn through its grid, so its outline is hidden again even if the flag
            // was changed after AddCell.
            QuadCells[0].HideContainerCell = true;
            QuadCells[0].OpenGLRender();

            foreach (MorphedQuadOuterGrid grid in OuterGrids)
                grid.OpenGLRender();
        }

        [Browsable(false)]
        public GeneralVector[] GridPoints
        {
            get
            {
                List<GeneralVector> gl = new List<GeneralVector>();
                gl.AddRange(QuadCells[0].GridPoints);

                foreach (MorphedQuadOuterGrid grid in OuterGrids)
                {
                    gl.AddRange(grid.GridPoints);
                }

                return gl.ToArray();
            }
        }

        #region Refactor por clonacion

        /// <summary>
        /// Copies the cells and divisions but not OuterGrids; MakeGrid must be called on the clone
        /// before rendering or asking for cells.
        /// </summary>
        public TransversalMorphedQuads Clone()
        {
            TransversalMorphedQuads tmq = new TransversalMorphedQuads(cells_count);

            foreach (MorphedQuad mq in QuadCells)
            {
                MorphedQuad s = mq.Clone();
                tmq.QuadCells.Add(s);
            }

            // Divisions are copied as-is, so they stay aligned with the cloned cells.
            tmq.OuterDivisions.AddRange(OuterDivisions);

            return tmq;
        }

        public void IncreaseX3(double increment)
        {
            foreach (MorphedQuad mq in QuadCells)
            {
                mq.IncreaseX3(increment);
            }
        }

        #endregion

        #region IGrid Members

        internal void VBORender(bool p)
        {
            QuadCells[0].HideContainerCell = true;
            QuadCells[0].VBORender(p);

            foreach (MorphedQuadOuterGrid grid in OuterGrids)
                grid.VBORender(p);
        }

        #endregion

        #region IGriddable Members

        public FantasticMesh.Modeling.Meshing.Elements.QuadrilateralCellElement[] GetQuadrilateralCells()
        {
            List<FantasticMesh.Modeling.Meshing.Elements.QuadrilateralCellElement> qcel = new List<FantasticMesh.Modeling.Meshing.Elements.QuadrilateralCellElement>();

            // Throws if MakeGrid has not been called, because the core grid is then null.
            qcel.AddRange(QuadCells[0].InnerGrid.GetQuadrilateralCells());

            foreach (MorphedQuadOuterGrid grid in OuterGrids)
            {
                FantasticMesh.Modeling.Meshing.Elements.QuadrilateralCellElement[] celements;
                celements = grid.GetQuadrilateralCells();
                qcel.AddRange(celements);
            }

            return qcel.ToArray();
        }

        #endregion
    }
}
