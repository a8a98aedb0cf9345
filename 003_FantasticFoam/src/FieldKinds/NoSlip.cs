using FantasticFoam.Attributes;
namespace FantasticFoam.FieldKinds
    {
    // ##################################################################################################
    /// <summary>
    /// Fixes the velocity vector to a Dirichlet condition with zero velocity everywhere on the boundary.
    /// </summary>
    [FantasticFoam.Attributes.FieldNumericalKind("noSlip")]
    public class NoSlip: FieldNumericalKind 
        {
        // ###################################################################################################
        public NoSlip()
            {
            }
        }
    }
