/*
 * Represents a plane by the coefficients of Ax+By+Cz+D=0 together with a normal vector and a point
 * on it, and offers intersection, membership and parallel tests. Planes are built directly, from a
 * symbolic equation, from a normal and a point, or from three points; the last two fill a shared
 * symbolic template and then go through FromPlaneEquation. A lazily cached copy moved through the
 * coordinate origin, plus a rotation taking the Z axis onto the normal, let SourceXyPlanePoint and
 * TargetPlanePoint map points between this plane and the XY plane.
 */
using System;
using SymbolicAlgebra;
using System.Collections.Generic;
using System.Globalization;

namespace Geometry
{
    public class Plane
    {

        public readonly GeneralVector NormalVector;
        public readonly GeneralVector OriginPoint;

        public readonly double A;
        public readonly double B;
        public readonly double C;
        public readonly double D;

        /// <summary>
        /// D is set to 0 whatever point is given, so the coefficients describe the parallel plane
        /// through the coordinate origin, while OriginPoint keeps the point passed in.
        /// </summary>
        public Plane(GeneralVector normal, GeneralVector point)
        {
            this.A = normal.X;
            this.B = normal.Y;
            this.C = normal.Z;
            this.D = 0;
            NormalVector = normal;
            OriginPoint = point;
        }
        /// <summary>
        /// The normal is rebuilt from A, B and C, so its length is that of the coefficients rather
        /// than 1.
        /// </summary>
        public Plane(double a, double b, double c, double d, GeneralVector origin)
        {
            this.A = a;
            this.B = b;
            this.C = c;
            this.D = d;
            this.NormalVector = GeneralVector.Cartesian(A,B,C);
            this.OriginPoint = origin;
        }

        /// <summary>
        /// A new array is built on each read, so writing to it does not change the plane.
        /// </summary>
        public double[] Coefficients { get { return new double[] { A, B, C, D }; } }


        /// <summary>
        /// Negating all four coefficients keeps the same set of points but reverses the normal; the
        /// origin point is kept.
        /// </summary>
        public Plane Invert()
        {
            var a = 0 - A;
            var b = 0 - B;
            var c = 0 - C;
            var d = 0 - D;
            return new Plane(a,b,c,d,OriginPoint);
        }


        /// <summary>
        /// Lowers D by value and moves the origin along the normal by value over the normal's
        /// length, the distance that lowering D moves the plane; the returned offset is what
        /// NonShiftedPlane and ShiftedDelta cache.
        /// </summary>
        public Plane Shift(double value, out GeneralVector deltaShift)
        {
            var a = A;
            var b = B;
            var c = C;
            var d = D - value;
            deltaShift = this.NormalVector.Extend(value / this.NormalVector.CartesianLength);
            var cp = OriginPoint  + deltaShift;
            return new Plane(a, b, c, d, cp);
        }

        public Plane Shift(double value)
        {
            GeneralVector d;
            return Shift(value, out d);
        }


        private SymbolicVariable _PlaneEquation;
        /// <summary>
        /// The equation is parsed once on first read and cached. FromPlaneEquation fills this cache
        /// with the equation it was given, so that object is returned as it is.
        /// </summary>
        public SymbolicVariable PlaneEquation
        {
            get
            {
                if(_PlaneEquation == null)
                {
                    // Built with string.Format in the invariant culture, so the coefficients'
                    // decimal separator is always a dot.
                    var e = SymbolicVariable.Parse(string.Format(CultureInfo.InvariantCulture, "{0}*x+{1}*y+{2}*z+{3}",A,B,C,D));
                    _PlaneEquation = e;
                }
                return _PlaneEquation;
            }
        }

        /// <summary>
        /// Steps along the unit direction from start, so t is a distance and the point may lie
        /// outside the segment. A line parallel to the plane makes the divisor zero, giving an
        /// infinite or NaN point rather than an exception.
        /// </summary>
        public GeneralVector IntersectLine(GeneralVector start, GeneralVector end)
        {
            var lineDirection = (end - start).Normalized();
            var doubleDot = (this.OriginPoint - start).DotProduct(this.NormalVector);
            var doubleX = lineDirection.DotProduct(NormalVector);
            var t = doubleDot / doubleX;
            var interSectPoint = (t * lineDirection) + start;
            return interSectPoint;
        }
        /// <summary>
        /// Returns the line parameter rather than a point: 0 at p1 and 1 at p2. Example: a plane
        /// through the origin with normal (0,0,1), p1=(0,0,-1) and p2=(0,0,1) give 1 / 2 = 0.5.
        /// </summary>
        public double LineIntersection(GeneralVector p1, GeneralVector p2)
        {

            var doubleDot = NormalVector.DotProduct((OriginPoint - p1));
            var doubleX = NormalVector.DotProduct(p2 - p1);
            var t = doubleDot / doubleX;
            return t;
        }

        public GeneralVector LineIntersectionVector(GeneralVector p1, GeneralVector p2)
        {
            var lp = LineIntersection(p1, p2);
            var l = new Line(p1,p2);
            var gm = l.Execute(lp);
            return gm;
        }


        public static Plane FromPlaneEquation(SymbolicVariable equation, GeneralVector origin)
        {
            // CoefficientOf("") picks the constant term, and any term missing from the equation
            // reads as 0.
            var A = equation.CoefficientOf("x");
            var B = equation.CoefficientOf("y");
            var C = equation.CoefficientOf("z");
            var D = equation.CoefficientOf("");
            var A_ = A == null ? 0 : A.Value;
            var B_ = B == null ? 0 : B.Value;
            var C_ = C == null ? 0 : C.Value;
            var D_ = D == null ? 0 : D.Value;
            var p = new Plane(A_,B_,C_,D_,origin);
            p._PlaneEquation = equation;
            return p;
        }

        /// <summary>
        /// Static initializers run in textual order, so this field must stay above _xy, _xz and
        /// _yz, which call FromNormalAndPoint while the type initializes.
        /// </summary>
        static SymbolicVariable OriginalPlaneEquation = SymbolicVariable.Parse("a*(x-$x)+b*(y-$y)+c*(z-$z)");


        public static Plane FromNormalAndPoint(GeneralVector normalVector, GeneralVector point)
        {
            // Each call substitutes into its own clone of the shared template: normal components
            // for a, b and c, and the point for $x, $y and $z.
            var planeEquasion = OriginalPlaneEquation.Clone();
            planeEquasion = planeEquasion.Substitute("a", normalVector.X1)
                .Substitute("b", normalVector.X2)
                .Substitute("c", normalVector.X3)
                .Substitute("$x", point.X1)
                .Substitute("$y", point.X2)
                .Substitute("$z", point.X3);
            return Plane.FromPlaneEquation(planeEquasion, point);
        }

        public static Plane FromThreePoints(GeneralVector a, GeneralVector b, GeneralVector c)
        {
            // The normal is (b-a)×(c-b). Example: a=(0,0,0), b=(1,0,0) and c=(1,1,0) give
            // (1,0,0)×(0,1,0)=(0,0,1), the plane z=0. The equation is anchored at a, but
            // OriginPoint is b; both lie on the plane.
            var ab = b-a;
            var bc = c-b;
            var abc = ab.CrossProduct(bc);
            var planeEquasion = OriginalPlaneEquation.Clone();
            planeEquasion = planeEquasion.Substitute("a", abc.X1)
               .Substitute("b", abc.X2)
               .Substitute("c", abc.X3)
               .Substitute("$x", a.X1)
               .Substitute("$y", a.X2)
               .Substitute("$z", a.X3);
            return Plane.FromPlaneEquation(planeEquasion, b);
        }


        private static Plane _xy = FromNormalAndPoint(GeneralVector.Z_Axis, GeneralVector.Zero);
        public static Plane XyPlane
        {
            get
            {
                return _xy;
            }
        }


        private static Plane _xz = FromNormalAndPoint(GeneralVector.Y_Axis, GeneralVector.Zero);
        public static Plane XzPlane
        {
            get
            {
                return _xz;
            }
        }

        private static Plane _yz = FromNormalAndPoint(GeneralVector.X_Axis, GeneralVector.Zero);
        public static Plane YzPlane
        {
            get
            {
                return _yz;
            }
        }

        /// <summary>
        /// Compares the normalized normal with the axis through GeneralVector.Equals, so a normal
        /// pointing the opposite way does not count.
        /// </summary>
        public bool IsXYPlane
        {
            get
            {
                var z = this.NormalVector;
                z = z.Normalized();
                if (z.Equals(GeneralVector.Z_Axis)) return true;
                return false;
            }
        }
        public bool IsXZPlane
        {
            get
            {
                var z = this.NormalVector;
                z = z.Normalized();
                if (z.Equals(GeneralVector.Y_Axis)) return true;
                return false;
            }
        }
        public bool IsYZPlane
        {
            get
            {
                var z = this.NormalVector;
                z = z.Normalized();
                if (z.Equals(GeneralVector.X_Axis)) return true;
                return false;
            }
        }
     

        /// <summary>
        /// Only the symbols the equation contains are supplied, since an equation without, say, y
        /// has no y to set. The test is |Ax+By+Cz+D| &lt; 1e-5 on the raw coefficients, so the
        /// tolerance measured as a distance shrinks as the normal grows.
        /// </summary>
        public bool HasPoint(GeneralVector point)
        {
            var valuesToExecute = new Dictionary<string, double>();
            foreach(var x in this.PlaneEquation.InvolvedSymbols)
            {
                if (x.Equals("x", StringComparison.OrdinalIgnoreCase)) valuesToExecute.Add("x", point.X);
                if (x.Equals("y", StringComparison.OrdinalIgnoreCase)) valuesToExecute.Add("y", point.Y);
                if (x.Equals("z", StringComparison.OrdinalIgnoreCase)) valuesToExecute.Add("z", point.Z);
            }
            var result = Math.Abs(PlaneEquation.Execute(valuesToExecute));
            if (result < 1E-05) return true;
            return false;
        }


        /// <summary>
        /// True only when |n1·n2| is exactly 1, which for unit normals means the same or opposite
        /// directions.
        /// </summary>
        public bool IsParallelTo(Plane plane)
        {
            var dotproduct = NormalVector.DotProduct(plane.NormalVector);
            if (Math.Abs(dotproduct) == 1) return true;
            return false;
        }


        private Plane _NonShiftedPlane = null;
        private GeneralVector? _ShiftedDelta = null;
        /// <summary>
        /// Shift(D) lowers D by D itself, leaving D=0: the parallel plane through the coordinate
        /// origin. This getter and ShiftedDelta fill both caches together, so either may be read
        /// first.
        /// </summary>
        public Plane NonShiftedPlane
        {
            get
            {
                if(_NonShiftedPlane == null)
                {
                    GeneralVector delta;
                    _NonShiftedPlane = Shift(this.D, out delta);
                    _ShiftedDelta = delta;
                }
                
                return _NonShiftedPlane;
            }
        }


        public GeneralVector ShiftedDelta
        {
            get
            {
                if (_ShiftedDelta == null)
                {
                    GeneralVector delta;
                    _NonShiftedPlane = Shift(this.D, out delta);
                    _ShiftedDelta = delta;
                }
                return _ShiftedDelta.Value;
            }
        }


        private Quaternion? _SourceXyPlaneRotation = null;

        public Quaternion SourceXyPlaneRotation
        {
            get
            {
                if(_SourceXyPlaneRotation == null)
                {
                    // The axis is Z×n and the angle is the one between Z and n, so by the
                    // right-hand rule the rotation turns the Z axis onto the plane's normal. It is
                    // computed once and cached.
                    var crossProduct = GeneralVector.Z_Axis.CrossProduct(NonShiftedPlane.NormalVector).Normalized();
                    var dotProduct = GeneralVector.Z_Axis.DotProduct(NonShiftedPlane.NormalVector);
                    Angle a = Math.Acos(GeneralVector.Z_Axis.CosineAngle(NonShiftedPlane.NormalVector.Normalized()));
                    var quaternion = Quaternion.FromAxisAngle(crossProduct, a);
                    _SourceXyPlaneRotation = quaternion;
                }
                
                return _SourceXyPlaneRotation.Value;
            }
        }

        public GeneralVector SourceXyPlanePoint(GeneralVector p)
        {
            // Undoes the shift first and then the rotation, bringing points of this plane into the
            // XY plane.
            var a = p + ShiftedDelta;
            var result = SourceXyPlaneRotation.Inverse().To_3x3_RotationMatrix() * a;
            return result;
        }
        public Line SourceXyPlaneLine(Line l)
        {
            var first = SourceXyPlanePoint(l.FirstPoint);
            var last = SourceXyPlanePoint(l.LastPoint);
            return new Line(first, last);
        }

        //it is invert of SourceXyPlanePoint
        public GeneralVector TargetPlanePoint(double x, double y)
        {
            // Rotates first and then removes the delta, the reverse of SourceXyPlanePoint's order.
            var a = this.SourceXyPlaneRotation.To_3x3_RotationMatrix() * GeneralVector.Cartesian(x, y, 0);
            var result = a - ShiftedDelta;
            return result;
        }

    }
}
