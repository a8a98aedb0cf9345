/*
 * Implements quaternion arithmetic as a value type whose components are a real part a and
 * imaginary parts b, c and d for i, j and k. Operators never change their operands: each one
 * copies the left value, changes the copy and returns it. FromAxisAngle builds a rotation, the two
 * matrix methods turn it into a matrix, and Inverse gives the conjugate that Plane uses to undo a
 * rotation.
 */
using System;
using System.Globalization;

namespace Geometry
{
    public struct Quaternion : IEquatable<Quaternion>
    {
        private double a;
        private double b;
        private double c;
        private double d;

        public double Real { get { return a; } }
        public double i { get { return b; } }
        public double j { get { return c; } } 
        public double k { get { return d; } }

        public Quaternion(double real = 0, double i = 0, double j = 0, double k = 0)
        {
            a = real;
            b = i;
            c = j;
            d = k;
        }

        public Quaternion(Quaternion quaternion)
        {
            this.a = quaternion.a;
            this.b = quaternion.b;
            this.c = quaternion.c;
            this.d = quaternion.d;
        }

        /// <summary>
        /// A plain number becomes a quaternion with that real part and zero i, j and k parts, which
        /// lets double arguments reach the quaternion operators.
        /// </summary>
        public static implicit operator Quaternion(double d)
        {
            return new Quaternion(d);
        }
        
        public override string ToString ()
        {
            return "(" + a.ToString(CultureInfo.InvariantCulture)+", "
                + b.ToString(CultureInfo.InvariantCulture)+"i, "
                + c.ToString(CultureInfo.InvariantCulture)+"j, "
                + d.ToString(CultureInfo.InvariantCulture)+"k )";
        }

        public static Quaternion operator +(Quaternion lhs, double rhs)
        {
            var left = new Quaternion(lhs);
            left.a += rhs;
            return left;
        }

        public static Quaternion operator +(Quaternion lhs, Quaternion rhs)
        {
            var q = new Quaternion(lhs);
            q.a += rhs.a;
            q.b += rhs.b;
            q.c += rhs.c;
            q.d += rhs.d;
            return q;
        }

        public static Quaternion operator -(Quaternion lhs, double rhs)
        {
            var q = new Quaternion(lhs);
            q.a -= rhs;
            return q;
        }

        public static Quaternion operator -(Quaternion lhs, Quaternion rhs)
        {
            var q = new Quaternion(lhs);
            q.a -= rhs.a;
            q.b -= rhs.b;
            q.c -= rhs.c;
            q.d -= rhs.d;
            return q;
        }

        public static Quaternion operator *(Quaternion lhs, double rhs)
        {
            var q = new Quaternion(lhs);
            q.a *= rhs;
            q.b *= rhs;
            q.c *= rhs;
            q.d *= rhs;
            return q;
        }

        /// <summary>
        /// Hamilton product, which is not commutative: i*j gives k, while j*i gives -k.
        /// </summary>
        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            double rhsa = rhs.a,
                    rhsb = rhs.b,
                    rhsc = rhs.c,
                    rhsd = rhs.d;
            double outa = lhs.a*rhsa-lhs.b*rhsb-lhs.c*rhsc-lhs.d*rhsd,
                    outb = lhs.a*rhsb+lhs.b*rhsa+lhs.c*rhsd-lhs.d*rhsc,
                    outc = lhs.a*rhsc-lhs.b*rhsd+lhs.c*rhsa+lhs.d*rhsb,
                    outd = lhs.a*rhsd+lhs.b*rhsc-lhs.c*rhsb+lhs.d*rhsa;
            return new Quaternion(outa, outb, outc, outd);            
        }

        public static Quaternion operator /(Quaternion lhs, double rhs)
        {
            var q = new Quaternion(lhs);
            q.a /= rhs;
            q.b /= rhs;
            q.c /= rhs;
            q.d /= rhs;
            return q;
        }

        /// <summary>
        /// Right division lhs*rhs⁻¹, computed as lhs times the conjugate of rhs over rhs's squared
        /// norm. A zero rhs makes every component NaN.
        /// </summary>
        public static Quaternion operator /(Quaternion lhs, Quaternion rhs)
        {
            double rhsa=rhs.a,
                    rhsb=rhs.b,
                    rhsc=rhs.c,
                    rhsd=rhs.d;
            double nrm=(rhsa*rhsa+rhsb*rhsb+rhsc*rhsc+rhsd*rhsd);
            double outa=(lhs.a*rhsa+lhs.b*rhsb+lhs.c*rhsc+lhs.d*rhsd)/nrm,
                    outb=(-lhs.a*rhsb+lhs.b*rhsa-lhs.c*rhsd+lhs.d*rhsc)/nrm,
                    outc=(-lhs.a*rhsc+lhs.b*rhsd+lhs.c*rhsa-lhs.d*rhsb)/nrm,
                    outd=(-lhs.a*rhsd-lhs.b*rhsc+lhs.c*rhsb+lhs.d*rhsa)/nrm;
            return new Quaternion(outa, outb, outc, outd);
        }
        public static Quaternion operator /(double a, Quaternion b)
        {
            return new Quaternion(a) / b;
        }
        public static Quaternion operator *(double a, Quaternion b)
        {
            return new Quaternion(a) * b;
        }

        /// <summary>
        /// The exponent is truncated to int, so 2.7 acts as 2 and -1.5 as -1. The power is built by
        /// repeated squaring: for 5, Pow(q,2) is squared to q⁴, and since 5 is odd it is multiplied
        /// by q to give q⁵. Negative powers raise 1/q to -n.
        /// </summary>
        public static Quaternion Pow(Quaternion q, double nn)
        {
            var n = (int)nn;
            if (n > 1) {
                var nu2 = n >> 1;
                var pwa = Pow(q, nu2);
                pwa *= pwa;
                // if n is odd, then q^2 is not enough: q^3 = q^2 * q
                if (n != (nu2 << 1)) {
                    pwa *= q;
                }
                return pwa;
            } else if (n == 1) {
                return q;
            } else if (n == 0) {
                return new Quaternion(1);
            } else { // if n < 0
                return Pow(new Quaternion(1) / q, -n);
            }
        }

        /// <summary>
        /// Exact component comparison with no tolerance.
        /// </summary>
        public bool Equals (Quaternion other)
        {
            if (a == other.a &&
                b == other.b &&
                c == other.c &&
                d == other.d
            )
                return true;
            return false;
        }

        public static bool operator == (Quaternion lhs, Quaternion rhs)
        {
            return lhs.Equals(rhs);
        }
        public static bool operator != (Quaternion lhs, Quaternion rhs)
        {
            return !lhs.Equals(rhs);
        }

        public static Quaternion Identity { get { return new Quaternion(1); } }

        /// <summary>
        /// Divides by the magnitude, so a zero quaternion gives NaN components.
        /// </summary>
        public Quaternion Normalize()
        {
            var mag2 = a * a + b * b + c * c + d * d;
            return this / Math.Sqrt(mag2);
        }

        /// <summary>
        /// The angle is in radians. Example: π about Z gives (0,0,0,1), since cos(π/2)=0 and
        /// sin(π/2)=1. The axis is normalized first, so a nonzero axis yields unit length.
        /// </summary>
        public static Quaternion FromAxisAngle(GeneralVector vector, double angle)
        {
            var v = vector.Normalized();
            return new Quaternion(Math.Cos(angle / 2f), v.X1 * Math.Sin(angle / 2f), v.X2 * Math.Sin(angle / 2f), v.X3 * Math.Sin(angle / 2f));
        }

        /// <summary>
        /// Rotation matrix of a unit quaternion; the quaternion is not normalized here. Example:
        /// 90° about Z, (cos45°,0,0,sin45°), gives m[0,0]=0, m[0,1]=-1, m[1,0]=1 and m[1,1]=0,
        /// which turns X into Y.
        /// </summary>
        public Matrix To_3x3_RotationMatrix()
        {
            var m = new Matrix(3, 3);
            var k = this;
            double x = k.a;
            double y = k.i;
            double z = k.j;
            double w = k.k;
            m[0, 0] = 1f - 2f * z * z - 2f * w * w;
            m[0, 1] = 2 * y * z - 2 * x * w;
            m[0, 2] = 2 * y * w + 2 * x * z;
            m[1, 0] = 2f * y * z + 2f * x * w;
            m[1, 1] = 1f - 2f * y * y - 2f * w * w;
            m[1, 2] = 2f * z * w - 2f * x * y;
            m[2, 0] = 2f * y * w - 2f * x*z;
            m[2, 1] = 2f * z * w + 2f * x * y;
            m[2, 2] = 1f - 2f * y * y - 2f * z * z;
            return m;
        }

        /// <summary>
        /// Gives the same 3x3 block, read from arr in the order i, j, k, real, with zeros in m[0,3]
        /// and m[1,3] and 1 in m[3,3]. Entries not written keep whatever the Matrix constructor
        /// gives them.
        /// </summary>
        public Matrix To_4x4_RotationMatrix()
        {

            var m = new Matrix(4, 4);
            double[] arr = { i, j, k, Real };
            m[0, 0] = 1 - 2 * (arr[1] * arr[1] + arr[2] * arr[2]);
            m[0, 1] = 2 * (arr[0] * arr[1] - arr[2] * arr[3]);
            m[0, 2] = 2 * (arr[2] * arr[0] + arr[1] * arr[3]);
            m[0, 3] = 0;
            m[1, 0] = 2 * (arr[0] * arr[1] + arr[2] * arr[3]);
            m[1, 1] = 1 - 2 * (arr[2] * arr[2] + arr[0] * arr[0]);
            m[1, 2] = 2 * (arr[1] * arr[2] - arr[0] * arr[3]);
            m[1, 3] = 0;
            m[2, 0] = 2 * (arr[2] * arr[0] - arr[1] * arr[3]);
            m[2, 1] = 2 * (arr[1] * arr[2] + arr[0] * arr[3]);
            m[2, 2] = 1 - 2 * (arr[1] * arr[1] + arr[0] * arr[0]);
            m[3, 3] = 1;
            return m;
        }

        public override bool Equals (object obj)
        {
            if (obj is Quaternion)
            {
                return this.Equals((Quaternion)obj);
            }

            return false;
        }

        /// <summary>
        /// XOR of the component hashes gives equal quaternions equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return a.GetHashCode() ^ b.GetHashCode() ^ c.GetHashCode() ^ d.GetHashCode();
        }

        /// <summary>
        /// Negates the imaginary parts, which equals 1/q only at unit length, as with rotations
        /// built by FromAxisAngle.
        /// </summary>
        public Quaternion Inverse()
        {
            return new Quaternion(this.Real, -this.i,-this.j,-this.k);
        }
        public Quaternion Conjugate()
        {
           return Inverse();
        }
    }
}
