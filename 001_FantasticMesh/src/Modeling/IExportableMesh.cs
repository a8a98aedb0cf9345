/*
 * Mesh data for exporters. ExportInformationCalculated records whether CalculateExportInformation
 * has run; VtkExporter checks it before reading node and cell information. Sync and async variants
 * exist, plus lookup of a node, face or cell by index.
 */
using FantasticMesh.Modeling.Meshing.Elements;
using System;
using System.Threading.Tasks;

namespace FantasticMesh.Modeling
{
    public interface IExportableMesh : IGrid3D
    {
        Guid MeshID { get; }
        string Name { get; }

        bool ExportInformationCalculated { get; set; }
        void ResetExportInformation();
        Task ResetExportInformationAsync();
        void CalculateExportInformation();
        Task CalculateExportInfomrationAsync();
        Task<NodeInformation[]> NodesInformationAsync();
        Task<FaceInformation[]> FacesInformationAsync();
        Task<CellInformation[]> CellsInformationAsync();

        SpacePoint GetIndexedNode(int index);
        QuadrilateralCellElement GetIndexedFace(int index);
        HexahedronCellElement GetIndexedCell(int index);
    }
}
