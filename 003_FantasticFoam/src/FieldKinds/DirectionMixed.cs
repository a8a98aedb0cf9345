/*
 * Reuses all four entries of Mixed under the "directionMixed" tag.
 */
using FantasticFoam.Attributes;

namespace FantasticFoam.FieldKinds
{
    [FieldNumericalKind("directionMixed")]
    public class DirectionMixed : Mixed
    {
    }
}
