/*
 * Each value equals the polygon's vertex count, so a cast gives the side count.
 */
namespace FantasticMesh.Modeling
{
    public enum PolygonKind
    {
        Tetragon = 4,
        Pentagon = 5,
        Hexagon = 6
    }
}
