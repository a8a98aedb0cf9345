/*
 * Declares an export information class with only an empty constructor.
 */
namespace FantasticMesh.Modeling.Meshing
{
    public class HexahedralGridExportInformation
    {
        public HexahedralGridExportInformation()
        {
        }
    }
}
