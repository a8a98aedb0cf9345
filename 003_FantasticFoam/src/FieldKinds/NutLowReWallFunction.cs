/*
 * Registers the "nutLowReWallFunction" kind, exporting the same entries as WallFunction under this
 * type name.
 */
using FantasticFoam.Attributes;

namespace FantasticFoam.FieldKinds
{
    [FieldNumericalKind("nutLowReWallFunction")]
    public class NutLowReWallFunction : WallFunction
    {
    }

}
