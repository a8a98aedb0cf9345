/*
 * Grid access to all points, outer points and node information.
 */
namespace FantasticMesh.Modeling
{
    public interface IGrid
    {
        SpacePoint[] GetGridPoints();
        NodeInformation[] NodesInformation();
        SpacePoint[] GetOuterPoints();
    }
}
