/*
 * Represents a three-component point or vector. Its components X1, X2 and X3 are read in an
 * attached coordinate system, which is Cartesian when none is set. The type provides arithmetic,
 * products, angles, text round-tripping and fixed axis constants. Assigning a new coordinate
 * system converts the stored components through Cartesian x, y, z values rather than relabeling
 * them. Products, angles and normalization convert both operands to Cartesian first, while
 * scaling, negation and the component-wise operators work on the raw components in the vector's
 * own system. Equality compares the system type and the exact components, so one point stored in
 * two systems is not equal to itself.
 */
using System;
using System.Linq;
using Geometry.CoordinateSystem.Base;
using Geometry.CoordinateSystem;
using System.Globalization;

namespace Geometry
{
    [Serializable]
    public struct GeneralVector : IEquatable<GeneralVector>
    {
        /// <summary>
        /// Builds a new array on each call, so writing into the returned array does not change the
        /// vector.
        /// </summary>
        public double[] Position
        {
            get { return new double[] { X1, X2, X3 }; }
        }

        /// <summary>
        /// Stored components, read in the units of CoordinateSystem: x, y, z for the Cartesian
        /// system, while the Spherical and Cylindrical factories fill them with (r, theta, phi) and
        /// (r, theta, z).
        /// </summary>
        public double X1;
        public double X2;
        public double X3;

        /// <summary>
        /// X, Y and Z return the raw components without conversion, so they are Cartesian values
        /// only when the vector is Cartesian.
        /// </summary>
        public double X
        {
            get { return X1; }
        }

        public double Y
        {
            get { return X2; }
        }

        public double Z
        {
            get { return X3; }
        }

        /// <summary>
        /// Null in default(GeneralVector) and skipped by serialization; both the getter and the
        /// setter treat null as the Cartesian system.
        /// </summary>
        [NonSerialized]
        private ICoordinateSystem _CoordinateSystem;

        public ICoordinateSystem CoordinateSystem
        {
            get
            {
                // Lazy default: a vector created with new GeneralVector() or deserialized gets the
                // Cartesian system on first read.
                if (_CoordinateSystem == null)
                {
                    _CoordinateSystem = CoordinateSystems.CartesianCoordinates;
                }
                return _CoordinateSystem;
            }
            set
            {
                if (_CoordinateSystem == null)
                    _CoordinateSystem = CoordinateSystems.CartesianCoordinates;

                // The current components are turned into Cartesian x, y, z before the system is
                // swapped; doing it after would read the old components with the new system's
                // formulas.
                double a = _CoordinateSystem.x(X1, X2, X3);
                double b = _CoordinateSystem.y(X1, X2, X3);
                double c = _CoordinateSystem.z(X1, X2, X3);

                _CoordinateSystem = value;

                // The Cartesian values are converted into the new system's components, so
                // assigning a system changes X1..X3 rather than reinterpreting them.
                X1 = _CoordinateSystem.x1(a, b, c);
                X2 = _CoordinateSystem.x2(a, b, c);
                X3 = _CoordinateSystem.x3(a, b, c);

            }
        }

        public bool IsCartesian
        {
            get
            {
                // Exact type match, so a class derived from CartesianSystem would not count as
                // Cartesian.
                return CoordinateSystem.GetType().Equals(typeof(CartesianSystem));
            }
        }

        public bool Equals(GeneralVector other)
        {
            // Only the types of the systems are compared, not the instances; any two Cartesian
            // vectors with identical components are equal.
            if (CoordinateSystem.GetType() != other.CoordinateSystem.GetType())
                return false;

            // Exact double comparison with no tolerance; use NearlyEqual for computed values.
            if (X1 != other.X1) return false;
            if (X2 != other.X2) return false;
            if (X3 != other.X3) return false;

            return true;
        }

        public override bool Equals(object obj)
        {
            if (obj is GeneralVector)
            {
                return Equals((GeneralVector)obj);
            }
            else
                return false;
        }

        /// <summary>
        /// Like Equals, but each component may differ by the tolerance 0.01 as
        /// FloatingMath.NearlyEqual applies it; vectors whose systems are of different types are
        /// never nearly equal.
        /// </summary>
        public bool NearlyEqual(GeneralVector target)
        {
            if (CoordinateSystem.GetType() != target.CoordinateSystem.GetType())
                return false;

            if (FloatingMath.NearlyEqual(X1, target.X1, 0.01) &&
                FloatingMath.NearlyEqual(X2, target.X2, 0.01) &&
                FloatingMath.NearlyEqual(X3, target.X3, 0.01))
                return true;
            else
                return false;
        }

        public static bool operator ==(GeneralVector a, GeneralVector b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(GeneralVector a, GeneralVector b)
        {
            return !a.Equals(b);
        }

        /// <summary>
        /// Copies the components and the system reference. Because GeneralVector is a struct this
        /// matches plain assignment, except that a null system becomes Cartesian through the
        /// property.
        /// </summary>
        public GeneralVector ClonePoint()
        {
            return new GeneralVector()
            {
                _CoordinateSystem = CoordinateSystem,
                X1 = X1,
                X2 = X2,
                X3 = X3
            };
        }

        public GeneralVector ClonePoint(ICoordinateSystem coordinateSystem)
        {
            GeneralVector gv = ClonePoint();

            // Conversion happens only when the system types differ, so a target that is a
            // different instance of the same type returns an unconverted copy.
            if(CoordinateSystem.GetType() == coordinateSystem.GetType())
            {
                return gv;
            }
            else
            {
                gv.CoordinateSystem = coordinateSystem;
                return gv;
            }
        }

        /// <summary>
        /// Produces the format Parse reads back, for example "CartesianSystem{1.5, -2, 0}". It uses
        /// the invariant culture, so the decimal separator is always a period.
        /// </summary>
        public override string ToString()
        {
            return CoordinateSystem.GetType().Name + "{" + X1.ToString(CultureInfo.InvariantCulture) + ", " + X2.ToString(CultureInfo.InvariantCulture) + ", " + X3.ToString(CultureInfo.InvariantCulture) + "}";
        }

        public static GeneralVector Parse(string value)
        {
            // Expects ToString's shape: a system name, then '{', three comma-separated invariant
            // numbers and a final '}'. For example, "SphericalSystem{1, 0.5, 2}" gives the name
            // "SphericalSystem" and the inner text "1, 0.5, 2", and double.Parse accepts the
            // spaces after the commas. Text without '{' fails in Substring because IndexOf returns
            // -1.
            string name = value.Substring(0, value.IndexOf('{')).Trim();
            string num1 = value.Substring(value.IndexOf('{'));
            num1 = num1.Trim();
            // Drops the first and last characters, so the trimmed text must end with '}'.
            num1 = num1.Substring(1, num1.Length - 2).Trim();
            string[] nums = num1.Split(new char[] { ',' });

            double n1 = double.Parse(nums[0], CultureInfo.InvariantCulture);
            double n2 = double.Parse(nums[1], CultureInfo.InvariantCulture);
            double n3 = double.Parse(nums[2], CultureInfo.InvariantCulture);

            if (name.Equals("CartesianSystem"))
                return Cartesian(n1, n2, n3);

            if (name.Equals("SphericalSystem"))
                return Spherical(n1, n2, n3);

            if (name.Equals("CylindricalSystem"))
                return Cylindrical(n1, n2, n3);

            // Names other than the three known system types end here.
            throw new GeometryException("Couldn't parse " + value);
        }

        /// <summary>
        /// Uses two decimals in the current culture and a different layout, so its output is not in
        /// the format Parse reads.
        /// </summary>
        public string ToViewableString()
        {
            return CoordinateSystem.GetType().Name + ": (" + X1.ToString("0.00") + ", " + X2.ToString("0.00") + ", " + X3.ToString("0.00") + ")";
        }

        public string ToShortString()
        {
            return "(" + X1.ToString("0.00") + ", " + X2.ToString("0.00") + ", " + X3.ToString("0.00") + ")";
        }

        /// <summary>
        /// One-based: 1, 2 and 3 map to X1, X2 and X3, and 0 throws like any other out-of-range
        /// index.
        /// </summary>
        public double this[int ix]
        {
            get
            {
                switch (ix)
                {
                    case 1: return X1;
                    case 2: return X2;
                    case 3: return X3;
                    default: throw new IndexOutOfRangeException("Use indexes from 1 to 3");
                }
            }
        }

        /// <summary>
        /// Returns a Cartesian vector of the given length along this vector's direction, built from
        /// its direction cosines with the three axes. For example, (3, 4, 0) extended to 10 has
        /// cosines 0.6, 0.8 and 0, giving (6, 8, 0). A negative length points the opposite way, and
        /// a zero vector gives NaN components because CosineAngle divides by its zero length.
        /// </summary>
        public GeneralVector Extend(double length)
        {
            double cosX = CosineAngle(X_Axis);
            double cosY = CosineAngle(Y_Axis);
            double cosZ = CosineAngle(Z_Axis);

            double x = length * cosX;
            double y = length * cosY;
            double z = length * cosZ;

            return Cartesian(x, y, z);
        }


        /// <summary>
        /// Extends this cartesian vector with a ratio of its length where, 
        /// 0 is origin, 0.5 is half and 1 is full.
        /// </summary>
        /// <param name="ratio"></param>
        /// <returns></returns>
        public GeneralVector ScaledExtend(double ratio)
        {
            // For example, (3, 4, 0) with ratio 0.5 has Length 5, so c is 2.5 and the result is
            // (1.5, 2, 0). Length throws for non-Cartesian vectors, and it is read before the
            // ratio check.
            double c = this.Length * ratio;

            // A zero ratio returns Zero directly instead of asking Extend for a zero-length
            // vector.
            if (ratio == 0)
                return GeneralVector.Zero;
            else
                return Extend(c);
        }

        /// <summary>
        /// Extends the vector from the given origin to this vector with a ratio of its length
        /// where, 0 is origin, 0.5 is half and 1 is full.
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="ratio"></param>
        /// <returns></returns>
        public GeneralVector ScaledExtend(GeneralVector origin, double ratio)
        {
            // The result is the scaled difference, relative to origin; origin is not added back.
            // For example, this (4, 0, 0), origin (2, 0, 0) and ratio 0.5 give (1, 0, 0).
            GeneralVector vector = this - origin;

            // A zero difference would make Extend divide by a zero length inside CosineAngle, so
            // it is answered with Zero here.
            if (vector.Equals(GeneralVector.Zero))
                return GeneralVector.Zero;
            else
                return vector.ScaledExtend(ratio);
        }

        /// <summary>
        /// Both operands go to Cartesian before the determinant formula is applied; for example,
        /// X_Axis × Y_Axis gives (0, 0, 1).
        /// </summary>
        public GeneralVector CrossProduct(GeneralVector gp)
        {
            GeneralVector gpUCS = this.ClonePoint(CoordinateSystems.CartesianCoordinates);
            GeneralVector targetUCS = gp.ClonePoint(CoordinateSystems.CartesianCoordinates);

            GeneralVector producted = Cartesian(gpUCS[2] * targetUCS[3] - gpUCS[3] * targetUCS[2],
                                                gpUCS[3] * targetUCS[1] - gpUCS[1] * targetUCS[3],
                                                gpUCS[1] * targetUCS[2] - gpUCS[2] * targetUCS[1]);

            // Assigning through the property converts the Cartesian result into this vector's
            // system instead of only relabeling it.
            producted.CoordinateSystem = this.CoordinateSystem;

            return producted;
        }

        /// <summary>
        /// Multiplies the stored components in the vector's own system, so for spherical or
        /// cylindrical vectors the angle components are multiplied too.
        /// </summary>
        public GeneralVector Scale(double sc)
        {
            GeneralVector toReturn = this.ClonePoint();
            toReturn.X1 *= sc;
            toReturn.X2 *= sc;
            toReturn.X3 *= sc;
            return toReturn;
        }

        public double DotProduct(GeneralVector gp)
        {
            // Computed on Cartesian copies, so vectors in any systems can be mixed; for example,
            // (1, 2, 3)·(4, 5, 6) = 32.
            GeneralVector gpUCS = this.ClonePoint(CoordinateSystems.CartesianCoordinates);
            GeneralVector targetUCS = gp.ClonePoint(CoordinateSystems.CartesianCoordinates);

            return gpUCS[1] * targetUCS[1] + gpUCS[2] * targetUCS[2] + gpUCS[3] * targetUCS[3];
        }

        #region Length

        public double CartesianLength
        {
            get
            {
                // Struct copy, converted only when the vector is not already Cartesian.
                GeneralVector copy = this;

                if (!IsCartesian)
                    copy = this.ClonePoint(CoordinateSystems.CartesianCoordinates);

                return Math.Sqrt(copy[1] * copy[1] + copy[2] * copy[2] + copy[3] * copy[3]);
            }
        }

        public double Length
        {
            get
            {
                // Only Cartesian vectors get a value here; every other system throws
                // NotImplementedException.
                if (_CoordinateSystem.IsOrthogonal)
                {
                    if (IsCartesian)
                        return CartesianLength;
                    else
                        throw new NotImplementedException("General length of General vector is not yet implemented");
                }
                else
                    throw new NotImplementedException("Lengths for non orthogonal coordinate is not implemented yet");
            }
        }
        #endregion

        #region Normalized
        public GeneralVector Normalized()
        {
            // Always returns a Cartesian unit vector, whatever this vector's system is.
            GeneralVector target = this.ClonePoint(CoordinateSystems.CartesianCoordinates);

            double length = target.CartesianLength;

            // A zero-length vector yields (0, 0, 0) instead of NaN components from dividing by
            // zero.
            if (length > 0)
            {
                GeneralVector result = GeneralVector.Cartesian(target[1] / length, target[2] / length, target[3] / length);

                return result;
            }
            else
                return GeneralVector.Cartesian(0, 0, 0);
        }
        #endregion

        #region Add, Subtract

        public static GeneralVector Add(GeneralVector leftPoint, GeneralVector rightPoint)
        {
            // The right operand is converted into the left one's system, and the sums are taken
            // component by component there, so the result keeps the left system. For example,
            // Cartesian (1, 2, 3) + (1, 1, 1) = (2, 3, 4).
            GeneralVector copy = rightPoint.ClonePoint(leftPoint.CoordinateSystem);
            leftPoint.X1 += copy.X1;
            leftPoint.X2 += copy.X2;
            leftPoint.X3 += copy.X3;

            // leftPoint is a by-value copy, so changing it leaves the caller's vector unchanged.
            return leftPoint;
        }

        public static GeneralVector Subtract(GeneralVector leftPoint, GeneralVector rightPoint)
        {
            GeneralVector copy = rightPoint.ClonePoint(leftPoint.CoordinateSystem);
            leftPoint.X1 -= copy.X1;
            leftPoint.X2 -= copy.X2;
            leftPoint.X3 -= copy.X3;

            return leftPoint;
        }

        public static GeneralVector operator +(GeneralVector leftPoint, GeneralVector rightPoint)
        {
            return Add(leftPoint, rightPoint);
        }

        public static GeneralVector operator -(GeneralVector leftPoint, GeneralVector rightPoint)
        {
            return Subtract(leftPoint, rightPoint);
        }

        /// <summary>
        /// Scalar multiply and divide act on the raw components and keep the system, as Scale does.
        /// Dividing by zero yields infinities or NaN rather than throwing.
        /// </summary>
        public static GeneralVector operator *(GeneralVector point, double scalar)
        {
            GeneralVector target = point;
            target.X1 *= scalar;
            target.X2 *= scalar;
            target.X3 *= scalar;

            return target;
        }

        public static GeneralVector operator *(double scalar, GeneralVector point)
        {
            GeneralVector target = point;
            target.X1 *= scalar;
            target.X2 *= scalar;
            target.X3 *= scalar;

            return target;
        }

        public static GeneralVector operator /(GeneralVector point, double scalar)
        {
            GeneralVector target = point;
            target.X1 /= scalar;
            target.X2 /= scalar;
            target.X3 /= scalar;

            return target;
        }
        #endregion

        #region Create Points
        /// <summary>
        /// The axis constants are Cartesian. IsZero compares against Zero, so it is false for any
        /// non-Cartesian vector, even one at the origin.
        /// </summary>
        public static GeneralVector Zero = Cartesian(0, 0, 0);

        public static GeneralVector X_Axis = Cartesian(1, 0, 0);

        public static GeneralVector Y_Axis = Cartesian(0, 1, 0);

        public static GeneralVector Z_Axis = Cartesian(0, 0, 1);

        public static GeneralVector Negative_X_Axis = Cartesian(-1, 0, 0);

        public static GeneralVector Negative_Y_Axis = Cartesian(0, -1, 0);

        public static GeneralVector Negative_Z_Axis = Cartesian(0, 0, -1);

        /// <summary>
        /// The factories set the system field directly, so no conversion runs and the three numbers
        /// are stored as given.
        /// </summary>
        public static GeneralVector Cartesian(double x, double y, double z)
        {
            return new GeneralVector()
            {
                _CoordinateSystem = CoordinateSystems.CartesianCoordinates,
                X1 = x,
                X2 = y,
                X3 = z
            };
        }

        public static GeneralVector Spherical(double r, double theta, double phi)
        {
            return new GeneralVector()
            {
                _CoordinateSystem = CoordinateSystems.SphericalCoordinates,
                X1 = r,
                X2 = theta,
                X3 = phi
            };
        }

        public static GeneralVector Cylindrical(double r, double theta, double z)
        {
            return new GeneralVector()
            {
                _CoordinateSystem = CoordinateSystems.CylindricalCoordinates,
                X1 = r,
                X2 = theta,
                X3 = z
            };
        }
        #endregion

        /// <summary>
        /// XOR of the three component hashes; the system type is not included.
        /// </summary>
        public override int GetHashCode()
        {
            return X1.GetHashCode() ^ X2.GetHashCode() ^ X3.GetHashCode();
        }

        #region Differential
        /// <summary>
        /// h1, h2 and h3 forward the stored components to the system's functions of the same names.
        /// </summary>
        private double h1
        {
            get
            {
                return _CoordinateSystem.h1(X1, X2, X3);
            }
        }

        private double h2
        {
            get
            {
                return _CoordinateSystem.h2(X1, X2, X3);
            }
        }

        private double h3
        {
            get
            {
                return _CoordinateSystem.h3(X1, X2, X3);
            }
        }
        #endregion

        /// <summary>
        /// Cosine of the angle between this vector and the target vector
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public double CosineAngle(GeneralVector target)
        {
            // Dot product over the product of the Cartesian lengths; for example, (1, 0, 0) and
            // (1, 1, 0) give 1/√2 ≈ 0.707. A zero-length vector on either side gives 0/0, which is
            // NaN.
            return (DotProduct(target) / ((CartesianLength) * (target.CartesianLength)));
        }

        /// <summary>
        /// Sine of the angle between this vector and the target vector
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public double SinAngle(GeneralVector target)
        {
            // Length of the cross product over the product of the lengths. The result is therefore
            // never negative and cannot tell an angle θ from 180° − θ.
            return (CrossProduct(target).CartesianLength / ((CartesianLength) * (target.CartesianLength)));

        }

        /// <summary>
        /// Transforms the component by inputting an arbitrary three-axis rectangular coordinate system.
        /// Notice that the x-axis, y-axis and z-axis need to be at least orthogonal to the coordinate
        /// system. They don't have to orthonormal, but the components of this vector will then depend
        /// on the scalar of the three-axises
        /// See http://mathworld.wolfram.com/RectangularInvariance.html (Last access: 08/03/2015)
        /// </summary>
        /// <param name="xAxis"></param>
        /// <param name="yAxis"></param>
        /// <param name="zAxis"></param>
        /// <returns></returns>
        public GeneralVector RectangularInvarianceTransform(GeneralVector xAxis, GeneralVector yAxis, GeneralVector zAxis)
        {
            //Cosine Angels
            double l = X_Axis.DotProduct(xAxis) / X_Axis.CartesianLength * xAxis.CartesianLength;
            double m = X_Axis.DotProduct(yAxis) / X_Axis.CartesianLength * yAxis.CartesianLength;
            double n = X_Axis.DotProduct(zAxis) / X_Axis.CartesianLength * zAxis.CartesianLength;

            double o = Y_Axis.DotProduct(xAxis) / Y_Axis.CartesianLength * xAxis.CartesianLength;
            double p = Y_Axis.DotProduct(yAxis) / Y_Axis.CartesianLength * yAxis.CartesianLength;
            double q = Y_Axis.DotProduct(zAxis) / Y_Axis.CartesianLength * zAxis.CartesianLength;

            double r = Z_Axis.DotProduct(xAxis) / Z_Axis.CartesianLength * xAxis.CartesianLength;
            double s = Z_Axis.DotProduct(yAxis) / Z_Axis.CartesianLength * yAxis.CartesianLength;
            double t = Z_Axis.DotProduct(zAxis) / Z_Axis.CartesianLength * zAxis.CartesianLength;

            // Each row mixes the stored components with the matching coordinate of the three given
            // axes. For unit-length axes the result is X1·xAxis + X2·yAxis + X3·zAxis, so passing
            // X_Axis, Y_Axis and Z_Axis returns the components unchanged as Cartesian.
            double U1 = l * X1 + m * X2 + n * X3;
            double U2 = o * X1 + p * X2 + q * X3;
            double U3 = r * X1 + s * X2 + t * X3;

            return GeneralVector.Cartesian(U1, U2, U3);
        }

        /// <summary>
        /// Treads as cartesian vector
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public bool IsPerpendicularTo(GeneralVector v)
        {
            // Exact zero test with no tolerance, so rounding in the Cartesian conversion can make
            // perpendicular vectors report false.
            if (DotProduct(v) == 0)
                return true;
            else
                return false;
        }

        public bool IsZero
        {
            get
            {
                return this.Equals(Zero);
            }
        }

        public double MinimumComponent
        {
            get
            {
                // Compares raw components, which for non-Cartesian systems mixes radii and angles.
                return Math.Min(Math.Min(X1, X2), X3);
            }
        }

        public double MaximumComponent
        {
            get
            {
                return Math.Max(Math.Max(X1, X2), X3);
            }
        }

        public GeneralVector Inverted
        {
            get
            {
                // Negates the stored components in the vector's own system.
                GeneralVector inverted = this.ClonePoint();
                inverted.X1 = -inverted.X1;
                inverted.X2 = -inverted.X2;
                inverted.X3 = -inverted.X3;

                return inverted;
            }
        }

        /// <summary>
        /// Reads three numbers separated by single spaces using the current culture, unlike Parse.
        /// Two spaces in a row give an empty entry that Double.Parse rejects, and tokens after the
        /// third are ignored. For example, "1 2 3" gives Cartesian (1, 2, 3).
        /// </summary>
        public static GeneralVector ParseXYZ(string line)
        {
            string trimmed = line.Trim();
            string[] splits = trimmed.Split(new char[] { ' ' });

            double x = Double.Parse(splits[0]);
            double y = Double.Parse(splits[1]);
            double z = Double.Parse(splits[2]);

            return Cartesian(x, y, z);
        }
    }
}
