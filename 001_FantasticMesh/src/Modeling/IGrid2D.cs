/*
 * Adds quadrilateral cells and face information to a grid.
 */
using FantasticMesh.Modeling.Meshing.Elements;

namespace FantasticMesh.Modeling
{
    public interface IGrid2D : IGrid
    {
        QuadrilateralCellElement[] GetQuadrilateralCells();
        FaceInformation[] FacesInformation();
    }
}
