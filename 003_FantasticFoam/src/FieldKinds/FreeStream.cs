/*
 * Kind tagged "freestream" that adds no entries to its base export text.
 */
using FantasticFoam.Attributes;

namespace FantasticFoam.FieldKinds
{
    [FieldNumericalKind("freestream")]
    public class FreeStream : FieldNumericalKind
    {
    }
}
