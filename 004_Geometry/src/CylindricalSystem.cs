/*
 * Cylindrical coordinates. x, y and z map (ρ, θ, z) to Cartesian, and x1, x2 and x3 map back. For
 * example (2, π/2, 5) gives about (0, 2, 5).
 */
using System;
using Geometry.CoordinateSystem.Base;

namespace Geometry.CoordinateSystem
{
    /// <summary>
    /// (x1, x2, x3) = (ρ, θ, z): ρ is the distance from the Z axis and θ the azimuth from +X in
    /// -π..π.
    /// </summary>
    public class CylindricalSystem : ICoordinateSystem
    {
        public double x(double x1, double x2, double x3)
        {
            return x1 * Math.Cos(x2);
        }

        public double y(double x1, double x2, double x3)
        {
            return x1 * Math.Sin(x2);
        }

        public double z(double x1, double x2, double x3)
        {
            return x3;
        }

        public double x1(double x, double y, double z)
        {
            // ρ is never negative.
            return Math.Sqrt(x * x + y * y);
        }

        public double x2(double x, double y, double z)
        {
            // Atan2 gives θ in -π to π. On the Z axis, Atan2(0, 0) gives 0.
            return Math.Atan2(y, x);
        }

        public double x3(double x, double y, double z)
        {
            return z;
        }

        public double h1(double x1, double x2, double x3)
        {
            return 1;
        }

        /// <summary>
        /// Moving dθ along the azimuth travels ρ·dθ, so for ρ = 2 and dθ = 0.1 the arc is 0.2.
        /// </summary>
        public double h2(double x1, double x2, double x3)
        {
            return x1;
        }

        public double h3(double x1, double x2, double x3)
        {
            return 1;
        }

        public bool IsOrthogonal { get { return true; } }
    }
}
