/*
 * A volume grid of hexahedral cells with counts, total volume and average aspect ratio. Counts are
 * long.
 */
using FantasticMesh.Modeling.Meshing;
using FantasticMesh.Modeling.Meshing.Elements;

namespace FantasticMesh.Modeling
{
    public interface IGrid3D : IGrid2D, IGrid
    {
        HexahedronCellElement[] GetHexahedronCells();
        CellInformation[] CellsInformation();

        QuadrilateralGrid AboveCells { get; }
        /// <summary>
        /// ProstarExporter reads boundary faces from these cells' VisibleFaces.
        /// </summary>
        HexahedronCellElement[] VisibleCells { get; }

        long NodesCount { get; }

        long FacesCount { get; }
        long VisibleFacesCount { get; }
        long InternalFacesCount { get; }

        long CellsCount { get; }

        double AverageAspectRatio { get; }

        double TotalVolume { get; }
    }
}
