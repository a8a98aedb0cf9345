using System;
using System.Globalization;

namespace Geometry
{
    /// <summary>
    /// An angle held in radians. It converts implicitly to and from double (radians), so the
    /// arithmetic and comparison operators of double apply; there is no implicit conversion to
    /// float, so overloads such as Math.Abs keep choosing the double one.
    /// </summary>
    public struct Angle
    {
        private readonly double _Radians;

        public Angle(double rad)
        {
            _Radians = rad;
        }

        public double Radians
        {
            get { return _Radians; }
        }

        public double Degrees
        {
            get { return _Radians * 180.0 / Math.PI; }
        }

        public bool IsZero
        {
            get { return _Radians == 0; }
        }

        /// <summary>
        /// The same direction brought into 0..2π, e.g. -90° gives 270°.
        /// </summary>
        public Angle AbsoluteAngle
        {
            get
            {
                double r = _Radians % (2 * Math.PI);
                if (r < 0) r += 2 * Math.PI;
                return new Angle(r);
            }
        }

        public static Angle FromDegrees(double degrees)
        {
            return new Angle(degrees * Math.PI / 180.0);
        }

        public static readonly Angle Zero = new Angle(0);

        public static readonly Angle Pi = new Angle(Math.PI);

        public static readonly Angle Half_Pi = new Angle(Math.PI / 2);

        public static implicit operator Angle(double rad)
        {
            return new Angle(rad);
        }

        public static implicit operator double(Angle angle)
        {
            return angle._Radians;
        }

        public override string ToString()
        {
            return Degrees.ToString(CultureInfo.InvariantCulture) + "°";
        }
    }
}
