/*
 * Registers the "mutkWallFunction" kind, keeping FixedValue's behaviour under the new type name.
 */
using FantasticFoam.Attributes;

namespace FantasticFoam.FieldKinds
{
    [FieldNumericalKind("mutkWallFunction")]
    public class MutkWallFunction : FixedValue
    {
    }

}
