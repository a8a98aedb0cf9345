/*
 * Ties a quadrilateral face to its hexahedral cell and a patch number.
 */
namespace FantasticMesh.Modeling.Meshing.Elements
{
    public struct BoundaryFace
    {
        public HexahedronCellElement Cell;
        public QuadrilateralCellElement Face;
        public int PatchNumber;
    }
}
