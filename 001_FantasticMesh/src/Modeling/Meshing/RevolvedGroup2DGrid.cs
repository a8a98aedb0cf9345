/*
 * Revolves each inner cell of a morphed quad group into its own revolved grid and draws all of
 * them together. Both constructors build and calculate one grid per inner cell. The second
 * constructor always uses the X axis.
 */
using Geometry;
using System.Collections.Generic;

namespace FantasticMesh.Modeling.Meshing
{
    public class RevolvedGroup2DGrid:Model
    {
        readonly List<RevolvedMorphedQuadGrid> Groups;

        public RevolvedGroup2DGrid(MorphedQuadGroup qcg,Axis axis, double angle, int divisions)
        {
            Groups = new List<RevolvedMorphedQuadGrid>();
            foreach (var act in qcg.InnerCells)
            {
                var RMQG = new RevolvedMorphedQuadGrid(act, axis, angle);
                // Calculate runs before CalculateCells, and both run before the grid is stored for
                // rendering.
                RMQG.Calculate(divisions);
                RMQG.CalculateCells();
                Groups.Add(RMQG);
            }
        }
        public RevolvedGroup2DGrid(MorphedQuadGroup qcg, double angle, int divisions)
        {
            Groups = new List<RevolvedMorphedQuadGrid>();
            foreach (var act in qcg.InnerCells)
            {
                var RMQG = new RevolvedMorphedQuadGrid(act, Axis.X_Axis, angle);
                RMQG.Calculate(divisions);
                RMQG.CalculateCells();
                Groups.Add(RMQG);
            }
        }
        public override void OpenGLRender()
        {
            foreach (var g in Groups)
                g.OpenGLRender();
        }
    }
}
