/*
 * Meshes the ring between an inner and an outer MorphedQuad as four quad cells, built once in the
 * constructor and each gridded with SmartGrid. Rendering and every point and cell query merge the
 * four cells' grids in index order 0 to 3. Node and face information goes through a
 * QuadrilateralGrid that is rebuilt from those merged cells on each call.
 */
using System.Collections.Generic;
using System.Linq;

using Geometry;

namespace FantasticMesh.Modeling.Meshing
{
    /// <summary>
    /// Construye un anillo alrededor de la quasicuadrilateral interna hasta su borde exterior,
    /// utilizando malla hexaedrica.
    /// </summary>
    public class MorphedQuadOuterGrid : Model, IGrid2D
    {
        /// <summary>
        /// Division counts handed to each cell's SmartGrid; the three-argument constructor uses m
        /// for both.
        /// </summary>
        private int _M, _N;
        private MorphedQuad _inner, _outer;
        MorphedQuad[] InnerQuadCells = new MorphedQuad[4];

        public MorphedQuadOuterGrid(MorphedQuad inner, MorphedQuad outer, int m)
        {
            _M = m;
            _N = m;
            _inner = inner;
            _outer = outer;

            CalcMesh();
        }    
        public MorphedQuadOuterGrid(MorphedQuad inner, MorphedQuad outer, int m, int n)
        {
            _M = m;
            _N = n;
            _inner = inner;
            _outer = outer;

            CalcMesh();
        }

        private void CalcMesh()
        {
            for (int i = 0; i < 4; i++)
            {
                InnerQuadCells[i] = null;
            }

            // Cells 0 and 2 come from opposite parts of the inner and outer quads and must exist
            // first, because cells 1 and 3 are built from them and take part 1 of cell 2 and part
            // 3 of cell 0.
            InnerQuadCells[0] = MorphedQuad.MakeNeighborQuadCell(_inner[2], _outer[0]);
            InnerQuadCells[2] = MorphedQuad.MakeNeighborQuadCell(_outer[2], _inner[0]);

            InnerQuadCells[1] = InnerQuadCells[0].MakeNeighborMorphedQuadCell(1, InnerQuadCells[2][1], _inner[1], _outer[1]);
            InnerQuadCells[3] = InnerQuadCells[2].MakeNeighborMorphedQuadCell(3, InnerQuadCells[0][3], _inner[3], _outer[3]);

            for (int i = 0; i < 4; i++)
            {
                InnerQuadCells[i].SmartGrid(_M, _N);
            }
        }

        
        public override void OpenGLRender()
        {
            for (int i = 0; i < 4; i++)
            {
                InnerQuadCells[i].OpenGLRender();
            }
        }

        #region IGrid2D Members

        /// <summary>
        /// Concatenates the four cells' points in index order; repeated points are not merged here.
        /// </summary>
        public GeneralVector[] GridPoints
        {
            get
            {
                List<GeneralVector> gl = new List<GeneralVector>();
                gl.AddRange(InnerQuadCells[0].GridPoints);
                gl.AddRange(InnerQuadCells[1].GridPoints);
                gl.AddRange(InnerQuadCells[2].GridPoints);
                gl.AddRange(InnerQuadCells[3].GridPoints);

                return gl.ToArray();
            }
        }

        #endregion

        #region IGrid Members

        internal void VBORender(bool p)
        {
            for (int i = 0; i < 4; i++)
            {
                InnerQuadCells[i].VBORender(p);
            }
        }

        #endregion

        public FantasticMesh.Modeling.Meshing.Elements.QuadrilateralCellElement[] GetQuadrilateralCells()
        {
            List<FantasticMesh.Modeling.Meshing.Elements.QuadrilateralCellElement> qcel = new List<FantasticMesh.Modeling.Meshing.Elements.QuadrilateralCellElement>();
            foreach (MorphedQuad mq in InnerQuadCells)
            {
                // Reads each cell's InnerGrid, so SmartGrid must have produced one; cells keep the
                // ring order 0 to 3.
                FantasticMesh.Modeling.Meshing.Elements.QuadrilateralCellElement[] celements = mq.InnerGrid.GetQuadrilateralCells();
                foreach (FantasticMesh.Modeling.Meshing.Elements.QuadrilateralCellElement quad in celements)
                    qcel.Add(quad);
            }
            return qcel.ToArray();
        }

        /// <summary>
        /// A new QuadrilateralGrid is built on every call, so each of the three queries below
        /// rebuilds it from the cell list.
        /// </summary>
        private QuadrilateralGrid Grid()
        {
            return new QuadrilateralGrid(GetQuadrilateralCells());
        }

        public SpacePoint[] GetGridPoints()
        {
            return Grid().GetGridPoints();
        }

        public NodeInformation[] NodesInformation()
        {
            return Grid().NodesInformation();
        }

        public FaceInformation[] FacesInformation()
        {
            return Grid().FacesInformation();
        }

        /// <summary>
        /// This grid does not offer outer points; the call always throws.
        /// </summary>
        public SpacePoint[] GetOuterPoints()
        {
            throw new System.NotSupportedException();
        }
    }
}
