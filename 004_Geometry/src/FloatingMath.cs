using System;

namespace Geometry
{
    public static class FloatingMath
    {
        /// <summary>
        /// True when a and b differ by at most the absolute tolerance tol.
        /// </summary>
        public static bool NearlyEqual(double a, double b, double tol)
        {
            return Math.Abs(a - b) <= tol;
        }
    }
}
