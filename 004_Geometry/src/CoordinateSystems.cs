using Geometry.CoordinateSystem;
using Geometry.CoordinateSystem.Base;

namespace Geometry
{
    /// <summary>
    /// The shared instances of the three coordinate systems.
    /// </summary>
    public static class CoordinateSystems
    {
        public static readonly ICoordinateSystem CartesianCoordinates = new CartesianSystem();

        public static readonly ICoordinateSystem SphericalCoordinates = new SphericalSystem();

        public static readonly ICoordinateSystem CylindricalCoordinates = new CylindricalSystem();
    }
}
