using System;
using Geometry.CoordinateSystem.Base;

namespace Geometry.CoordinateSystem
{
    /// <summary>
    /// (x1, x2, x3) = (r, θ, φ): θ is the polar angle from +Z in 0..π and φ the azimuth from +X
    /// in -π..π. The origin gives θ = 0.
    /// </summary>
    public class SphericalSystem : ICoordinateSystem
    {
        public double x(double x1, double x2, double x3)
        {
            return x1 * Math.Sin(x2) * Math.Cos(x3);
        }

        public double y(double x1, double x2, double x3)
        {
            return x1 * Math.Sin(x2) * Math.Sin(x3);
        }

        public double z(double x1, double x2, double x3)
        {
            return x1 * Math.Cos(x2);
        }

        public double x1(double x, double y, double z)
        {
            return Math.Sqrt(x * x + y * y + z * z);
        }

        public double x2(double x, double y, double z)
        {
            double r = x1(x, y, z);
            return r == 0 ? 0 : Math.Acos(Math.Max(-1, Math.Min(1, z / r)));
        }

        public double x3(double x, double y, double z)
        {
            return Math.Atan2(y, x);
        }

        public double h1(double x1, double x2, double x3)
        {
            return 1;
        }

        public double h2(double x1, double x2, double x3)
        {
            return x1;
        }

        public double h3(double x1, double x2, double x3)
        {
            return x1 * Math.Sin(x2);
        }

        public bool IsOrthogonal { get { return true; } }
    }
}
