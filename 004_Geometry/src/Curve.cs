namespace Geometry
{
    /// <summary>
    /// A cubic Bezier curve with control points 0..3, where t runs 0 at the first point to 1 at
    /// the fourth. Evaluation works on Cartesian copies of the points and gives Cartesian
    /// vectors.
    /// </summary>
    public class Curve
    {
        private readonly GeneralVector[] _Points = new GeneralVector[4];

        public Curve(GeneralVector p0, GeneralVector p1, GeneralVector p2, GeneralVector p3)
        {
            _Points[0] = p0;
            _Points[1] = p1;
            _Points[2] = p2;
            _Points[3] = p3;
        }

        public Curve(Curve curve)
        {
            curve._Points.CopyTo(_Points, 0);
        }

        public GeneralVector this[int i]
        {
            get { return _Points[i]; }
            set { _Points[i] = value; }
        }

        public GeneralVector FirstPoint { get { return _Points[0]; } }

        public GeneralVector SecondPoint { get { return _Points[1]; } }

        public GeneralVector ThirdPoint { get { return _Points[2]; } }

        public GeneralVector FourthPoint { get { return _Points[3]; } }

        private GeneralVector P(int i)
        {
            return _Points[i].ClonePoint(CoordinateSystems.CartesianCoordinates);
        }

        public GeneralVector Execute(double t)
        {
            double s = 1 - t;
            return s * s * s * P(0) + 3 * s * s * t * P(1) + 3 * s * t * t * P(2) + t * t * t * P(3);
        }

        public GeneralVector CartesianPoint(double t)
        {
            return Execute(t);
        }

        /// <summary>
        /// The curve whose control points are those of this curve and the other blended linearly:
        /// t = 0 gives this curve and t = 1 the other.
        /// </summary>
        public Curve HomotopyCurve(Curve other, double t)
        {
            return new Curve((1 - t) * P(0) + t * other.P(0), (1 - t) * P(1) + t * other.P(1),
                             (1 - t) * P(2) + t * other.P(2), (1 - t) * P(3) + t * other.P(3));
        }

        /// <summary>
        /// The derivative dB/dt as a curve: its quadratic Bezier control points 3(P1-P0),
        /// 3(P2-P1), 3(P3-P2) raised to cubic form, so Execute(u) gives the tangent vector at u.
        /// </summary>
        public Curve Tangent()
        {
            GeneralVector d0 = 3 * (P(1) - P(0));
            GeneralVector d1 = 3 * (P(2) - P(1));
            GeneralVector d2 = 3 * (P(3) - P(2));
            return new Curve(d0, (d0 + 2 * d1) / 3, (2 * d1 + d2) / 3, d2);
        }

        /// <summary>
        /// Arc length from t = 0 to 1: the speed |dB/dt| integrated by Simpson's rule over 64
        /// intervals.
        /// </summary>
        public double Length
        {
            get
            {
                const int n = 64;
                Curve d = Tangent();
                double sum = d.Execute(0).CartesianLength + d.Execute(1).CartesianLength;
                for (int i = 1; i < n; i++)
                    sum += (i % 2 == 1 ? 4 : 2) * d.Execute((double)i / n).CartesianLength;
                return sum / (3.0 * n);
            }
        }

        public static Curve operator +(Curve a, Curve b)
        {
            return new Curve(a.P(0) + b.P(0), a.P(1) + b.P(1), a.P(2) + b.P(2), a.P(3) + b.P(3));
        }

        public static Curve operator /(Curve a, double d)
        {
            return new Curve(a.P(0) / d, a.P(1) / d, a.P(2) / d, a.P(3) / d);
        }
    }
}
