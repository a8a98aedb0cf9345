/*
 * Registers the "epsilonWallFunction" kind, exporting the Cmu, kappa, E and value entries
 * inherited from WallFunction.
 */
using FantasticFoam.Attributes;

namespace FantasticFoam.FieldKinds
{
    [FieldNumericalKind("epsilonWallFunction")]
    public class EpsilonWallFunction : WallFunction
    {
    }

}
