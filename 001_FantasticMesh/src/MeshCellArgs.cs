/*
 * Event data carrying one quadrilateral cell element to handlers.
 */
using FantasticMesh.Modeling.Meshing.Elements;
using System;

namespace FantasticMesh
{
    public class MeshCellArgs : EventArgs
    {
        public QuadrilateralCellElement CellElement { get; set; }
    }
}
