/*
 * Registers the "nutkWallFunction" kind, exporting the same entries as WallFunction under this
 * type name.
 */
using FantasticFoam.Attributes;

namespace FantasticFoam.FieldKinds
{
    [FieldNumericalKind("nutkWallFunction")]
    public class NutkWallFunction : WallFunction
    {
    }

}
