/*
 * Enumerates the boundary patch kinds, implicitly numbered 0 to 5 in declaration order.
 */
namespace FantasticFoam.FlowFields
{
    public enum BoundaryPatchType
    {
        patch,
        empty,
        wall,
        symmetryPlane,
        cyclic,
        wedge
    }
}
