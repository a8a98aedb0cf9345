/*
 * Render styles: points, wireframe, surface, or surface with edges.
 */
namespace FantasticMesh.Modeling
{
    public enum Representation
    {
        Points,
        Wireframe,
        Surface,
        SurfaceWithEdges
    }
}
