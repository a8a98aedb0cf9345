/*
 * Gives a field's rank, and DecorateValue wraps values in parentheses for every rank except
 * Scalar.
 */
namespace FantasticFoam
{
    public enum PropertyRank
    {
        Scalar = 0,
        Vector = 1,
        Tensor = 2
    }
}
