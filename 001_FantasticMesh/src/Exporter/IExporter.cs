/*
 * Contract for writing a mesh to a named file.
 */
using FantasticMesh.Modeling;

namespace FantasticMesh.Exporter
{
    public interface IExporter
    {
        void Export(string fileName);
    }
}
