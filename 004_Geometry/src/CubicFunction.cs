using System.Globalization;

namespace Geometry.Calculus
{
    /// <summary>
    /// f(t) = a3*t^3 + a2*t^2 + a1*t + a0.
    /// </summary>
    public class CubicFunction
    {
        private readonly double _A3;
        private readonly double _A2;
        private readonly double _A1;
        private readonly double _A0;

        public CubicFunction(double a3, double a2, double a1, double a0)
        {
            _A3 = a3;
            _A2 = a2;
            _A1 = a1;
            _A0 = a0;
        }

        /// <summary>
        /// The polynomial in t with invariant-culture numbers, as shown in a property grid.
        /// </summary>
        public override string ToString()
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            return _A3.ToString(c) + "*t^3+" + _A2.ToString(c) + "*t^2+" + _A1.ToString(c) + "*t+" + _A0.ToString(c);
        }
    }
}
