/*
 * Subclass of FixedValue that keeps its value entry under the "calculated" tag.
 */
using FantasticFoam.Attributes;

namespace FantasticFoam.FieldKinds
{

    [FieldNumericalKind("calculated")]
    public class Calculated : FixedValue
    {
    }
}
